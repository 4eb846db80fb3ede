using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Alreto.Common.WPFEssentials.Helpers;

/// <summary>
/// Builds display labels for enum values.
/// </summary>
internal static class VisualEnumHelper
{

    /// <summary>
    ///   <para>
    /// Converts an enum value into its visual representation</para><para></para>
    /// </summary>
    /// <param name="value">
    /// An Enum value
    ///             </param>
    /// <param name="mapper">
    /// A dictionary for custom mapping of enum values
    ///             </param>
    public static string Description(this Enum value, Dictionary<Enum, string> mapper)
    {
        // An unmapped value falls back to title case, e.g. FLOOR_PLAN becomes "Floor Plan".
        return mapper.TryGetValue(value, out var text)
            ? text
            : CultureInfo.CurrentCulture.TextInfo.ToTitleCase(CultureInfo.CurrentCulture.TextInfo.ToLower(value.ToString().Replace("_", " ")));
    }

    /// <summary>
    ///   <para>
    /// Converts an enum value into its visual representation</para><para></para>
    /// </summary>
    /// <param name="value">
    /// An Enum value</param>
    public static string? Description(this Enum value)
    {
        // GetField returns null for flag combinations or undefined values, which makes this throw.
        var attrs = value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);

        // A DescriptionAttribute wins over the generated label, even when its text is empty.
        return attrs.Any() ? (attrs.First() as System.ComponentModel.DescriptionAttribute)?.Description : CultureInfo.CurrentCulture.TextInfo.ToTitleCase(CultureInfo.CurrentCulture.TextInfo.ToLower(value.ToString().Replace("_", " ")));
    }

    /// <summary>
    ///   <para>
    /// Gets a list of value/description pairs for the enum type</para><para></para>
    /// </summary>
    /// <param name="t">
    /// An Enum type</param>
    public static IEnumerable<VisualValueDescription> GetAllValuesAndDescriptions(Type t)
    {
        // The list is materialised at once, so labels reflect the current culture at call time.
        return !t.IsEnum
            ? throw new ArgumentException("t must be an enum type")
            : Enum.GetValues(t).Cast<Enum>().Select(e => new VisualValueDescription
            {
                Value = e,
                Description = e.Description()
            }).ToList();
    }

    /// <summary>
    ///   <para>
    /// Gets a list of value/description pairs for the enum type</para><para></para>
    /// </summary>
    /// <param name="t">
    /// An Enum type
    ///             </param>
    /// <param name="mapper">
    /// A dictionary for custom mapping of enum values
    ///             </param>
    public static IEnumerable<VisualValueDescription> GetAllValuesAndDescriptions(Type t, Dictionary<Enum, string> mapper)
    {
        return !t.IsEnum
            ? throw new ArgumentException("t must be an enum type")
            : Enum.GetValues(t).Cast<Enum>().Select(e => new VisualValueDescription
            {
                Value = e,
                Description = e.Description(mapper)
            }).ToList();
    }
}
