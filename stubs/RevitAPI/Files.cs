// Stand-in for the Autodesk Revit API (see Core.cs): family (.rfa) and project (.rvt) files in the
// stand-in's own format, loading families, editing them, saving, closing, and image export.
//
// File format: an OLE compound file (OpenMcdf) with three streams at its root:
//   "BasicFileInfo"   UTF-8 text: the version number of the application that saved it ("2024").
//   "Elements"        UTF-8 JSON (FileData below): title, family or project, the family's category,
//                     parameters and types, and every element with its parameters and extensible storage.
//   "RevitPreview4.0" the PNG bytes of a small preview (128x128, the title drawn on it).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.ExtensibleStorage;
using Newtonsoft.Json;
using OpenMcdf;
using CfbVersion = OpenMcdf.Version;
using RevitArgumentException = Autodesk.Revit.Exceptions.ArgumentException;
using RevitInvalidOperationException = Autodesk.Revit.Exceptions.InvalidOperationException;

namespace Autodesk.Revit.DB
{
    public partial class Document
    {
        public bool LoadFamily(string filename) => LoadFamily(filename, null, out _);
        public bool LoadFamily(string filename, out Family family) => LoadFamily(filename, null, out family);

        /// <summary>
        /// Adds the family of an .rfa file (named after the file) with its types. If a family of that name is already here,
        /// <paramref name="familyLoadOptions"/>.OnFamilyFound decides (none: not reloaded); a reload adds missing types and
        /// parameters and overwrites values only when asked. Returns false (family = the existing one) when not reloaded.
        /// Runs in the open transaction, or in one of its own.
        /// </summary>
        public bool LoadFamily(string filename, IFamilyLoadOptions familyLoadOptions, out Family family) =>
            Load(filename, null, familyLoadOptions, out family, out _);

        public bool LoadFamilySymbol(string filename, string name) => LoadFamilySymbol(filename, name, null, out _);
        public bool LoadFamilySymbol(string filename, string name, out FamilySymbol symbol) => LoadFamilySymbol(filename, name, null, out symbol);

        /// <summary>Loads one type of an .rfa file; returns false if the file has no such type, or the type is already here and is not reloaded.</summary>
        public bool LoadFamilySymbol(string filename, string name, IFamilyLoadOptions familyLoadOptions, out FamilySymbol symbol) =>
            Load(filename, name, familyLoadOptions, out _, out symbol);

        private bool Load(string path, string onlyType, IFamilyLoadOptions options, out Family family, out FamilySymbol symbol)
        {
            family = null;
            symbol = null;
            if (_closed) throw new Autodesk.Revit.Exceptions.InvalidObjectException("The document is closed.");
            if (IsReadOnly) throw new RevitInvalidOperationException("The document is read-only.");
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return false;
            var data = RevitFile.Read(path);
            if (!data.IsFamilyDocument || data.Family == null) throw new RevitArgumentException("The file is not a family file: " + path);
            _app.CheckVersion(data.Version, path);

            var familyName = Path.GetFileNameWithoutExtension(path);
            string TypeName(FamilyTypeData t) => string.IsNullOrWhiteSpace(t.Name) ? familyName : t.Name;
            var types = data.Family.Types.Count > 0 ? data.Family.Types : new List<FamilyTypeData> { new FamilyTypeData { Name = familyName } };
            if (onlyType != null && (types = types.Where(t => TypeName(t) == onlyType).ToList()).Count == 0) return false;

            var existing = _elements.Values.OfType<Family>().FirstOrDefault(f => f._name == familyName);
            var overwrite = true;
            if (existing != null)
            {
                var symbols = existing.GetFamilySymbolIds().Select(GetElement).OfType<FamilySymbol>().ToList();
                if (onlyType == null || symbols.Any(s => s._name == onlyType))
                {
                    var inUse = _elements.Values.Any(e => !(e is ElementType) && symbols.Any(s => s._id == e._typeId));
                    if (options == null || !options.OnFamilyFound(inUse, out overwrite))
                    {
                        family = existing;
                        symbol = symbols.FirstOrDefault(s => s._name == onlyType);
                        return false;
                    }
                }
                else overwrite = false;
            }

            var f = existing;
            FamilySymbol last = null;
            RunModification("Load Family", () =>
            {
                if (f == null) f = AddNew(new Family { _name = familyName, _familyCategory = CategoryFromFile(data.Family.CategoryId, data.Family.CategoryName) });
                else MarkModified(f);
                foreach (var t in types) last = LoadType(f, TypeName(t), t, data.Family.Parameters, overwrite);
                return 0;
            });
            family = f;
            symbol = last;
            return true;
        }

