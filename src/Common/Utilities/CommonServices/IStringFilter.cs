#region Namespaces

using System;
using System.Collections.Generic;

#endregion

namespace Alreto.Common.Utilities.CommonServices
{
  /// <summary>
  /// Defines operations, facilitating string checking and filtering
  /// </summary>
  public interface IStringFilter
  {
    /// <summary>
    /// Checks whether word passes the filter
    /// </summary>
    /// <param name="word">Word which is checked against the filter</param>
    /// <param name="filter">String representation of filter</param>
    /// <returns>Returns true, if word contains filter, otherwise returns
    /// false</returns>
    Boolean Passes( String word, String filter );
    /// <summary>
    /// Takes several words against one filter; how their results combine is left to the
    /// implementation.
    /// </summary>
    Boolean PassesCollection( String[] words, String filter );
    /// <summary>
    /// Checks word against a list of candidate strings; ignoreCase chooses case sensitivity.
    /// </summary>
    String CherryPickStringPasses( String word, List<String> inQuestionStrings,
      Boolean ignoreCase );
  }
}
