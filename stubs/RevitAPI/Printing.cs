// Stand-in for the Autodesk Revit API (see Core.cs): the print settings the add-in configures, as
// plain property bags. Nothing is printed (SubmitPrint returns false).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum PrintRange { Current, Visible, Select }
    public enum ZoomType { FitToPage, Zoom }
    public enum PaperPlacementType { Center, LowerLeft, Margins }
    public enum MarginType { NoMargin, PrinterLimit, UserDefined }
    public enum PageOrientationType { Portrait, Landscape, Auto }
    public enum RasterQualityType { Low, Medium, High, Presentation }
    public enum ColorDepthType { BlackLine, GrayScale, Color }
    public enum HiddenLineViewsType { VectorProcessing, RasterProcessing }

    public class PrintManager
    {
        internal PrintManager() { }
        public string PrinterName { get; private set; } = "";
        public PrintRange PrintRange { get; set; }
        public bool CombinedFile { get; set; }
        public bool PrintToFile { get; set; }
        public string PrintToFileName { get; set; } = "";
        public PrintSetup PrintSetup { get; } = new PrintSetup();
        /// <summary>
        /// The paper sizes here are a fixed list of three names and PaperSources is a single tray;
        /// in Revit both sets come from the selected printer driver.
        /// </summary>
        public PaperSizeSet PaperSizes { get; } = new PaperSizeSet(new[] { "A4", "A3", "Letter" }.Select(n => new PaperSize(n)));
        public PaperSourceSet PaperSources { get; } = new PaperSourceSet(new[] { "Default tray" }.Select(n => new PaperSource(n)));
        public void SelectNewPrintDriver(string printerName) => PrinterName = printerName ?? "";
        /// <summary>
        /// Apply does nothing in this stub; in Revit it applies the print manager's current
        /// settings.
        /// </summary>
        public void Apply() { }
        public bool SubmitPrint() => false;
    }

    public interface IPrintSetting
    {
        PrintParameters PrintParameters { get; }
    }

    public class InSessionPrintSetting : IPrintSetting
    {
        internal InSessionPrintSetting() { }
        public PrintParameters PrintParameters { get; } = new PrintParameters();
    }

    public class PrintSetup
    {
        internal PrintSetup() { CurrentPrintSetting = InSession; }
        public InSessionPrintSetting InSession { get; } = new InSessionPrintSetting();
        public IPrintSetting CurrentPrintSetting { get; set; }
        /// <summary>
        /// SaveAs stores nothing here and only checks that the name is not empty; in Revit it saves
        /// the current settings as a named print setting in the document.
        /// </summary>
        public bool SaveAs(string newName) => !string.IsNullOrEmpty(newName);
    }

    public class PrintParameters
    {
        public ColorDepthType ColorDepth { get; set; }
        public HiddenLineViewsType HiddenLineViews { get; set; }
        public bool HideCropBoundaries { get; set; }
        public bool HideReforWorkPlanes { get; set; }
        public bool HideScopeBoxes { get; set; }
        public bool HideUnreferencedViewTags { get; set; }
        public MarginType MarginType { get; set; }
        public bool MaskCoincidentLines { get; set; }
        public PageOrientationType PageOrientation { get; set; }
        public PaperPlacementType PaperPlacement { get; set; }
        public PaperSize PaperSize { get; set; }
        public PaperSource PaperSource { get; set; }
        public RasterQualityType RasterQuality { get; set; }
        public bool ReplaceHalftoneWithThinLines { get; set; }
        public double UserDefinedMarginX { get; set; }
        public double UserDefinedMarginY { get; set; }
        public bool ViewLinksinBlue { get; set; }
        public int Zoom { get; set; } = 100;
        public ZoomType ZoomType { get; set; }
    }

    public class PaperSize
    {
        internal PaperSize(string name) { Name = name; }
        public string Name { get; }
    }

    public class PaperSource
    {
        internal PaperSource(string name) { Name = name; }
        public string Name { get; }
    }

    public class PaperSizeSet : IEnumerable
    {
        private readonly List<PaperSize> _items;
        internal PaperSizeSet(IEnumerable<PaperSize> items) { _items = items.ToList(); }
        public int Size => _items.Count;
        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    public class PaperSourceSet : IEnumerable
    {
        private readonly List<PaperSource> _items;
        internal PaperSourceSet(IEnumerable<PaperSource> items) { _items = items.ToList(); }
        public int Size => _items.Count;
        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }
}
