using Alreto.Revit.FamilyStudio.Helpers;
using Alreto.Revit.FamilyStudio.Models.DetailElements;
using Alreto.Revit.FamilyStudio.Models.DetailElements.Contractors;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace Alreto.Revit.FamilyStudio.Models.Documents
{
    /// <summary>
    /// Cache record for one project file: its views, its save time, and whether the cached copy is
    /// still current.
    /// </summary>
    public class DocumentContainer : IComparable<DocumentContainer>, IHash
    {
        /// <summary>
        /// Document title
        /// </summary>
        [JsonProperty]
        public string TitleName { get; set; }

        /// <summary>
        /// Cached document <see cref="DocumentInfoNotification"/>
        /// </summary>
        [JsonIgnore]
        public DocumentInfoNotification DocumentInfoNotification { get; private set; }

        /// <summary>
        /// cached document is actual?
        /// </summary>
        [JsonProperty]
        public bool IsActual { get; set; }

        /// <summary>
        /// <see cref="HashGenerator.FromString(string)"/> of title plus path
        /// </summary>
        [JsonProperty]
        public int HashId { get; private set; }

        /// <summary>
        /// Cached document path
        /// </summary>
        [JsonProperty]
        public string Path { get; private set; }

        /// <summary>
        /// Cached model Browse data was saved in *.json
        /// </summary>
        [JsonProperty]
        public string DatabaseLocation { get; set; }

        /// <summary>
        /// Document update date
        /// </summary>
        [JsonProperty]
        public DateTime SavedDateStamp { get; set; }

        /// <summary>
        /// Document last check date
        /// </summary>
        [JsonProperty]
        public DateTime LastCheckDateStamp { get; private set; }

        /// <summary>
        /// List of document <see cref="DetailElementModel"/>
        /// </summary>
        [JsonProperty]
        public List<DetailViewModel> DetailViewModels { get; set; } = new List<DetailViewModel>();

        /// <summary>
        /// Default Constructor
        /// </summary>
        [JsonConstructor]
        public DocumentContainer()
        {
        }

        /// <summary>
        /// Constructor <see cref="DocumentContainer"/>
        /// </summary>
        /// <param name="titleName"><see cref="TitleName"/></param>
        /// <param name="path"><see cref="Path"/></param>
        /// <param name="databaseFullPath"><see cref="DatabaseLocation"/></param>
        public DocumentContainer(string titleName, string path, string databaseFullPath)
        {
            // The file write time is stored in UTC; CompareTo treats the cache as current only
            // when this matches exactly.
            SavedDateStamp = File.GetLastWriteTime(path).ToUniversalTime();
            Path = path;
            DatabaseLocation = databaseFullPath;
            TitleName = titleName;
            LastCheckDateStamp = DateTime.Now.ToUniversalTime();
            // Title plus path, the key that lookups by document title and path compute.
            HashId = HashGenerator.FromString(TitleName + Path);
        }

        /// <summary>
        /// Set <see cref="DocumentInfoNotification"/>
        /// </summary>
        /// <param name="actualSavedDateTime"></param>
        public void SetNotificationWindow(DateTime actualSavedDateTime)
        {
            // Builds the "not actual" message by comparing the given save time with this
            // container's cached time.
            DocumentInfoNotification = new DocumentInfoNotification(actualSavedDateTime, this);
        }

        /// <summary>
        /// <see cref="IComparable.CompareTo(object)"/>
        /// </summary>
        /// <param name="documentContainer">DocumentContainer for comparison</param>
        /// <returns>0-By <see cref="SavedDateStamp"/> equals 1-By <see cref="SavedDateStamp"/> is not</returns>
        public int CompareTo(DocumentContainer documentContainer)
        {
            // This method also updates IsActual as a side effect. It returns only 0 or 1, never a
            // negative value, so it is not a consistent ordering for sorting.
            if (SavedDateStamp.Equals(documentContainer.SavedDateStamp))
            {
                IsActual = true;
                return 0;
            }
            IsActual = false;
            return 1;
        }
    }
}
