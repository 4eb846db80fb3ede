/*
 * One shared library entry, a path and its mode, stored as JSON.
 */
using System;
using Alreto.Revit.FamilyStudio.Models.Enum;

namespace Alreto.Revit.FamilyStudio.Persistence
{
    public class SharedDatabaseItemModel
    {
        public string Path { get; set; }
        public ItemModeTypeEnum Type { get; set; }
    }
}
