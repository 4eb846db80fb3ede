/*
 * Code-behind for a user control that builds its XAML-defined content in the constructor and adds
 * no further logic.
 */
using Alreto.Common.RevitAPI;
using Alreto.Revit.FamilyStudio.Services.Settings;
using MaterialDesignThemes.Wpf;
using System.Windows.Controls;


namespace Alreto.Revit.FamilyStudio.Views
{
    /// <summary>
    /// Interaction logic for ProgressbarView.xaml
    /// </summary>
    public partial class ProgressbarView : UserControl
    {
        public ProgressbarView()
        {
            InitializeComponent();
        }
    }
}
