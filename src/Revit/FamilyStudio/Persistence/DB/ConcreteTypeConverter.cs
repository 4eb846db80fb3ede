/*
 * Newtonsoft converter that deserializes every value it handles as the concrete type T, so a
 * member declared as an interface or base type receives a T; writing uses normal serialization.
 */
using System;

using Newtonsoft.Json;

namespace Alreto.Revit.FamilyStudio.Persistence.DB
{
    public class ConcreteTypeConverter<T> : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return serializer.Deserialize<T>(reader);
        }

        public override bool CanConvert(Type objectType)
        {
            return true;
        }
    }
}