        private FamilySymbol LoadType(Family family, string typeName, FamilyTypeData type, List<ParameterData> parameters, bool overwrite)
        {
            var symbol = _elements.Values.OfType<FamilySymbol>().FirstOrDefault(s => s._familyId == family._id && s._name == typeName);
            var isNew = symbol == null;
            if (isNew) symbol = AddNew(new FamilySymbol { _name = typeName, _familyId = family._id, _category = family._familyCategory });
            foreach (var pd in parameters.Where(p => !p.IsInstance))
            {
                type.Values.TryGetValue(pd.Name, out var text);
                var value = RevitFile.ParseValue(pd.Storage, text);
                if (value is ElementId) value = ElementId.InvalidElementId;
                var p = symbol._params.FirstOrDefault(x => x._def.Name == pd.Name);
                if (p == null)
                    symbol._params.Add(new Parameter(symbol, new InternalDefinition(pd.Name, RevitFile.Spec(pd.DataType, pd.Storage), BuiltInParameter.INVALID),
                        pd.Storage, value, pd.IsReadOnly, new ElementId(pd.Id)));
                else if (overwrite || isNew) p._value = value;
            }
            if (!isNew) MarkModified(symbol);
            return symbol;
        }

        /// <summary>Opens a family document built from a loaded family (one type a symbol); its PathName is empty. Not allowed in a transaction.</summary>
        public Document EditFamily(Family loadedFamily)
        {
            if (loadedFamily == null || loadedFamily._doc != this || !loadedFamily.IsValidObject) throw new RevitArgumentException("The family is not in this document.");
            if (IsModifiable) throw new RevitInvalidOperationException("EditFamily cannot be called while a transaction is open.");
            if (!loadedFamily.IsEditable) throw new RevitArgumentException("The family is not editable.");
            var open = _app._documents.FirstOrDefault(d => d._editedFrom == loadedFamily);
            if (open != null) return open;

            var doc = _app.AddDocument(new Document(_app, true, loadedFamily.Name + ".rfa") { _editedFrom = loadedFamily, _units = _units });
            doc._ownerFamily = doc.AddNew(new Family { _name = loadedFamily.Name, _familyCategory = loadedFamily._familyCategory });
            var manager = doc._familyManager;
            var symbols = loadedFamily.GetFamilySymbolIds().Select(GetElement).OfType<FamilySymbol>().ToList();
            foreach (var p in symbols.SelectMany(s => s._params).Where(p => manager.get_Parameter(p._def.Name) == null))
                manager._parameters.Add(new FamilyParameter(new InternalDefinition(p._def.Name, p._def._spec, BuiltInParameter.INVALID), p._storage, false, p._id));
            foreach (var s in symbols)
            {
                var t = manager.NewType(s._name);
                foreach (var p in s._params)
                    t._values[manager.get_Parameter(p._def.Name)] = p._value is ElementId ? ElementId.InvalidElementId : p._value;
            }
            doc._modifiedSinceSave = false;
            return doc;
        }

        public void Save()
        {
            CheckCanSave();
            if (_pathName.Length == 0) throw new RevitInvalidOperationException("The document has never been saved; use SaveAs.");
            RevitFile.Write(this, _pathName);
            _modifiedSinceSave = false;
        }

        public void SaveAs(string filepath) => SaveAs(filepath, new SaveAsOptions());

