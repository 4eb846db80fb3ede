using System;
using System.Collections.Generic;
using System.Linq;
using Alreto.Revit.FamilyStudio.Models.Enum;

namespace Alreto.Revit.FamilyStudio.Persistence;

/// <summary>
/// Holds the folder entries and shared database entries that are searched. Equals compares two
/// instances ignoring list order, so it can serve as a comparer for whole configurations.
/// </summary>
public class Configuration : IEqualityComparer<Configuration>
{
    public Configuration()
    {
        DirectoryPaths = new List<DirectoryPath>();
        SharedDatabasePaths = new List<SharedDatabaseItemModel>();
    }

    public List<DirectoryPath> DirectoryPaths { get; set; }
    public List<SharedDatabaseItemModel> SharedDatabasePaths { get; set; }

    /// <summary>
    /// If only one list is null, the nullable sum is null and the comparison is false, so the
    /// result counts as not empty.
    /// </summary>
    public bool IsEmpty()
    {
        if (DirectoryPaths == null && SharedDatabasePaths == null)
        {
            return true;
        }

        return DirectoryPaths?.Count + SharedDatabasePaths?.Count == 0;
    }

    /// <summary>
    /// Order-insensitive: the counts must match and every entry of x must be found in y. For
    /// example, [A, B] equals [B, A].
    /// </summary>
    public bool Equals(Configuration x, Configuration y)
    {
        //method for comparing json objects
        return x.DirectoryPaths.Count == y.DirectoryPaths.Count &&
               x.DirectoryPaths.All(p => y.DirectoryPaths.Contains(p)) &&
               x.SharedDatabasePaths.Count == y.SharedDatabasePaths.Count &&
               x.SharedDatabasePaths.All(p => y.SharedDatabasePaths.Contains(p));
    }

    /// <summary>
    /// Summing item hashes keeps the result independent of list order, in line with Equals. The
    /// sum is taken in long, which LINQ's checked Sum cannot overflow, and wraps back to int.
    /// </summary>
    public int GetHashCode(Configuration obj)
    {
        return (int)(obj.DirectoryPaths.Select(p => (long)p.GetHashCode()).Sum() +
                     obj.SharedDatabasePaths.Select(p => (long)p.GetHashCode()).Sum());
    }
}

public class ConfigurationChangedEventArgs
{
    public Configuration NewConfiguration { get; set; }
    public Configuration OldConfiguration { get; set; }
}
