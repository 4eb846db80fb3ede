// Stand-in for gong-wpf-dragdrop, written for this project from the add-in's calls; not the original library.
// Attached properties that wire an element to real WPF drag and drop:
//  - IsDragSource: a left-button press followed by a move past the system drag distance builds a DragInfo from the
//    item under the mouse, asks the drag handler (DragHandler, else a default) CanStartDrag/StartDrag, and runs
//    System.Windows.DragDrop.DoDragDrop; afterwards it calls DragCancelled (no drop) and DragDropOperationFinished.
//  - IsDropTarget: DragEnter/DragOver/Drop call the drop handler (DropHandler, else a default) with a DropInfo,
//    show the adorner it asks for, and after a drop call the drag source's Dropped.
// DragHandler and DropHandler are looked up on the element first and then on its ancestors, so they can also be
// set on an enclosing control.
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;

namespace GongSolutions.Wpf.DragDrop
{
    public static class DragDrop
    {
        /// <summary>Data format under which the dragged data travels in the WPF data object.</summary>
        public static readonly string DataFormat = System.Windows.DataFormats.GetDataFormat("GongSolutions.Wpf.DragDrop").Name;

        public static IDragSource DefaultDragHandler { get; } = new DefaultDragHandler();

        public static IDropTarget DefaultDropHandler { get; } = new DefaultDropHandler();

