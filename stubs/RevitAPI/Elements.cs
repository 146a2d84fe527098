// Stand-in for Revit's API (RevitAPI.dll): element ids, elements, categories and locations held in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
    public partial class ElementId : IEquatable<ElementId>, IComparable<ElementId>
    {
        public static readonly ElementId InvalidElementId = new ElementId(-1L);
        public ElementId(long id) { Value = id; }
        public ElementId(int id) { Value = id; }
        public ElementId(BuiltInCategory category) { Value = (long)category; }
        public ElementId(BuiltInParameter parameter) { Value = (long)parameter; }
        public long Value { get; }
        public int IntegerValue => (int)Value;
        public bool Equals(ElementId other) => other is not null && other.Value == Value;
        public override bool Equals(object obj) => obj is ElementId o && o.Value == Value;
        public override int GetHashCode() => Value.GetHashCode();
        public int CompareTo(ElementId other) => Value.CompareTo(other.Value);
        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
        public static bool operator <(ElementId a, ElementId b) => a.Value < b.Value;
        public static bool operator >(ElementId a, ElementId b) => a.Value > b.Value;
        public override string ToString() => Value.ToString();
    }

    public partial class Document
    {
        internal readonly Dictionary<BuiltInCategory, Category> _categories = new();
    }

    public partial class Element : IDisposable
    {
        private Dictionary<Guid, Entity> _entities = new();
        internal List<Parameter> _parameters = new();
        private string _name = "";

        /// <summary>Creates the element inside the document (its id is handed out there).</summary>
        public Element(Document document)
        {
            // Revit elements have no public constructor. Here any constructor call adds the
            // element to the document, unless that document is null.
            Document = document;
            // A fresh GUID string; Revit's UniqueId is a GUID followed by the element id in
            // hexadecimal.
            UniqueId = Guid.NewGuid().ToString();
            document?.AddElement(this);
        }

        public Document Document { get; private set; }
        public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
        public string UniqueId { get; private set; }
        public bool IsValidObject => Document != null && Document.Contains(this);
        public virtual string Name
        {
            get => _name;
            set { _name = value; Touch(); }
        }
        public Category Category { get; set; }
        public ElementId LevelId { get; set; } = ElementId.InvalidElementId;
        public ElementId OwnerViewId { get; set; } = ElementId.InvalidElementId;
        public ElementId GroupId { get; set; } = ElementId.InvalidElementId;
        public bool Pinned { get; set; }
        internal ElementId TypeId { get; set; } = ElementId.InvalidElementId;
        public ElementId GetTypeId() => TypeId;
        public ElementId ChangeTypeId(ElementId typeId) { TypeId = typeId; Touch(); return Id; }
        /// <summary>Where the element stands (settable here so a document can be set up in memory).</summary>
        public virtual Location Location { get; set; }

        /// <summary>Bounding box: the one set on the element (for setting up a document in memory), else from its location.</summary>
        public BoundingBoxXYZ BoundingBox { internal get; set; }
        /// <summary>
        /// The view is ignored, so every view gives the same box; Revit may return a box specific
        /// to the view.
        /// </summary>
        public BoundingBoxXYZ get_BoundingBox(View view) => BoundingBox ?? ComputeBoundingBox();
        protected virtual BoundingBoxXYZ ComputeBoundingBox()
        {
            // A point location yields a box of zero size at that point, and locations other than
            // points and curves yield none. Revit gives the element's full extents.
            IEnumerable<XYZ> pts = Location switch
            {
                LocationPoint lp => new[] { lp.Point },
                LocationCurve lc => lc.Curve.Tessellate(),
                _ => null
            };
            return BoxOf(pts);
        }
        internal static BoundingBoxXYZ BoxOf(IEnumerable<XYZ> pts)
        {
            var list = pts?.ToList();
            if (list == null || list.Count == 0) return null;
            return new BoundingBoxXYZ
            {
                Min = new XYZ(list.Min(p => p.X), list.Min(p => p.Y), list.Min(p => p.Z)),
                Max = new XYZ(list.Max(p => p.X), list.Max(p => p.Y), list.Max(p => p.Z))
            };
        }

        // parameters
        private List<Parameter> Own { get { EnsureBoundParameters(); return _parameters; } }
        /// <summary>The built-in parameters the element shows in its parameter lists.</summary>
        internal virtual IEnumerable<BuiltInParameter> OwnBuiltIns => Enumerable.Empty<BuiltInParameter>();
        private List<Parameter> All => Own.Concat(OwnBuiltIns.Select(BuiltInParameterOf).Where(p => p != null)).ToList();
        public ParameterMap ParametersMap => new ParameterMap(All);
        public ParameterSet Parameters => new ParameterSet(All);
        public Parameter LookupParameter(string name) => All.FirstOrDefault(p => p.Definition.Name == name);
        public Parameter get_Parameter(BuiltInParameter parameterId) =>
            Own.FirstOrDefault(p => p.BuiltIn == parameterId) ?? BuiltInParameterOf(parameterId);
        public Parameter get_Parameter(Guid guid) => Own.FirstOrDefault(p => p.IsShared && p.GUID == guid);
        public Parameter get_Parameter(Definition definition) => Own.FirstOrDefault(p => p.Definition == definition || p.Definition.Name == definition.Name);
        /// <summary>Built-in parameters that read the element's own data; the others are kept as added.</summary>
        protected virtual Parameter BuiltInParameterOf(BuiltInParameter parameterId) => parameterId switch
        {
            BuiltInParameter.ELEM_TYPE_PARAM => Parameter.Live(this, parameterId, StorageType.ElementId, () => GetTypeId(), v => ChangeTypeId((ElementId)v)),
            _ => null
        };
        /// <summary>Adds a parameter to this element (how the stand-in's elements get their parameters).</summary>
        public Parameter AddParameter(Definition definition, StorageType storageType, object value = null)
        {
            var p = new Parameter(this, definition, storageType);
            if (value != null) p.SetValue(value);
            _parameters.Add(p);
            return p;
        }

        // extensible storage
        public Entity GetEntity(Schema schema) =>
            schema != null && _entities.TryGetValue(schema.GUID, out var e) ? e.Copy() : new Entity();
        public void SetEntity(Entity entity)
        {
            if (entity == null || !entity.IsValid()) throw new Autodesk.Revit.Exceptions.ArgumentException("The entity is not valid.");
            Document?.RequireModifiable();
            _entities[entity.Schema.GUID] = entity.Copy();
            Touch();
        }
        public bool DeleteEntity(Schema schema)
        {
            Document?.RequireModifiable();
            var removed = _entities.Remove(schema.GUID);
            if (removed) Touch();
            return removed;
        }
        public IList<Guid> GetEntitySchemaGuids() => _entities.Keys.ToList();

        public ICollection<ElementId> GetDependentElements(ElementFilter filter) =>
            Document.AllElements().Where(e => e.DependsOn(this) && (filter == null || filter.PassesElement(e))).Select(e => e.Id).ToList();
        internal virtual bool DependsOn(Element other) => other.Id == TypeId || other.Id == OwnerViewId || other.Id == GroupId;

        /// <summary>A copy of this element in the target document, moved by the transform (ids it refers to are mapped where given).</summary>
        internal Element CopyInto(Document target, Transform transform, IDictionary<ElementId, ElementId> idMap)
        {
            var copy = (Element)MemberwiseClone();
            copy.Document = target;
            copy.UniqueId = Guid.NewGuid().ToString();
            if (Category != null && Category.BuiltInCategory != BuiltInCategory.INVALID) copy.Category = Category.Of(target, Category.BuiltInCategory);
            copy._entities = _entities.ToDictionary(kv => kv.Key, kv => kv.Value.Copy());
            copy._parameters = _parameters.Select(p => p.CopyFor(copy)).Where(p => p != null).ToList();
            copy.Location = Location switch
            {
                LocationPoint lp => new LocationPoint(transform.OfPoint(lp.Point), lp.Rotation),
                LocationCurve lc => new LocationCurve(lc.Curve.CreateTransformed(transform)),
                _ => Location
            };
            ElementId Map(ElementId id) => id != null && idMap != null && idMap.TryGetValue(id, out var n) ? n : id;
            copy.TypeId = Map(TypeId); copy.LevelId = Map(LevelId); copy.OwnerViewId = Map(OwnerViewId); copy.GroupId = Map(GroupId);
            copy.AfterCopy(this, transform, Map);
            target.AddElement(copy);
            return copy;
        }
        /// <summary>Lets a subclass copy its own data and map the ids it holds.</summary>
        internal virtual void AfterCopy(Element source, Transform transform, Func<ElementId, ElementId> map) { }

        internal void Touch() => Document?.MarkModified(this);
        public void Dispose() { }
        public override bool Equals(object obj) => obj is Element e && e.Document == Document && e.Id == Id;
        public override int GetHashCode() => Id.GetHashCode();
    }

    public partial class ElementType : Element
    {
        public ElementType(Document document) : base(document) { }
        public string FamilyName { get; set; } = "";
    }

    public enum CategoryType { Invalid = 0, Model = 1, Annotation = 2, Internal = 3 }

    public partial class Category
    {
        internal Category(BuiltInCategory bic, string name, CategoryType type)
        {
            BuiltInCategory = bic; Name = name; CategoryType = type; Id = new ElementId(bic);
        }
        public ElementId Id { get; }
        public string Name { get; }
        public CategoryType CategoryType { get; }
        public BuiltInCategory BuiltInCategory { get; }
        public bool AllowsBoundParameters => CategoryType == CategoryType.Model || CategoryType == CategoryType.Annotation;
        /// <summary>
        /// Always empty here; Revit lists the category's subcategories.
        /// </summary>
        public CategoryNameMap SubCategories { get; } = new CategoryNameMap();
        public static Category GetCategory(Document document, BuiltInCategory categoryId) => Of(document, categoryId);
        /// <summary>
        /// Any id not in BuiltInCategory gives null here, so subcategory ids and other non-built-in
        /// category ids are not found, unlike in Revit.
        /// </summary>
        public static Category GetCategory(Document document, ElementId categoryId) =>
            Enum.IsDefined(typeof(BuiltInCategory), (BuiltInCategory)categoryId.Value) ? Of(document, (BuiltInCategory)categoryId.Value) : null;
        /// <summary>The document's category object for a built-in category (one per document, made on first use).</summary>
        internal static Category Of(Document doc, BuiltInCategory bic)
        {
            if (doc == null) return Make(bic, null);
            if (!doc._categories.TryGetValue(bic, out var c)) doc._categories[bic] = c = Make(bic, doc);
            return c;
        }
        private static Category Make(BuiltInCategory bic, Document doc)
        {
            // The name is the enum name without its OST_ prefix, such as Walls from OST_Walls, not
            // Revit's display name. The type is guessed from that name: OST_DoorTags gives
            // DoorTags and Annotation, OST_Levels gives Internal, and names not listed give Model.
            var name = bic.ToString().StartsWith("OST_") ? bic.ToString().Substring(4) : bic.ToString();
            var type = name.EndsWith("Tags") || name is "Dimensions" or "TextNotes" or "Viewports" or "AreaSchemeLines" or "Lines" or "TitleBlocks"
                ? CategoryType.Annotation
                : name is "Views" or "Sheets" or "AreaSchemes" or "ColorFillSchema" or "ProjectInformation" or "Levels" or "RvtLinks" or "RasterImages" ? CategoryType.Internal : CategoryType.Model;
            return new Category(bic, name, type) { OwnerDocument = doc };
        }
    }

    public partial class CategoryNameMap : System.Collections.Generic.IEnumerable<Category>
    {
        private readonly Dictionary<string, Category> _items = new();
        public int Size => _items.Count;
        public bool Contains(string name) => _items.ContainsKey(name);
        public Category get_Item(string name) => _items.TryGetValue(name, out var c) ? c : null;
        internal void Insert(Category c) => _items[c.Name] = c;
        public IEnumerator<Category> GetEnumerator() => _items.Values.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class Categories : CategoryNameMap
    {
        public Category get_Item(BuiltInCategory bic) => Category.Of(_doc, bic);
        [System.Runtime.CompilerServices.IndexerName("Entry")]
        public Category this[BuiltInCategory bic] => get_Item(bic);
    }

    public abstract partial class Location { }

    public partial class LocationPoint : Location
    {
        public LocationPoint(XYZ point, double rotation = 0) { Point = point; Rotation = rotation; }
        public XYZ Point { get; set; }
        public double Rotation { get; internal set; }
    }

    public partial class LocationCurve : Location
    {
        public LocationCurve(Curve curve) { Curve = curve; }
        public Curve Curve { get; set; }
    }

    public partial class Level : Element
    {
        public Level(Document document) : base(document) { Category = Category.Of(document, BuiltInCategory.OST_Levels); }
        public double Elevation { get; set; }
        /// <summary>
        /// Same as Elevation here; in Revit, Elevation is measured from the level type's elevation
        /// base and ProjectElevation from the project origin.
        /// </summary>
        public double ProjectElevation => Elevation;
        public static Level Create(Document document, double elevation)
        {
            document.RequireModifiable();
            return new Level(document) { Elevation = elevation, Name = "Level " + (document.AllElements().OfType<Level>().Count()) };
        }
    }
}
