/*
 * Code-behind for the family items page, plus template selectors that choose XAML templates by
 * view-model type. The page binds straight to a MainViewModel, lets zoom buttons step a slider by
 * a tenth of its range, and restores the grid's saved column order when the grid loads. The
 * selectors decide which template is used for grid items, the detail pane and cards.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.UI;
using Alreto.Revit.FamilyStudio.Models.DetailElements;
using Alreto.Revit.FamilyStudio.Views.Controls;
using GongSolutions.Wpf.DragDrop;
using static System.Windows.Forms.LinkLabel;
using Alreto.Revit.FamilyStudio.ViewModels;
using Alreto.Revit.FamilyStudio.Services;
using Alreto.Revit.FamilyStudio.Services.Settings;
using System.Windows.Interop;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Electrical;
using Alreto.Common.WPFEssentials.Helpers;
using MaterialDesignThemes.Wpf;
using Serilog;
namespace Alreto.Revit.FamilyStudio.Views.Pages
{
    /// <summary>
    /// Interaction logic for FamilyItemsPage.xaml
    /// </summary>
    public partial class FamilyItemsPage : Page
    {
        public FamilyItemsPage(ViewModels.MainViewModel mainViewModel)
        {
            try
            {
                // Unlike the detail page, a failure here is logged and then rethrown, so the
                // caller never receives a partly built page.
                this.InitializeComponent();
                this.DataContext = mainViewModel;
            }
            catch (Exception e)
            {
                Log.Error(e, "Error on FamilyItemsPage");
                throw;            
            }
        }

        private void IncreaseZoom_Click(object sender, RoutedEventArgs e)
        {
            // Same clamped tenth-of-range step as the detail page; a value already at Maximum
            // stays there.
            this.ZoomSlider.Value = Math.Min(this.ZoomSlider.Maximum, this.ZoomSlider.Value + (this.ZoomSlider.Maximum - this.ZoomSlider.Minimum) * 0.1);
        }

        private void DecreaseZoom_Click(object sender, RoutedEventArgs e)
        {
            this.ZoomSlider.Value = Math.Max(this.ZoomSlider.Minimum, this.ZoomSlider.Value - (this.ZoomSlider.Maximum - this.ZoomSlider.Minimum) * 0.1);
        }

        private void FamilyItemGrid_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Uses the ColumnOrder setting, which is separate from the ColumnOrderViews setting
            // used by the detail page.
            FamilyItemGrid.RestoreColumnOrder(ApplicationSettings.Current.ColumnOrder);
        }
    }
}

namespace Alreto.Revit.FamilyStudio.Views.Pages.TemplateSelectors
{
    public class DataGridItemSelector : DataTemplateSelector
    {
        public System.Windows.DataTemplate FamilyTemplate { get; set; }
        public System.Windows.DataTemplate ViewTemplate { get; set; }

        public override System.Windows.DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
        {
            // A DetailViewModel gets FamilyTemplate; every other item falls back to the base
            // selector, which returns null, so WPF applies its default lookup.
            if (item is DetailViewModel)
                return FamilyTemplate;
            return base.SelectTemplate(item, container);
        }
    }

    public class DetailPaneSelector : DataTemplateSelector
    {
        public System.Windows.DataTemplate DefaultTemplate { get; set; }
        public System.Windows.DataTemplate FamilyItemTemplate { get; set; }
        public System.Windows.DataTemplate ViewItemTemplate { get; set; }
        public System.Windows.DataTemplate FamilyBatchLoadingViewTemplate { get; set; }

        public override System.Windows.DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
        {
            // The first matching type wins; any other item, including null, gets DefaultTemplate.
            return item switch
            {
                MainViewModel => FamilyItemTemplate,
                DetailViewModel => ViewItemTemplate,
                FamilyBatchLoadingViewModel => FamilyBatchLoadingViewTemplate,
                _ => DefaultTemplate
            };
        }
    }

    public class CardItemSelector : DataTemplateSelector
    {
        public System.Windows.DataTemplate ComboBoxTemplate { get; set; }
        public System.Windows.DataTemplate TextBoxTemplate { get; set; }

        public override System.Windows.DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
        {

            // A DetailViewModel gets the text-box template; anything else falls back to the base
            // selector's null result.
            if (item is DetailViewModel)
                return this.TextBoxTemplate;
            return base.SelectTemplate(item, container);
        }
    }
}
