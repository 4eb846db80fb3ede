#region Namespaces

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

#endregion

namespace Alreto.Common.Utilities.CommonServices
{
  /// <summary>
  /// Matches search text regardless of case; in a filter '*' stands for any run of characters
  /// and '?' for any one character, so "*" alone passes every word.
  /// </summary>
  public class CaseInsensitiveStringFilter : IStringFilter
  {
    public Boolean Passes( String word, String filter )
    {
      var pattern = Regex.Escape( filter ).Replace( @"\*", ".*" ).Replace( @"\?", "." );
      return Regex.IsMatch( word ?? String.Empty, pattern,
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant );
    }

    /// <summary>
    /// True when any of the words passes the filter.
    /// </summary>
    public Boolean PassesCollection( String[] words, String filter )
    {
      return words.Any( w => Passes( w, filter ) );
    }

    /// <summary>
    /// Keeps, in order, the words of the clause that are among the candidate strings, joined by
    /// spaces; an empty string when none is.
    /// </summary>
    public String CherryPickStringPasses( String word, List<String> inQuestionStrings,
      Boolean ignoreCase )
    {
      var comparer = ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal;
      return String.Join( " ", word.Split( (Char[]) null, StringSplitOptions.RemoveEmptyEntries )
        .Where( w => inQuestionStrings.Contains( w, comparer ) ) );
    }
  }
}
