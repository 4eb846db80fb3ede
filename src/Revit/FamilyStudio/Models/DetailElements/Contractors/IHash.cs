namespace Alreto.Revit.FamilyStudio.Models.DetailElements.Contractors;

/// <summary>
/// Represents the contract for models which should have hash id for better comparison.
/// </summary>
public interface IHash
{
    /// <summary>
    /// Gets the HashId of the <see cref="IHash"/>.
    /// </summary>
    int HashId { get; }
}
