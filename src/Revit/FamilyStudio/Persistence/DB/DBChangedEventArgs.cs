using System.Collections.Generic;

using Alreto.Revit.FamilyStudio.Abstract;

namespace Alreto.Revit.FamilyStudio.Persistence.DB
{
    /// <summary>
    /// Carries the families modified, removed and added by one change; the constructor starts all
    /// three lists empty, so handlers can iterate them without null checks.
    /// </summary>
    public class DBChangedEventArgs
    {
        public List<IFamily> ModifiedFamilies { get; set; }
        public List<IFamily> RemovedFamilies { get; set; }
        public List<IFamily> AddedFamilies { get; set; }

        public DBChangedEventArgs()
        {
            ModifiedFamilies = new List<IFamily>();
            AddedFamilies = new List<IFamily>();
            RemovedFamilies = new List<IFamily>();
        }
    }
}
