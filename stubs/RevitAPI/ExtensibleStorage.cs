// Stand-in for Revit's API (RevitAPI.dll): extensible storage (schemas in a process-wide registry, entities per element) held in memory.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public enum AccessLevel { Public = 1, Application = 3 }

    public partial class SchemaBuilder
    {
        private readonly Schema _schema;
        private bool _finished;
        public SchemaBuilder(Guid guid)
        {
            if (Schema.Lookup(guid) != null) throw new Autodesk.Revit.Exceptions.ArgumentException("A schema with this GUID already exists.");
            _schema = new Schema(guid);
        }
        public SchemaBuilder SetSchemaName(string schemaName) { _schema.SchemaName = schemaName; return this; }
        public SchemaBuilder SetVendorId(string vendorId) { _schema.VendorId = vendorId; return this; }
        public SchemaBuilder SetReadAccessLevel(AccessLevel level) { _schema.ReadAccessLevel = level; return this; }
        public SchemaBuilder SetWriteAccessLevel(AccessLevel level) { _schema.WriteAccessLevel = level; return this; }
        public SchemaBuilder SetDocumentation(string documentation) { _schema.Documentation = documentation; return this; }
        public SchemaBuilder SetApplicationGUID(Guid applicationGUID) { _schema.ApplicationGUID = applicationGUID; return this; }
        public FieldBuilder AddSimpleField(string fieldName, Type fieldType)
        {
            if (_schema._fields.Any(f => f.FieldName == fieldName)) throw new Autodesk.Revit.Exceptions.ArgumentException("A field with this name already exists.");
            var field = new Field(_schema, fieldName, fieldType);
            _schema._fields.Add(field);
            return new FieldBuilder(field);
        }
        public Schema Finish()
        {
            if (_finished) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The schema has already been finished.");
            if (string.IsNullOrEmpty(_schema.SchemaName)) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The schema has no name.");
            _finished = true;
            Schema.Register(_schema);
            return _schema;
        }
    }

    public partial class FieldBuilder
    {
        private readonly Field _field;
        internal FieldBuilder(Field field) { _field = field; }
        public FieldBuilder SetDocumentation(string documentation) { _field.Documentation = documentation; return this; }
    }

    public partial class Schema
    {
        private static readonly Dictionary<Guid, Schema> _registry = new();
        internal readonly List<Field> _fields = new();
        internal Schema(Guid guid) { GUID = guid; }
        public Guid GUID { get; }
        public string SchemaName { get; internal set; }
        internal string VendorId { get; set; }
        internal string Documentation { get; set; }
        internal Guid ApplicationGUID { get; set; }
        internal AccessLevel ReadAccessLevel { get; set; } = AccessLevel.Public;
        internal AccessLevel WriteAccessLevel { get; set; } = AccessLevel.Public;
        public static Schema Lookup(Guid guid) { lock (_registry) return _registry.TryGetValue(guid, out var s) ? s : null; }
        internal static void Register(Schema s) { lock (_registry) _registry[s.GUID] = s; }
        public Field GetField(string fieldName) => _fields.FirstOrDefault(f => f.FieldName == fieldName);
        public IList<Field> ListFields() => _fields.ToList();
    }

    public partial class Field
    {
        internal Field(Schema schema, string name, Type valueType) { Schema = schema; FieldName = name; ValueType = valueType; }
        public Schema Schema { get; }
        public string FieldName { get; }
        internal Type ValueType { get; }
        internal string Documentation { get; set; }
    }

    public partial class Entity
    {
        private readonly Dictionary<string, object> _values = new();
        public Entity() { }
        public Entity(Schema schema) { Schema = schema; }
        public Entity(Guid schemaGUID) { Schema = Schema.Lookup(schemaGUID) ?? throw new Autodesk.Revit.Exceptions.ArgumentException("No schema with this GUID."); }
        public Schema Schema { get; private set; }
        public bool IsValid() => Schema != null;
        internal Entity Copy()
        {
            var e = new Entity { Schema = Schema };
            foreach (var kv in _values) e._values[kv.Key] = kv.Value;
            return e;
        }
        private Field Check(Field field, Type t)
        {
            if (!IsValid()) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The entity is not valid.");
            if (field == null || field.Schema != Schema) throw new Autodesk.Revit.Exceptions.ArgumentException("The field does not belong to the entity's schema.");
            if (t != field.ValueType) throw new Autodesk.Revit.Exceptions.ArgumentException("The type does not match the field's value type.");
            return field;
        }
        public FieldType Get<FieldType>(string fieldName) => Get<FieldType>(Schema?.GetField(fieldName));
        public FieldType Get<FieldType>(Field field)
        {
            Check(field, typeof(FieldType));
            return _values.TryGetValue(field.FieldName, out var v) ? (FieldType)v : (typeof(FieldType) == typeof(string) ? (FieldType)(object)"" : default);
        }
        public void Set<FieldType>(string fieldName, FieldType value) => Set(Schema?.GetField(fieldName), value);
        public void Set<FieldType>(Field field, FieldType value) => _values[Check(field, typeof(FieldType)).FieldName] = value;
    }

    public partial class DataStorage : Element
    {
        public DataStorage(Document document) : base(document) { }
        public static DataStorage Create(Document document)
        {
            document.RequireModifiable();
            return new DataStorage(document);
        }
    }
}
