using System.Drawing;

namespace Alreto.Revit.FamilyStudio.Models.Contractors;

using Alreto.Revit.FamilyStudio.ViewModels;

/// <summary>
/// Represents the contract defined for data grid item model objects which should be used in the grid from view models.
/// </summary>
public interface IDataGridItem
{
    /// <summary>
    /// Gets or sets the Image of the <see cref="IDataGridItem"/>.
    /// </summary>
    string Image { get; set; }

    /// <summary>
    /// Gets or sets the PreviewImage of the <see cref="IDataGridItem"/>.
    /// </summary>
    Bitmap PreviewImage { get; set; }

    /// <summary>
    /// Gets or sets the Name of the <see cref="IDataGridItem"/>.
    /// </summary>
    string Name { get; set; }

    /// <summary>
    /// Gets or sets the ThumbnailVisible of the <see cref="IDataGridItem"/>.
    /// </summary>
    bool ThumbnailVisible { get; set; }

    /// <summary>
    /// Gets or sets the IsCheckboxEnabled of the <see cref="IDataGridItem"/>.
    /// </summary>
    bool IsCheckboxEnabled { get; set; }
}
