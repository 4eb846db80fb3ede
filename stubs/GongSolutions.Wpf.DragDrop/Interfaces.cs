// Stand-in for gong-wpf-dragdrop, written for this project from the add-in's calls; not the original library.
// The add-in's DetailElementViewModel implements IDragSource (all six members below) and uses IDragInfo.Data/Effects,
// IDropInfo.Effects/DropTargetAdorner and DropTargetAdorners.Highlight; DataGridItems.xaml sets
// dd:DragDrop.IsDragSource, dd:DragDrop.IsDropTarget and dd:DragDrop.DropHandler.
using System;
using System.Collections;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("urn:gong-wpf-dragdrop", "GongSolutions.Wpf.DragDrop")]
[assembly: XmlnsPrefix("urn:gong-wpf-dragdrop", "dd")]

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>What is known about a drag when it starts.</summary>
    public interface IDragInfo
    {
        /// <summary>The data carried by the drag; set by IDragSource.StartDrag. Null cancels the drag.</summary>
        object Data { get; set; }

        /// <summary>The effects allowed for the drag; set by IDragSource.StartDrag. None cancels the drag.</summary>
        DragDropEffects Effects { get; set; }

        /// <summary>Mouse position where the drag started, relative to VisualSource.</summary>
        Point DragStartPosition { get; }

        MouseButton MouseButton { get; }

        /// <summary>ItemsSource of the source ItemsControl, or null.</summary>
        IEnumerable SourceCollection { get; }

        /// <summary>Index of SourceItem in the source ItemsControl's items, or -1.</summary>
        int SourceIndex { get; }

        /// <summary>The item under the mouse when the drag started (the element's DataContext outside an ItemsControl).</summary>
        object SourceItem { get; }

        /// <summary>The selected items when SourceItem is among them, otherwise SourceItem alone.</summary>
        IEnumerable SourceItems { get; }

        /// <summary>The element that has DragDrop.IsDragSource set.</summary>
        UIElement VisualSource { get; }

        /// <summary>The item container under the mouse, or null.</summary>
        UIElement VisualSourceItem { get; }

        /// <summary>The WPF data object handed to DoDragDrop; may be set by StartDrag to provide own formats.</summary>
        IDataObject DataObject { get; set; }
    }

    /// <summary>What is known about a drag while it is over, or dropped on, a drop target.</summary>
    public interface IDropInfo
    {
        /// <summary>The dragged data: IDragInfo.Data for drags started by this library, otherwise the WPF IDataObject.</summary>
        object Data { get; }

        /// <summary>The drag's start information, when the drag was started by this library in this application.</summary>
        IDragInfo DragInfo { get; }

        /// <summary>Position of the mouse relative to VisualTarget.</summary>
        Point DropPosition { get; }

        /// <summary>Type of the adorner to show over the target (see DropTargetAdorners), or null for none.</summary>
        Type DropTargetAdorner { get; set; }

        /// <summary>The effect the drop target accepts; None refuses the drop.</summary>
        DragDropEffects Effects { get; set; }

        /// <summary>Index in the target's items where dropped items would be inserted.</summary>
        int InsertIndex { get; }

        /// <summary>ItemsSource of the target ItemsControl, or null.</summary>
        IEnumerable TargetCollection { get; }

        /// <summary>The item under the mouse (the element's DataContext outside an ItemsControl).</summary>
        object TargetItem { get; }

        /// <summary>The element that has DragDrop.IsDropTarget set.</summary>
        UIElement VisualTarget { get; }

        /// <summary>The item container under the mouse, or null.</summary>
        UIElement VisualTargetItem { get; }

        DragDropKeyStates KeyStates { get; }

        /// <summary>True when the drag started on the same element as the drop target.</summary>
        bool IsSameDragDropContextAsSource { get; }
    }

    /// <summary>Decides what a drag carries and is told how it ended.</summary>
    public interface IDragSource
    {
        void StartDrag(IDragInfo dragInfo);

        bool CanStartDrag(IDragInfo dragInfo);

        /// <summary>Called after the data was dropped on a drop target of this library.</summary>
        void Dropped(IDropInfo dropInfo);

        /// <summary>Called when DoDragDrop has returned, with its result.</summary>
        void DragDropOperationFinished(DragDropEffects operationResult, IDragInfo dragInfo);

        /// <summary>Called when the drag ended without a drop.</summary>
        void DragCancelled();

        /// <summary>Called when the drag threw; return true to swallow the exception.</summary>
        bool TryCatchOccurredException(Exception exception);
    }

    /// <summary>Decides whether and how dragged data is accepted, and takes it on drop.</summary>
    public interface IDropTarget
    {
        /// <summary>Set dropInfo.Effects (and optionally DropTargetAdorner) to accept the drag.</summary>
        void DragOver(IDropInfo dropInfo);

        void Drop(IDropInfo dropInfo);
    }
}
