/*
 * Holds one configured search folder: its directory, location, mode and stored hashes. Equality
 * and hashing use only Directory and Location, so entries that differ only in mode or hashes still
 * match in list lookups and comparisons.
 */
using System;
using Alreto.Revit.FamilyStudio.Models.Enum;

namespace Alreto.Revit.FamilyStudio.Persistence;

public class DirectoryPath : IEquatable<DirectoryPath>
{
    public DirectoryPath(ItemModeTypeEnum itemModeType)
    {
        ItemModeType = itemModeType;
    }

    public string Directory { get; set; }
    public string Location { get; set; }
    public ItemModeTypeEnum ItemModeType { get; set; }

    public int[] FamilyNamesAndDateHashes { get; set; } = Array.Empty<int>();

    public bool Equals(DirectoryPath other)
    {
        return other != null && Directory == other.Directory && Location == other.Location;
    }

    public override int GetHashCode()
    {
        return (Directory + Location).GetHashCode();
    }
}