        /// <summary>Writes the file, then the document takes its path and title (a family's title keeps ".rfa", a project's has none).</summary>
        public void SaveAs(string filepath, SaveAsOptions options)
        {
            CheckCanSave();
            if (string.IsNullOrEmpty(filepath)) throw new RevitArgumentException("The path is empty.");
            var full = Path.GetFullPath(filepath);
            if (File.Exists(full) && !(options?.OverwriteExistingFile ?? false)) throw new RevitInvalidOperationException("The file already exists: " + full);
            if (_app._documents.Any(d => d != this && string.Equals(d._pathName, full, StringComparison.OrdinalIgnoreCase)))
                throw new RevitInvalidOperationException("Another open document uses this path.");
            _app.OnDocumentSavingAs(new DocumentSavingAsEventArgs(this, full));
            if (_isFamily)
            {
                _title = Path.GetFileName(full);
                if (_ownerFamily != null) _ownerFamily._name = Path.GetFileNameWithoutExtension(full);
            }
            else _title = Path.GetFileNameWithoutExtension(full);
            // options.Compact and options.MaximumBackups play no part in this write. Revit
            // compacts the file when asked and keeps up to that many backup copies.
            RevitFile.Write(this, full);
            _pathName = full;
            _modifiedSinceSave = false;
            _app.OnDocumentSavedAs(new DocumentSavedAsEventArgs(this, full));
        }

        public bool Close() => Close(true);

        /// <summary>Raises DocumentClosing (the document is still listed), then removes the document. The active document cannot be closed this way.</summary>
        public bool Close(bool saveModified)
        {
            if (_closed) throw new Autodesk.Revit.Exceptions.InvalidObjectException("The document is already closed.");
            if (_transaction != null) throw new RevitInvalidOperationException("The document has an open transaction.");
            if (_app.ActiveDocument == this) throw new RevitInvalidOperationException("The active document cannot be closed by the API.");
            if (saveModified && _modifiedSinceSave && _pathName.Length > 0) Save();
            CloseInternal();
            return true;
        }

        internal void CloseInternal()
        {
            var args = new DocumentClosingEventArgs(this);
            DocumentClosing?.Invoke(this, args);
            _app.OnDocumentClosing(args);
            _closed = true;
            _activeView = null;
            _app._documents.Remove(this);
        }

        /// <summary>
        /// Writes one image a view. SetOfViews: "&lt;FilePath&gt; - &lt;view type&gt; - &lt;view name&gt;.&lt;ext&gt;" (e.g. "…/Root - Drafting View - A-1.png";
        /// dots and characters not allowed in file names become '-'; sheets: "Sheet - &lt;number&gt; - &lt;name&gt;"). Otherwise the active view
        /// goes to FilePath. The extension follows HLRandWFViewsFileType (PNG: .png, JPEG*: .jpg, BMP: .bmp, TIFF: .tif, TARGA: .tga).
        /// </summary>
        public void ExportImage(ImageExportOptions options)
        {
            if (_closed) throw new Autodesk.Revit.Exceptions.InvalidObjectException("The document is closed.");
            if (string.IsNullOrEmpty(options?.FilePath)) throw new RevitArgumentException("FilePath is not set.");
            var folder = Path.GetDirectoryName(Path.GetFullPath(options.FilePath));
            if (!Directory.Exists(folder)) throw new RevitArgumentException("The folder does not exist: " + folder);
            var setOfViews = options.ExportRange == ExportRange.SetOfViews;
            var ids = setOfViews ? options.GetViewsAndSheets() : new List<ElementId> { _activeView?.Id ?? throw new RevitInvalidOperationException("There is no active view.") };
            if (ids.Count == 0) throw new RevitArgumentException("No views to export.");
            var views = ids.Select(id => GetElement(id) as View ?? throw new RevitArgumentException($"Element {id} is not a view.")).ToList();
            var ext = RevitFile.Extension(options.HLRandWFViewsFileType);
            foreach (var view in views)
            {
                string file;
                if (setOfViews)
                {
                    var name = view is ViewSheet sheet ? $"{sheet._sheetNumber} - {sheet.Name}" : view.Name;
                    var clean = new string(name.Select(c => c == '.' || Path.GetInvalidFileNameChars().Contains(c) ? '-' : c).ToArray());
                    file = $"{options.FilePath} - {View.Label(view._viewType)} - {clean}{ext}";
                }
                else file = Path.HasExtension(options.FilePath) ? options.FilePath : options.FilePath + ext;
                // Unlike Revit, which renders the view, every image here is the placeholder from
                // DrawImage with the view title on it. ImageResolution, ZoomType, Zoom and
                // ShadowViewsFileType are never read, so only PixelSize, FitDirection and
                // HLRandWFViewsFileType affect the output.
                var width = Math.Max(16, options.PixelSize);
                var height = options.FitDirection == FitDirectionType.Horizontal ? Math.Max(12, width * 3 / 4) : width;
                if (options.FitDirection == FitDirectionType.Vertical) width = Math.Max(12, height * 3 / 4);
                File.WriteAllBytes(file, RevitFile.DrawImage(width, height, view.Title, RevitFile.Format(options.HLRandWFViewsFileType)));
            }
        }

