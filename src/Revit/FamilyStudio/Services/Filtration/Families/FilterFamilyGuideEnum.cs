/*
 * Flags for family filter kinds, each a distinct power of two so they can be combined; for
 * example, TagsFilter | TypeNameFilter is 4 + 16 = 20. The last three are visibility filters, and
 * no member is zero.
 */
using System.ComponentModel;

namespace Alreto.Revit.FamilyStudio.Services.Filtration.Families;

[Flags]
public enum FilterFamilyGuideEnum
{
    [Description("Family Name")]
    FamilyNameFilter = 1,

    [Description("Category Name")]
    CategoryNameFilter = 2,

    [Description("Tags")]
    TagsFilter = 4,

    [Description("Parameter Name")]
    ParameterNameFilter = 8,

    [Description("Type Name")]
    TypeNameFilter = 16,

    [Description("Parameter Value")]
    ParameterValueFilter = 32,

    [Description("Duplicates")]
    DuplicatesVisibilityFilter = 64,

    [Description("Loaded Families")]
    LoadedVisibilityFilter = 128,

    [Description("Non Loaded Families")]
    NonLoadedVisibilityFilter = 256
}
