/*
 * Holds the current single and multiple family selection. It raises SelectionChanged, carrying the
 * old and new values, whenever either one is set, and its constructor subscribes a handler to that
 * event.
 */
using Alreto.Revit.FamilyStudio.ViewModels;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections;
namespace Alreto.Revit.FamilyStudio.RevitLayer.ViewModelHelpers
{
    /// <summary>
    /// The list properties are untyped IList, so their items are not limited to T. For a
    /// single-item change, both list properties hold the same list.
    /// </summary>
    public class SelectionChangedEventArgs<T> : EventArgs
    {
        public IList OldSelectedList { get; set; }
        public IList NewSelectedList { get; set; }
        public T OldSelectedItem { get; set; }
        public T NewSelectedItem { get; set; }
    }
    public class SelectionService : ObservableObject, ISelectionService<FamilyViewModel>
    {
        FamilyViewModel _selectedViewModel;
        IList _selectedList;
        public FamilyViewModel SelectedViewModel
        {
            get => _selectedViewModel;
            set
            {
                // The event fires before the field changes, and fires even when the value is
                // unchanged. Handlers that read SelectedViewModel here still see the old item. The
                // list does not change, so it fills both list slots.
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs<FamilyViewModel>()
                {
                    OldSelectedList = _selectedList,
                    NewSelectedList = _selectedList,
                    OldSelectedItem = _selectedViewModel,
                    NewSelectedItem = value
                });
                SetProperty(ref _selectedViewModel, value);
            }
        }
        public IList SelectedList
        {
            get => _selectedList;
            set
            {
                // This follows the same order as SelectedViewModel: handlers run before the new
                // list is stored, and the current item is reported as both the old and the new
                // item.
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs<FamilyViewModel>()
                {
                    OldSelectedList = _selectedList,
                    NewSelectedList = value,
                    OldSelectedItem = _selectedViewModel,
                    NewSelectedItem = _selectedViewModel
                });
                SetProperty(ref _selectedList, value);
            }
        }
        public event EventHandler<SelectionChangedEventArgs<FamilyViewModel>> SelectionChanged;

        public SelectionService()
        {
            SelectionChanged += SelectionService_SelectionChanged;
        }

        private void SelectionService_SelectionChanged(object sender, SelectionChangedEventArgs<FamilyViewModel> e)
        {
        }
    }
}