        private void CheckCanSave()
        {
            if (_closed) throw new Autodesk.Revit.Exceptions.InvalidObjectException("The document is closed.");
            if (IsModifiable) throw new RevitInvalidOperationException("A document cannot be saved while a transaction is open.");
        }
    }

    public class SaveAsOptions
    {
        public bool OverwriteExistingFile { get; set; }
        public bool Compact { get; set; }
        public int MaximumBackups { get; set; } = 3;
    }

    public class OpenOptions
    {
        public bool AllowOpeningLocalByWrongUser { get; set; }
        public bool Audit { get; set; }
        public DetachFromCentralOption DetachFromCentralOption { get; set; }
        public bool IgnoreExtensibleStorageSchemaConflict { get; set; }
    }

    /// <summary>A path to a model. The stand-in only knows local files (CloudPath and ServerPath are false).</summary>
    public class ModelPath
    {
        internal readonly string _path;
        internal ModelPath(string path) { _path = path ?? ""; }
        public bool CloudPath => false;
        public bool ServerPath => false;
        public bool Empty => _path.Length == 0;
        public override string ToString() => _path;
    }

    public class FilePath : ModelPath
    {
        public FilePath(string path) : base(path) { }
    }

    public static class ModelPathUtils
    {
        public static ModelPath ConvertUserVisiblePathToModelPath(string strPath) => new FilePath(strPath);
        public static string ConvertModelPathToUserVisiblePath(ModelPath path) => path?._path ?? "";
    }

    /// <summary>Reads the "BasicFileInfo" stream of a stand-in file without opening it.</summary>
    public class BasicFileInfo
    {
        private BasicFileInfo(string format) { Format = format; }
        public string Format { get; }
        /// <summary>
        /// These four members are fixed values whatever the file holds: false for the flags and an
        /// empty CentralPath. Revit's BasicFileInfo reports the file's real worksharing state and
        /// central path.
        /// </summary>
        public bool IsWorkshared => false;
        public bool IsCentral => false;
        public bool IsLocal => false;
        public string CentralPath => "";

        /// <summary>Throws the Revit ArgumentException for a missing file and InvalidOperationException for a file that is not a stand-in Revit file.</summary>
        public static BasicFileInfo Extract(string file)
        {
            if (string.IsNullOrEmpty(file) || !File.Exists(file)) throw new RevitArgumentException("The file does not exist: " + file);
            return new BasicFileInfo(Encoding.UTF8.GetString(RevitFile.ReadStream(file, RevitFile.BasicFileInfoStream)).Trim());
        }
    }

    public class ImageExportOptions
    {
        private List<ElementId> _views = new List<ElementId>();
        public string FilePath { get; set; } = "";
        public ExportRange ExportRange { get; set; } = ExportRange.CurrentView;
        public FitDirectionType FitDirection { get; set; } = FitDirectionType.Horizontal;
        public ImageFileType HLRandWFViewsFileType { get; set; } = ImageFileType.PNG;
        public ImageFileType ShadowViewsFileType { get; set; } = ImageFileType.PNG;
        public ImageResolution ImageResolution { get; set; } = ImageResolution.DPI_72;
        public int PixelSize { get; set; } = 512;
        public ZoomFitType ZoomType { get; set; } = ZoomFitType.FitToPage;
        public int Zoom { get; set; } = 50;
        public void SetViewsAndSheets(IList<ElementId> viewsAndSheets) => _views = viewsAndSheets.ToList();
        public IList<ElementId> GetViewsAndSheets() => _views.ToList();
    }

