/*
 * Message box categories with explicit values 0 to 4, each with a Description matching its name
 * for display.
 */
using System.ComponentModel;

namespace Alreto.Revit.FamilyStudio.Views.Controls;

/// <summary>
/// Represents the message box categories
/// </summary>
public enum MessageBoxType
{
    [Description("Information")]
    Information = 0,
    [Description("Confirmation")]
    Confirmation = 1,
    [Description("Success")]
    Success = 2,
    [Description("Warning")]
    Warning = 3,
    [Description("Error")]
    Error = 4
}
