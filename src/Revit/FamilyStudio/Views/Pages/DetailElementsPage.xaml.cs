/*
 * Code-behind for a WPF page that lists detail elements and keeps the on-screen selection in step
 * with a DetailElementViewModel. The constructor initializes the view model before building the
 * XAML and exposes it through the page itself as data context. On Loaded, the page sets the hint
 * message and runs the view model's load command. Selection changes from a ListBox or
 * DataGridItems are copied into SelectedDetailItems and SelectedDetailItem, and a checkbox inside
 * a list row drives that row's selection. Zoom buttons step a size slider, and a tooltip popup is
 * opened and closed through queued dispatcher calls.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using Alreto.Common.WPFEssentials.Helpers;
using Alreto.Revit.FamilyStudio.Models.DetailElements;
using Alreto.Revit.FamilyStudio.Services;
using Alreto.Revit.FamilyStudio.Services.Settings;
using Serilog;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using Alreto.Revit.FamilyStudio.ViewModels.DetailElements;
using Alreto.Revit.FamilyStudio.Views.Controls;
using Clipboard = System.Windows.Clipboard;
using ContextMenu = System.Windows.Controls.ContextMenu;
using ListView = System.Windows.Controls.ListView;
using MenuItem = System.Windows.Controls.MenuItem;
using SelectionChangedEventArgs = System.Windows.Controls.SelectionChangedEventArgs;
using UserControl = System.Windows.Controls.UserControl;

#pragma warning disable VSTHRD100

namespace Alreto.Revit.FamilyStudio.Views.Pages
{
    /// <summary>
    /// Interaktionslogik für DetailElementsPage.xaml
    /// </summary>
    public partial class DetailElementsPage:Page
    {
        private DateTime _lastClickTime;
        public DetailElementViewModel ViewModel { get; }

        public DetailElementsPage(DetailElementViewModel detailElementViewModel)
        {
            // An exception from any step is logged and not rethrown, so the steps after the
            // failing one (setting ViewModel, the data context and the Loaded hook) do not run.
            try
            {
                detailElementViewModel.Initialize();
                this.InitializeComponent();
                this.ViewModel = detailElementViewModel;
                // The page itself is the data context, so XAML bindings reach view-model members
                // through the ViewModel property path.
                this.DataContext = this;
                this.Loaded += DetailElementsPage_Loaded;
            }
            catch(Exception e)
            {
                Log.Error(e,"Error on DetailElementViewModel");
            }
        }

        private void DetailElementsPage_Loaded(object sender, RoutedEventArgs e)
        {
            this.ViewModel.SetHintMessage();
            this.ViewModel.WindowLoadedCommand.Execute(null);
        }

        private async void UIElement_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Runs on every visibility flip, both when the element is shown and when it is hidden.
            await this.ViewModel.CanExecuteCheck();
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            // The close is queued on the dispatcher instead of done inline, so it runs after the
            // current click has finished processing.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.TooltipPopup.IsOpen = false;
            }));
        }

        private void ShowTooltip(object sender, MouseEventArgs e)
        {
            this.EnablePopup();
        }

        private void Button_OnClick(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.TooltipPopup.IsOpen = false;
            }));
        }

        private void UIElement_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {        
            this.EnablePopup();           
        }

        private void EnablePopup()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // With StaysOpen false, WPF closes the popup again on the next mouse click outside
                // it.
                this.TooltipPopup.StaysOpen = false;
                this.TooltipPopup.IsOpen = true;
            }));  
        }

        private void IncreaseZoom_Click(object sender, RoutedEventArgs e)
        {
            // The step is a tenth of the slider's range, clamped at Maximum; with a range of 0 to
            // 200 and a value of 190, the step is 20 and the result is 200 rather than 210.
            this.SliderSizeViewElements.Value = Math.Min(this.SliderSizeViewElements.Maximum,
                this.SliderSizeViewElements.Value + (this.SliderSizeViewElements.Maximum - this.SliderSizeViewElements.Minimum) * 0.1);
        }

        private void DecreaseZoom_Click(object sender, RoutedEventArgs e)
        {
            this.SliderSizeViewElements.Value = Math.Max(this.SliderSizeViewElements.Minimum,
                this.SliderSizeViewElements.Value - (this.SliderSizeViewElements.Maximum - this.SliderSizeViewElements.Minimum) * 0.1);
        }

        private void DetailItemGrid_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Reapplies the column order stored in the ColumnOrderViews application setting once
            // the grid exists.
            DetailItemGrid.RestoreColumnOrder(ApplicationSettings.Current.ColumnOrderViews);
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
        }

        private void DetailItemView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only these two controls feed the selection; events from any other sender are
            // ignored.
            if (sender is not (ListBox or DataGridItems)) return;
            foreach (var item in e.RemovedItems)
            {
                // The first item that is not a DetailElementModel ends the whole handler, so later
                // items and the SelectedDetailItem update are skipped.
                if (item is not DetailElementModel detailItem) return;
                // For a ListBox, the row checkbox is bound to IsChecked, so it is kept equal to
                // the selection state.
                if (sender is ListBox)
                    detailItem.IsChecked = false;
                this.ViewModel.SelectedDetailItems.Remove(detailItem);
            }

            foreach (var item in e.AddedItems)
            {
                if (item is not DetailElementModel detailItem)
                    return;
                if (sender is ListBox)
                    detailItem.IsChecked = true;
                if (this.ViewModel.IsMultiSelectionEnabled)
                {
                    this.ViewModel.SelectedDetailItems.Add(detailItem);
                }
                else
                {
                    // In single-selection mode the collection is replaced, not cleared, so if
                    // several items arrive at once only the last one stays selected.
                    this.ViewModel.SelectedDetailItems = new ObservableCollection<DetailElementModel>
                    {
                        detailItem
                    };
                }
            }

            // The single selection follows the first entry and becomes null once the collection is
            // empty.
            this.ViewModel.SelectedDetailItem = this.ViewModel.SelectedDetailItems.Cast<DetailElementModel>().FirstOrDefault();
        }

        private void UIElement_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var checkBox = sender as CheckBox;
            if (checkBox == null) return;
            var listBoxItem = XDependencyObject.FindParentOfType<ListBoxItem>(checkBox);
            if (listBoxItem == null) return;
            // The new state is the inverse of the row's current selection; for example, an
            // unselected row gets its checkbox set to true and then becomes selected, which raises
            // SelectionChanged above.
            listBoxItem.IsSelected = (listBoxItem.IsSelected = (checkBox.IsChecked = !listBoxItem.IsSelected).GetValueOrDefault());
            // Marking the event handled keeps the checkbox from toggling itself a second time on
            // top of the state set here.
            e.Handled = true;
        }
    }
}