    // ---------------------------------------------------------------- the file format

    internal class FileData
    {
        public int FormatVersion = 1;
        public string Version;
        public string Title;
        public bool IsFamilyDocument;
        public string DisplayUnits;
        public int NextId;
        public FamilyData Family;
        public List<ElementData> Elements = new List<ElementData>();
        public List<SchemaData> Schemas = new List<SchemaData>();
    }

    internal class FamilyData
    {
        public int OwnerFamilyId = -1;
        public int CategoryId;
        public string CategoryName;
        public List<ParameterData> Parameters = new List<ParameterData>();
        public List<FamilyTypeData> Types = new List<FamilyTypeData>();
    }

    internal class FamilyTypeData
    {
        public string Name;
        public Dictionary<string, string> Values = new Dictionary<string, string>();
    }

    internal class ParameterData
    {
        public int Id;
        public string Name;
        public int BuiltIn = -1;
        public StorageType Storage;
        public string DataType;
        public bool IsReadOnly;
        public bool IsInstance;
        public string Value;
    }

    internal class ElementData
    {
        public int Id;
        public string Kind;
        public string Name;
        public string UniqueId;
        public int CategoryId = -1;
        public string CategoryName;
        public int TypeId = -1;
        public int OwnerViewId = -1;
        public string Point;
        public List<ParameterData> Parameters = new List<ParameterData>();
        public Dictionary<string, string> Props = new Dictionary<string, string>();
        public List<EntityData> Entities = new List<EntityData>();
    }

    internal static class RevitFile
    {
        internal const string BasicFileInfoStream = "BasicFileInfo";
        internal const string ElementsStream = "Elements";
        internal const string PreviewStream = "RevitPreview4.0";

        internal static void Write(Document doc, string path)
        {
            var json = JsonConvert.SerializeObject(ToData(doc), Formatting.Indented);
            var preview = DrawImage(128, 128, doc.Title, ImageFormat.Png);
            if (File.Exists(path)) File.Delete(path);
            using (var root = RootStorage.Create(path, CfbVersion.V3, StorageModeFlags.None))
            {
                WriteStream(root, BasicFileInfoStream, Encoding.UTF8.GetBytes(doc._app.VersionNumber));
                WriteStream(root, ElementsStream, Encoding.UTF8.GetBytes(json));
                WriteStream(root, PreviewStream, preview);
                root.Flush(false);
            }
        }

        private static void WriteStream(RootStorage root, string name, byte[] bytes)
        {
            using (var s = root.CreateStream(name)) s.Write(bytes, 0, bytes.Length);
        }

        internal static byte[] ReadStream(string path, string name)
        {
            try
            {
                using (var root = RootStorage.OpenRead(path, StorageModeFlags.None))
                using (var s = root.OpenStream(name))
                using (var ms = new MemoryStream())
                {
                    s.CopyTo(ms);
                    return ms.ToArray();
                }
            }
            catch (Exception e) when (!(e is Autodesk.Revit.Exceptions.ApplicationException))
            {
                throw new RevitInvalidOperationException($"Not a readable Revit file ({e.Message}): {path}");
            }
        }

        internal static FileData Read(string path)
        {
            var data = JsonConvert.DeserializeObject<FileData>(Encoding.UTF8.GetString(ReadStream(path, ElementsStream)));
            data.Version = Encoding.UTF8.GetString(ReadStream(path, BasicFileInfoStream)).Trim();
            return data;
        }

