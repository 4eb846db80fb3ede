/*
 * Collects the outcome of cloning a sheet: the new sheet, the viewports, schedule instances,
 * schedules, views and groups it holds, a success flag and a message.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace Alreto.Common.RevitAPI.Extensions
{
    internal class SheetCloneResult
    {
        public ViewSheet Sheet { get; set; }
        public List<Viewport> ViewPorts { get; set; }
        public List<ScheduleSheetInstance> Instances { get; set; }
        public List<View> Schedules { get; set; }
        public List<View> Views { get; set; }
        public List<Group> Groups { get; set; }
        public bool Succedded { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// All lists start empty rather than null, so callers can add to them or iterate them
        /// without null checks.
        /// </summary>
        public SheetCloneResult()
        {
            ViewPorts = new List<Viewport>();
            Instances = new List<ScheduleSheetInstance>();
            Schedules = new List<View>();
            Views = new List<View>();
            Groups = new List<Group>();
        }
    }
}
