using System;
using Alreto.Common.WPFEssentials.Helpers;

namespace Alreto.Revit.FamilyStudio.Helpers
{
    public static class EnumUtils
    {
        /// <summary>
        /// The Description attribute text of an enum value, or its name in title case when it has
        /// none. Open to any type because generic callers pass their enum unconstrained.
        /// </summary>
        public static string GetDescription<T>(this T value)
        {
            return ((Enum)(object)value).Description();
        }

        /// <summary>
        /// Parses a member name; text that names no member gives defaultValue.
        /// </summary>
        public static T ToEnum<T>(this string value, T defaultValue = default) where T : struct
        {
            return Enum.TryParse(value, out T result) ? result : defaultValue;
        }
    }
}
