using System;
using System.Collections.Generic;
using Alreto.Common.RevitExtender.OperationsResults;

namespace Alreto.Common.RevitExtender
{
    /// <summary>
    /// Outcome of a unit of work: whether it succeeded and the failures it collected.
    /// </summary>
    public class GenericDoableOperationResult : IDoableOperationResult
    {
        public bool OperationSucceeded { get; set; }

        public AggregateException Exception { get; set; }
    }

    /// <summary>
    /// Outcome of a unit of work that also hands back a value.
    /// </summary>
    public class GenericDoableOperationResult<T> : GenericDoableOperationResult
    {
        public T Return { get; set; }
    }

    /// <summary>
    /// Outcome of a unit of work over many keys, with the failures kept per key.
    /// </summary>
    public class GenericDoableMappedOperation<TKey> : GenericDoableOperationResult
    {
        public MappedException<TKey> MappedException { get; set; }
    }

    public class MappedException<TKey>
    {
        private readonly Dictionary<TKey, List<Exception>> _exceptions = new();

        public void AddException(TKey key, Exception exception)
        {
            if (!_exceptions.TryGetValue(key, out var list))
                _exceptions[key] = list = new List<Exception>();
            list.Add(exception);
        }

        public IEnumerable<KeyValuePair<TKey, IEnumerable<Exception>>> GetMappedExceptions()
        {
            foreach (var pair in _exceptions)
                yield return new KeyValuePair<TKey, IEnumerable<Exception>>(pair.Key, pair.Value);
        }
    }
}
