// Stand-in for the Autodesk Revit API (see Core.cs): elements, views and parameters.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;
using RevitArgumentException = Autodesk.Revit.Exceptions.ArgumentException;
using RevitInvalidOperationException = Autodesk.Revit.Exceptions.InvalidOperationException;

namespace Autodesk.Revit.DB
{
    /// <summary>Base of everything stored in a document. Builders create elements; the add-in only reads and edits them.</summary>
    public class Element : IDisposable
    {
        private static readonly char[] ProhibitedNameChars = "\\:{}[]|;<>?`~".ToCharArray();

        internal Document _doc;
        internal ElementId _id;
        internal string _uniqueId;
        internal string _name = "";
        internal Category _category;
        internal ElementId _typeId = ElementId.InvalidElementId;
        internal ElementId _ownerViewId = ElementId.InvalidElementId;
        internal XYZ _point;
        internal List<Parameter> _params = new List<Parameter>();
        internal Dictionary<Guid, Entity> _entities = new Dictionary<Guid, Entity>();
        internal bool _deleted;

        internal Element() { }

        public Document Document => _doc;
        public ElementId Id => _id;
        public string UniqueId => _uniqueId;
        public Category Category => _category;
        public bool IsValidObject => !_deleted && _doc != null && _doc.IsValidObject;
        public ParameterSet Parameters => new ParameterSet(_params);
        /// <summary>
        /// Only a point location exists in this stub, so an element without a stored point gives
        /// null. In Revit, line-based elements such as curve elements have a LocationCurve instead.
        /// </summary>
        public Location Location => _point == null ? null : new LocationPoint { Owner = this };
        public ElementId OwnerViewId => _ownerViewId;
        public bool ViewSpecific => _ownerViewId.IsValid;

        public virtual string Name
        {
            get => _name;
            set => Rename(value);
        }

        public virtual ElementId GetTypeId() => _typeId;

        public bool IsValidType(ElementId typeId)
        {
            var current = _doc.GetElement(_typeId);
            var candidate = _doc.GetElement(typeId);
            if (current == null || candidate == null || current.GetType() != candidate.GetType()) return false;
            return !(current is FamilySymbol a) || a._category == ((FamilySymbol)candidate)._category;
        }

        public ElementId ChangeTypeId(ElementId typeId)
        {
            BeginChange();
            if (!IsValidType(typeId)) throw new RevitArgumentException("The type is not valid for this element.");
            _typeId = typeId;
            Touch();
            return typeId;
        }

        public Parameter get_Parameter(BuiltInParameter parameterId) =>
            _params.FirstOrDefault(p => p._builtIn == parameterId) ?? ComputedParameter(parameterId);

        public Parameter LookupParameter(string name) => _params.FirstOrDefault(p => p._def.Name == name);
        public IList<Parameter> GetParameters(string name) => _params.Where(p => p._def.Name == name).ToList();

        /// <summary>
        /// The box here is always a fixed 1 by 1 by 1 cube centred on the stored point, and the
        /// view argument is ignored. Revit computes the box from the element's geometry, and when a
        /// view is passed it gives the box as seen in that view.
        /// </summary>
        public virtual BoundingBoxXYZ get_BoundingBox(View view) =>
            _point == null ? null : new BoundingBoxXYZ { Min = _point - new XYZ(0.5, 0.5, 0.5), Max = _point + new XYZ(0.5, 0.5, 0.5) };

        public Entity GetEntity(Schema schema) =>
            _entities.TryGetValue(schema.GUID, out var e) ? e.Copy() : new Entity();

        public void SetEntity(Entity entity)
        {
            BeginChange();
            if (entity == null || !entity.IsValid()) throw new RevitArgumentException("The entity is not valid.");
            _entities = new Dictionary<Guid, Entity>(_entities) { [entity.Schema.GUID] = entity.Copy() };
            Touch();
        }

        public bool DeleteEntity(Schema schema)
        {
            BeginChange();
            if (!_entities.ContainsKey(schema.GUID)) return false;
            _entities = new Dictionary<Guid, Entity>(_entities);
            _entities.Remove(schema.GUID);
            Touch();
            return true;
        }

        public IList<Guid> GetEntitySchemaGuids() => _entities.Keys.ToList();

