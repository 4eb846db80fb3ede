using System;

namespace Alreto.Revit.FamilyStudio.Models.Filtration
{
    /// <summary>
    /// Information about ActiveFilter in CriteriaFilter
    /// </summary>
    public class ActivateFilterEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the new value of IsActive when the filter is switched.
        /// </summary>
        public bool IsActivate { get; set; }
    }
}
