namespace Alreto.Revit.FamilyStudio.Models.Contractors;

/// <summary>
/// Represents a contract which should be satisfied by the filter objects which are defined by users.
/// IFilterCriteria objects have defined names, and user have the ability to rename any defined specific criteria.
/// Also, they are either active or not which means they are either sensed or not.
/// </summary>
public interface IFilterCriteria
{
    /// <summary>
    /// Gets or sets the Name of the <see cref="IFilterCriteria"/>.
    /// </summary>
    string Name { get; set; }

    /// <summary>
    /// Gets or sets the IsVisibilityFilter of the <see cref="IFilterCriteria"/>.
    /// </summary>
    bool IsVisibilityFilter { get; set; }

    /// <summary>
    /// Gets or sets the IsActive of the <see cref="IFilterCriteria"/>.
    /// </summary>
    bool IsActive { get; set; }

    /// <summary>
    /// Gets or sets the number of elements showed in filtered listbox of each filtration tag.
    /// </summary>
    int CountElements { get; set; }
}
