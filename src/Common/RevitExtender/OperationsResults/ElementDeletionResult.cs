/*
 * Holds the outcome of a deletion as element ids: a dictionary from ids to id lists, a separate id
 * list, a success flag, and two AggregateException properties, Exceptions and Exception.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace Alreto.Common.RevitExtender.OperationsResults
{
    internal class ElementDeletionResult : IDoableOperationResult
    {
        public AggregateException Exceptions { get; set; }
        public Dictionary<ElementId, List<ElementId>> AffectedElements { get; set; }
        public List<ElementId> ResistingElements { get; set; }
        public bool OperationSucceeded { get; set; }
        public AggregateException Exception { get; set; }
    }
}
