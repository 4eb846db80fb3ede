using Alreto.Common.RevitAPI;
using Alreto.Revit.FamilyStudio.Abstract;
using Alreto.Revit.FamilyStudio.Helpers;
using Alreto.Revit.FamilyStudio.Models.Base;
using Alreto.Revit.FamilyStudio.Models.DetailElements.Contractors;
using Alreto.Revit.FamilyStudio.Models.Documents;
using Alreto.Revit.FamilyStudio.Models.Enum;
using Alreto.Revit.FamilyStudio.Models.Contractors;
using Alreto.Revit.FamilyStudio.Services.DetailElements;
using Alreto.Revit.FamilyStudio.Services.Filtration.DetailElements;
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Collections.Generic;
using Document = Autodesk.Revit.DB.Document;

namespace Alreto.Revit.FamilyStudio.Models.DetailElements
{
    /// <summary>
    /// A class for storing revit elements of a detail element
    /// </summary>
    [Serializable]
    public class DetailElementModel : ObservableObject, IDetailEntity, IRevitEntity, IHash, IDataGridItem
        ,IBaseElement
    {
        /// <summary>
        /// Observable, JSON-serialised record of a view from a project file: its parameters, tags,
        /// owner file, and loaded state.
        /// </summary>
        [JsonIgnore]
        private int _hashId;

        [JsonProperty]
        public ReadOnlyDictionary<string, string> ViewParameters 
        {
            get => _viewParameters;
            set => SetProperty(ref _viewParameters, value);
        }
        /// <summary>
        /// Starts as an empty read-only map, so it is never null until it is assigned.
        /// </summary>
        [JsonIgnore]
        private ReadOnlyDictionary<string, string> _viewParameters = new ReadOnlyDictionary<string, string>(new Dictionary<string, string>());

        /// <summary>
        /// A variable for computing matches
        /// </summary>
        [JsonProperty]
        public int HashId
        {
            get => _hashId;
            set => SetProperty(ref _hashId, value);
        }

        /// <summary>
        /// Revit native name view

        /// </summary>
        [JsonIgnore]
        private string _name;

        /// <summary>
        /// <see cref="DocumentContainer"/>name
        /// </summary>

        [JsonIgnore]
        private string _documentOwnerName;

        [JsonIgnore]
        private string _documentOwnerPath;

        [JsonIgnore]
        private int _documentOwnerId;

        [JsonIgnore]
        private int _id;

        /// <summary>
        /// Is the detail container or will it be after loading in the project
        /// </summary>

        [JsonIgnore]
        private RevitEntityType _type;
        /// <summary>
        /// Represents the detail preview image as bitmap
        /// </summary>
        [JsonIgnore]
        private Bitmap _previewImage = new Bitmap(100, 100);
        /// <summary>
        /// Native revit detail tags
        /// </summary>

        [JsonIgnore]
        private ObservableCollection<string> _tags = new ObservableCollection<string>();
        /// <summary>
        /// Can the detail to be created?
        /// </summary>

        [JsonIgnore]
        private bool _canCreateElement;

        /// <summary>
        /// The content is loaded into the project?
        /// </summary>

        [JsonIgnore]
        private bool _isContentLoadedToProject;

        /// <summary>
        /// For filter checkbox
        /// </summary>

        [JsonIgnore]
        private bool _isChecked;

        /// <summary>
        /// Now the element is visible in the UI?
        /// </summary>

        [JsonIgnore]
        private bool _thumbnailVisible = true;

        /// <summary>
        /// <see cref="DetailElementType"/>
        /// </summary>

        [JsonIgnore]
        private DetailElementType _detailElementType;

        /// <summary>
        /// <see cref="FilterViewGuideEnum"/>
        /// </summary>

        [JsonIgnore]
        private FilterViewGuideEnum _viewFilter;

        /// <summary>
        /// For edit buttons
        /// </summary>

        [JsonIgnore]
        private bool _isCheckboxEnabled = true;

        /// <summary>
        /// CategoryName and Image coerce null to an empty string in their setters.
        /// </summary>
        [JsonIgnore]
        private string _categoryName = string.Empty;

        [JsonIgnore]
        private string _imageSource = string.Empty;

        /// <summary>
        /// Revit native name view
        /// </summary>

        [JsonProperty]
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        /// <summary>
        /// <see cref="DocumentContainer"/>
        /// </summary>

        [JsonProperty]
        public string DocumentOwnerName
        {
            get => _documentOwnerName;
            set => SetProperty(ref _documentOwnerName, value);
        }

        [JsonProperty]
        public string DocumentOwnerPath
        {
            get => _documentOwnerPath;
            set => SetProperty(ref _documentOwnerPath, value);
        }

        [JsonProperty]
        public int DocumentOwnerId
        {
            get => _documentOwnerId;
            set => SetProperty(ref _documentOwnerId, value);
        }

        [JsonProperty]
        public int Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        /// <summary>
        /// Represents the detail preview image as bitmap
        /// </summary>

        [JsonIgnore]
        public Bitmap PreviewImage
        {
            get => _previewImage;
            set => SetProperty(ref _previewImage, value);
        }

        /// <summary>
        /// Is the detail container or will it be after loading in the project
        /// </summary>

        [JsonProperty]
        public RevitEntityType Type
        {
            get => _type;
            set => SetProperty(ref _type, value);
        }

        /// <summary>
        /// Native revit detail tags
        /// </summary>
        [JsonProperty]
        public ObservableCollection<string> Tags
        {
            get => _tags;
            set => SetProperty(ref _tags, value);
        }

        /// <summary>
        /// Can the detail to be created?
        /// </summary>

        [JsonProperty]
        public bool CanCreateElement
        {
            get => _canCreateElement;
            set => SetProperty(ref _canCreateElement, value);
        }

        /// <summary>
        /// The content is loaded into the project?
        /// </summary>

        [JsonIgnore]
        public bool IsContentLoadedToProject
        {
            get
            {
                try
                {
                    // A non-.rvt owner or a missing path counts as enabled without checking the
                    // active document.
                    if (DocumentOwnerPath == null || !DocumentOwnerPath.Contains(".rvt"))
                    {
                        return IsCheckboxEnabled = true;
                    }
                    // Once true, the result is cached and the active-document check is skipped on
                    // later reads; SetTrueIsContentLoaded sets this value directly.
                    if (_isContentLoadedToProject == false)
                    {
                        var doc = Common.RevitAPI.RevitCentral.Data.UiDoc.Document;
                        // Loaded means the hash of the active document's title plus local path
                        // equals the owner id recorded for this element.
                        _isContentLoadedToProject = HashGenerator.FromString(Common.RevitAPI.RevitCentral.Data.Doc.Title + doc.RetrieveLocalPath()) == DocumentOwnerId;
                    }
                    // Reading this property also updates Type and IsCheckboxEnabled.
                    Type = _isContentLoadedToProject ? RevitEntityType.Loaded : RevitEntityType.Unloaded;
                    return IsCheckboxEnabled = _isContentLoadedToProject;
                }
                catch
                {
                    // Any failure, such as having no active document, is treated as not loaded.
                    return IsCheckboxEnabled = false;
                }
            }
        }

        /// <summary>
        /// For filter checkbox
        /// </summary>

        [JsonIgnore]
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                // An element whose checkbox is disabled always stays unchecked.
                if (!IsCheckboxEnabled)
                {
                    value = false;
                }

                SetProperty(ref _isChecked, value);
            }
        }

        /// <summary>
        /// <see cref="DetailElementType"/>
        /// </summary>

        [JsonProperty]
        public DetailElementType DetailElementType
        {
            get => _detailElementType;
            set => SetProperty(ref _detailElementType, value);
        }

        /// <summary>
        /// Now the element is visible in the UI?
        /// </summary>

        [JsonProperty]
        public bool ThumbnailVisible
        {
            get => _thumbnailVisible;
            set => SetProperty(ref _thumbnailVisible, value);
        }

        /// <summary>
        /// <see cref="FilterViewGuideEnum"/>
        /// </summary>

        [JsonIgnore]
        public FilterViewGuideEnum ViewFilter
        {
            get => _viewFilter;
            set => _viewFilter = value;
        }

        /// <summary>
        /// For edit buttons
        /// </summary>

        [JsonIgnore]
        public bool IsCheckboxEnabled
        {
            get => _isCheckboxEnabled;
            set => SetProperty(ref _isCheckboxEnabled, value);
        }

        [JsonProperty]
        public string CategoryName
        {
            get => _categoryName;
            set => _categoryName = !string.IsNullOrEmpty(value) ? value : string.Empty;
        }

        [JsonProperty]
        public string Image
        {
            get => _imageSource;
            set => _imageSource = !string.IsNullOrEmpty(value) ? value : string.Empty;
        }

        [JsonConstructor]
        public DetailElementModel()
        {
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="DetailElementModel"/> class.
        /// It is convenient to use from the revit side
        /// </summary>
        /// <param name="categoryName">Revit category name</param>
        /// <param name="name">Name of the detail or drafting view</param>
        /// <param name="viewParameters">
        /// key - parameter name of the view
        /// value - parameter value
        /// </param>
        /// <param name="revitId">View IntegerValue</param>
        /// <param name="documentOwner"><see cref="DocumentContainer"/>name</param>
        public DetailElementModel(string categoryName,
                                  string name,
                                  ReadOnlyDictionary<string, string> viewParameters,
                                  long revitId,
                                  DocumentContainer documentOwner,
                                  DetailElementType detailElementType = DetailElementType.DetailItem)
        {
            // DetailElementType is assigned first because SetPathForImage depends on it.
            DetailElementType = detailElementType;
            CategoryName = categoryName;
            // The owner id must be set before IsContentLoadedToProject is read below, because that
            // property compares against it.
            DocumentOwnerId = documentOwner.HashId;
            ViewParameters = viewParameters;
            Name = name.ToCorrectPathName();
            // Read only for its side effects on Type and IsCheckboxEnabled. DocumentOwnerPath is
            // still null at this point, so this read takes the "enabled" branch.
            _ = IsContentLoadedToProject;
            Id = Convert.ToInt32(revitId);
            SetPathForImage(Name);
            DocumentOwnerPath = documentOwner.Path;
            DocumentOwnerName = documentOwner.TitleName;
            // Computed last, so the hash covers every field set above.
            HashId = HashGenerator.FromString(this);
        }

        public void SetTrueIsContentLoaded()
        {
            _isContentLoadedToProject = true;
        }

        public void SetPathForImage(string name)
        {
            Image = GetImagePath(name, DetailElementType, DocumentOwnerId);
        }

        public static string GetImagePath(string name, DetailElementType detailElementType, int documentOwnerId)
        {
            // Dots are turned into dashes in the file name; for example, "A.1" becomes "A-1". The
            // owning project's hash keeps apart the previews of two projects' views of one name.
            name = name.ToCorrectPathName().Replace('.', '-');
            string defaultImageLibraryPath = ImageStorageAccess.GetDefaultImageLibraryPath();
            string thumbnailPath;
            switch (detailElementType)
            {
                case DetailElementType.DraftingView:
                    // Each type maps to a file name prefix: section and detail views share the
                    // Detail View prefix, while detail items and unknown types use the Drafting
                    // View prefix.
                    thumbnailPath = Path.Combine(defaultImageLibraryPath, $"Root {documentOwnerId} - Drafting View - {name}.png");
                    break;
                case DetailElementType.SectionView:
                    thumbnailPath = Path.Combine(defaultImageLibraryPath, $"Root {documentOwnerId} - Detail View - {name}.png");
                    break;
                case DetailElementType.DetailView:
                    thumbnailPath = Path.Combine(defaultImageLibraryPath, $"Root {documentOwnerId} - Detail View - {name}.png");
                    break;
                case DetailElementType.DetailItem:
                    thumbnailPath = Path.Combine(defaultImageLibraryPath, $"Root {documentOwnerId} - Drafting View - {name}.png");
                    break;
                case DetailElementType.Legend:
                    thumbnailPath = Path.Combine(defaultImageLibraryPath, $"Root {documentOwnerId} - Legend - {name}.png");
                    break;
                default:
                    thumbnailPath = Path.Combine(defaultImageLibraryPath, $"Root {documentOwnerId} - Drafting View - {name}.png");
                    break;
            }
            return thumbnailPath;
        }
    }
}
