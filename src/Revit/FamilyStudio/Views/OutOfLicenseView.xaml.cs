/*
 * Code-behind for a user control whose constructor builds its XAML-defined content and adds no
 * other behaviour.
 */
using Alreto.Common.RevitAPI;
using Alreto.Revit.FamilyStudio.Services.Settings;
using System.Windows.Controls;


namespace Alreto.Revit.FamilyStudio.Views
{
    /// <summary>
    /// Interaction logic for OutOfLicenseView.xaml
    /// </summary>
    public partial class OutOfLicenseView : UserControl
    {
        public OutOfLicenseView()
        {
            InitializeComponent();
        }    
    }
}
