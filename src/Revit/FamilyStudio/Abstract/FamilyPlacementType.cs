namespace Alreto.Revit.FamilyStudio.Abstract;

/// <summary>
///     Defines how a family is placed
/// </summary>
public enum FamilyPlacementType
{
    /// <summary>
    /// Other is the first member and the default value.
    /// </summary>
    Other,

    Detail,

    Model,

    Annotation,

    Generic,

    ProfilesAndMark
}
