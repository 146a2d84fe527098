// Stand-in for Revit's API (RevitAPI.dll): parameters and their definitions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum StorageType { None = 0, Integer = 1, Double = 2, String = 3, ElementId = 4 }

    public abstract partial class Definition
    {
        public string Name { get; protected set; }
        public ForgeTypeId GetDataType() => DataType;
        internal ForgeTypeId DataType { get; set; } = new ForgeTypeId("");
        internal ForgeTypeId GroupTypeId { get; set; }
    }

    public partial class InternalDefinition : Definition
    {
        public InternalDefinition(string name, BuiltInParameter builtIn = BuiltInParameter.INVALID) { Name = name; BuiltInParameter = builtIn; }
        public BuiltInParameter BuiltInParameter { get; }
        public ElementId Id => BuiltInParameter != BuiltInParameter.INVALID ? new ElementId(BuiltInParameter) : ElementId.InvalidElementId;
        internal bool VariesAcrossGroups { get; set; }
        /// <summary>For a shared parameter's definition in a document: the shared GUID.</summary>
        internal Guid? SharedGuid { get; set; }
        public void SetAllowVaryBetweenGroups(Document document, bool allowVaryBetweenGroups) => VariesAcrossGroups = allowVaryBetweenGroups;
    }

    public partial class Parameter
    {
        private object _value;
        private readonly Func<object> _get;
        private readonly Action<object> _set;

        internal Parameter(Element element, Definition definition, StorageType storageType)
        {
            Element = element; Definition = definition; StorageType = storageType;
        }
        private Parameter(Element element, BuiltInParameter bip, string label, StorageType storageType, Func<object> get, Action<object> set)
            : this(element, new InternalDefinition(label ?? bip.ToString(), bip), storageType) { _get = get; _set = set; IsReadOnly = set == null; }
        /// <summary>A built-in parameter that reads and writes the element's own data (named by its label, else by its enum name).</summary>
        internal static Parameter Live(Element element, BuiltInParameter bip, StorageType storageType, Func<object> get, Action<object> set, string label = null) =>
            new Parameter(element, bip, label, storageType, get, set);

        public Element Element { get; }
        public Definition Definition { get; }
        public StorageType StorageType { get; }
        public bool IsReadOnly { get; set; }
        internal bool FromBinding { get; set; }
        public bool IsShared => BindingMap.GuidOf(Definition) != null;
        public Guid GUID => BindingMap.GuidOf(Definition) ?? throw new Autodesk.Revit.Exceptions.InvalidOperationException("The parameter is not a shared parameter.");
        public ElementId Id => Definition is InternalDefinition d ? d.Id : ElementId.InvalidElementId;
        internal BuiltInParameter BuiltIn => Definition is InternalDefinition d ? d.BuiltInParameter : BuiltInParameter.INVALID;
        public bool HasValue => Value != null;
        private object Value => _get != null ? _get() : _value;

        internal Parameter CopyFor(Element owner) =>
            _get != null ? null : new Parameter(owner, Definition, StorageType) { _value = _value, IsReadOnly = IsReadOnly, FromBinding = FromBinding };
        internal void SetValue(object v)
        {
            if (_set != null) _set(v); else _value = v;
        }
        private bool Store(object v)
        {
            if (IsReadOnly) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The parameter is read-only.");
            Element?.Document?.RequireModifiable();
            SetValue(v);
            Element?.Touch();
            return true;
        }
        public bool Set(string value) => StorageType == StorageType.String && Store(value);
        public bool Set(double value) => StorageType switch
        {
            StorageType.Double => Store(value),
            StorageType.Integer => Store((int)value),
            _ => false
        };
        public bool Set(int value) => StorageType switch
        {
            StorageType.Integer => Store(value),
            StorageType.Double => Store((double)value),
            _ => false
        };
        public bool Set(ElementId value) => StorageType == StorageType.ElementId && Store(value);

        public string AsString() => StorageType == StorageType.String ? (string)Value : null;
        public double AsDouble() => Value switch { double d => d, int i => i, _ => 0 };
        public int AsInteger() => Value switch { int i => i, double d => (int)d, _ => 0 };
        public ElementId GetAssociatedGlobalParameter() => ElementId.InvalidElementId;
        public ElementId AsElementId() => Value as ElementId ?? ElementId.InvalidElementId;
        /// <summary>The value as shown to the user: doubles in the display unit of their spec (metric), ids by element name.</summary>
        public string AsValueString()
        {
            switch (StorageType)
            {
                case StorageType.String: return AsString();
                case StorageType.Integer: return HasValue ? AsInteger().ToString(CultureInfo.InvariantCulture) : null;
                case StorageType.ElementId:
                    var id = AsElementId();
                    return Element?.Document?.GetElement(id)?.Name ?? (id == ElementId.InvalidElementId ? "<None>" : id.ToString());
                case StorageType.Double:
                    if (!HasValue) return null;
                    var unit = DisplayUnit();
                    var v = UnitUtils.ConvertFromInternalUnits(AsDouble(), unit);
                    var sym = unit == UnitTypeId.SquareMeters ? " m²" : unit == UnitTypeId.Millimeters ? "" : "";
                    return v.ToString(unit == UnitTypeId.SquareMeters ? "0.00" : "0.##", CultureInfo.InvariantCulture) + sym;
                default: return null;
            }
        }
        internal ForgeTypeId DisplayUnit()
        {
            var spec = Definition.GetDataType();
            if (spec == SpecTypeId.Length) return UnitTypeId.Millimeters;
            if (spec == SpecTypeId.Area) return UnitTypeId.SquareMeters;
            return UnitTypeId.General;
        }
    }

    /// <summary>The element's parameters by definition name.</summary>
    public partial class ParameterMap : IEnumerable<Parameter>
    {
        private readonly List<Parameter> _items;
        internal ParameterMap(IEnumerable<Parameter> items) { _items = items.ToList(); }
        public int Size => _items.Count;
        public bool IsEmpty => _items.Count == 0;
        public bool Contains(string key) => _items.Any(p => p.Definition.Name == key);
        public Parameter get_Item(string key) => _items.FirstOrDefault(p => p.Definition.Name == key);
        [System.Runtime.CompilerServices.IndexerName("Entry")]
        public Parameter this[string key] => get_Item(key);
        public IEnumerator<Parameter> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();
    }

    public partial class ParameterSet : IEnumerable<Parameter>
    {
        private readonly List<Parameter> _items;
        internal ParameterSet(IEnumerable<Parameter> items) { _items = new List<Parameter>(items); }
        public int Size => _items.Count;
        public bool IsEmpty => _items.Count == 0;
        public IEnumerator<Parameter> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();
    }
}
