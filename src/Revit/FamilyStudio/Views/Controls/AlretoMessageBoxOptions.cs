namespace Alreto.Revit.FamilyStudio.Views.Controls;

/// <summary>
/// Represents the possible options which should be available for customization in the Alreto message box view.
/// </summary>
public enum AlretoMessageBoxOptions
{
    /// <summary>
    /// Primary, Secondary and Close act as single buttons. The others are button sets or results.
    /// </summary>
    Primary,

    Secondary,

    Close,

    OkCancel,

    Ok,

    Cancel,

    YesNoCancel,

    YesNo,

    Yes, 

    No,

    Empty
}