        internal static FileData ToData(Document doc)
        {
            var data = new FileData
            {
                Version = doc._app.VersionNumber, Title = doc.Title, IsFamilyDocument = doc._isFamily, DisplayUnits = doc._units.ToString(), NextId = doc._nextId,
            };
            if (doc._isFamily)
            {
                var fm = doc._familyManager;
                data.Family = new FamilyData
                {
                    OwnerFamilyId = doc._ownerFamily?._id.IntegerValue ?? -1,
                    CategoryId = doc._ownerFamily?._familyCategory?.Id.IntegerValue ?? -1,
                    CategoryName = doc._ownerFamily?._familyCategory?.Name,
                    Parameters = fm._parameters.Select(p => new ParameterData
                    {
                        Id = p.Id.IntegerValue, Name = p.Definition.Name, Storage = p.StorageType, DataType = p.Definition._spec?.TypeId, IsInstance = p.IsInstance,
                    }).ToList(),
                    Types = fm._types.Select(t => new FamilyTypeData { Name = t.Name, Values = t._values.ToDictionary(v => v.Key.Definition.Name, v => ValueToText(v.Value)) }).ToList(),
                };
            }
            var schemas = new HashSet<Guid>();
            foreach (var e in doc.AllElements())
            {
                var ed = new ElementData
                {
                    Id = e._id.IntegerValue, Kind = e.GetType().Name, Name = e._name, UniqueId = e._uniqueId,
                    CategoryId = e._category?.Id.IntegerValue ?? -1, CategoryName = e._category?.Name,
                    TypeId = e._typeId.IntegerValue, OwnerViewId = e._ownerViewId.IntegerValue, Point = Document.PointToText(e._point),
                    Parameters = e._params.Select(p => new ParameterData
                    {
                        Id = p._id.IntegerValue, Name = p._def.Name, BuiltIn = (int)p._builtIn, Storage = p._storage, DataType = p._def._spec?.TypeId,
                        IsReadOnly = p._readOnly, Value = ValueToText(p._value),
                    }).ToList(),
                    Entities = e._entities.Values.Select(Entity.ToData).ToList(),
                };
                e.WriteProps(ed.Props);
                foreach (var g in e._entities.Keys) schemas.Add(g);
                data.Elements.Add(ed);
            }
            data.Schemas = schemas.Select(g => Schema.Lookup(g)).Where(s => s != null).Select(s => s.ToData()).ToList();
            return data;
        }

        internal static Document ToDocument(Application app, FileData data, string path)
        {
            var doc = new Document(app, data.IsFamilyDocument, data.IsFamilyDocument ? Path.GetFileName(path) : Path.GetFileNameWithoutExtension(path));
            Enum.TryParse(data.DisplayUnits, out doc._units);
            foreach (var sd in data.Schemas) Schema.FromData(sd);
            foreach (var ed in data.Elements)
            {
                var type = typeof(Element).Assembly.GetType("Autodesk.Revit.DB." + ed.Kind);
                var e = (Element)Activator.CreateInstance(type != null && typeof(Element).IsAssignableFrom(type) ? type : typeof(Element), true);
                e._doc = doc;
                e._id = new ElementId(ed.Id);
                e._uniqueId = ed.UniqueId ?? Guid.NewGuid().ToString("D") + "-" + ed.Id.ToString("x8");
                e._name = ed.Name ?? "";
                e._category = Document.CategoryFromFile(ed.CategoryId, ed.CategoryName);
                e._typeId = new ElementId(ed.TypeId);
                e._ownerViewId = new ElementId(ed.OwnerViewId);
                e._point = Document.PointFromText(ed.Point);
                foreach (var pd in ed.Parameters)
                    e._params.Add(new Parameter(e, new InternalDefinition(pd.Name, Spec(pd.DataType, pd.Storage), (BuiltInParameter)pd.BuiltIn),
                        pd.Storage, ParseValue(pd.Storage, pd.Value), pd.IsReadOnly, new ElementId(pd.Id)));
                foreach (var en in ed.Entities)
                {
                    var entity = Entity.FromData(en);
                    if (entity != null) e._entities[entity.Schema.GUID] = entity;
                }
                e.ReadProps(ed.Props);
                doc._elements[ed.Id] = e;
                if (e is ProjectInfo pi) doc._projectInfo = pi;
            }
            doc._nextId = Math.Max(data.NextId, doc._elements.Count == 0 ? 100001 : doc._elements.Keys.Max() + 1);
            if (data.IsFamilyDocument && data.Family != null)
            {
                doc._ownerFamily = doc.GetElement(new ElementId(data.Family.OwnerFamilyId)) as Family;
                var fm = doc._familyManager;
                foreach (var pd in data.Family.Parameters)
                    fm._parameters.Add(new FamilyParameter(new InternalDefinition(pd.Name, Spec(pd.DataType, pd.Storage), BuiltInParameter.INVALID), pd.Storage, pd.IsInstance, new ElementId(pd.Id)));
                foreach (var td in data.Family.Types)
                {
                    var t = fm.NewType(td.Name ?? "");
                    foreach (var p in fm._parameters)
                        if (td.Values.TryGetValue(p.Definition.Name, out var text)) t._values[p] = ParseValue(p.StorageType, text);
                }
                if (doc._ownerFamily != null) doc._ownerFamily._name = Path.GetFileNameWithoutExtension(path);
            }
            return doc;
        }

