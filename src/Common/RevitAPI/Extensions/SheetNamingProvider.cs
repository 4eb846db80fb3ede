/*
 * Builds new sheet names, sheet numbers and view names from originals by adding configured
 * prefixes, suffixes and splitters. Sheet numbers and view names are made unique against a running
 * list. A numeric prefix is raised until no existing entry contains the candidate. The result is
 * then appended to that list, so later calls avoid it too. Sheet numbers can also have one
 * substring rewritten before that search.
 */
using Autodesk.Revit.DB;
using Alreto.Common.RevitAPI.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace Alreto.Common.RevitAPI.Extensions
{
    internal class SheetNamingProvider
    {
        public List<string> SheetNumbers { get; set; }
        public List<string> ViewNames { get; set; }

        public int SheetNumberPrefix { get; set; }

        public string SheetNumberSuffix { get; set; }
        public string SheetNumberSplitter { get; set; }

        public string SheetNamePrefix { get; set; }

        public string SheetNameSuffix { get; set; }

        public int ViewNamePrefix { get; set; }

        public string ViewNameSuffix { get; set; }
        public string ViewNameSplitter { get; set; }

        public SplitterLocation SheetNumberLocation { get; set; }
        public SplitterLocation ViewNumberLocation { get; set; }

        public string Find { get; set; }
        public string Replace { get; set; }

        public SheetNamingProvider(List<string> sheetNumbers, List<string> viewNames)
        {
            SheetNumbers = sheetNumbers;
            ViewNames = viewNames;
        }

        /// <summary>
        /// Both lists stay null with this constructor, so they must be assigned before
        /// GetSheetNumber or GetViewName is called.
        /// </summary>
        public SheetNamingProvider() { }

        public string GetSheetName(string originalName)
        {
            // Sheet names get no uniqueness check and are not recorded in any list.
            return SheetNamePrefix + originalName + SheetNameSuffix;
        }

        public string GetSheetNumber(string originalNumber)
        {
            return GetUniqueTitle(SheetNumberPrefix, SheetNumberSuffix, originalNumber, SheetNumberSplitter, SheetNumbers, SheetNumberLocation, Find, Replace);
        }

        public string GetViewName(string originalName)
        {
            return GetUniqueTitle(ViewNamePrefix, ViewNameSuffix, originalName, ViewNameSplitter, ViewNames, ViewNumberLocation);
        }

        /// <summary>
        /// The raised prefix is a local copy, so SheetNumberPrefix and ViewNamePrefix keep their
        /// values and every call starts its search from them. Example: prefix 1, splitter "-",
        /// location Start, empty suffix and title A101 give 1-A101. If the list already holds an
        /// entry containing 1-A101, the next try is 2-A101.
        /// </summary>
        string GetUniqueTitle(int prefix, string suffix, string originalTitle, string splitter, List<string> comparedList, SplitterLocation location, string find = null, string replace = null)
        {
            // Any location other than Start, End or Both leaves the splitter out on both sides.
            bool isStart = location == SplitterLocation.Start || location == SplitterLocation.Both;
            bool isEnd = location == SplitterLocation.End || location == SplitterLocation.Both;
            string startSplitter = isStart ? splitter : string.Empty;
            string endSplitter = isEnd ? splitter : string.Empty;
            // Find and Replace apply only when both are set and Find is not empty; view names never
            // pass them, so only sheet numbers are rewritten.
            string title = !string.IsNullOrEmpty(find) && replace != null && originalTitle.Contains(find) ? originalTitle.Replace(find, replace) : originalTitle;

            string name = prefix + startSplitter + title + endSplitter + suffix;

            while (comparedList.Any(x => x.Contains(name)))
            {
                prefix++;
                name = prefix + startSplitter + title + endSplitter + suffix;
            }

            comparedList.Add(name);
            return name;
        }
    }
}
