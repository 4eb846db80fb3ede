namespace Alreto.Revit.FamilyStudio.Models.Enum;

/// <summary>
/// Defines what happened to a <see cref="T:ObservableCollection`1"/>.
/// </summary>
public enum CollectionChangedAction
{
    /// <summary>
    /// Describes what happened to an observable collection.
    /// </summary>
    Added,
    Removed,
    Updated,
    Replaced,
    None,
    /// <summary>
    /// Another name for Added; handlers that test Add must see the Added that notifiers raise.
    /// </summary>
    Add = Added
}
