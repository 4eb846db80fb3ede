/*
 * Database status of an entry; each member carries a Description text for display.
 */
using System.ComponentModel;

namespace Alreto.Revit.FamilyStudio.Models.Enum;

public enum DatabaseRelevantStatus
{
    [Description("Undefined")]
    Undefined,

    [Description("Up to Date")]
    UpToDate,

    [Description("Out of Date")]
    OutOfDate
}
