using System.Collections.Generic;

namespace Alreto.Revit.FamilyStudio.Persistence.AbstractDB;

/// <summary>
/// Thumbnail paths and tags of a family item.
/// </summary>
internal class FamilyProperties
{
    public string ThumbnailPath { get; set; }
    /// <summary>
    /// Property stored in DB
    /// </summary>
    public string CustomThumbnailPath { get; set; }
    /// <summary>
    /// Property stored in DB
    /// </summary>
    public List<string> Tags { get; set; }
}
