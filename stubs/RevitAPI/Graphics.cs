// Stand-in for Revit's API (RevitAPI.dll): faces, graphics styles, fill patterns, subcategories and dimensions held in memory.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum ShellLayerType { Exterior = 0 }
    public enum GraphicsStyleType { Projection = 1 }
    public enum FillPatternTarget { Drafting = 0 }
    public enum CurveIntersectResultOption { Simple = 0 }

    public abstract partial class Face : GeometryObject
    {
        public abstract IntersectionResult Project(XYZ point);
        public abstract XYZ ComputeNormal(UV point);
    }

    /// <summary>A flat face: origin, two in-plane unit directions (u, v) and its normal.</summary>
    public partial class PlanarFace : Face
    {
        internal PlanarFace(XYZ origin, XYZ xVector, XYZ yVector) { Origin = origin; XVector = xVector.Normalize(); YVector = yVector.Normalize(); }
        internal XYZ Origin { get; }
        internal XYZ XVector { get; }
        internal XYZ YVector { get; }
        internal XYZ FaceNormal => XVector.CrossProduct(YVector).Normalize();
        /// <summary>
        /// The plane is treated as unbounded, so any point gets a result, with Distance being its
        /// height off the plane; Revit's Face.Project gives null when the nearest point lies
        /// outside the face.
        /// </summary>
        public override IntersectionResult Project(XYZ point)
        {
            var d = point - Origin;
            var uv = new UV(d.DotProduct(XVector), d.DotProduct(YVector));
            var q = Origin + XVector * uv.U + YVector * uv.V;
            return new IntersectionResult { UVPoint = uv, XYZPoint = q, Distance = q.DistanceTo(point) };
        }
        public override XYZ ComputeNormal(UV point) => FaceNormal;
    }

    public partial class Reference
    {
        internal GeometryObject Geometry { get; set; }
    }

    public partial class Element
    {
        public GeometryObject GetGeometryObjectFromReference(Reference reference) => reference?.ElementId == Id ? reference.Geometry : null;
    }

    public static partial class HostObjectUtils
    {
        /// <summary>The wall's side face: the vertical plane half its width out from the location line, facing that side.</summary>
        public static IList<Reference> GetSideFaces(Element hostObject, ShellLayerType side)
        {
            if (hostObject is not Wall wall || wall.Location is not LocationCurve lc) return new List<Reference>();
            var c = lc.Curve;
            var mid = c.Evaluate(0.5, true);
            var dir = c.ComputeDerivatives(0.5, true).BasisX.Normalize();
            var outward = side == ShellLayerType.Exterior ? wall.Orientation : -wall.Orientation;
            var origin = mid + outward * (wall.Width / 2);
            // x along the wall, y up: the normal x × y points outward when x is chosen accordingly
            var x = XYZ.BasisZ.CrossProduct(outward).Normalize();
            // The side face here is one unbounded plane through the location curve's midpoint,
            // offset by half the wall's width. Revit instead returns references to the wall's
            // modeled side faces, which are bounded, and curved on an arc wall.
            var face = new PlanarFace(origin, x, XYZ.BasisZ);
            return new List<Reference> { new Reference(wall) { Geometry = face } };
        }
    }

    public partial class GraphicsStyle : Element
    {
        public GraphicsStyle(Document document, Category category, GraphicsStyleType type) : base(document)
        {
            Name = category.Name;
        }
    }

    public partial class Category
    {
        public Color LineColor { get; set; } = new Color(0, 0, 0);
        private readonly Dictionary<GraphicsStyleType, GraphicsStyle> _styles = new();
        internal Document OwnerDocument { get; set; }
        /// <summary>The category's graphics style in its document (made on first use).</summary>
        public GraphicsStyle GetGraphicsStyle(GraphicsStyleType type)
        {
            if (OwnerDocument == null) return null;
            if (!_styles.TryGetValue(type, out var s) || !s.IsValidObject) _styles[type] = s = new GraphicsStyle(OwnerDocument, this, type);
            return s;
        }
        internal Category(Category parent, string name) : this(BuiltInCategory.INVALID, name, parent.CategoryType) { }
    }

    public partial class Categories
    {
        private Document _doc;
        internal Categories(Document doc) { _doc = doc; }
        /// <summary>A new subcategory of the parent, held by the document.</summary>
        public Category NewSubcategory(Category parentCategory, string name)
        {
            _doc.RequireModifiable();
            if (parentCategory.SubCategories.Contains(name)) throw new Autodesk.Revit.Exceptions.ArgumentException("The subcategory already exists.");
            var sub = new Category(parentCategory, name) { OwnerDocument = _doc };
            parentCategory.SubCategories.Insert(sub);
            return sub;
        }
    }

    public partial class CurveElement
    {
        public Element LineStyle
        {
            get => Document.GetElement(LineStyleId);
            set => LineStyleId = value?.Id ?? ElementId.InvalidElementId;
        }
    }

    public partial class FillPattern
    {
        public FillPattern(string name, FillPatternTarget target, bool isSolidFill) { Name = name; Target = target; IsSolidFill = isSolidFill; }
        public string Name { get; }
        public FillPatternTarget Target { get; }
        public bool IsSolidFill { get; }
    }

    public partial class FillPatternElement : Element
    {
        public FillPatternElement(Document document, FillPattern pattern) : base(document) { _pattern = pattern; Name = pattern.Name; }
        private readonly FillPattern _pattern;
        public FillPattern GetFillPattern() => _pattern;
    }

    public partial class Dimension : Element
    {
        public Dimension(Document document, Curve curve) : base(document) { Curve = curve; Category = Category.Of(document, BuiltInCategory.OST_Dimensions); }
        public Curve Curve { get; }
        public FamilyParameter FamilyLabel { get; set; }
    }

    public partial class CurveIntersectResult
    {
        internal CurveIntersectResult(SetComparisonResult result) { Result = result; }
        public SetComparisonResult Result { get; }
    }

    public partial class Curve
    {
        public CurveIntersectResult Intersect(Curve curve, CurveIntersectResultOption resultOption) => new CurveIntersectResult(Intersect(curve));
    }
}
