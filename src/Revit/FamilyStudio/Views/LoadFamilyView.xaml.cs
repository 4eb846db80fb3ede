/*
 * Code-behind for a user control whose constructor only builds the content defined in its XAML
 * markup, with no further logic.
 */
using Alreto.Common.RevitAPI;
using Alreto.Revit.FamilyStudio.Services.Settings;
using Microsoft.Extensions.DependencyInjection;
using MaterialDesignColors;
using MaterialDesignThemes.Wpf;
using System.Windows.Controls;


namespace Alreto.Revit.FamilyStudio.Views
{
    /// <summary>
    /// Interaction logic for LoadFamilyView.xaml
    /// </summary>
    public partial class LoadFamilyView : UserControl
    {
        public LoadFamilyView()
        {
            InitializeComponent();
        }
    }
}
