using System.Windows;
using Alreto.Revit.FamilyStudio.Services.Settings;
using Autodesk.Revit.UI;
using GongSolutions.Wpf.DragDrop;

namespace Alreto.Revit.FamilyStudio.ViewModels.DragDrop
{
    /// <summary>
    /// Drag source of the family list: dragging a family hands its selected type to Revit, and
    /// Revit places it where it is dropped through ModelFamilyInRevitDropHandler.
    /// </summary>
    public class FamilyTypeDragSource : IDragSource
    {
        public bool CanStartDrag(IDragInfo dragInfo) =>
            dragInfo.SourceItem is FamilyViewModel { Property.SelectedFamilySymbolVM: not null };

        public void StartDrag(IDragInfo dragInfo)
        {
            var familyType = ((FamilyViewModel)dragInfo.SourceItem).Property.SelectedFamilySymbolVM;
            UIApplication.DoDragDrop(familyType, new ModelFamilyInRevitDropHandler(ApplicationSettings.Current.MinimizeDisplay));
            // Revit runs the drag itself, so WPF starts none.
            dragInfo.Effects = DragDropEffects.None;
        }

        public void Dropped(IDropInfo dropInfo)
        {
        }

        public void DragDropOperationFinished(DragDropEffects operationResult, IDragInfo dragInfo)
        {
        }

        public void DragCancelled()
        {
        }

        public bool TryCatchOccurredException(Exception exception) => false;
    }
}
