/*
 * Holds the results of two bulk Revit operations. One is duplication of items of any type, with
 * old/new pairs and failed originals. The other is element deletion. Callers set every property,
 * and each list or exception stays null until set.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Alreto.Common.RevitAPI.Extensions.OperationsResults;

class DuplicationResult<T>
{
    public List<T>? DuplicatedItems { get; set; }

    public List<(T OldItem, T NewItem)>? PassedTuple { get; set; }

    public List<T>? FailedOriginalItems { get; set; }

    public AggregateException? Exception { get; set; }

    public bool AllDuplicated { get; set; }
}

public class ElementsDeletionResult
{
    public AggregateException? Exceptions { get; set; }

    public Dictionary<ElementId, List<ElementId>>? AffectedElements { get; set; }

    public List<ElementId>? ResistingElements { get; set; }

    public bool AllDeleted { get; set; }
}
