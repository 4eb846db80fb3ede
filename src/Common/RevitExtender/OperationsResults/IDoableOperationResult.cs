using System;

namespace Alreto.Common.RevitExtender.OperationsResults
{
  /// <summary>
  /// Describes the outcome of an operation
  /// </summary>
  internal interface IDoableOperationResult
  {
    Boolean OperationSucceeded { get; set; }

    /// <summary>
    /// AggregateException lets one result carry several inner failures together.
    /// </summary>
    AggregateException Exception { get; set; }
  }
}
