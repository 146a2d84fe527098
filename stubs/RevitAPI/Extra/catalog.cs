// Stands in for Revit's JoinGeometryUtils (RevitAPI.dll): geometry joins between elements, kept
// per document in memory. Added for the catalog manager (RvtDataProvider.IsRvtElmntContainJoin).
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Autodesk.Revit.DB
{
    public static partial class JoinGeometryUtils
    {
        private static readonly ConditionalWeakTable<Document, HashSet<(long, long)>> _joins = new();

        public static void JoinGeometry(Document document, Element firstElement, Element secondElement)
        {
            _joins.GetOrCreateValue(document).Add((firstElement.Id.Value, secondElement.Id.Value));
        }

        public static ICollection<ElementId> GetJoinedElements(Document document, Element element)
        {
            var joins = _joins.GetOrCreateValue(document);
            return joins.Where(j => j.Item1 == element.Id.Value).Select(j => new ElementId(j.Item2))
                .Concat(joins.Where(j => j.Item2 == element.Id.Value).Select(j => new ElementId(j.Item1)))
                .ToList();
        }
    }
}

// Further members of RevitAPI.dll the catalog manager uses (RvtDataAccess, RvtExtDataStore,
// CatalogCalculationSrv): 3D views, a ray cast over the elements' bounding boxes,
// the parameter's display unit and whether an element takes a type.
namespace Autodesk.Revit.DB
{
    public partial class Element
    {
        public bool CanHaveTypeAssigned() => !(this is ElementType) && GetTypeId() != ElementId.InvalidElementId;
    }

    public partial class Parameter
    {
        public ForgeTypeId GetUnitTypeId() => DisplayUnit();
    }

    public partial class View3D : View
    {
        public View3D(Document document) : base(document) { }
    }

    public enum FindReferenceTarget { Element, Face, Edge, Curve, Mesh, All }

    public partial class ReferenceWithContext
    {
        public ReferenceWithContext(Reference reference, double proximity) { _reference = reference; Proximity = proximity; }
        private readonly Reference _reference;
        public double Proximity { get; }
        public Reference GetReference() => _reference;
    }

    /// <summary>
    /// Casts rays against the bounding boxes of the view's elements that pass the filter.
    /// </summary>
    public partial class ReferenceIntersector
    {
        private readonly ElementFilter _filter;
        private readonly View3D _view;

        public ReferenceIntersector(ElementFilter filter, FindReferenceTarget targetType, View3D view3d)
        {
            _filter = filter;
            _view = view3d;
        }

        public bool FindReferencesInRevitLinks { get; set; }

        public ReferenceWithContext FindNearest(XYZ origin, XYZ direction)
        {
            ReferenceWithContext nearest = null;
            foreach (var element in new FilteredElementCollector(_view.Document).WherePasses(_filter))
            {
                var box = element.get_BoundingBox(_view);
                if (box == null) continue;
                double? t = Hit(origin, direction, box.Min, box.Max);
                if (t.HasValue && (nearest == null || t.Value < nearest.Proximity))
                    nearest = new ReferenceWithContext(new Reference(element) { GlobalPoint = origin + direction * t.Value }, t.Value);
            }
            return nearest;
        }

        // Slab test: the entry distance of the ray into the box, or null when it misses.
        private static double? Hit(XYZ o, XYZ d, XYZ min, XYZ max)
        {
            double tMin = 0, tMax = double.MaxValue;
            double[] os = { o.X, o.Y, o.Z }, ds = { d.X, d.Y, d.Z }, mins = { min.X, min.Y, min.Z }, maxs = { max.X, max.Y, max.Z };
            for (int i = 0; i < 3; i++)
            {
                if (System.Math.Abs(ds[i]) < 1e-12)
                {
                    if (os[i] < mins[i] || os[i] > maxs[i]) return null;
                    continue;
                }
                double t1 = (mins[i] - os[i]) / ds[i], t2 = (maxs[i] - os[i]) / ds[i];
                tMin = System.Math.Max(tMin, System.Math.Min(t1, t2));
                tMax = System.Math.Min(tMax, System.Math.Max(t1, t2));
                if (tMin > tMax) return null;
            }
            return tMin;
        }
    }
}
