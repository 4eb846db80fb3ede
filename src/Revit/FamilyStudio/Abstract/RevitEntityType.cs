namespace Alreto.Revit.FamilyStudio.Abstract;

/// <summary>
///     Defines the kind of a revit entity
/// </summary>
public enum RevitEntityType
{
    /// <summary>
    /// Undefined is the default; Loaded and Virtual separate items in the document from items only
    /// known from files.
    /// </summary>
    Undefined,

    Loaded,

    Virtual,

    /// <summary>
    /// A view from another project file, not in the open document.
    /// </summary>
    Unloaded
}
