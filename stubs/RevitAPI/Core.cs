// Stand-in for the Autodesk Revit API: a plain in-memory replacement written for this project so
// the add-in's code can run outside Revit; not the real API. It holds only the types and members
// the add-in calls (plus a few test-builder helpers, marked "Stand-in builder"), written from the
// callers. Files: Core.cs (ids, geometry, enums, categories, exceptions), Elements.cs (elements,
// views, parameters), Document.cs (document, transactions, collectors, copying, failures, family
// manager), Files.cs (the .rfa/.rvt compound-file format, images), Application.cs (application,
// events, creation), ExtensibleStorage.cs, UI.cs (UI, external events, ribbon), Printing.cs.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Autodesk.Revit.DB
{
    /// <summary>Id of an element; value semantics. The stand-in stores ints.</summary>
    public class ElementId : IEquatable<ElementId>, IComparable<ElementId>
    {
        private readonly int _value;
        public ElementId(int id) { _value = id; }
        public ElementId(long id) { _value = checked((int)id); }
        public ElementId(BuiltInParameter parameterId) { _value = (int)parameterId; }
        public ElementId(BuiltInCategory categoryId) { _value = (int)categoryId; }
        public static ElementId InvalidElementId { get; } = new ElementId(-1);
        public int IntegerValue => _value;
        public long Value => _value;
        public bool Equals(ElementId other) => !(other is null) && other._value == _value;
        public override bool Equals(object obj) => Equals(obj as ElementId);
        public override int GetHashCode() => _value;
        public int CompareTo(ElementId other) => other is null ? 1 : _value.CompareTo(other._value);
        public override string ToString() => _value.ToString(CultureInfo.InvariantCulture);
        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
        internal bool IsValid => _value != -1;
    }

    public class XYZ
    {
        public XYZ() { }
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public static XYZ Zero { get; } = new XYZ();
        public bool IsAlmostEqualTo(XYZ other) => IsAlmostEqualTo(other, 1e-9);
        public bool IsAlmostEqualTo(XYZ other, double tolerance) =>
            Math.Abs(X - other.X) <= tolerance && Math.Abs(Y - other.Y) <= tolerance && Math.Abs(Z - other.Z) <= tolerance;
        public double DistanceTo(XYZ p) => Math.Sqrt((X - p.X) * (X - p.X) + (Y - p.Y) * (Y - p.Y) + (Z - p.Z) * (Z - p.Z));
        public static XYZ operator +(XYZ a, XYZ b) => new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static XYZ operator *(XYZ a, double d) => new XYZ(a.X * d, a.Y * d, a.Z * d);
        public static XYZ operator /(XYZ a, double d) => new XYZ(a.X / d, a.Y / d, a.Z / d);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2})", X, Y, Z);
    }

    /// <summary>Translations only.</summary>
    public class Transform
    {
        public XYZ Origin { get; private set; } = XYZ.Zero;
        public static Transform Identity => new Transform();
        public static Transform CreateTranslation(XYZ vector) => new Transform { Origin = vector };
        public bool IsIdentity => Origin.IsAlmostEqualTo(XYZ.Zero);
        public XYZ OfPoint(XYZ point) => point + Origin;
    }

    public class BoundingBoxXYZ
    {
        public XYZ Min { get; set; } = XYZ.Zero;
        public XYZ Max { get; set; } = XYZ.Zero;
    }

    public class Outline
    {
        public Outline(XYZ minimumPoint, XYZ maximumPoint) { MinimumPoint = minimumPoint; MaximumPoint = maximumPoint; }
        public XYZ MinimumPoint { get; set; }
        public XYZ MaximumPoint { get; set; }
    }

    public class Location
    {
        internal Element Owner;
        public bool Move(XYZ translation)
        {
            Owner.Document.CheckModifiable();
            Owner._point = Owner._point + translation;
            Owner.Touch();
            return true;
        }
    }

    public class LocationPoint : Location
    {
        public XYZ Point => Owner._point;
    }

    /// <summary>Typed id of a spec (data type) of a parameter.</summary>
    public class ForgeTypeId : IEquatable<ForgeTypeId>
    {
        public ForgeTypeId() : this("") { }
        public ForgeTypeId(string typeId) { TypeId = typeId ?? ""; }
        public string TypeId { get; }
        public bool Empty() => TypeId.Length == 0;
        public bool Equals(ForgeTypeId other) => !(other is null) && other.TypeId == TypeId;
        public override bool Equals(object obj) => Equals(obj as ForgeTypeId);
        public override int GetHashCode() => TypeId.GetHashCode();
        public override string ToString() => TypeId;
        public static bool operator ==(ForgeTypeId a, ForgeTypeId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ForgeTypeId a, ForgeTypeId b) => !(a == b);
    }

    /// <summary>The stand-in's spec ids (its own strings; only equality matters).</summary>
    public static class SpecTypeId
    {
        public static ForgeTypeId Length { get; } = new ForgeTypeId("standin.spec:length");
        public static ForgeTypeId Number { get; } = new ForgeTypeId("standin.spec:number");
        public static class Boolean { public static ForgeTypeId YesNo { get; } = new ForgeTypeId("standin.spec:yesno"); }
        public static class Reference { public static ForgeTypeId Material { get; } = new ForgeTypeId("standin.spec:material"); }
        public static class String { public static ForgeTypeId Text { get; } = new ForgeTypeId("standin.spec:text"); }
        public static class Int { public static ForgeTypeId Integer { get; } = new ForgeTypeId("standin.spec:integer"); }
    }

    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_Walls = -2000011,
        OST_Windows = -2000014,
        OST_Doors = -2000023,
        OST_Lines = -2000051,
        OST_Furniture = -2000080,
        OST_GenericAnnotation = -2000150,
        OST_GenericModel = -2000151,
        OST_Views = -2000279,
        OST_TitleBlocks = -2000280,
        OST_TextNotes = -2000300,
        OST_Viewports = -2000510,
        OST_Materials = -2000700,
        OST_DetailComponents = -2002000,
        OST_Sheets = -2003100,
        OST_Schedules = -2000573,
        OST_ScheduleGraphics = -2000570,
        OST_ProjectInformation = -2003101,
        OST_IOSModelGroups = -2000095,
        OST_IOSDetailGroups = -2000096,
        OST_MultiCategoryTags = -2000160,
        OST_ProfileFamilies = -2003000,
        OST_SectionHeads = -2000200,
        OST_ElevationMarks = -2000201,
        OST_ViewportLabel = -2000515,
        OST_GridHeads = -2000202,
        OST_CalloutHeads = -2000203,
        OST_SpotElevSymbols = -2000204,
    }

    /// <summary>The stand-in's own numbers (only consistency matters).</summary>
    public enum BuiltInParameter
    {
        INVALID = -1,
        ELEM_FAMILY_PARAM = -1002001,
        ELEM_TYPE_PARAM = -1002002,
        SYMBOL_NAME_PARAM = -1002003,
        ALL_MODEL_FAMILY_NAME = -1002004,
        VIEW_NAME = -1005001,
        VIEWER_NAME = -1005002,
        VIEWER_CROP_REGION = -1005003,
        VIEW_HAS_TEMPLATE = -1005004,
        SHEET_NUMBER = -1005005,
        SHEET_NAME = -1005006,
    }

    public enum CategoryType { Invalid, Model, Annotation, Internal, AnalyticalModel }

    public enum StorageType { None, Integer, Double, String, ElementId }

    public enum ViewType
    {
        Undefined, FloorPlan, CeilingPlan, Elevation, ThreeD, Schedule, DrawingSheet, ProjectBrowser, Report,
        DraftingView, Legend, SystemBrowser, EngineeringPlan, AreaPlan, Section, Detail, CostReport, LoadsReport,
        PresureLossReport, ColumnSchedule, PanelSchedule, Walkthrough, Rendering, SystemsAnalysisReport, Internal,
    }

    public enum ViewDuplicateOption { Duplicate, AsDependent, WithDetailing }
    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed, Pending, Error, Proceed }
    public enum DisplayUnit { IMPERIAL, METRIC }
    public enum DetachFromCentralOption { DoNotDetach, DetachAndPreserveWorksets, DetachAndDiscardWorksets, ClearTransmittedSaveAsNewCentral }
    public enum FamilySource { Family, Project }
    public enum DuplicateTypeAction { Abort, UseDestinationTypes }
    public enum FailureSeverity { None, Warning, Error, DocumentCorruption }
    public enum FailureProcessingResult { Continue, ProceedWithCommit, WaitForUserInput, ProceedWithRollBack }
    public enum ExportRange { CurrentView, VisibleRegionOfCurrentView, SetOfViews }
    public enum FitDirectionType { Horizontal, Vertical }
    public enum ImageFileType { BMP, JPEGLossless, JPEGMedium, JPEGSmallest, PNG, TARGA, TIFF }
    public enum ImageResolution { DPI_72, DPI_150, DPI_300, DPI_600 }
    public enum ZoomFitType { FitToPage, Zoom }

    /// <summary>A category; one shared instance a built-in category.</summary>
    public class Category
    {
        private static readonly Dictionary<int, Category> Known = new Dictionary<int, Category>();

        static Category()
        {
            void K(BuiltInCategory c, string name, CategoryType type) => Define(c, name, type);
            K(BuiltInCategory.OST_Walls, "Walls", CategoryType.Model);
            K(BuiltInCategory.OST_Windows, "Windows", CategoryType.Model);
            K(BuiltInCategory.OST_Doors, "Doors", CategoryType.Model);
            K(BuiltInCategory.OST_Furniture, "Furniture", CategoryType.Model);
            K(BuiltInCategory.OST_GenericModel, "Generic Models", CategoryType.Model);
            K(BuiltInCategory.OST_ProfileFamilies, "Profiles", CategoryType.Model);
            K(BuiltInCategory.OST_IOSModelGroups, "Model Groups", CategoryType.Model);
            K(BuiltInCategory.OST_Lines, "Lines", CategoryType.Annotation);
            K(BuiltInCategory.OST_GenericAnnotation, "Generic Annotations", CategoryType.Annotation);
            K(BuiltInCategory.OST_DetailComponents, "Detail Items", CategoryType.Annotation);
            K(BuiltInCategory.OST_TitleBlocks, "Title Blocks", CategoryType.Annotation);
            K(BuiltInCategory.OST_TextNotes, "Text Notes", CategoryType.Annotation);
            K(BuiltInCategory.OST_Viewports, "Viewports", CategoryType.Annotation);
            K(BuiltInCategory.OST_IOSDetailGroups, "Detail Groups", CategoryType.Annotation);
            K(BuiltInCategory.OST_MultiCategoryTags, "Multi-Category Tags", CategoryType.Annotation);
            K(BuiltInCategory.OST_SectionHeads, "Section Marks", CategoryType.Annotation);
            K(BuiltInCategory.OST_ElevationMarks, "Elevation Marks", CategoryType.Annotation);
            K(BuiltInCategory.OST_ViewportLabel, "View Titles", CategoryType.Annotation);
            K(BuiltInCategory.OST_GridHeads, "Grid Heads", CategoryType.Annotation);
            K(BuiltInCategory.OST_CalloutHeads, "Callout Heads", CategoryType.Annotation);
            K(BuiltInCategory.OST_SpotElevSymbols, "Spot Elevation Symbols", CategoryType.Annotation);
            K(BuiltInCategory.OST_ScheduleGraphics, "Schedule Graphics", CategoryType.Annotation);
            K(BuiltInCategory.OST_Views, "Views", CategoryType.Internal);
            K(BuiltInCategory.OST_Sheets, "Sheets", CategoryType.Internal);
            K(BuiltInCategory.OST_Schedules, "Schedules", CategoryType.Internal);
            K(BuiltInCategory.OST_Materials, "Materials", CategoryType.Internal);
            K(BuiltInCategory.OST_ProjectInformation, "Project Information", CategoryType.Internal);
        }

        private Category(BuiltInCategory bic, string name, CategoryType type)
        {
            Id = new ElementId((int)bic); Name = name; CategoryType = type; BuiltInCategory = bic;
        }

        public ElementId Id { get; }
        public string Name { get; }
        public CategoryType CategoryType { get; }
        public BuiltInCategory BuiltInCategory { get; }
        public bool get_AllowsVisibilityControl(View view) => CategoryType != CategoryType.Internal;
        public static Category GetCategory(Document document, BuiltInCategory categoryId) => Get(categoryId);
        public static Category GetCategory(Document document, ElementId categoryId) => Get((BuiltInCategory)categoryId.IntegerValue);
        public override string ToString() => Name;

        /// <summary>Stand-in builder: names (or renames) a built-in category, e.g. one the table lacks.</summary>
        public static Category Define(BuiltInCategory categoryId, string name, CategoryType type)
        {
            lock (Known) return Known[(int)categoryId] = new Category(categoryId, name, type);
        }

        internal static Category Get(BuiltInCategory bic)
        {
            lock (Known)
                return Known.TryGetValue((int)bic, out var c) ? c
                    : Known[(int)bic] = new Category(bic, bic.ToString(), CategoryType.Model);
        }
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class ApplicationException : System.Exception
    {
        public ApplicationException() { }
        public ApplicationException(string message) : base(message) { }
        public ApplicationException(string message, System.Exception inner) : base(message, inner) { }
    }
    public class ArgumentException : ApplicationException
    {
        public ArgumentException() { }
        public ArgumentException(string message) : base(message) { }
    }
    public class ArgumentNullException : ArgumentException
    {
        public ArgumentNullException(string message) : base(message) { }
    }
    public class ArgumentOutOfRangeException : ArgumentException
    {
        public ArgumentOutOfRangeException(string message) : base(message) { }
    }
    public class InvalidOperationException : ApplicationException
    {
        public InvalidOperationException() { }
        public InvalidOperationException(string message) : base(message) { }
    }
    public class ModificationOutsideTransactionException : InvalidOperationException
    {
        public ModificationOutsideTransactionException(string message) : base(message) { }
    }
    public class InvalidObjectException : InvalidOperationException
    {
        public InvalidObjectException(string message) : base(message) { }
    }
    public class InternalException : ApplicationException
    {
        public InternalException(string message) : base(message) { }
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Automatic, Manual, ReadOnly }
    public enum RegenerationOption { Automatic, Manual }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }
        public TransactionMode Mode { get; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class RegenerationAttribute : Attribute
    {
        public RegenerationAttribute(RegenerationOption option) { Option = option; }
        public RegenerationOption Option { get; }
    }
}

// Namespaces the add-in only imports; one placeholder type each.
namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType { NonStructural, Beam, Brace, Column, Footing, UnknownFraming }
}

namespace Autodesk.Revit.DB.Electrical
{
    public enum ElectricalSystemType { UndefinedSystemType, PowerCircuit, Data }
}

namespace Autodesk.Revit.DB.Architecture
{
    public enum StairsRunJustification { Left, Center, Right }
}
