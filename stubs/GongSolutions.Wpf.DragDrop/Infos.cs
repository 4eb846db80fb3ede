// Stand-in for gong-wpf-dragdrop, written for this project from the add-in's calls; not the original library.
// DragInfo / DropInfo: built from the element and the item container under the mouse.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
    public class DragInfo : IDragInfo
    {
        public DragInfo(UIElement visualSource, DependencyObject hit, Point position, MouseButton button)
        {
            VisualSource = visualSource;
            DragStartPosition = position;
            MouseButton = button;
            Effects = DragDropEffects.None;
            SourceIndex = -1;

            if (visualSource is ItemsControl itemsControl)
            {
                SourceCollection = itemsControl.ItemsSource ?? itemsControl.Items;
                var container = ItemsHelper.ContainerFromHit(itemsControl, hit);
                if (container != null)
                {
                    VisualSourceItem = container;
                    SourceItem = itemsControl.ItemContainerGenerator.ItemFromContainer(container);
                    if (SourceItem == DependencyProperty.UnsetValue)
                        SourceItem = null;
                    SourceIndex = itemsControl.ItemContainerGenerator.IndexFromContainer(container);
                }
                CaptureSelection();
            }
            else
            {
                SourceItem = (visualSource as FrameworkElement)?.DataContext;
                SourceItems = SourceItem != null ? new List<object> { SourceItem } : new List<object>();
            }
        }

        /// <summary>
        /// Sets SourceItems from the current selection. Called again when the drag starts, because a press on an
        /// unselected item changes the selection only after the press was seen here.
        /// </summary>
        internal void CaptureSelection()
        {
            if (!(VisualSource is ItemsControl itemsControl))
                return;
            var selected = ItemsHelper.SelectedItems(itemsControl);
            SourceItems = SourceItem != null && selected.Contains(SourceItem)
                ? selected
                : (SourceItem != null ? new List<object> { SourceItem } : new List<object>());
        }

        public object Data { get; set; }
        public DragDropEffects Effects { get; set; }
        public Point DragStartPosition { get; }
        public MouseButton MouseButton { get; }
        public IEnumerable SourceCollection { get; }
        public int SourceIndex { get; }
        public object SourceItem { get; }
        public IEnumerable SourceItems { get; private set; }
        public UIElement VisualSource { get; }
        public UIElement VisualSourceItem { get; }
        public IDataObject DataObject { get; set; }

        /// <summary>The drag handler that started this drag (set by DragDrop).</summary>
        internal IDragSource Handler { get; set; }
    }

    public class DropInfo : IDropInfo
    {
        public DropInfo(UIElement visualTarget, DragEventArgs e, DragInfo dragInfo)
        {
            VisualTarget = visualTarget;
            DragInfo = dragInfo;
            KeyStates = e.KeyStates;
            DropPosition = e.GetPosition(visualTarget);
            Effects = DragDropEffects.None;

            if (e.Data.GetDataPresent(DragDrop.DataFormat))
                Data = e.Data.GetData(DragDrop.DataFormat);
            else
                Data = e.Data;

            IsSameDragDropContextAsSource = dragInfo != null && ReferenceEquals(dragInfo.VisualSource, visualTarget);

            if (visualTarget is ItemsControl itemsControl)
            {
                TargetCollection = itemsControl.ItemsSource ?? itemsControl.Items;
                var hit = itemsControl.InputHitTest(DropPosition) as DependencyObject;
                var container = ItemsHelper.ContainerFromHit(itemsControl, hit);
                if (container != null)
                {
                    VisualTargetItem = container;
                    TargetItem = itemsControl.ItemContainerGenerator.ItemFromContainer(container);
                    if (TargetItem == DependencyProperty.UnsetValue)
                        TargetItem = null;
                    var index = itemsControl.ItemContainerGenerator.IndexFromContainer(container);
                    // Insert before the item when over its upper half, after it when over its lower half.
                    var inItem = e.GetPosition(container);
                    var height = container.RenderSize.Height;
                    // Only the vertical position within the container decides InsertIndex here,
                    // while the library also uses the X position for items arranged horizontally.
                    InsertIndex = index < 0 ? itemsControl.Items.Count : (inItem.Y < height / 2 ? index : index + 1);
                    InsertBelowTargetItem = index >= 0 && inItem.Y >= height / 2;
                }
                else
                {
                    InsertIndex = itemsControl.Items.Count;
                }
            }
            else
            {
                TargetItem = (visualTarget as FrameworkElement)?.DataContext;
            }
        }

        public object Data { get; }
        public IDragInfo DragInfo { get; }
        public Point DropPosition { get; }
        public Type DropTargetAdorner { get; set; }
        public DragDropEffects Effects { get; set; }
        public int InsertIndex { get; }
        public IEnumerable TargetCollection { get; }
        public object TargetItem { get; }
        public UIElement VisualTarget { get; }
        public UIElement VisualTargetItem { get; }
        public DragDropKeyStates KeyStates { get; }
        public bool IsSameDragDropContextAsSource { get; }

        /// <summary>True when the insert position is below VisualTargetItem (used by the insert adorner).</summary>
        public bool InsertBelowTargetItem { get; }
    }

    internal static class ItemsHelper
    {
        /// <summary>The item container of itemsControl that contains the hit element, or null.</summary>
        public static UIElement ContainerFromHit(ItemsControl itemsControl, DependencyObject hit)
        {
            if (hit == null || IsInScrollBarOrHeader(hit, itemsControl))
                return null;
            // ContainerFromElement walks up from the hit element to the nearest container owned by itemsControl.
            return ItemsControl.ContainerFromElement(itemsControl, hit) as UIElement;
        }

        public static IList<object> SelectedItems(ItemsControl itemsControl)
        {
            switch (itemsControl)
            {
                case MultiSelector multi:
                    return multi.SelectedItems.Cast<object>().ToList();
                case ListBox listBox:
                    return listBox.SelectedItems.Cast<object>().ToList();
                case Selector selector when selector.SelectedItem != null:
                    return new List<object> { selector.SelectedItem };
                default:
                    return new List<object>();
            }
        }

        /// <summary>True for clicks on scroll bars, grid column headers and similar parts that are no items.</summary>
        public static bool IsInScrollBarOrHeader(DependencyObject hit, DependencyObject stopAt)
        {
            for (var current = hit; current != null && !ReferenceEquals(current, stopAt); current = Parent(current))
            {
                if (current is ScrollBar || current is DataGridColumnHeader || current is GridViewColumnHeader
                    || current is Thumb || current is TextBoxBase)
                    return true;
            }
            return false;
        }

        public static DependencyObject Parent(DependencyObject child)
        {
            if (child is Visual || child is System.Windows.Media.Media3D.Visual3D)
                return VisualTreeHelper.GetParent(child) ?? LogicalTreeHelper.GetParent(child);
            return LogicalTreeHelper.GetParent(child);
        }
    }
}
