/*
 * Carries what a sheet clone produced. ViewSheetOperator.Clone fills Sheet with the source sheet,
 * plus ViewPorts, Instances, Groups (the original groups) and OperationSucceeded. It leaves
 * Schedules, Views, Message and Exception unset.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace Alreto.Common.RevitExtender.OperationsResults
{
    internal class SheetCloningResult: IDoableOperationResult
    {
        public ViewSheet Sheet { get; set; }
        public List<Viewport> ViewPorts { get; set; }
        public List<ScheduleSheetInstance> Instances { get; set; }
        public List<View> Schedules { get; set; }
        public List<View> Views { get; set; }
        public List<Group> Groups { get; set; }
        public string Message { get; set; }
        public bool OperationSucceeded { get; set; }
        public AggregateException Exception { get; set; }
    }
}
