namespace Alreto.Revit.FamilyStudio.Abstract;

/// <summary>
/// Helper for displaying the values that come from the database
/// </summary>
public enum ParameterDisplayAs
{
    /// <summary>
    /// Tells the view how to show the stored value, for example as a checkbox for Bool.
    /// </summary>
    Text,

    Bool,

    Material,

    Undefined,

    Switch
}
