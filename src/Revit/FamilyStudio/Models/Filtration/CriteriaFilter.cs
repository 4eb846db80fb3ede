/*
 * Holds one filter criterion for a list of items. It keeps a display name taken from the enum
 * value's description and an on/off state whose changes are announced through IsActiveChanged. It
 * also keeps a bindable element count and an optional predicate fixed at construction.
 */
using Alreto.Revit.FamilyStudio.Helpers;
using Alreto.Revit.FamilyStudio.Models.Contractors;
using CommunityToolkit.Mvvm.ComponentModel;
using System;

namespace Alreto.Revit.FamilyStudio.Models.Filtration
{
    /// <summary>
    /// Consists of Name, To be active, ItemFilter, predicate for items in the list. Implements IFilterCriteria
    /// </summary>
    public class CriteriaFilter<TItem, TTypeEnum> : ObservableObject, IFilterCriteria
    {
        private string _name;
        private bool _isActive = true;
        private int _countElements;
        private System.Predicate<TItem> _predicateItemStringFilter;

        public event EventHandler<ActivateFilterEventArgs> IsActiveChanged;

        public bool IsVisibilityFilter { get; set; }

        public TTypeEnum FilterType { get; }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public bool IsActive
        {
            get => _isActive;
            set
            {
                // Assigning the current value raises neither PropertyChanged nor IsActiveChanged,
                // so listeners react only to real toggles.
                if (_isActive == value) return;
                SetProperty(ref _isActive, value);
                // Fires after SetProperty, so handlers already read the new IsActive; IsActivate
                // carries the same value.
                IsActiveChanged?.Invoke(this, new ActivateFilterEventArgs() { IsActivate = value });
            }
        }

        public int CountElements
        {
            get => _countElements;
            set => SetProperty(ref _countElements, value);
        }

        /// <summary>
        /// The private setter means the predicate can only come from the constructor, and it stays
        /// null when none is passed.
        /// </summary>
        public System.Predicate<TItem> PredicateItemStringFilter
        {
            get => _predicateItemStringFilter;
            private set => SetProperty(ref _predicateItemStringFilter, value);
        }

        /// <param name="filterType">Type of filter</param>
        /// <param name="isVisibilityFilter">It is permission for user, that the filer will be visible in the DataSummary.xaml</param>
        /// <param name="predicateItemStringFilter">Filter criteria predicate</param>
        public CriteriaFilter(TTypeEnum filterType, bool isVisibilityFilter = false, Predicate<TItem> predicateItemStringFilter = null)
        {
            PredicateItemStringFilter = predicateItemStringFilter;
            IsVisibilityFilter = isVisibilityFilter;
            FilterType = filterType;
            // Name comes from filterType.GetDescription(), so the shown filter name changes with
            // that description.
            Name = filterType.GetDescription();
        }
    }
}
