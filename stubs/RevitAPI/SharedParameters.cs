// Stand-in for Revit's API (RevitAPI.dll): shared parameter files, definitions, category sets and bindings.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class ExternalDefinition : Definition
    {
        public ExternalDefinition(string name, Guid guid, ForgeTypeId dataType) { Name = name; GUID = guid; DataType = dataType; }
        public Guid GUID { get; }
        public string Description { get; set; } = "";
        public bool Visible { get; set; } = true;
        public bool UserModifiable { get; set; } = true;
    }

    public partial class Definitions : IEnumerable<Definition>
    {
        internal readonly List<Definition> _items = new();
        public int Size => _items.Count;
        public Definition get_Item(string name) => _items.FirstOrDefault(d => d.Name == name);
        public IEnumerator<Definition> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class DefinitionGroup
    {
        internal DefinitionGroup(int id, string name) { Id = id; Name = name; }
        internal int Id { get; }
        public string Name { get; }
        public Definitions Definitions { get; } = new Definitions();
    }

    public partial class DefinitionGroups : IEnumerable<DefinitionGroup>
    {
        internal readonly List<DefinitionGroup> _items = new();
        public int Size => _items.Count;
        public DefinitionGroup get_Item(string name) => _items.FirstOrDefault(g => g.Name == name);
        public IEnumerator<DefinitionGroup> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A shared parameter file (Revit's tab-separated text: *META, *GROUP, *PARAM lines).</summary>
    public partial class DefinitionFile
    {
        public DefinitionGroups Groups { get; } = new DefinitionGroups();
        internal static DefinitionFile Read(string path)
        {
            var file = new DefinitionFile();
            var byId = new Dictionary<int, DefinitionGroup>();
            foreach (var raw in File.ReadAllLines(path))
            {
                var f = raw.Split('\t');
                if (f.Length < 3 || f[0].StartsWith("*") || f[0].StartsWith("#")) continue;
                if (f[0] == "GROUP" && int.TryParse(f[1], out var gid))
                {
                    var g = new DefinitionGroup(gid, f[2]);
                    byId[gid] = g; file.Groups._items.Add(g);
                }
                else if (f[0] == "PARAM" && f.Length >= 6 && Guid.TryParse(f[1], out var guid) && int.TryParse(f[5], out var pg) && byId.TryGetValue(pg, out var grp))
                {
                    var d = new ExternalDefinition(f[2], guid, SpecOf(f[3]))
                    {
                        Visible = f.Length <= 7 || f[6] != "0",
                        Description = f.Length > 7 ? f[7] : "",
                        UserModifiable = f.Length <= 8 || f[8] != "0",
                    };
                    grp.Definitions._items.Add(d);
                }
            }
            return file;
        }
        /// <summary>
        /// Only these five type names map to their specs here, and every other data type in the
        /// file, such as YESNO or MATERIAL, becomes text, whereas Revit keeps each definition's own
        /// type.
        /// </summary>
        private static ForgeTypeId SpecOf(string dataType) => dataType switch
        {
            "LENGTH" => SpecTypeId.Length,
            "AREA" => SpecTypeId.Area,
            "ANGLE" => SpecTypeId.Angle,
            "NUMBER" => SpecTypeId.Number,
            "INTEGER" => SpecTypeId.Int.Integer,
            _ => SpecTypeId.String.Text,
        };
    }

    public partial class CategorySet : IEnumerable<Category>
    {
        private readonly List<Category> _items = new();
        public int Size => _items.Count;
        public bool IsEmpty => _items.Count == 0;
        public bool Insert(Category category)
        {
            if (_items.Any(c => c.Id == category.Id)) return false;
            _items.Add(category); return true;
        }
        public bool Contains(Category category) => _items.Any(c => c.Id == category.Id);
        public void Clear() => _items.Clear();
        public IEnumerator<Category> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract partial class Binding { }

    public abstract partial class ElementBinding : Binding
    {
        protected ElementBinding(CategorySet categories) { Categories = categories ?? new CategorySet(); }
        public CategorySet Categories { get; set; }
    }

    public partial class InstanceBinding : ElementBinding
    {
        public InstanceBinding(CategorySet categories) : base(categories) { }
    }

    public partial class TypeBinding : ElementBinding
    {
        public TypeBinding(CategorySet categories) : base(categories) { }
    }

    /// <summary>The document's parameter bindings: bound definitions appear as parameters on elements of the bound categories.</summary>
    public partial class BindingMap : IEnumerable
    {
        private readonly List<(Definition Def, Binding Bind, ForgeTypeId Group)> _items = new();
        public int Size => _items.Count;
        public bool IsEmpty => _items.Count == 0;
        private int IndexOf(Definition d) => _items.FindIndex(x => Same(x.Def, d));
        private static bool Same(Definition a, Definition b) =>
            a == b || (GuidOf(a) is Guid ga && GuidOf(b) is Guid gb ? ga == gb : GuidOf(a) == null && GuidOf(b) == null && a.Name == b.Name);
        internal static Guid? GuidOf(Definition d) => d is ExternalDefinition e ? e.GUID : (d as InternalDefinition)?.SharedGuid;
        public bool Contains(Definition key) => IndexOf(key) >= 0;
        public Binding this[Definition key] { get { var i = IndexOf(key); return i < 0 ? null : _items[i].Bind; } }
        public bool Insert(Definition key, Binding item) => Insert(key, item, GroupTypeId.Data);
        /// <summary>
        /// Neither this, ReInsert nor Remove checks that the document is modifiable, while Revit
        /// needs an open transaction to change the document's bindings.
        /// </summary>
        public bool Insert(Definition key, Binding item, ForgeTypeId parameterGroup)
        {
            if (Contains(key)) return false;
            _items.Add((key, item, parameterGroup));
            EnsureParameterElement(key);
            return true;
        }
        public bool ReInsert(Definition key, Binding item) => ReInsert(key, item, GroupTypeId.Data);
        public bool ReInsert(Definition key, Binding item, ForgeTypeId parameterGroup)
        {
            var i = IndexOf(key);
            if (i < 0) return Insert(key, item, parameterGroup);
            _items[i] = (_items[i].Def, item, parameterGroup); return true;
        }
        public bool Remove(Definition key)
        {
            var i = IndexOf(key);
            if (i < 0) return false;
            _items.RemoveAt(i); return true;
        }
        public void Clear() => _items.Clear();
        internal IEnumerable<Definition> DefinitionsFor(Element e) =>
            _items.Where(x => x.Bind is ElementBinding b && e.Category != null && b.Categories.Contains(e.Category)
                              && (x.Bind is TypeBinding) == (e is ElementType)).Select(x => x.Def);
        public IEnumerator GetEnumerator() => _items.Select(x => x.Bind).GetEnumerator();
    }

    public partial class Document
    {
        private BindingMap _bindings;
        public BindingMap ParameterBindings => _bindings ??= new BindingMap { Owner = this };
    }

    public partial class Element
    {
        /// <summary>Gives the element parameters for the definitions bound to its category (and drops those unbound since).</summary>
        internal void EnsureBoundParameters()
        {
            if (Document == null) return;
            var bound = Document.ParameterBindings.DefinitionsFor(this).ToList();
            _parameters.RemoveAll(p => p.FromBinding && !bound.Contains(p.Definition));
            foreach (var d in bound)
                if (!_parameters.Any(p => p.Definition == d))
                    _parameters.Add(new Parameter(this, d, StorageOf(d.GetDataType())) { FromBinding = true });
        }
        /// <summary>
        /// Every spec but length, area, angle, number and integer gets string storage here; Revit
        /// stores yes/no values as integers and material or other element references as element
        /// ids.
        /// </summary>
        internal static StorageType StorageOf(ForgeTypeId spec) =>
            spec == SpecTypeId.Length || spec == SpecTypeId.Area || spec == SpecTypeId.Angle || spec == SpecTypeId.Number ? StorageType.Double
            : spec == SpecTypeId.Int.Integer ? StorageType.Integer : StorageType.String;
    }
}

namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB;

    /// <summary>Application.Create: the creation members the add-ins call.</summary>
    public partial class Application
    {
        public CategorySet NewCategorySet() => new CategorySet();
        public InstanceBinding NewInstanceBinding(CategorySet categorySet) => new InstanceBinding(categorySet);
        public TypeBinding NewTypeBinding(CategorySet categorySet) => new TypeBinding(categorySet);
    }
}