        internal static string ValueToText(object value)
        {
            switch (value)
            {
                case null: return null;
                case ElementId id: return id.IntegerValue.ToString(CultureInfo.InvariantCulture);
                case double d: return d.ToString("R", CultureInfo.InvariantCulture);
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return value.ToString();
            }
        }

        internal static object ParseValue(StorageType storage, string text)
        {
            if (text == null) return null;
            switch (storage)
            {
                case StorageType.String: return text;
                case StorageType.Integer: return int.Parse(text, CultureInfo.InvariantCulture);
                case StorageType.Double: return double.Parse(text, CultureInfo.InvariantCulture);
                case StorageType.ElementId: return new ElementId(int.Parse(text, CultureInfo.InvariantCulture));
                default: return null;
            }
        }

        internal static ForgeTypeId Spec(string typeId, StorageType storage) => string.IsNullOrEmpty(typeId) ? Parameter.DefaultSpec(storage) : new ForgeTypeId(typeId);

        internal static string Extension(ImageFileType type)
        {
            switch (type)
            {
                case ImageFileType.BMP: return ".bmp";
                case ImageFileType.PNG: return ".png";
                case ImageFileType.TARGA: return ".tga";
                case ImageFileType.TIFF: return ".tif";
                default: return ".jpg";
            }
        }

        internal static ImageFormat Format(ImageFileType type)
        {
            switch (type)
            {
                case ImageFileType.BMP: return ImageFormat.Bmp;
                case ImageFileType.TIFF: return ImageFormat.Tiff;
                case ImageFileType.JPEGLossless: case ImageFileType.JPEGMedium: case ImageFileType.JPEGSmallest: return ImageFormat.Jpeg;
                default: return ImageFormat.Png;
            }
        }

        /// <summary>A white image with a frame, a cross and the text (text only where fonts are available).</summary>
        internal static byte[] DrawImage(int width, int height, string text, ImageFormat format)
        {
            using (var bitmap = new Bitmap(width, height))
            {
                using (var g = Graphics.FromImage(bitmap))
                using (var pen = new Pen(Color.SteelBlue, Math.Max(1, width / 64)))
                {
                    g.Clear(Color.White);
                    g.DrawRectangle(pen, 1, 1, width - 3, height - 3);
                    g.DrawLine(pen, 0, 0, width, height);
                    g.DrawLine(pen, 0, height, width, 0);
                    try
                    {
                        using (var font = new Font(FontFamily.GenericSansSerif, Math.Max(6f, width / 12f), GraphicsUnit.Pixel))
                            g.DrawString(text ?? "", font, Brushes.Black, new RectangleF(4, 4, width - 8, height - 8));
                    }
                    catch (Exception)
                    {
                        // No font on this machine: the image keeps its frame.
                    }
                }
                using (var ms = new MemoryStream())
                {
                    bitmap.Save(ms, format);
                    return ms.ToArray();
                }
            }
        }
    }
}
