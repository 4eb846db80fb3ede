namespace Alreto.Revit.FamilyStudio.Models
{
    /// <summary>
    /// Describes one family found by a scan, with flags for whether it changed, already exists, and
    /// should be included.
    /// </summary>
    public class ScannedFamily
    {
        /// <summary>
        /// Name of the family
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// The version of the family.
        /// </summary>
        public string Version { get; set; }
        /// <summary>
        /// The path to the folder where the family is located
        /// </summary>
        public string RootPath { get; set; }
        public string FamilyPath { get; set; }
        public bool Modified { get; set; } = false;
        public bool AlreadyExists { get; set; } = false;
        public bool ToBeIncluded { get; set; }

        /// <summary>
        /// Path to existing backup family file
        /// </summary>
        public string BackupPath { get; set; }

        public ScannedFamily()
        {
            // Empty string rather than null marks that no backup exists.
            BackupPath = string.Empty;
        }
    }
}
