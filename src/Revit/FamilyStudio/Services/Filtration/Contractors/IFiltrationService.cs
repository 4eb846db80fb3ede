using Alreto.Revit.FamilyStudio.Models.Base;
using Alreto.Revit.FamilyStudio.Models.Contractors;
using Alreto.Revit.FamilyStudio.Models.Filtration;

namespace Alreto.Revit.FamilyStudio.Services.Filtration.Contractors;

/// <summary>
/// Represents base contract for filtration services which should be implemented with appropriate generic and concrete evaluation.
/// </summary>

public interface IFiltrationService : IDisposable
{
    /// <summary>
    /// Filters of the general type; the typed interface hides this with its own array.
    /// </summary>
    IFilterCriteria[] Filters { get; set; }
}

/// <summary>
/// Represents the API for the aggregate filtration services.
/// </summary>
/// <typeparam name="TItem">Represents the items which should be filtered.</typeparam>
/// <typeparam name="TTypeEnum">Represents the enum type which determines the filter modes.</typeparam>
public interface IFiltrationService<TItem, TTypeEnum> : IFiltrationService
    where TItem : IBaseElement
{
    /// <summary>
    /// Raised when the filter criteria of the service change.
    /// </summary>
    event EventHandler<FiltrationServiceChanged<TItem, TTypeEnum>> FilterCriteriaChanged;

    /// <summary>
    /// Gets or sets the Filters of the <see cref="CriteriaFilter{TItem,TTypeEnum}"/>.
    /// </summary>
    new CriteriaFilter<TItem, TTypeEnum>[] Filters { get; set; }

    /// <summary>
    /// Gets or sets the FilteredCollection of the <see cref="TItem"/>.
    /// </summary>
    List<TItem> FilteredCollection { get; set; }

    /// <summary>
    /// Gets or sets the SourceCollection of the <see cref="TItem"/>.
    /// </summary>
    List<TItem> SourceCollection { get; set; }

    /// <summary>
    /// Filters <see cref="TItem"/> objects which satisfy predicate function provided.
    /// </summary>
    /// <param name="predicate">Filter predicate function</param>
    /// <returns>The collection that filtered items cast as enumerable of TItem</returns>
    IEnumerable<TItem> FilterBy(Predicate<TItem> predicate);

    /// <summary>
    /// Filters <see cref="TItem"/> objects which have property names which contain searched for clause
    /// </summary>
    /// <param name="searchClause">String containing searched for clause</param>
    /// <returns>The collection that filtered items cast as enumerable of TItem</returns>
    IEnumerable<TItem> FilterBy(string searchClause);

    /// <summary>
    /// Filters <see cref="TItem"/> objects which satisfy the configured conditions.
    /// Activate is a binner for number of filters which then proceed to filtration.
    /// </summary>
    /// <returns>An IEnumerable which directly represents the state of filtered collection</returns>
    IEnumerable<TItem> Filter();
}
