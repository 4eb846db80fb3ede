// Stand-in for the Autodesk Revit API (see Core.cs): extensible storage. Schemas live in one
// registry for the whole process (as in a Revit session); entities are dictionaries kept on elements
// and saved in the stand-in's files (values of type string, int, double, bool, Guid, ElementId).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RevitArgumentException = Autodesk.Revit.Exceptions.ArgumentException;
using RevitInvalidOperationException = Autodesk.Revit.Exceptions.InvalidOperationException;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public enum AccessLevel { Public, Vendor, Application }
    public enum ContainerType { Simple, Array, Map }

    public class Schema
    {
        private static readonly Dictionary<Guid, Schema> Registry = new Dictionary<Guid, Schema>();
        internal readonly List<Field> _fields = new List<Field>();

        internal Schema(Guid guid) { GUID = guid; }

        public Guid GUID { get; }
        public string SchemaName { get; internal set; }
        public string VendorId { get; internal set; }
        public string Documentation { get; internal set; }
        /// <summary>
        /// Only stored and exposed here: no Entity read or write checks ReadAccessLevel or
        /// WriteAccessLevel. Revit, by contrast, refuses Vendor- or Application-level access to
        /// add-ins the schema does not name.
        /// </summary>
        public AccessLevel ReadAccessLevel { get; internal set; }
        public AccessLevel WriteAccessLevel { get; internal set; }
        /// <summary>
        /// This is a fixed true in this stub, whereas a Revit Schema object can stop being valid,
        /// for example after its schema is erased.
        /// </summary>
        public bool IsValidObject => true;

        public Field GetField(string fieldName) => _fields.FirstOrDefault(f => f.FieldName == fieldName);
        public IList<Field> ListFields() => _fields.ToList();

        public static Schema Lookup(Guid guid) { lock (Registry) return Registry.TryGetValue(guid, out var s) ? s : null; }
        public static IList<Schema> ListSchemas() { lock (Registry) return Registry.Values.ToList(); }

        /// <summary>Stand-in builder: forgets every schema (e.g. between tests).</summary>
        public static void EraseAllSchemas() { lock (Registry) Registry.Clear(); }

        internal static Schema Register(Schema schema)
        {
            lock (Registry)
            {
                if (Registry.ContainsKey(schema.GUID)) throw new RevitArgumentException($"A schema with GUID {schema.GUID} already exists.");
                return Registry[schema.GUID] = schema;
            }
        }

        internal SchemaData ToData() => new SchemaData
        {
            Guid = GUID, Name = SchemaName, VendorId = VendorId, Documentation = Documentation,
            Fields = _fields.Select(f => new FieldData { Name = f.FieldName, ValueType = f.ValueType.FullName, Container = f.ContainerType, Documentation = f.Documentation }).ToList(),
        };

        internal static Schema FromData(SchemaData data)
        {
            var existing = Lookup(data.Guid);
            if (existing != null) return existing;
            var schema = new Schema(data.Guid) { SchemaName = data.Name, VendorId = data.VendorId, Documentation = data.Documentation };
            foreach (var f in data.Fields)
                schema._fields.Add(new Field(schema, f.Name, Type.GetType(f.ValueType) ?? typeof(ElementId).Assembly.GetType(f.ValueType) ?? typeof(string), f.Container) { Documentation = f.Documentation });
            return Register(schema);
        }
    }

    public class Field
    {
        internal Field(Schema schema, string name, Type valueType, ContainerType container)
        {
            Schema = schema; FieldName = name; ValueType = valueType; ContainerType = container;
        }

        public Schema Schema { get; }
        public string FieldName { get; }
        public Type ValueType { get; }
        public ContainerType ContainerType { get; }
        public string Documentation { get; internal set; }
    }

    public class FieldBuilder
    {
        internal readonly string _name;
        internal readonly Type _type;
        internal readonly ContainerType _container;
        internal string _documentation;
        internal FieldBuilder(string name, Type type, ContainerType container) { _name = name; _type = type; _container = container; }
        public FieldBuilder SetDocumentation(string documentation) { _documentation = documentation; return this; }
    }

    public class SchemaBuilder
    {
        private readonly Guid _guid;
        private readonly List<FieldBuilder> _fields = new List<FieldBuilder>();
        private string _name, _vendor, _documentation;
        private AccessLevel _read, _write;

        public SchemaBuilder(Guid guid) { _guid = guid; }

        public SchemaBuilder SetSchemaName(string schemaName) { _name = schemaName; return this; }
        public SchemaBuilder SetVendorId(string vendorId) { _vendor = vendorId; return this; }
        public SchemaBuilder SetDocumentation(string documentation) { _documentation = documentation; return this; }
        public SchemaBuilder SetReadAccessLevel(AccessLevel level) { _read = level; return this; }
        public SchemaBuilder SetWriteAccessLevel(AccessLevel level) { _write = level; return this; }
        public FieldBuilder AddSimpleField(string fieldName, Type fieldType) => AddField(fieldName, fieldType, ContainerType.Simple);
        /// <summary>
        /// There is no AddMapField here, unlike Revit's SchemaBuilder, so Map fields cannot be
        /// built through this builder. When one comes from a file, Entity.Get and Set handle it
        /// like a simple field.
        /// </summary>
        public FieldBuilder AddArrayField(string fieldName, Type fieldType) => AddField(fieldName, fieldType, ContainerType.Array);

        /// <summary>Names must be identifiers (letters, digits, '_', not starting with a digit).</summary>
        public Schema Finish()
        {
            if (!IsIdentifier(_name)) throw new RevitInvalidOperationException($"The schema name \"{_name}\" is not valid.");
            var schema = new Schema(_guid) { SchemaName = _name, VendorId = _vendor, Documentation = _documentation, ReadAccessLevel = _read, WriteAccessLevel = _write };
            foreach (var f in _fields) schema._fields.Add(new Field(schema, f._name, f._type, f._container) { Documentation = f._documentation });
            return Schema.Register(schema);
        }

        private FieldBuilder AddField(string name, Type type, ContainerType container)
        {
            if (!IsIdentifier(name) || _fields.Any(f => f._name == name)) throw new RevitArgumentException($"The field name \"{name}\" is not valid.");
            var fb = new FieldBuilder(name, type, container);
            _fields.Add(fb);
            return fb;
        }

        private static bool IsIdentifier(string s) =>
            !string.IsNullOrEmpty(s) && !char.IsDigit(s[0]) && s.All(c => char.IsLetterOrDigit(c) || c == '_');
    }

    /// <summary>Values of one schema. Element.GetEntity returns a copy; Element.SetEntity stores a copy.</summary>
    public class Entity
    {
        internal readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public Entity() { }
        public Entity(Schema schema) { Schema = schema ?? throw new RevitArgumentException("The schema is null."); }
        public Entity(Guid guid) : this(Schema.Lookup(guid)) { }

        public Schema Schema { get; private set; }
        public bool IsValid() => Schema != null;
        public bool IsValidObject => true;

        public FieldType Get<FieldType>(string fieldName) => Get<FieldType>(CheckField(fieldName));
        public void Set<FieldType>(string fieldName, FieldType value) => Set(CheckField(fieldName), value);

        public FieldType Get<FieldType>(Field field)
        {
            CheckField(field);
            if (!_values.TryGetValue(field.FieldName, out var value))
            {
                if (field.ContainerType == ContainerType.Array) value = Activator.CreateInstance(typeof(List<>).MakeGenericType(field.ValueType));
                else if (field.ValueType == typeof(string)) value = "";
                else if (field.ValueType.IsValueType) value = Activator.CreateInstance(field.ValueType);
            }
            if (value is IList list && field.ContainerType == ContainerType.Array) value = CopyList(list, field.ValueType);
            if (value != null && !(value is FieldType)) throw new RevitArgumentException($"Field \"{field.FieldName}\" does not hold a {typeof(FieldType).Name}.");
            return (FieldType)value;
        }

        public void Set<FieldType>(Field field, FieldType value)
        {
            CheckField(field);
            if (field.ContainerType == ContainerType.Array)
            {
                if (!(value is IList list) || list.Cast<object>().Any(v => v != null && !field.ValueType.IsInstanceOfType(v)))
                    throw new RevitArgumentException($"Field \"{field.FieldName}\" needs a list of {field.ValueType.Name}.");
                _values[field.FieldName] = CopyList(list, field.ValueType);
            }
            else
            {
                if (value != null && !field.ValueType.IsInstanceOfType(value)) throw new RevitArgumentException($"Field \"{field.FieldName}\" needs a {field.ValueType.Name}.");
                _values[field.FieldName] = value;
            }
        }

        internal Entity Copy()
        {
            var copy = new Entity { Schema = Schema };
            foreach (var pair in _values) copy._values[pair.Key] = pair.Value is IList list ? CopyList(list, list.GetType().GetGenericArguments().FirstOrDefault() ?? typeof(object)) : pair.Value;
            return copy;
        }

        private Field CheckField(string name)
        {
            if (!IsValid()) throw new RevitInvalidOperationException("The entity is not valid.");
            return Schema.GetField(name) ?? throw new RevitArgumentException($"The schema has no field \"{name}\".");
        }

        private void CheckField(Field field)
        {
            if (!IsValid()) throw new RevitInvalidOperationException("The entity is not valid.");
            if (field == null || field.Schema != Schema) throw new RevitArgumentException("The field does not belong to the entity's schema.");
        }

        private static IList CopyList(IList source, Type itemType)
        {
            var copy = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
            foreach (var item in source) copy.Add(item);
            return copy;
        }

        internal static EntityData ToData(Entity e) => new EntityData
        {
            SchemaGuid = e.Schema.GUID,
            Values = e._values.ToDictionary(v => v.Key, v => v.Value is IList list ? list.Cast<object>().Select(Text).ToList() : new List<string> { Text(v.Value) }),
        };

        internal static Entity FromData(EntityData data)
        {
            var schema = Schema.Lookup(data.SchemaGuid);
            if (schema == null) return null;
            var e = new Entity(schema);
            foreach (var pair in data.Values)
            {
                var field = schema.GetField(pair.Key);
                if (field == null) continue;
                var items = pair.Value.Select(t => Parse(t, field.ValueType)).ToList();
                e._values[pair.Key] = field.ContainerType == ContainerType.Array ? CopyList(items, field.ValueType) : items.FirstOrDefault();
            }
            return e;
        }

        private static string Text(object v) =>
            v == null ? null : v is ElementId id ? id.IntegerValue.ToString(CultureInfo.InvariantCulture) : Convert.ToString(v, CultureInfo.InvariantCulture);

        private static object Parse(string text, Type type)
        {
            if (text == null) return null;
            if (type == typeof(ElementId)) return new ElementId(int.Parse(text, CultureInfo.InvariantCulture));
            if (type == typeof(Guid)) return Guid.Parse(text);
            return type == typeof(string) ? text : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }

    internal class SchemaData
    {
        public Guid Guid;
        public string Name;
        public string VendorId;
        public string Documentation;
        public List<FieldData> Fields = new List<FieldData>();
    }

    internal class FieldData
    {
        public string Name;
        public string ValueType;
        public ContainerType Container;
        public string Documentation;
    }

    internal class EntityData
    {
        public Guid SchemaGuid;
        public Dictionary<string, List<string>> Values = new Dictionary<string, List<string>>();
    }
}
