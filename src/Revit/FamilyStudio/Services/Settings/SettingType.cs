/*
 * Identifiers of the settings, such as the thumbnail, parameter editing and column order options.
 */
namespace Alreto.Revit.FamilyStudio.Services.Settings;

public enum SettingType
{
    IsErrorHandle,

    AutomaticThumbnails,

    EnableParameterEditing,

    MinimizeDisplay,

    HideEmptyParameters,

    IsDetailedView,

    IsInclude2dFamilies,

    ExcludedProjectsForScanViews,

    ColumnOrder,

    ColumnOrderViews,

    IsDuplicateCreationMessage
}
