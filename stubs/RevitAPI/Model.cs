// Stand-in for Revit's API (RevitAPI.dll): model elements (walls, groups, links, base point) held in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class WallType : ElementType
    {
        public WallType(Document document) : base(document) { Category = Category.Of(document, BuiltInCategory.OST_Walls); }
        public double Width { get; set; }
        protected override Parameter BuiltInParameterOf(BuiltInParameter parameterId) => parameterId switch
        {
            BuiltInParameter.WALL_ATTR_WIDTH_PARAM => Parameter.Live(this, parameterId, StorageType.Double, () => Width, v => Width = (double)v),
            _ => base.BuiltInParameterOf(parameterId)
        };
    }

    public partial class Wall : Element
    {
        public Wall(Document document, Curve locationCurve, WallType type = null) : base(document)
        {
            Category = Category.Of(document, BuiltInCategory.OST_Walls);
            Location = new LocationCurve(locationCurve);
            if (type != null) TypeId = type.Id;
        }
        public WallType WallType => Document.GetElement(TypeId) as WallType;
        public double Width => WallType?.Width ?? 0;
        internal bool Flipped { get; set; }
        /// <summary>The exterior side: left of the location line's direction in plan, as for walls drawn clockwise (flipped walls face the other way).</summary>
        public XYZ Orientation
        {
            get
            {
                var c = ((LocationCurve)Location).Curve;
                var d = c.ComputeDerivatives(0.5, true).BasisX.Normalize();
                var o = new XYZ(-d.Y, d.X, 0);
                return Flipped ? -o : o;
            }
        }
        protected override BoundingBoxXYZ ComputeBoundingBox()
        {
            var c = ((LocationCurve)Location).Curve;
            var h = Width / 2;
            var pts = c.Tessellate().SelectMany(p => new[] { p + new XYZ(h, h, 0), p - new XYZ(h, h, 0) });
            return BoxOf(pts);
        }
    }

    public partial class GroupType : ElementType
    {
        public GroupType(Document document) : base(document) { }
    }

    public partial class Group : Element
    {
        public Group(Document document, GroupType type) : base(document) { if (type != null) { TypeId = type.Id; Name = type.Name; } }
        public GroupType GroupType
        {
            get => Document.GetElement(TypeId) as GroupType;
            set { TypeId = value.Id; Touch(); }
        }
        public IList<ElementId> GetMemberIds() => Document.AllElements().Where(e => e.GroupId == Id).Select(e => e.Id).ToList();
        public ICollection<ElementId> UngroupMembers()
        {
            Document.RequireModifiable();
            var ids = GetMemberIds();
            foreach (var id in ids) Document.GetElement(id).GroupId = ElementId.InvalidElementId;
            Document.Delete(Id);
            return ids;
        }
        internal override bool DependsOn(Element other) => other.Id == TypeId;
    }

    /// <summary>A placed link: another document shown through a transform.</summary>
    public partial class RevitLinkInstance : Element
    {
        private readonly Document _linked;
        public RevitLinkInstance(Document document, Document linkedDocument, Transform transform) : base(document)
        {
            Category = Category.Of(document, BuiltInCategory.OST_RvtLinks);
            _linked = linkedDocument;
            if (_linked != null) _linked.IsLinked = true;
            _transform = transform ?? Transform.Identity;
            Name = linkedDocument?.Title ?? "";
        }
        private Transform _transform;
        public Document GetLinkDocument() => _linked;
        public Transform GetTotalTransform() => _transform;
    }

    public partial class BasePoint : Element
    {
        public BasePoint(Document document) : base(document) { Category = Category.Of(document, BuiltInCategory.OST_ProjectBasePoint); }
        public bool IsShared { get; set; }
        public XYZ Position { get; set; } = XYZ.Zero;
        public XYZ SharedPosition { get; set; } = XYZ.Zero;
        public static BasePoint GetProjectBasePoint(Document document) =>
            document.AllElements().OfType<BasePoint>().FirstOrDefault(b => !b.IsShared) ?? new BasePoint(document);
    }

    public partial class ElementSet : IEnumerable
    {
        private readonly List<Element> _items = new();
        public int Size => _items.Count;
        public bool IsEmpty => _items.Count == 0;
        public bool Insert(Element element) { if (_items.Contains(element)) return false; _items.Add(element); return true; }
        public bool Contains(Element element) => _items.Contains(element);
        public void Clear() => _items.Clear();
        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }
}
