/*
 * Carries the criteria filter, which may be null, as event arguments when object filtering
 * changes.
 */
using System;
using Alreto.Revit.FamilyStudio.Models.Filtration;

namespace Alreto.Revit.FamilyStudio.Services.Filtration;

/// <summary>
/// Событие фильтрации объектов 
/// </summary>
public class FiltrationServiceChanged<TItem, TTypeEnum> : EventArgs
{
    public CriteriaFilter<TItem, TTypeEnum>? CriteriaFilter { get; set; }
}
