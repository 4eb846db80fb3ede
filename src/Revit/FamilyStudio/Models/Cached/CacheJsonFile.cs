using System;
using System.Collections.Generic;
using System.Linq;
using Alreto.Revit.FamilyStudio.Models.DetailElements;
using Alreto.Revit.FamilyStudio.Models.Documents;
using Alreto.Revit.FamilyStudio.Helpers;

namespace Alreto.Revit.FamilyStudio.Models.Cached
{
    /// <summary>
    /// This class represents the structure for each file *.json where parameters data is stored.
    /// </summary>
    [Serializable]
    public class CacheJsonFile
    {
        /// <summary>
        /// Maps each container's hash to the container.
        /// </summary>
        public Dictionary<int, DocumentContainer> HashAndDocumentContainers { get; set; } =
            new Dictionary<int, DocumentContainer>();

        /// <summary>
        /// Time and date saved data;
        /// </summary>
        public DateTime LastModifiedStamp { get; set; }

        /// <summary>
        /// cached data version from the settings <see cref="SettingsXmlFile"/>
        /// </summary>
        public int DatabaseVersion { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public CacheJsonFile()
        {
        }

        /// <summary>
        /// Adds a container with a revit document to the cache object
        /// </summary>
        /// <param name="documentContainer"> Service container</param>
        /// <param name="carrySavedTags">false when the container's views were edited and carry their own tags</param>
        public void AddDocumentContainer(DocumentContainer documentContainer, bool carrySavedTags = true)
        {
            // The key is recomputed from the container's current state rather than read from its
            // stored HashId.
            int code = HashGenerator.FromString(documentContainer.TitleName + documentContainer.Path);
            if (HashAndDocumentContainers.ContainsKey(code))
            {
                var cachedDocumentContainer = HashAndDocumentContainers[code];
                // Only views that have tags are kept. ToDictionary throws if two of those views
                // share a name.
                var viewNameAndDetailViewModels = cachedDocumentContainer.DetailViewModels
                                        .Where(x => x.Tags.Count != 0)
                                        .ToDictionary(x => x.Name, y => y);
                // A rescan's views come from Revit without tags, so the saved tags are carried over
                // by view name. Edited views keep their own, even none.
                documentContainer.DetailViewModels.ForEach(x => 
                {
                    if (carrySavedTags && x.Tags.Count == 0 && viewNameAndDetailViewModels.TryGetValue(x.Name, out var detailViewModel))
                    {
                        x.Tags = detailViewModel.Tags;
                    }
                });
                // The incoming container replaces the old one; nothing else from the old entry is
                // kept.
                HashAndDocumentContainers[code] = documentContainer;
            }
            else
            {
                HashAndDocumentContainers.Add(code, documentContainer);
            }
        }
    }
}
