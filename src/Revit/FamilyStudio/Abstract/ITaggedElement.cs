namespace Alreto.Revit.FamilyStudio.Abstract;

/// <summary>
///     Defines the representation of an element that has user-defined tags
/// </summary>
public interface ITaggedElement : IElement
{
    /// <summary>
    ///     The collection if tags defining the element
    /// </summary>
    List<string> Tags { get; set; }
}
