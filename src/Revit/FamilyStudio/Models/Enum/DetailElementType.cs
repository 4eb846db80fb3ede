/*
 * Kinds of detail element, each with a Description holding its display text. DetailItem is the one
 * member described as a family item rather than a view.
 */
using System.ComponentModel;

namespace Alreto.Revit.FamilyStudio.Models.Enum;

public enum DetailElementType
{
    [Description("Drafting")]
    DraftingView,

    [Description("Family: View Item")]
    DetailItem,

    [Description("Section")]
    SectionView,

    [Description("Detail")]
    DetailView,

    [Description("Cost Report")]
    CostReport,

    [Description("Loads Report")]
    LoadsReport,

    [Description("Rendering")]
    Rendering,

    [Description("Legend")]
    Legend,

    [Description("Sheet")]
    SheetView
}
