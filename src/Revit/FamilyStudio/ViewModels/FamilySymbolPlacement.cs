using Alreto.Common.WPFEssentials.Dialogs.Services;

namespace Alreto.Revit.FamilyStudio.ViewModels
{
    /// <summary>
    /// The "select a family type to place" dialog, shown through SelectFamilySymbolView.
    /// </summary>
    public class FamilySymbolPlacement : DialogViewModelBase
    {
        public FamilySymbolPlacement(string title) : base(title)
        {
        }
    }
}
