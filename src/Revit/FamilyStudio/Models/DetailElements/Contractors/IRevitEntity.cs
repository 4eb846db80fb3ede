namespace Alreto.Revit.FamilyStudio.Models.DetailElements.Contractors;

/// <summary>
/// Represents the contract for Revit entities objects.
/// </summary>
public interface IRevitEntity : IHash
{
    /// <summary>
    /// Gets the Id of the <see cref="IRevitEntity"/>.
    /// </summary>
    int Id { get; }

    /// <summary>
    /// Gets the DocumentOwnerId of the <see cref="IRevitEntity"/>.
    /// </summary>
    int DocumentOwnerId { get; }
}
