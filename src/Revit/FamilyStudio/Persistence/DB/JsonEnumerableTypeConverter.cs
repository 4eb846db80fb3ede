/*
 * Reads a JSON array into a HashSet of T, skipping nulls and duplicates as judged by T's equality.
 * Writing uses the serializer's normal handling.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Alreto.Revit.FamilyStudio.Persistence.DB
{
    public class JsonEnumerableTypeConverter<T> : JsonConverter<IEnumerable<T>> where T : class
    {
        public override IEnumerable<T> ReadJson(JsonReader reader, System.Type objectType, IEnumerable<T> existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var array = new HashSet<T>();
            if (reader.TokenType == JsonToken.StartArray)
            {
                // Steps past StartArray. Each later Read moves from an item's last token to the
                // next item or to EndArray.
                reader.Read();
                while (reader.TokenType != JsonToken.EndArray)
                {
                    var item = serializer.Deserialize<T>(reader);
                    if (item is not null)
                    {
                        array.Add(item);
                    }
                    reader.Read();
                }
            }
            // Any token other than the start of an array yields an empty set.
            return array;
        }

        public override void WriteJson(JsonWriter writer, IEnumerable<T> value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }
    }
}
