/*
 * View model for a dialog; its constructor only passes "About" to DialogViewModelBase.
 */
using Alreto.Common.WPFEssentials.Dialogs.Services;


namespace Alreto.Revit.FamilyStudio.ViewModels
{
    public class AboutViewModel : DialogViewModelBase
    {
        public AboutViewModel() : base("About")
        {
        }
    }
}
