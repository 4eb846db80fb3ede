/*
 * Holds print options as plain properties and applies them to a Revit PrintManager in one call.
 * ConfigurePrinterManagerToCurrentSettings selects the print driver first. It then writes zoom,
 * placement, margins, paper size and source, output path, orientation, quality, colour and
 * visibility flags into the manager's current print setting. The string properties MrginType,
 * RasterQualType and ColorDpthType are labels used as keys into the static label dictionaries.
 * GetFullPathOfCombinedFile builds the single output path used when files are combined.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Alreto.Common.RevitAPI.Extensions
{
    internal class PrintingSettingsProvider
    {
        #region printing provider
        public bool ViewLinksinBlue { get; set; }
        public bool HideRefOrWorkPlanes { get; set; }
        public bool HideUnreferencedViewTags { get; set; }
        public bool MaskCoincidentLines { get; set; }
        public bool HideCropBoundaries { get; set; }
        public bool HideScopeBoxes { get; set; }
        public bool ReplaceHalfToneWithThinLines { get; set; }
        public bool CombineFiles { get; set; }
        public bool FitToPage { get; set; }
        public bool Zoom { get; set; }
        public bool VectorProcessing { get; set; }
        public bool RasterProcessing { get; set; }
        public bool Center { get; set; }
        public bool OffsetCorner { get; set; }
        public bool Portrait { get; set; }
        public bool Landscape { get; set; }
        public string CurrentPaperSize { get; set; }
        public string CurrentPaperSource { get; set; }
        public string FileName { get; set; }
        public string FolderName { get; set; }
        public string MrginType { get; set; }
        public string ColorDpthType { get; set; }
        public string RasterQualType { get; set; }
        public string PrinterName { get; set; }
        public double UserDefinedMarginX { get; set; }
        public double UserDefinedMarginY { get; set; }
        public int ZoomValue { get; set; }

        /// <summary>
        /// Maps display labels to MarginType values. The configure method looks MrginType up here
        /// and also finds the user-defined label by reverse search, so the UserDefined entry must
        /// stay in this dictionary or First throws.
        /// </summary>
        public static Dictionary<string, MarginType> MarginTypeLabels = new Dictionary<string, MarginType>()
        {
            { "No Margin",MarginType.NoMargin},
            { "Printer limit",MarginType.PrinterLimit},
            { "User defined",MarginType.UserDefined},
        };
        public static Dictionary<string, RasterQualityType> RasterQualityTypeLabels = new Dictionary<string, RasterQualityType>()
        {
            { "Low",RasterQualityType.Low},
            { "Medium",RasterQualityType.Medium},
            { "High",RasterQualityType.High},
            { "Presentation",RasterQualityType.Presentation},
        };
        public static Dictionary<string, ColorDepthType> ColorDepthTypeLabels = new Dictionary<string, ColorDepthType>()
        {
            { "Black line",ColorDepthType.BlackLine},
            { "Gray scale",ColorDepthType.GrayScale},
            { "Color",ColorDepthType.Color},
        };

        /// <summary>
        /// Example: FolderName "Out" and FileName "Set" give "Out\Set.pdf". The extension is always
        /// appended, so FileName should not carry one.
        /// </summary>
        public string GetFullPathOfCombinedFile() => Path.Combine(FolderName, FileName) + ".pdf";
        public void ConfigurePrinterManagerToCurrentSettings(PrintManager manager)
        {
            // The driver is chosen before anything else, and the PaperSizes and PaperSources
            // searched below are read from the manager after this selection.
            manager.SelectNewPrintDriver(PrinterName);
            manager.PrintRange = PrintRange.Select;
            manager.CombinedFile = CombineFiles;

            var printSettings = manager.PrintSetup.CurrentPrintSetting;

            // Zoom alone decides the zoom type: false gives fit-to-page.
            printSettings.PrintParameters.ZoomType = Zoom ? ZoomType.Zoom : ZoomType.FitToPage;
            // When Center is false, placement follows the margins, which is why the margin type is
            // set only in that case below.
            printSettings.PrintParameters.PaperPlacement = Center ? PaperPlacementType.Center : PaperPlacementType.Margins;

            if (Zoom)
            {
                printSettings.PrintParameters.Zoom = ZoomValue;
            }
            // The margin label is looked up only when not centered, so with Center true an unknown
            // MrginType does not throw here.
            if (!Center)
            {
                printSettings.PrintParameters.MarginType = manager.PrintSetup.CurrentPrintSetting.PrintParameters.MarginType = MarginTypeLabels[MrginType];
            }
            // The reverse lookup yields the label mapped to UserDefined ("User defined"). The
            // custom X and Y offsets are written only when that label is chosen, even if Center is
            // true.
            var customMrginName = MarginTypeLabels.Keys.First(k => MarginTypeLabels[k] == MarginType.UserDefined);
            if (MrginType == customMrginName)
            {
                printSettings.PrintParameters.UserDefinedMarginX = UserDefinedMarginX;
                printSettings.PrintParameters.UserDefinedMarginY = UserDefinedMarginY;
            }

            // Paper sizes are matched by exact, case-sensitive name. If none matches, the setting
            // keeps its previous paper size; the paper source search below behaves the same way.
            foreach (PaperSize item in manager.PaperSizes)
            {
                if (item.Name.Equals(CurrentPaperSize))
                {
                    manager.PrintSetup.CurrentPrintSetting.PrintParameters.PaperSize = item;
                    break;
                }
            }
            foreach (PaperSource item in manager.PaperSources)
            {
                if (item.Name.Equals(CurrentPaperSource))
                {
                    manager.PrintSetup.CurrentPrintSetting.PrintParameters.PaperSource = item;
                    break;
                }
            }


            // The output file path is set only when combining; otherwise the manager keeps its own
            // value.
            if (CombineFiles)
            {
                manager.PrintToFileName = GetFullPathOfCombinedFile();
            }

            // Landscape alone decides the orientation: false gives portrait.
            printSettings.PrintParameters.PageOrientation = Landscape ? PageOrientationType.Landscape : PageOrientationType.Portrait;
            // These two lookups always run, so RasterQualType and ColorDpthType must be exact
            // keys, e.g. "Medium" and "Gray scale"; any other string throws KeyNotFoundException.
            printSettings.PrintParameters.RasterQuality = RasterQualityTypeLabels[RasterQualType];
            printSettings.PrintParameters.ColorDepth = ColorDepthTypeLabels[ColorDpthType];

            // VectorProcessing alone decides: false gives raster processing for hidden-line views.
            printSettings.PrintParameters.HiddenLineViews = manager.PrintSetup.CurrentPrintSetting.PrintParameters.HiddenLineViews = VectorProcessing ? HiddenLineViewsType.VectorProcessing : HiddenLineViewsType.RasterProcessing;
            printSettings.PrintParameters.HideCropBoundaries = HideCropBoundaries;
            printSettings.PrintParameters.HideReforWorkPlanes = HideRefOrWorkPlanes;
            printSettings.PrintParameters.HideScopeBoxes = HideScopeBoxes;
            printSettings.PrintParameters.HideUnreferencedViewTags = HideUnreferencedViewTags;
            printSettings.PrintParameters.MaskCoincidentLines = MaskCoincidentLines;
            printSettings.PrintParameters.ReplaceHalftoneWithThinLines = ReplaceHalfToneWithThinLines;
            printSettings.PrintParameters.ViewLinksinBlue = ViewLinksinBlue; 
        }
        #endregion
    }
}
