/*
 * Flags for view filter kinds. The members are powers of two so they can be combined, and None (0)
 * means no filter.
 */
using System.ComponentModel;

namespace Alreto.Revit.FamilyStudio.Services.Filtration.DetailElements;

[Flags]
public enum FilterViewGuideEnum
{
    None,

    [Description("View Title Name")]
    TitleNameFilter = 1,

    [Description("Tags")]
    TagNameFilter = 2,
    [Description("Project Name")]
    ProjectNameFilter = 4,

    [Description("View Parameter Value")]
    ViewParameterValuesFilter = 8
}
