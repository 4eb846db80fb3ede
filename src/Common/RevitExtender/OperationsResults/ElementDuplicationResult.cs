/*
 * Generic outcome holder for items of type T: lists of duplicated items, item pairs and failed
 * originals, plus a success flag and an AggregateException.
 */
using System;
using System.Collections.Generic;

namespace Alreto.Common.RevitExtender.OperationsResults
{
    internal class ElementDuplicationResult<T> : IDoableOperationResult
    {
        public List<T> DuplicatedItems { get; set; }
        public List<(T,T)> PassedTuple { get; set; }
        public List<T> FailedOriginalItems { get; set; }
        public AggregateException Exception { get; set; }
        public bool OperationSucceeded { get; set; }
    }
}
