namespace Alreto.Revit.FamilyStudio.Models.DetailElements.Contractors;

/// <summary>
/// Represents the contract for data grid item object in the view model DetailViewModel.
/// </summary>
public interface IImage
{
    /// <summary>
    /// Gets or sets the Image of the <see cref="IImage"/>.
    /// </summary>
    string Image { get; set; }
}
