/*
 * Takes a task in its constructor without keeping it, and Execute has an empty body, so a drop
 * handed here changes nothing in the document.
 */
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Autodesk.Revit.DB.Structure;

namespace Alreto.Revit.FamilyStudio.ViewModels.DragDrop
{
    public class DetailElementDragDropHandler : IDropHandler
    {
        public DetailElementDragDropHandler(Task elementCreator)
        {
        }

        public void Execute(UIDocument document, object data)
        {
        }
    }
}