        /// <summary>
        /// Dispose does nothing in this stub. In Revit it releases the native object behind the
        /// managed wrapper.
        /// </summary>
        public void Dispose() { }

        public override string ToString() => $"{GetType().Name} {_id} '{Name}'";

        internal Element ShallowCopy() => (Element)MemberwiseClone();

        /// <summary>Stand-in builder: adds a parameter (no transaction needed). Values: string, int, double, bool (stored as 0/1), ElementId, or null.</summary>
        public Parameter AddParameter(string name, StorageType storageType, object value = null, ForgeTypeId dataType = null, bool isReadOnly = false)
        {
            var p = new Parameter(this, new InternalDefinition(name, dataType ?? Parameter.DefaultSpec(storageType), BuiltInParameter.INVALID),
                storageType, Parameter.Coerce(storageType, value), isReadOnly, new ElementId(_doc.NewId()));
            _params.Add(p);
            return p;
        }

        internal Parameter AddBuiltInParameter(BuiltInParameter bip, string name, StorageType storageType, object value, ForgeTypeId dataType = null)
        {
            var p = new Parameter(this, new InternalDefinition(name, dataType ?? Parameter.DefaultSpec(storageType), bip),
                storageType, value, false, new ElementId((int)bip));
            _params.Add(p);
            return p;
        }

        internal virtual Parameter ComputedParameter(BuiltInParameter bip)
        {
            if (this is ElementType && (bip == BuiltInParameter.SYMBOL_NAME_PARAM || bip == BuiltInParameter.ELEM_TYPE_PARAM))
                return Parameter.Computed(this, bip, "Type Name", StorageType.String, () => Name);
            return null;
        }

        internal void BeginChange()
        {
            if (!IsValidObject) throw new Autodesk.Revit.Exceptions.InvalidObjectException("The element is no longer valid.");
            _doc.CheckModifiable();
        }

        internal void Touch() => _doc.MarkModified(this);

        internal void Rename(string value)
        {
            BeginChange();
            CheckName(value);
            if (value == _name) return;
            if (_doc.AllElements().Any(e => e != this && NameClashes(e, value)))
                throw new RevitArgumentException($"The name \"{value}\" is already in use.");
            _name = value;
            Touch();
        }

        internal static void CheckName(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) throw new RevitArgumentException("The name cannot be empty.");
            if (value.IndexOfAny(ProhibitedNameChars) >= 0)
                throw new RevitArgumentException($"The name \"{value}\" contains prohibited characters.");
        }

        /// <summary>Whether <paramref name="other"/> already uses <paramref name="name"/> in this element's name space.</summary>
        internal virtual bool NameClashes(Element other, string name) => false;

        /// <summary>Elements deleted together with this one.</summary>
        internal virtual IEnumerable<Element> Dependents() =>
            _doc.AllElements().Where(e => e._ownerViewId == _id || (e._typeId == _id && !(e is ElementType)));

        /// <summary>Rewrites references after a copy.</summary>
        internal virtual void Remap(Func<ElementId, ElementId> map)
        {
            _typeId = map(_typeId);
            _ownerViewId = map(_ownerViewId);
            foreach (var p in _params.Where(p => p._storage == StorageType.ElementId && p._value is ElementId))
                p._value = map((ElementId)p._value);
        }

        internal virtual void WriteProps(IDictionary<string, string> props) { }
        internal virtual void ReadProps(IDictionary<string, string> props) { }

