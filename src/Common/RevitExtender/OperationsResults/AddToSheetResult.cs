/*
 * Holds the outcome of adding items to a sheet: each added schedule view, view or group type
 * paired with what was placed for it, the items that failed, a success flag, and aggregated
 * exceptions.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace Alreto.Common.RevitExtender.OperationsResults
{
    internal class AddToSheetResult: IDoableOperationResult
    {
        public List<(View, ScheduleSheetInstance)> AddedSchedules { get; set; }
        public List<(View, Viewport)> AddedViews { get; set; }
        public List<(GroupType, Group)> AddedGroups { get; set; }
        public List<View> FailedViews{ get; set; }
        public List<View> FailedSchedules { get; set; }
        public List<GroupType> FailedGroupTypes { get; set; }
        public bool OperationSucceeded { get; set; }
        public AggregateException Exception { get; set; }
    }
}
