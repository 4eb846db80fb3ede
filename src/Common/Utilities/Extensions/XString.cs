using System;
using System.Collections.Generic;
using System.Linq;

namespace Alreto.Common.Utilities.Extensions
{
    internal static class XString
    {
        /// <summary>
        /// Drops every character that is not a letter or a digit, e.g. "Door-01 (A)" gives "Door01A".
        /// </summary>
        public static string ExtractDigitsAndLetters(string value)
        {
            return new string(value.Where(char.IsLetterOrDigit).ToArray());
        }

        /// <summary>
        /// True when every word of the text (split at whitespace) is one of the given words.
        /// </summary>
        public static bool AllWordsInsideWord(this string word, List<string> words, bool ignoreCase)
        {
            var comparer = ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal;
            return word.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
                .All(w => words.Contains(w, comparer));
        }

        public static string FirstCharToUpper(this string value)
        {
            return char.ToUpperInvariant(value[0]) + value.Substring(1);
        }
    }
}
