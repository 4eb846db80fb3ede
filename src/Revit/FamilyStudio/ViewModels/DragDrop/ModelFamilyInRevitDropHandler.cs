/*
 * Handles a drop by placing the dragged family symbol into the open model, passing along a
 * minimize flag chosen at construction.
 */
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Window = System.Windows.Window;

namespace Alreto.Revit.FamilyStudio.ViewModels.DragDrop
{
    public class ModelFamilyInRevitDropHandler : IDropHandler
    {
        /// <summary>
        /// Fixed per handler and passed to PlaceInModel on every drop.
        /// </summary>
        private bool minimize;
        public ModelFamilyInRevitDropHandler(bool minimize)
        {
            this.minimize = minimize;
        }

        // Place a new instance family into the model.
        public async void Execute(UIDocument document, object data)
        {
            // data must be a FamilySymbolViewModel; any other object makes the as-cast null and
            // the call throws.
            await (data as FamilySymbolViewModel).PlaceInModel(minimize);
        }
    }
}
