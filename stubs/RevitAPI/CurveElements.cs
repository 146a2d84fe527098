// Stand-in for Revit's API (RevitAPI.dll): curve elements (model, detail and area boundary lines) and sketch planes held in memory.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class SketchPlane : Element
    {
        public SketchPlane(Document document) : base(document) { }
        internal Plane _plane = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero);
        public static SketchPlane Create(Document document, Plane plane)
        {
            document.RequireModifiable();
            return new SketchPlane(document) { _plane = plane };
        }
    }

    public partial class CurveElement : Element
    {
        public CurveElement(Document document, Curve curve) : base(document)
        {
            Location = new LocationCurve(curve);
            Category = Category.Of(document, BuiltInCategory.OST_Lines);
        }
        /// <summary>For area boundary lines: the area scheme they bound.</summary>
        internal ElementId AreaSchemeId { get; set; } = ElementId.InvalidElementId;
        internal override void AfterCopy(Element source, Transform transform, Func<ElementId, ElementId> map) => AreaSchemeId = map(AreaSchemeId);
        internal override bool DependsOn(Element other) => base.DependsOn(other) || other.Id == AreaSchemeId;
        public Curve GeometryCurve => ((LocationCurve)Location).Curve;
        public SketchPlane SketchPlane { get; set; }
        public ElementId LineStyleId { get; set; } = ElementId.InvalidElementId;
        internal static CurveElement Make(Document doc, Curve curve, bool detail) => (detail, curve) switch
        {
            (true, Line) => new DetailLine(doc, curve),
            (true, Arc) => new DetailArc(doc, curve),
            (true, _) => new DetailCurve(doc, curve),
            (false, Line) => new ModelLine(doc, curve),
            (false, Arc) => new ModelArc(doc, curve),
            (false, Ellipse) => new ModelEllipse(doc, curve),
            (false, NurbSpline) => new ModelNurbSpline(doc, curve),
            _ => new ModelCurve(doc, curve),
        };
    }

    public partial class ModelCurve : CurveElement { public ModelCurve(Document document, Curve curve) : base(document, curve) { } }
    public partial class ModelLine : ModelCurve { public ModelLine(Document document, Curve curve) : base(document, curve) { } }
    public partial class ModelArc : ModelCurve { public ModelArc(Document document, Curve curve) : base(document, curve) { } }
    public partial class ModelEllipse : ModelCurve { public ModelEllipse(Document document, Curve curve) : base(document, curve) { } }
    public partial class ModelNurbSpline : ModelCurve { public ModelNurbSpline(Document document, Curve curve) : base(document, curve) { } }
    public partial class DetailCurve : CurveElement { public DetailCurve(Document document, Curve curve) : base(document, curve) { } }
    public partial class DetailLine : DetailCurve { public DetailLine(Document document, Curve curve) : base(document, curve) { } }
    public partial class DetailArc : DetailCurve { public DetailArc(Document document, Curve curve) : base(document, curve) { } }
}

namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB;

    public partial class Document
    {
        /// <summary>An area boundary line in the plan's area scheme and level.</summary>
        public ModelCurve NewAreaBoundaryLine(SketchPlane sketchPlane, Curve geometryCurve, ViewPlan areaView)
        {
            Owner.RequireModifiable();
            if (areaView == null || areaView.ViewType != ViewType.AreaPlan) throw new Autodesk.Revit.Exceptions.ArgumentException("The view is not an area plan.");
            var c = (ModelCurve)CurveElement.Make(Owner, geometryCurve, false);
            c.Category = Category.Of(Owner, BuiltInCategory.OST_AreaSchemeLines);
            c.AreaSchemeId = areaView.AreaSchemeId;
            c.LevelId = areaView.GenLevel?.Id ?? ElementId.InvalidElementId;
            c.SketchPlane = sketchPlane;
            // a boundary line lying over another of the same scheme and level is a failure, as in Revit
            foreach (var other in Owner.AllElements().OfType<CurveElement>().Where(o => o != c && o.AreaSchemeId == c.AreaSchemeId && o.LevelId == c.LevelId))
            {
                var r = geometryCurve.Intersect(other.GeometryCurve);
                if (r == SetComparisonResult.Equal || r == SetComparisonResult.Subset || r == SetComparisonResult.Superset)
                    Owner.PostFailure(BuiltInFailures.OverlapFailures.AreaBoundaryLinesOverlap, FailureSeverity.Warning, "Area boundary lines overlap.", c.Id, other.Id);
            }
            return c;
        }

        /// <summary>An area placed at the point on the plan; its boundary is the enclosing loop of the plan's boundary lines.</summary>
        public Area NewArea(ViewPlan areaView, UV point)
        {
            Owner.RequireModifiable();
            if (areaView == null || areaView.ViewType != ViewType.AreaPlan) throw new Autodesk.Revit.Exceptions.ArgumentException("The view is not an area plan.");
            var z = areaView.GenLevel?.Elevation ?? 0;
            var number = SpatialElement.NextNumber(Owner);
            // Only a point location, number, level and scheme are set. No boundary is traced from
            // the plan's boundary lines as Revit does, so nothing ties the area to the loop around
            // the point.
            return new Area(Owner)
            {
                Name = "Area", Number = number, AreaSchemeId = areaView.AreaSchemeId,
                LevelId = areaView.GenLevel?.Id ?? ElementId.InvalidElementId, Location = new LocationPoint(new XYZ(point.U, point.V, z))
            };
        }

        public AreaTag NewAreaTag(ViewPlan areaView, Area area, UV point)
        {
            Owner.RequireModifiable();
            var type = Owner.AllElements().OfType<AreaTagType>().FirstOrDefault();
            var tag = new AreaTag(Owner) { AreaId = area.Id, OwnerViewId = areaView.Id, TagHeadPosition = new XYZ(point.U, point.V, area.Location is LocationPoint lp ? lp.Point.Z : 0) };
            if (type != null) tag.AreaTagType = type;
            return tag;
        }

        public DetailCurve NewDetailCurve(View view, Curve geometryCurve)
        {
            // The view's type is not checked, so any view takes the curve; Revit refuses views
            // that cannot hold detail curves, such as 3D views.
            Owner.RequireModifiable();
            var c = (DetailCurve)CurveElement.Make(Owner, geometryCurve, true);
            c.OwnerViewId = view.Id;
            return c;
        }
    }
}
