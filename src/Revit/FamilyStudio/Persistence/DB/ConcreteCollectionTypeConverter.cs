using System.Collections.Generic;

using Newtonsoft.Json;

using System;

namespace Alreto.Revit.FamilyStudio.Persistence.DB
{
    /// <summary>
    /// Reads a JSON array as TItem elements into a new TCollection, letting an interface-typed
    /// collection of TBaseItem load as concrete items.
    /// </summary>
    public class ConcreteCollectionTypeConverter<TCollection, TItem, TBaseItem> : JsonConverter
        where TCollection : ICollection<TBaseItem>, new()
        where TItem : TBaseItem
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var collection = new TCollection();

            // Items are read as TItem, so every array element must fit that concrete type. A
            // null in the JSON reads as an empty collection.
            var collectionItems = serializer.Deserialize<IEnumerable<TItem>>(reader);

            foreach (TItem item in collectionItems ?? Array.Empty<TItem>())
                collection.Add(item);

            return collection;
        }

        public override bool CanConvert(Type objectType)
        {
            // Matches any type assignable to ICollection<TBaseItem>, so it should be attached only
            // where that is wanted.
            return typeof(ICollection<TBaseItem>).IsAssignableFrom(objectType);
        }
    }
}
