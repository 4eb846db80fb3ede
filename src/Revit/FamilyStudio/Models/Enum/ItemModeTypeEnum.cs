namespace Alreto.Revit.FamilyStudio.Models.Enum;

/// <summary>
/// Represents a mode in the left hand side menu where users can select the types of Revit families which are currently need for a business user.
/// </summary>
public enum ItemModeTypeEnum
{
    /// <summary>
    /// Family and View select which kind of content the side menu lists.
    /// </summary>
    Family,
    View
}