        internal static string Prop(IDictionary<string, string> props, string key) => props != null && props.TryGetValue(key, out var v) ? v : null;
        internal static int IntProp(IDictionary<string, string> props, string key, int fallback = -1) =>
            int.TryParse(Prop(props, key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : fallback;
    }

    public class ElementType : Element
    {
        internal string _familyName;
        internal ElementType() { }
        public virtual string FamilyName => _familyName ?? "";

        public virtual ElementType Duplicate(string name)
        {
            BeginChange();
            CheckName(name);
            if (_doc.AllElements().Any(e => NameClashes(e, name)))
                throw new RevitArgumentException($"The name \"{name}\" is already in use.");
            var copy = (ElementType)_doc.CloneInto(this, _doc, id => id);
            copy._name = name;
            return copy;
        }

        internal override bool NameClashes(Element other, string name) => other.GetType() == GetType() && other._name == name;
        internal override void WriteProps(IDictionary<string, string> props) { if (_familyName != null) props["FamilyName"] = _familyName; }
        internal override void ReadProps(IDictionary<string, string> props) { _familyName = Prop(props, "FamilyName"); }
    }

    public class Family : Element
    {
        internal Category _familyCategory;
        internal bool _isEditable = true;
        internal bool _isInPlace;
        internal Family() { }

        public Category FamilyCategory => _familyCategory;
        public bool IsEditable => _isEditable;
        public bool IsInPlace => _isInPlace;

        public ISet<ElementId> GetFamilySymbolIds() =>
            new SortedSet<ElementId>(_doc.AllElements().OfType<FamilySymbol>().Where(s => s._familyId == _id).Select(s => s._id));

        /// <summary>Stand-in builder: adds a type (FamilySymbol) to this family; no transaction needed.</summary>
        public FamilySymbol AddSymbol(string name)
        {
            CheckName(name);
            if (_doc.AllElements().OfType<FamilySymbol>().Any(s => s._familyId == _id && s._name == name)) throw new RevitArgumentException($"Type \"{name}\" already exists.");
            var symbol = new FamilySymbol { _name = name, _familyId = _id, _category = _familyCategory };
            _doc.AddNew(symbol);
            return symbol;
        }

        /// <summary>Stand-in builder: system and in-place families are not editable.</summary>
        public void SetEditable(bool isEditable) { _isEditable = isEditable; }

        internal override bool NameClashes(Element other, string name) => other is Family && other._name == name;
        internal override IEnumerable<Element> Dependents() => _doc.AllElements().OfType<FamilySymbol>().Where(s => s._familyId == _id);

        internal override void WriteProps(IDictionary<string, string> props)
        {
            props["FamilyCategory"] = _familyCategory == null ? "" : _familyCategory.Id.ToString();
            props["FamilyCategoryName"] = _familyCategory?.Name ?? "";
            props["IsEditable"] = _isEditable.ToString();
            props["IsInPlace"] = _isInPlace.ToString();
        }

        internal override void ReadProps(IDictionary<string, string> props)
        {
            _familyCategory = Document.CategoryFromFile(IntProp(props, "FamilyCategory"), Prop(props, "FamilyCategoryName"));
            _isEditable = Prop(props, "IsEditable") != "False";
            _isInPlace = Prop(props, "IsInPlace") == "True";
        }
    }

    public class FamilySymbol : ElementType
    {
        internal ElementId _familyId = ElementId.InvalidElementId;
        internal bool _isActive;
        internal FamilySymbol() { }

        public Family Family => _doc.GetElement(_familyId) as Family;
        public override string FamilyName => Family?.Name ?? "";
        public bool IsActive => _isActive;

        public void Activate()
        {
            BeginChange();
            if (_isActive) return;
            _isActive = true;
            Touch();
        }

        public override ElementType Duplicate(string name)
        {
            var copy = base.Duplicate(name);
            ((FamilySymbol)copy)._isActive = false;
            Family?.Touch();
            return copy;
        }

        internal override bool NameClashes(Element other, string name) =>
            other is FamilySymbol s && s._familyId == _familyId && s._name == name;

        internal override Parameter ComputedParameter(BuiltInParameter bip) =>
            bip == BuiltInParameter.ELEM_FAMILY_PARAM || bip == BuiltInParameter.ALL_MODEL_FAMILY_NAME
                ? Parameter.Computed(this, bip, "Family Name", StorageType.String, () => FamilyName)
                : base.ComputedParameter(bip);

        internal override IEnumerable<Element> Dependents() => _doc.AllElements().Where(e => e._typeId == _id && !(e is ElementType));
        internal override void Remap(Func<ElementId, ElementId> map) { base.Remap(map); _familyId = map(_familyId); }

        internal override void WriteProps(IDictionary<string, string> props)
        {
            props["FamilyId"] = _familyId.ToString();
            props["IsActive"] = _isActive.ToString();
        }

        internal override void ReadProps(IDictionary<string, string> props)
        {
            _familyId = new ElementId(IntProp(props, "FamilyId"));
            _isActive = Prop(props, "IsActive") == "True";
        }
    }

    public class Instance : Element { internal Instance() { } }

    public class FamilyInstance : Instance
    {
        internal FamilyInstance() { }
        public FamilySymbol Symbol => _doc.GetElement(_typeId) as FamilySymbol;

        public override string Name
        {
            get => Symbol?.Name ?? "";
            set => throw new RevitInvalidOperationException("The name of a family instance cannot be set.");
        }

        internal override Parameter ComputedParameter(BuiltInParameter bip)
        {
            // Both read as ids with the family or type name as their value string, which is what the string filters compare.
            if (bip == BuiltInParameter.ELEM_FAMILY_PARAM)
                return Parameter.Computed(this, bip, "Family", StorageType.ElementId, () => Symbol?._familyId);
            if (bip == BuiltInParameter.ELEM_TYPE_PARAM)
                return Parameter.Computed(this, bip, "Type", StorageType.ElementId, () => _typeId);
            return base.ComputedParameter(bip);
        }
    }

    public class Material : Element
    {
        internal Material() { }
        internal override bool NameClashes(Element other, string name) => other is Material && other._name == name;
    }

    public class ProjectInfo : Element { internal ProjectInfo() { } }

    public class GroupType : ElementType { internal GroupType() { } }

    public class Group : Element
    {
        internal Group() { }
        public GroupType GroupType => _doc.GetElement(_typeId) as GroupType;
        public override string Name { get => GroupType?.Name ?? _name; set => base.Name = value; }
    }

    public class CurveElement : Element { internal CurveElement() { } }
    public class DetailCurve : CurveElement { internal DetailCurve() { } }
    public class DetailLine : DetailCurve { internal DetailLine() { } }
    public class IndependentTag : Element { internal IndependentTag() { } }
    public class ViewFamilyType : ElementType { internal ViewFamilyType() { } }

    /// <summary>A view placed on a sheet. Its box centre is kept apart from Location, which stays null.</summary>
    public class Viewport : Element
    {
        internal ElementId _viewId = ElementId.InvalidElementId;
        internal XYZ _center = XYZ.Zero;
        internal Viewport() { }

        public ElementId ViewId => _viewId;
        public ElementId SheetId => _ownerViewId;
        public XYZ GetBoxCenter() => _center;
        public void SetBoxCenter(XYZ point) { BeginChange(); _center = point; Touch(); }
        /// <summary>
        /// The outline is always a fixed half-unit square around the stored centre. In Revit it is
        /// derived from the placed view's extents and scale.
        /// </summary>
        public Outline GetBoxOutline() => new Outline(_center - new XYZ(0.25, 0.25, 0), _center + new XYZ(0.25, 0.25, 0));
        public override BoundingBoxXYZ get_BoundingBox(View view) { var o = GetBoxOutline(); return new BoundingBoxXYZ { Min = o.MinimumPoint, Max = o.MaximumPoint }; }

        public static bool CanAddViewToSheet(Document document, ElementId viewSheetId, ElementId viewId)
        {
            if (!(document.GetElement(viewSheetId) is ViewSheet) || !(document.GetElement(viewId) is View view)) return false;
            if (view is ViewSheet || view is ViewSchedule || view.IsTemplate || !View.IsGraphical(view.ViewType)) return false;
            var placements = document.AllElements().OfType<Viewport>().Where(v => v._viewId == viewId);
            return view.ViewType == ViewType.Legend ? true : !placements.Any();
        }

        public static Viewport Create(Document document, ElementId viewSheetId, ElementId viewId, XYZ point)
        {
            document.CheckModifiable();
            if (!CanAddViewToSheet(document, viewSheetId, viewId))
                throw new RevitArgumentException("The view cannot be added to the sheet.");
            var view = (View)document.GetElement(viewId);
            var viewport = new Viewport
            {
                _name = view.Name, _viewId = viewId, _ownerViewId = viewSheetId, _center = point ?? XYZ.Zero,
                _category = Category.Get(BuiltInCategory.OST_Viewports), _typeId = document.DefaultType<ElementType>("Viewport", "Title w Line").Id,
            };
            document.AddNew(viewport);
            return viewport;
        }

        internal override void Remap(Func<ElementId, ElementId> map) { base.Remap(map); _viewId = map(_viewId); }
        internal override void WriteProps(IDictionary<string, string> props) { props["ViewId"] = _viewId.ToString(); props["Center"] = Document.PointToText(_center); }
        internal override void ReadProps(IDictionary<string, string> props) { _viewId = new ElementId(IntProp(props, "ViewId")); _center = Document.PointFromText(Prop(props, "Center")) ?? XYZ.Zero; }
    }

    public class ScheduleSheetInstance : Element
    {
        internal ElementId _scheduleId = ElementId.InvalidElementId;
        internal XYZ _center = XYZ.Zero;
        internal bool _isRevisionSchedule;
        internal ScheduleSheetInstance() { }

        public ElementId ScheduleId => _scheduleId;
        public bool IsTitleblockRevisionSchedule => _isRevisionSchedule;
        /// <summary>
        /// The box is a fixed 2 by 1 rectangle around the stored centre, and the view argument is
        /// ignored. In Revit the box follows the placed schedule's actual size on the sheet.
        /// </summary>
        public override BoundingBoxXYZ get_BoundingBox(View view) => new BoundingBoxXYZ { Min = _center - new XYZ(1, 0.5, 0), Max = _center + new XYZ(1, 0.5, 0) };

        public static ScheduleSheetInstance Create(Document document, ElementId viewSheetId, ElementId scheduleId, XYZ origin)
        {
            document.CheckModifiable();
            if (!(document.GetElement(viewSheetId) is ViewSheet) || !(document.GetElement(scheduleId) is ViewSchedule schedule))
                throw new RevitArgumentException("A sheet and a schedule are required.");
            var instance = new ScheduleSheetInstance
            {
                _name = schedule.Name, _scheduleId = scheduleId, _ownerViewId = viewSheetId, _center = origin ?? XYZ.Zero,
                _category = Category.Get(BuiltInCategory.OST_ScheduleGraphics),
            };
            document.AddNew(instance);
            return instance;
        }

        internal override void Remap(Func<ElementId, ElementId> map) { base.Remap(map); _scheduleId = map(_scheduleId); }
        internal override void WriteProps(IDictionary<string, string> props) { props["ScheduleId"] = _scheduleId.ToString(); props["Center"] = Document.PointToText(_center); }
        internal override void ReadProps(IDictionary<string, string> props) { _scheduleId = new ElementId(IntProp(props, "ScheduleId")); _center = Document.PointFromText(Prop(props, "Center")) ?? XYZ.Zero; }
    }

    public class View : Element
    {
        internal ViewType _viewType;
        internal bool _isTemplate;
        internal ElementId _templateId = ElementId.InvalidElementId;
        internal View() { }

        public ViewType ViewType => _viewType;
        public virtual string Title => $"{Label(_viewType)}: {Name}";
        public bool IsTemplate => _isTemplate;

        public ElementId ViewTemplateId
        {
            get => _templateId;
            set
            {
                BeginChange();
                if (value.IsValid && !(_doc.GetElement(value) is View t && t._isTemplate))
                    throw new RevitArgumentException("The id is not a view template.");
                _templateId = value;
                Touch();
            }
        }

        public bool CanViewBeDuplicated(ViewDuplicateOption option)
        {
            if (this is ViewSheet || _isTemplate || !IsGraphical(_viewType) && !(this is ViewSchedule)) return false;
            if (option == ViewDuplicateOption.AsDependent)
                return _viewType == ViewType.FloorPlan || _viewType == ViewType.CeilingPlan || _viewType == ViewType.Section
                    || _viewType == ViewType.Elevation || _viewType == ViewType.AreaPlan || _viewType == ViewType.EngineeringPlan || _viewType == ViewType.Detail;
            return true;
        }

        /// <summary>Copies this view into a new one named "&lt;name&gt; Copy N"; WithDetailing copies the view's own elements too.</summary>
        public ElementId Duplicate(ViewDuplicateOption option)
        {
            BeginChange();
            if (!CanViewBeDuplicated(option)) throw new RevitInvalidOperationException("The view cannot be duplicated with this option.");
            var copy = (View)_doc.CloneInto(this, _doc, id => id);
            var n = 1;
            while (_doc.AllElements().Any(e => e != copy && copy.NameClashes(e, $"{Name} Copy {n}"))) n++;
            copy._name = $"{Name} Copy {n}";
            if (option == ViewDuplicateOption.WithDetailing)
                foreach (var owned in _doc.AllElements().Where(e => e._ownerViewId == _id).ToList())
                    _doc.CloneInto(owned, _doc, id => id == _id ? copy._id : id);
            return copy.Id;
        }

        public void ApplyViewTemplateParameters(View viewTemplate)
        {
            BeginChange();
            foreach (var tp in viewTemplate._params)
            {
                var p = _params.FirstOrDefault(x => x._def.Name == tp._def.Name && x._storage == tp._storage);
                if (p != null && !p.IsReadOnly) p._value = tp._value;
            }
            Touch();
        }

        internal override Parameter ComputedParameter(BuiltInParameter bip) =>
            bip == BuiltInParameter.VIEW_NAME || bip == BuiltInParameter.VIEWER_NAME
                ? Parameter.Computed(this, bip, "View Name", StorageType.String, () => Name)
                : bip == BuiltInParameter.VIEW_HAS_TEMPLATE
                    ? Parameter.Computed(this, bip, "View Template", StorageType.ElementId, () => _templateId)
                    : base.ComputedParameter(bip);

        internal override bool NameClashes(Element other, string name) =>
            other is View v && !(v is ViewSheet) && v._viewType == _viewType && v._name == name;

        internal override IEnumerable<Element> Dependents() =>
            base.Dependents().Concat(_doc.AllElements().OfType<Viewport>().Where(v => v._viewId == _id))
                .Concat(_doc.AllElements().OfType<ScheduleSheetInstance>().Where(s => s._scheduleId == _id));

        internal override void Remap(Func<ElementId, ElementId> map) { base.Remap(map); _templateId = map(_templateId); }

        internal override void WriteProps(IDictionary<string, string> props)
        {
            props["ViewType"] = _viewType.ToString();
            props["IsTemplate"] = _isTemplate.ToString();
            props["TemplateId"] = _templateId.ToString();
        }

        internal override void ReadProps(IDictionary<string, string> props)
        {
            Enum.TryParse(Prop(props, "ViewType"), out _viewType);
            _isTemplate = Prop(props, "IsTemplate") == "True";
            _templateId = new ElementId(IntProp(props, "TemplateId"));
        }

        internal static bool IsGraphical(ViewType t) =>
            t != ViewType.Undefined && t != ViewType.ProjectBrowser && t != ViewType.SystemBrowser && t != ViewType.Internal
            && t != ViewType.Report && t != ViewType.CostReport && t != ViewType.LoadsReport && t != ViewType.PresureLossReport
            && t != ViewType.SystemsAnalysisReport;

        /// <summary>Views that show model elements (used by the view-scoped collector).</summary>
        internal static bool ShowsModel(ViewType t) =>
            t == ViewType.FloorPlan || t == ViewType.CeilingPlan || t == ViewType.Elevation || t == ViewType.ThreeD || t == ViewType.Section
            || t == ViewType.Detail || t == ViewType.AreaPlan || t == ViewType.EngineeringPlan || t == ViewType.Walkthrough || t == ViewType.Rendering;

        internal static string Label(ViewType t)
        {
            switch (t)
            {
                case ViewType.FloorPlan: return "Floor Plan";
                case ViewType.CeilingPlan: return "Reflected Ceiling Plan";
                case ViewType.ThreeD: return "3D View";
                case ViewType.DrawingSheet: return "Sheet";
                case ViewType.DraftingView: return "Drafting View";
                case ViewType.Detail: return "Detail View";
                case ViewType.AreaPlan: return "Area Plan";
                case ViewType.EngineeringPlan: return "Structural Plan";
                case ViewType.ColumnSchedule: return "Graphical Column Schedule";
                case ViewType.PanelSchedule: return "Panel Schedule";
                default: return t.ToString();
            }
        }
    }

    public class View3D : View { internal View3D() { } }
    public class ViewDrafting : View { internal ViewDrafting() { } }
    public class ViewSection : View { internal ViewSection() { } }
    public class ViewPlan : View { internal ViewPlan() { } }
    public class TableView : View { internal TableView() { } }
    public class ViewSchedule : TableView { internal ViewSchedule() { } }

    public class ViewSheet : View
    {
        internal string _sheetNumber = "";
        internal ViewSheet() { }

        public override string Title => $"Sheet: {_sheetNumber} - {Name}";

        public string SheetNumber
        {
            get => _sheetNumber;
            set
            {
                BeginChange();
                CheckName(value);
                if (_doc.AllElements().OfType<ViewSheet>().Any(s => s != this && s._sheetNumber == value))
                    throw new RevitArgumentException($"Sheet number \"{value}\" is already in use.");
                _sheetNumber = value;
                Touch();
            }
        }

        public static ViewSheet Create(Document document, ElementId titleBlockTypeId)
        {
            document.CheckModifiable();
            var sheet = document.NewSheetElement(null, "Unnamed");
            document.AddNew(sheet);
            if (titleBlockTypeId != null && titleBlockTypeId.IsValid)
            {
                if (!(document.GetElement(titleBlockTypeId) is FamilySymbol tb))
                    throw new RevitArgumentException("The title block type is not valid.");
                document.AddNew(new FamilyInstance { _typeId = tb.Id, _category = tb._category, _ownerViewId = sheet.Id, _point = XYZ.Zero });
            }
            return sheet;
        }

        public ICollection<ElementId> GetAllViewports() =>
            _doc.AllElements().OfType<Viewport>().Where(v => v._ownerViewId == _id).Select(v => v._id).ToList();

        public ISet<ElementId> GetAllPlacedViews() =>
            new SortedSet<ElementId>(_doc.AllElements().OfType<Viewport>().Where(v => v._ownerViewId == _id).Select(v => v._viewId));

        public void DeleteViewport(Viewport viewport)
        {
            if (viewport._ownerViewId != _id) throw new RevitArgumentException("The viewport is not on this sheet.");
            _doc.Delete(viewport.Id);
        }

        internal override Parameter ComputedParameter(BuiltInParameter bip) =>
            bip == BuiltInParameter.SHEET_NUMBER ? Parameter.Computed(this, bip, "Sheet Number", StorageType.String, () => _sheetNumber)
            : bip == BuiltInParameter.SHEET_NAME ? Parameter.Computed(this, bip, "Sheet Name", StorageType.String, () => Name)
            : base.ComputedParameter(bip);

        internal override bool NameClashes(Element other, string name) => false;
        internal override void WriteProps(IDictionary<string, string> props) { base.WriteProps(props); props["SheetNumber"] = _sheetNumber; }
        internal override void ReadProps(IDictionary<string, string> props) { base.ReadProps(props); _sheetNumber = Prop(props, "SheetNumber") ?? ""; }
    }

    // ---------------------------------------------------------------- parameters

    public abstract class Definition
    {
        internal ForgeTypeId _spec;
        public string Name { get; internal set; }
        public ForgeTypeId GetDataType() => _spec ?? new ForgeTypeId();
    }

    public class InternalDefinition : Definition
    {
        internal InternalDefinition(string name, ForgeTypeId spec, BuiltInParameter bip) { Name = name; _spec = spec; BuiltInParameter = bip; }
        public BuiltInParameter BuiltInParameter { get; }
    }

    /// <summary>A value with a storage type. Writes need an open transaction, as in Revit.</summary>
    public class Parameter
    {
        internal Element _owner;
        internal InternalDefinition _def;
        internal StorageType _storage;
        internal object _value;
        internal bool _readOnly;
        internal ElementId _id;
        internal Func<object> _computed;
        internal BuiltInParameter _builtIn => _def.BuiltInParameter;

        internal Parameter(Element owner, InternalDefinition def, StorageType storage, object value, bool readOnly, ElementId id)
        {
            _owner = owner; _def = def; _storage = storage; _value = value; _readOnly = readOnly; _id = id;
        }

        internal static Parameter Computed(Element owner, BuiltInParameter bip, string name, StorageType storage, Func<object> value) =>
            new Parameter(owner, new InternalDefinition(name, DefaultSpec(storage), bip), storage, null, true, new ElementId((int)bip)) { _computed = value };

        public Definition Definition => _def;
        public StorageType StorageType => _storage;
        public bool IsReadOnly => _readOnly || _computed != null;
        public bool HasValue => Current != null;
        public ElementId Id => _id;
        public Element Element => _owner;
        /// <summary>
        /// IsShared is fixed at false here. In Revit it is true for parameters that come from a
        /// shared parameter file.
        /// </summary>
        public bool IsShared => false;
        public bool UserModifiable => !IsReadOnly;
        private object Current => _computed != null ? _computed() : _value;
        private bool IsYesNo => _def.GetDataType() == SpecTypeId.Boolean.YesNo;

        public string AsString() => _storage == StorageType.String ? Current as string : null;
        public int AsInteger() => _storage == StorageType.Integer && Current is int i ? i : 0;
        public double AsDouble() => _storage == StorageType.Double && Current is double d ? d : 0.0;
        public ElementId AsElementId() => _storage == StorageType.ElementId && Current is ElementId id ? id : ElementId.InvalidElementId;

        public string AsValueString()
        {
            var v = Current;
            switch (_storage)
            {
                case StorageType.String: return v as string;
                case StorageType.Integer: return v is int i ? (IsYesNo ? (i != 0 ? "Yes" : "No") : i.ToString(CultureInfo.CurrentCulture)) : null;
                // Doubles come back as the raw stored number printed in the current culture. Revit
                // applies the document's unit formatting, so a length stored in feet would there
                // be converted and given a unit symbol.
                case StorageType.Double: return v is double d ? d.ToString(CultureInfo.CurrentCulture) : null;
                case StorageType.ElementId: return v is ElementId id && id.IsValid ? _owner._doc.GetElement(id)?.Name : null;
                default: return null;
            }
        }

        public bool Set(string value) => Write(StorageType.String, value);
        public bool Set(int value) => Write(StorageType.Integer, value);
        public bool Set(double value) => Write(StorageType.Double, value);
        public bool Set(ElementId value) =>
            value != null && (!value.IsValid || _owner._doc.GetElement(value) != null) && Write(StorageType.ElementId, value);

        public bool SetValueString(string valueString)
        {
            switch (_storage)
            {
                case StorageType.String: return Set(valueString);
                // Only plain numbers parse here, and the number is stored exactly as given. Revit
                // reads the string in the document's display units and converts it to internal
                // units, so input with a unit symbol that Revit accepts fails here.
                case StorageType.Double:
                    return (double.TryParse(valueString, NumberStyles.Float, CultureInfo.CurrentCulture, out var d)
                            || double.TryParse(valueString, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) && Set(d);
                case StorageType.Integer:
                    if (IsYesNo && (valueString == "Yes" || valueString == "No")) return Set(valueString == "Yes" ? 1 : 0);
                    return int.TryParse(valueString, NumberStyles.Integer, CultureInfo.CurrentCulture, out var i) && Set(i);
                default: return false;
            }
        }

        private bool Write(StorageType storage, object value)
        {
            _owner.BeginChange();
            if (_storage != storage || IsReadOnly) return false;
            _value = value;
            _owner.Touch();
            return true;
        }

        internal static ForgeTypeId DefaultSpec(StorageType storage) =>
            storage == StorageType.String ? SpecTypeId.String.Text
            : storage == StorageType.Integer ? SpecTypeId.Int.Integer
            : storage == StorageType.Double ? SpecTypeId.Number
            : new ForgeTypeId();

        internal static object Coerce(StorageType storage, object value)
        {
            if (value == null) return null;
            switch (storage)
            {
                case StorageType.String: return Convert.ToString(value, CultureInfo.InvariantCulture);
                case StorageType.Integer: return value is bool b ? (b ? 1 : 0) : Convert.ToInt32(value, CultureInfo.InvariantCulture);
                case StorageType.Double: return Convert.ToDouble(value, CultureInfo.InvariantCulture);
                case StorageType.ElementId: return value is ElementId id ? id : new ElementId(Convert.ToInt32(value, CultureInfo.InvariantCulture));
                default: return null;
            }
        }
    }

    /// <summary>Non-generic set, as in Revit (foreach with an explicit element type, Cast&lt;Parameter&gt;()).</summary>
    public class ParameterSet : IEnumerable
    {
        private readonly List<Parameter> _items;
        internal ParameterSet(IEnumerable<Parameter> items) { _items = items.ToList(); }
        public int Size => _items.Count;
        public bool IsEmpty => _items.Count == 0;
        public bool Contains(Parameter item) => _items.Contains(item);
        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }
}