        // The drag in progress in this application (null when none).
        private static DragInfo s_dragInfo;
        private static DragInfo s_pendingDragInfo;
        private static bool s_dragInProgress;
        private static DropTargetAdorner s_adorner;

        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
            "IsDragSource", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, OnIsDragSourceChanged));

        public static bool GetIsDragSource(UIElement target) => (bool)target.GetValue(IsDragSourceProperty);

        public static void SetIsDragSource(UIElement target, bool value) => target.SetValue(IsDragSourceProperty, value);

        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
            "IsDropTarget", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, OnIsDropTargetChanged));

        public static bool GetIsDropTarget(UIElement target) => (bool)target.GetValue(IsDropTargetProperty);

        public static void SetIsDropTarget(UIElement target, bool value) => target.SetValue(IsDropTargetProperty, value);

        public static readonly DependencyProperty DragHandlerProperty = DependencyProperty.RegisterAttached(
            "DragHandler", typeof(IDragSource), typeof(DragDrop), new PropertyMetadata(null));

        public static IDragSource GetDragHandler(UIElement target) => (IDragSource)target.GetValue(DragHandlerProperty);

        public static void SetDragHandler(UIElement target, IDragSource value) => target.SetValue(DragHandlerProperty, value);

        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
            "DropHandler", typeof(IDropTarget), typeof(DragDrop), new PropertyMetadata(null));

        public static IDropTarget GetDropHandler(UIElement target) => (IDropTarget)target.GetValue(DropHandlerProperty);

        public static void SetDropHandler(UIElement target, IDropTarget value) => target.SetValue(DropHandlerProperty, value);

        private static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is UIElement element))
                return;
            element.RemoveHandler(UIElement.PreviewMouseLeftButtonDownEvent, (MouseButtonEventHandler)SourceMouseDown);
            element.RemoveHandler(UIElement.PreviewMouseLeftButtonUpEvent, (MouseButtonEventHandler)SourceMouseUp);
            element.RemoveHandler(UIElement.PreviewMouseMoveEvent, (MouseEventHandler)SourceMouseMove);
            // Only a left-button press and mouse moves start a drag in this stub; the library also
            // starts drags from touch input.
            if ((bool)e.NewValue)
            {
                // handledEventsToo: item templates may mark the press handled (e.g. a cell's own click handler).
                element.AddHandler(UIElement.PreviewMouseLeftButtonDownEvent, (MouseButtonEventHandler)SourceMouseDown, true);
                element.AddHandler(UIElement.PreviewMouseLeftButtonUpEvent, (MouseButtonEventHandler)SourceMouseUp, true);
                element.AddHandler(UIElement.PreviewMouseMoveEvent, (MouseEventHandler)SourceMouseMove, true);
            }
        }

        private static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is UIElement element))
                return;
            element.PreviewDragEnter -= TargetDragOver;
            element.PreviewDragOver -= TargetDragOver;
            element.PreviewDragLeave -= TargetDragLeave;
            element.PreviewDrop -= TargetDrop;
            if ((bool)e.NewValue)
            {
                element.AllowDrop = true;
                element.PreviewDragEnter += TargetDragOver;
                element.PreviewDragOver += TargetDragOver;
                element.PreviewDragLeave += TargetDragLeave;
                element.PreviewDrop += TargetDrop;
            }
            else
            {
                element.AllowDrop = false;
            }
        }

        private static T FindHandler<T>(UIElement element, DependencyProperty property) where T : class
        {
            for (DependencyObject current = element; current != null; current = ItemsHelper.Parent(current))
            {
                if (current.GetValue(property) is T handler)
                    return handler;
            }
            return null;
        }

        private static void SourceMouseDown(object sender, MouseButtonEventArgs e)
        {
            s_pendingDragInfo = null;
            if (e.ClickCount != 1 || s_dragInProgress || !(sender is UIElement source))
                return;
            var hit = e.OriginalSource as DependencyObject;
            if (hit == null || ItemsHelper.IsInScrollBarOrHeader(hit, source))
                return;
            var info = new DragInfo(source, hit, e.GetPosition(source), MouseButton.Left);
            if (source is System.Windows.Controls.ItemsControl && info.VisualSourceItem == null)
                return; // pressed on the empty part of a list
            s_pendingDragInfo = info;
        }

        private static void SourceMouseUp(object sender, MouseButtonEventArgs e) => s_pendingDragInfo = null;

        private static void SourceMouseMove(object sender, MouseEventArgs e)
        {
            var info = s_pendingDragInfo;
            if (info == null || s_dragInProgress || !ReferenceEquals(info.VisualSource, sender))
                return;
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                s_pendingDragInfo = null;
                return;
            }
            var position = e.GetPosition(info.VisualSource);
            if (Math.Abs(position.X - info.DragStartPosition.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(position.Y - info.DragStartPosition.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;

            s_pendingDragInfo = null;
            var handler = FindHandler<IDragSource>(info.VisualSource, DragHandlerProperty) ?? DefaultDragHandler;
            info.Handler = handler;
            info.CaptureSelection();
            try
            {
                if (!handler.CanStartDrag(info))
                    return;
                handler.StartDrag(info);
                if (info.Data == null || info.Effects == DragDropEffects.None)
                    return;

                var dataObject = info.DataObject ?? new DataObject(DataFormat, info.Data);
                info.DataObject = dataObject;
                s_dragInfo = info;
                s_dragInProgress = true;
                DragDropEffects result;
                try
                {
                    result = System.Windows.DragDrop.DoDragDrop(info.VisualSource, dataObject, info.Effects);
                }
                finally
                {
                    s_dragInProgress = false;
                    s_dragInfo = null;
                    RemoveAdorner();
                }
                if (result == DragDropEffects.None)
                    handler.DragCancelled();
                handler.DragDropOperationFinished(result, info);
                e.Handled = true;
            }
            catch (Exception ex)
            {
                if (!handler.TryCatchOccurredException(ex))
                    throw;
            }
        }

        private static DropInfo CreateDropInfo(object sender, DragEventArgs e, out IDropTarget handler)
        {
            var target = (UIElement)sender;
            var dragInfo = e.Data.GetDataPresent(DataFormat) ? s_dragInfo : null;
            handler = FindHandler<IDropTarget>(target, DropHandlerProperty) ?? DefaultDropHandler;
            return new DropInfo(target, e, dragInfo);
        }

        private static void TargetDragOver(object sender, DragEventArgs e)
        {
            var dropInfo = CreateDropInfo(sender, e, out var handler);
            handler.DragOver(dropInfo);
            e.Effects = dropInfo.Effects & e.AllowedEffects;
            if (e.Effects != DragDropEffects.None && dropInfo.DropTargetAdorner != null)
                ShowAdorner(dropInfo);
            else
                RemoveAdorner();
            // Every drag event is marked handled here, while the library leaves it unhandled when
            // the drop handler sets IDropInfo.NotHandled, a flag this stub does not have.
            e.Handled = true;
        }

        private static void TargetDragLeave(object sender, DragEventArgs e)
        {
            RemoveAdorner();
            e.Handled = true;
        }

        private static void TargetDrop(object sender, DragEventArgs e)
        {
            RemoveAdorner();
            var dropInfo = CreateDropInfo(sender, e, out var handler);
            handler.DragOver(dropInfo);
            e.Effects = dropInfo.Effects & e.AllowedEffects;
            if (e.Effects != DragDropEffects.None)
            {
                handler.Drop(dropInfo);
                e.Effects = dropInfo.Effects & e.AllowedEffects;
                (dropInfo.DragInfo as DragInfo)?.Handler?.Dropped(dropInfo);
            }
            e.Handled = true;
        }

        private static void ShowAdorner(DropInfo dropInfo)
        {
            if (s_adorner != null && s_adorner.GetType() == dropInfo.DropTargetAdorner
                && ReferenceEquals(s_adorner.AdornedElement, dropInfo.VisualTarget))
            {
                s_adorner.Update(dropInfo);
                return;
            }
            RemoveAdorner();
            var layer = AdornerLayer.GetAdornerLayer(dropInfo.VisualTarget);
            if (layer == null || !typeof(DropTargetAdorner).IsAssignableFrom(dropInfo.DropTargetAdorner))
                return;
            s_adorner = (DropTargetAdorner)Activator.CreateInstance(dropInfo.DropTargetAdorner, dropInfo.VisualTarget, dropInfo);
            layer.Add(s_adorner);
        }

        private static void RemoveAdorner()
        {
            if (s_adorner == null)
                return;
            AdornerLayer.GetAdornerLayer(s_adorner.AdornedElement)?.Remove(s_adorner);
            s_adorner = null;
        }
    }
}
