// Stand-in for gong-wpf-dragdrop, written for this project from the add-in's calls; not the original library.
// Handlers used when an element has no DragHandler / DropHandler.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>Drags the item under the mouse, or all selected items when it is one of them.</summary>
    public class DefaultDragHandler : IDragSource
    {
        public virtual bool CanStartDrag(IDragInfo dragInfo) => dragInfo.SourceItem != null;

        public virtual void StartDrag(IDragInfo dragInfo)
        {
            var items = dragInfo.SourceItems?.Cast<object>().ToList() ?? new List<object>();
            dragInfo.Data = items.Count > 1 ? items : (object)dragInfo.SourceItem;
            dragInfo.Effects = dragInfo.Data != null ? DragDropEffects.Copy | DragDropEffects.Move : DragDropEffects.None;
        }

        public virtual void Dropped(IDropInfo dropInfo)
        {
        }

        public virtual void DragDropOperationFinished(DragDropEffects operationResult, IDragInfo dragInfo)
        {
        }

        public virtual void DragCancelled()
        {
        }

        public virtual bool TryCatchOccurredException(Exception exception) => false;
    }

    /// <summary>
    /// Accepts data dragged by this library onto a list whose ItemsSource is a writable IList of a matching element
    /// type: moves the items within the same list, or inserts them (copy) into another list.
    /// </summary>
    public class DefaultDropHandler : IDropTarget
    {
        public virtual void DragOver(IDropInfo dropInfo)
        {
            if (!CanAccept(dropInfo, out _))
                return;
            dropInfo.Effects = dropInfo.IsSameDragDropContextAsSource ? DragDropEffects.Move : DragDropEffects.Copy;
            dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
        }

        public virtual void Drop(IDropInfo dropInfo)
        {
            if (!CanAccept(dropInfo, out var items))
                return;
            var list = (IList)dropInfo.TargetCollection;
            var index = Math.Max(0, Math.Min(dropInfo.InsertIndex, list.Count));
            if (dropInfo.IsSameDragDropContextAsSource)
            {
                foreach (var item in items)
                {
                    var oldIndex = list.IndexOf(item);
                    if (oldIndex < 0)
                        continue;
                    list.RemoveAt(oldIndex);
                    if (oldIndex < index)
                        index--;
                }
            }
            foreach (var item in items)
                list.Insert(index++, item);
        }

        private static bool CanAccept(IDropInfo dropInfo, out List<object> items)
        {
            items = null;
            if (dropInfo.DragInfo == null || !(dropInfo.TargetCollection is IList list) || list.IsReadOnly || list.IsFixedSize)
                return false;
            items = dropInfo.Data is IEnumerable enumerable && !(dropInfo.Data is string)
                ? enumerable.Cast<object>().ToList()
                : new List<object> { dropInfo.Data };
            if (items.Count == 0 || items.Any(i => i == null))
                return false;
            var elementType = ElementType(list);
            return items.All(elementType.IsInstanceOfType);
        }

        private static Type ElementType(IList list)
        {
            var generic = list.GetType().GetInterfaces()
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>));
            return generic?.GetGenericArguments()[0] ?? typeof(object);
        }
    }
}
