namespace Alreto.Revit.FamilyStudio.Abstract;

/// <summary>
/// Defines how the value of a parameter is stored
/// </summary>
public enum ParameterValueType
{
    /// <summary>
    /// ElementID is the first member and the default for a new value.
    /// </summary>
    ElementID,

    Integer,

    Double,

    String,

    None
}
