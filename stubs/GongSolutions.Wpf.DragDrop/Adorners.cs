// Stand-in for gong-wpf-dragdrop, written for this project from the add-in's calls; not the original library.
// Adorners a drop handler can ask for through IDropInfo.DropTargetAdorner (the add-in sets DropTargetAdorners.Highlight).
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>The adorner types a drop handler can choose from.</summary>
    public static class DropTargetAdorners
    {
        /// <summary>Draws a frame around the target item (or the whole target).</summary>
        public static Type Highlight => typeof(DropTargetHighlightAdorner);

        /// <summary>Draws a line where dropped items would be inserted.</summary>
        public static Type Insert => typeof(DropTargetInsertionAdorner);
    }

    /// <summary>Base of drop adorners; subclasses need a (UIElement, DropInfo) constructor.</summary>
    public abstract class DropTargetAdorner : Adorner
    {
        protected DropTargetAdorner(UIElement adornedElement, DropInfo dropInfo) : base(adornedElement)
        {
            DropInfo = dropInfo;
            IsHitTestVisible = false;
            AllowDrop = false;
            SnapsToDevicePixels = true;
        }

        public DropInfo DropInfo { get; private set; }

        public Pen Pen { get; set; } = CreatePen();

        internal void Update(DropInfo dropInfo)
        {
            DropInfo = dropInfo;
            InvalidateVisual();
        }

        /// <summary>Bounds of the target item relative to the adorned element, or the element's own bounds.</summary>
        protected Rect TargetItemBounds()
        {
            var item = DropInfo.VisualTargetItem;
            if (item != null && item.IsVisible && AdornedElement.IsAncestorOf(item))
                return item.TransformToAncestor(AdornedElement).TransformBounds(new Rect(item.RenderSize));
            return new Rect(AdornedElement.RenderSize);
        }

        private static Pen CreatePen()
        {
            var pen = new Pen(SystemColors.HighlightBrush, 2);
            pen.Freeze();
            return pen;
        }
    }

    public class DropTargetHighlightAdorner : DropTargetAdorner
    {
        public DropTargetHighlightAdorner(UIElement adornedElement, DropInfo dropInfo) : base(adornedElement, dropInfo)
        {
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var bounds = TargetItemBounds();
            bounds.Inflate(-1, -1);
            if (bounds.Width > 0 && bounds.Height > 0)
                drawingContext.DrawRectangle(null, Pen, bounds);
        }
    }

    public class DropTargetInsertionAdorner : DropTargetAdorner
    {
        public DropTargetInsertionAdorner(UIElement adornedElement, DropInfo dropInfo) : base(adornedElement, dropInfo)
        {
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Rect bounds;
            double y;
            if (DropInfo.VisualTargetItem != null)
            {
                bounds = TargetItemBounds();
                y = DropInfo.InsertBelowTargetItem ? bounds.Bottom : bounds.Top;
            }
            else
            {
                // Below the last item, or at the top of an empty list.
                bounds = new Rect(AdornedElement.RenderSize);
                y = 2;
                if (DropInfo.VisualTarget is System.Windows.Controls.ItemsControl itemsControl && itemsControl.Items.Count > 0)
                {
                    var last = itemsControl.ItemContainerGenerator.ContainerFromIndex(itemsControl.Items.Count - 1) as UIElement;
                    if (last != null && last.IsVisible && AdornedElement.IsAncestorOf(last))
                        y = last.TransformToAncestor(AdornedElement).TransformBounds(new Rect(last.RenderSize)).Bottom;
                }
            }
            drawingContext.DrawLine(Pen, new Point(bounds.Left, y), new Point(bounds.Right, y));
        }
    }
}
