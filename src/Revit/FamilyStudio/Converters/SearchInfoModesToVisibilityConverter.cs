using Alreto.Revit.FamilyStudio.ViewModels;
using System;
using System.Windows;

namespace Alreto.Revit.FamilyStudio.Converters
{
    /// <summary>
    /// Subclasses pass the mode that should be visible and share this comparison.
    /// </summary>
    internal abstract class SearchInfoModesToVisibilityConverter
    {
        /// <summary>
        /// Conversion of the checkbox state, which determines the display of the element, connected to it
        /// </summary>
        /// <param name="searchModeInquired">
        /// parameter for conversion (<see cref="FilterationInfoModes"/> enumerator entry )
        /// </param>
        /// <param name="visibleSearchMode"></param>
        /// <returns></returns>
        protected Visibility ConvertSearchModeToVisible(
            object searchModeInquired,
            FilterationInfoModes visibleSearchMode)
        {
            // Null throws a NullReferenceException here; any type other than FilterationInfoModes
            // throws.
            if (searchModeInquired.GetType() != typeof(FilterationInfoModes))
                throw new InvalidOperationException("The target must be a visibility mode");

            var searchMode = (FilterationInfoModes)searchModeInquired;

            // Only an exact match is visible; every other mode collapses the element.
            if (searchMode == visibleSearchMode)
                return Visibility.Visible;

            return Visibility.Collapsed;
        }
    }
}
