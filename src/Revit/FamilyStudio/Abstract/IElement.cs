namespace Alreto.Revit.FamilyStudio.Abstract;

/// <summary>
///     Defines the representation of an entity
/// </summary>
public interface IElement
{
    /// <summary>
    ///     The name of the element
    /// </summary>
    string Name { get; }

    /// <summary>
    ///     The full path of the element
    /// </summary>
    string Path { get; }

    /// <summary>
    ///     The directory path of the element
    /// </summary>
    string DirectoryPath { get; }

    /// <summary>
    ///     The id of the element
    /// </summary>
    long Id { get; }

    /// <summary>
    ///     The revit entity type
    /// </summary>
    RevitEntityType Type { get; }

    /// <summary>
    ///     A method to refresh the element
    /// </summary>
    void Refresh();
}
