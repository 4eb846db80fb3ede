/*
 * Code-behind for a user control whose constructor only builds its XAML-defined content, with no
 * added behaviour.
 */
using Alreto.Common.RevitAPI;
using Alreto.Revit.FamilyStudio.Services.Settings;
using System.Windows.Controls;

namespace Alreto.Revit.FamilyStudio.Views
{
    /// <summary>
    /// Interaction logic for NoUnloadedFamiliesView.xaml
    /// </summary>
    public partial class NoUnloadedFamiliesView : UserControl
    {
        public NoUnloadedFamiliesView()
        {
            InitializeComponent();
        }
    }
}
