using System.Text;
using Newtonsoft.Json;

namespace Alreto.Revit.FamilyStudio.Helpers
{
    /// <summary>
    /// Hashes that are the same in every run, unlike string.GetHashCode, because they key data
    /// saved in JSON files between runs.
    /// </summary>
    public static class HashGenerator
    {
        private const uint FnvOffsetBasis = 2166136261;
        private const uint FnvPrime = 16777619;

        /// <summary>
        /// 32-bit FNV-1a of the UTF-8 bytes of the text.
        /// </summary>
        public static int FromString(string value)
        {
            var hash = FnvOffsetBasis;
            foreach (var b in Encoding.UTF8.GetBytes(value))
            {
                hash = unchecked((hash ^ b) * FnvPrime);
            }

            return unchecked((int)hash);
        }

        /// <summary>
        /// Hashes the object's content, its JSON form, so objects with equal content hash alike.
        /// </summary>
        public static int FromString<T>(T value)
        {
            return FromString(JsonConvert.SerializeObject(value));
        }
    }
}
