using System;

namespace Alreto.Revit.FamilyStudio.Helpers
{
    public static class RandomString
    {
        /// <summary>
        /// A short suffix such as "_3f9a1c" (an underscore and six hex digits), allowed in Revit
        /// names.
        /// </summary>
        public static string Get()
        {
            return "_" + Guid.NewGuid().ToString("N").Substring(0, 6);
        }
    }
}
