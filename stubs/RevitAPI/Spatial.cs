// Stand-in for Revit's API (RevitAPI.dll): spatial elements (areas, rooms, area schemes, tags, boundaries) held in memory.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class AreaScheme : Element
    {
        public AreaScheme(Document document) : base(document) { Category = Category.Of(document, BuiltInCategory.OST_AreaSchemes); }
        public bool IsGrossBuildingArea { get; set; }
    }

    public enum SpatialElementBoundaryLocation { Finish = 0, Center = 1 }

    public partial class SpatialElementBoundaryOptions
    {
        public SpatialElementBoundaryLocation SpatialElementBoundaryLocation { get; set; } = SpatialElementBoundaryLocation.Finish;
        public bool StoreFreeBoundaryFaces { get; set; }
    }

    public partial class BoundarySegment
    {
        private readonly Curve _curve;
        internal BoundarySegment(ElementId elementId, Curve curve) { ElementId = elementId; _curve = curve; }
        public ElementId ElementId { get; }
        public Curve GetCurve() => _curve;
    }

    /// <summary>A room or area: placed at a point, bounded by the boundary curves around it.</summary>
    public abstract partial class SpatialElement : Element
    {
        protected SpatialElement(Document document) : base(document) { }
        public string Number { get; set; } = "";
        public Level Level => Document.GetElement(LevelId) as Level;
        public IList<IList<BoundarySegment>> GetBoundarySegments(SpatialElementBoundaryOptions options) =>
            Location is LocationPoint lp ? BoundaryLoops.Find(BoundaryCurves(), lp.Point) : new List<IList<BoundarySegment>>();
        /// <summary>The curves (with the element each comes from) that may bound this element.</summary>
        internal abstract IEnumerable<(ElementId Id, Curve Curve)> BoundaryCurves();
        /// <summary>Enclosed area: outer loop minus islands (0 when not enclosed).</summary>
        public double Area
        {
            get
            {
                var loops = GetBoundarySegments(new SpatialElementBoundaryOptions());
                return loops.Count == 0 ? 0 : Math.Abs(BoundaryLoops.SignedArea(loops[0])) - loops.Skip(1).Sum(l => Math.Abs(BoundaryLoops.SignedArea(l)));
            }
        }
        protected override BoundingBoxXYZ ComputeBoundingBox()
        {
            var loops = GetBoundarySegments(new SpatialElementBoundaryOptions());
            return loops.Count == 0 ? base.ComputeBoundingBox() : BoxOf(loops[0].SelectMany(s => s.GetCurve().Tessellate()));
        }
        /// <summary>Parameters Revit shows for rooms and areas (name, number, area), under their labels.</summary>
        internal override IEnumerable<BuiltInParameter> OwnBuiltIns => base.OwnBuiltIns.Concat(new[] { BuiltInParameter.ROOM_NAME, BuiltInParameter.ROOM_NUMBER, BuiltInParameter.ROOM_AREA });
        protected override Parameter BuiltInParameterOf(BuiltInParameter parameterId) => parameterId switch
        {
            BuiltInParameter.ROOM_NAME => Parameter.Live(this, parameterId, StorageType.String, () => Name, v => Name = (string)v, "Name"),
            BuiltInParameter.ROOM_NUMBER => Parameter.Live(this, parameterId, StorageType.String, () => Number, v => { Number = (string)v; Touch(); }, "Number"),
            BuiltInParameter.ROOM_AREA => Parameter.Live(this, parameterId, StorageType.Double, () => Area, null, "Area"),
            _ => base.BuiltInParameterOf(parameterId)
        };
        internal static string NextNumber(Document doc) =>
            ((doc.AllElements().OfType<SpatialElement>().Select(s => int.TryParse(s.Number, out var n) ? n : 0).DefaultIfEmpty(0).Max()) + 1).ToString();
    }

    public partial class Area : SpatialElement
    {
        public Area(Document document) : base(document) { Category = Category.Of(document, BuiltInCategory.OST_Areas); }
        public ElementId AreaSchemeId { get; set; } = ElementId.InvalidElementId;
        public AreaScheme AreaScheme => Document.GetElement(AreaSchemeId) as AreaScheme;
        internal override IEnumerable<(ElementId, Curve)> BoundaryCurves() =>
            Document.AllElements().OfType<CurveElement>()
                .Where(c => c.AreaSchemeId == AreaSchemeId && AreaSchemeId != ElementId.InvalidElementId && c.LevelId == LevelId)
                .Select(c => (c.Id, c.GeometryCurve));
        protected override Parameter BuiltInParameterOf(BuiltInParameter parameterId) => parameterId switch
        {
            BuiltInParameter.AREA_SCHEME_NAME => Parameter.Live(this, parameterId, StorageType.String, () => AreaScheme?.Name, null),
            _ => base.BuiltInParameterOf(parameterId)
        };
        internal override bool DependsOn(Element other) => base.DependsOn(other) || other.Id == AreaSchemeId || other.Id == LevelId;
        internal override void AfterCopy(Element source, Transform transform, Func<ElementId, ElementId> map) => AreaSchemeId = map(AreaSchemeId);
    }

    public partial class AreaTagType : ElementType
    {
        public AreaTagType(Document document) : base(document) { Category = Category.Of(document, BuiltInCategory.OST_AreaTags); }
    }

    public partial class AreaTag : Element
    {
        public AreaTag(Document document) : base(document) { Category = Category.Of(document, BuiltInCategory.OST_AreaTags); }
        internal ElementId AreaId { get; set; } = ElementId.InvalidElementId;
        public Area Area => Document.GetElement(AreaId) as Area;
        internal XYZ TagHeadPosition { get; set; } = XYZ.Zero;
        public bool HasLeader { get; set; }
        public AreaTagType AreaTagType
        {
            get => Document.GetElement(TypeId) as AreaTagType;
            set => TypeId = value?.Id ?? ElementId.InvalidElementId;
        }
        internal override bool DependsOn(Element other) => base.DependsOn(other) || other.Id == AreaId;
        internal override void AfterCopy(Element source, Transform transform, Func<ElementId, ElementId> map)
        {
            AreaId = map(AreaId); TagHeadPosition = transform.OfPoint(((AreaTag)source).TagHeadPosition);
        }
    }

    public partial class ColorFillScheme : Element
    {
        private List<ColorFillSchemeEntry> _entries = new();
        internal override void AfterCopy(Element source, Transform transform, Func<ElementId, ElementId> map)
        {
            _entries = ((ColorFillScheme)source)._entries.Select(e => e.Copy()).ToList();
            AreaSchemeId = map(AreaSchemeId); CategoryId = map(CategoryId);
        }
        public ColorFillScheme(Document document) : base(document) { Category = Category.Of(document, BuiltInCategory.OST_ColorFillSchema); }
        public ElementId CategoryId { get; set; } = ElementId.InvalidElementId;
        public ElementId AreaSchemeId { get; set; } = ElementId.InvalidElementId;
        public ElementId ParameterDefinition { get; set; } = ElementId.InvalidElementId;
        public string Title { get; set; } = "";
        public StorageType StorageType { get; set; } = StorageType.String;
        public ElementId Duplicate(string name)
        {
            Document.RequireModifiable();
            var copy = new ColorFillScheme(Document)
            {
                Name = name, CategoryId = CategoryId, AreaSchemeId = AreaSchemeId, ParameterDefinition = ParameterDefinition,
                Title = Title, StorageType = StorageType
            };
            copy._entries.AddRange(_entries.Select(e => e.Copy()));
            return copy.Id;
        }
        public IList<ColorFillSchemeEntry> GetEntries() => _entries.Select(e => e.Copy()).ToList();
        public void AddEntry(ColorFillSchemeEntry entry)
        {
            if (_entries.Any(e => e.Key == entry.Key)) throw new Autodesk.Revit.Exceptions.ArgumentException("An entry with this value already exists.");
            _entries.Add(entry.Copy()); Touch();
        }
        public void RemoveEntry(ColorFillSchemeEntry entry) { _entries.RemoveAll(e => e.Key == entry.Key); Touch(); }
        internal override bool DependsOn(Element other) => base.DependsOn(other) || other.Id == AreaSchemeId;
    }

    public partial class ColorFillSchemeEntry
    {
        public ColorFillSchemeEntry(StorageType storageType) { StorageType = storageType; }
        public StorageType StorageType { get; }
        public Color Color { get; set; } = new Color(255, 255, 255);
        public ElementId FillPatternId { get; set; } = ElementId.InvalidElementId;
        public bool IsVisible { get; set; } = true;
        private object _value;
        public string GetStringValue() => _value as string;
        public void SetStringValue(string value) => _value = value;
        internal string Key => _value?.ToString() ?? "";
        internal ColorFillSchemeEntry Copy() => new ColorFillSchemeEntry(StorageType) { Color = Color, FillPatternId = FillPatternId, IsVisible = IsVisible, _value = _value };
    }

    public partial class Color
    {
        public Color(byte red, byte green, byte blue) { Red = red; Green = green; Blue = blue; }
        public byte Red { get; set; }
        public byte Green { get; set; }
        public byte Blue { get; set; }
    }

    /// <summary>Finds the boundary loops around a point in a set of plan curves (splits at crossings, drops dead ends, traces faces).</summary>
    internal static partial class BoundaryLoops
    {
        private const double Tol = 1e-6;
        /// <summary>Ends closer than this join (about Revit's vertex tolerance).</summary>
        private const double Join = 5e-4;

        private sealed class Piece { public ElementId Id; public Curve Source; public XYZ A, B; }

        public static IList<IList<BoundarySegment>> Find(IEnumerable<(ElementId Id, Curve Curve)> curves, XYZ point)
        {
            var result = new List<IList<BoundarySegment>>();
            var pieces = Split(curves.ToList());
            // vertices
            var verts = new List<XYZ>();
            int V(XYZ p)
            {
                for (int i = 0; i < verts.Count; i++) if (Math.Abs(verts[i].X - p.X) < Join && Math.Abs(verts[i].Y - p.Y) < Join) return i;
                verts.Add(new XYZ(p.X, p.Y, point.Z)); return verts.Count - 1;
            }
            var edges = pieces.Select(p => (a: V(p.A), b: V(p.B), p)).Where(e => e.a != e.b).ToList();
            // drop dead ends
            bool changed = true;
            while (changed)
            {
                changed = false;
                var deg = new Dictionary<int, int>();
                foreach (var e in edges) { deg[e.a] = deg.GetValueOrDefault(e.a) + 1; deg[e.b] = deg.GetValueOrDefault(e.b) + 1; }
                var keep = edges.Where(e => deg[e.a] > 1 && deg[e.b] > 1).ToList();
                if (keep.Count != edges.Count) { edges = keep; changed = true; }
            }
            // half-edges and faces (each face traced with the region on its left)
            var half = new List<(int from, int to, Piece p)>();
            foreach (var e in edges) { half.Add((e.a, e.b, e.p)); half.Add((e.b, e.a, e.p)); }
            double Ang(int from, int to) => Math.Atan2(verts[to].Y - verts[from].Y, verts[to].X - verts[from].X);
            var outgoing = half.Select((h, i) => (h, i)).GroupBy(x => x.h.from).ToDictionary(g => g.Key, g => g.OrderBy(x => Ang(x.h.from, x.h.to)).Select(x => x.i).ToList());
            var used = new bool[half.Count];
            var faces = new List<List<int>>();
            for (int s = 0; s < half.Count; s++)
            {
                if (used[s]) continue;
                var face = new List<int>();
                int cur = s;
                while (!used[cur])
                {
                    used[cur] = true; face.Add(cur);
                    var h = half[cur];
                    // next: at h.to, the outgoing edge turning most to the left (previous in angle order from the reverse edge)
                    var outs = outgoing[h.to];
                    var back = Ang(h.to, h.from);
                    int idx = outs.FindIndex(i => half[i].to == h.from && Math.Abs(Ang(h.to, half[i].to) - back) < 1e-12);
                    cur = outs[(idx - 1 + outs.Count) % outs.Count];
                }
                faces.Add(face);
            }
            List<XYZ> Poly(List<int> f) => f.Select(i => verts[half[i].from]).ToList();
            double Signed(List<XYZ> poly) { double a = 0; for (int i = 0; i < poly.Count; i++) { var p = poly[i]; var q = poly[(i + 1) % poly.Count]; a += p.X * q.Y - q.X * p.Y; } return a / 2; }
            // the smallest counter-clockwise face holding the point
            var outer = faces.Where(f => Signed(Poly(f)) > Tol && Inside(Poly(f), point)).OrderBy(f => Signed(Poly(f))).FirstOrDefault();
            if (outer == null) return result;
            var outerPoly = Poly(outer);
            result.Add(Segments(outer, half, verts));
            // islands: clockwise (outside) faces of other parts lying inside the outer loop and not holding the point
            var outerVerts = new HashSet<int>(outer.Select(i => half[i].from));
            var holes = faces.Where(f => Signed(Poly(f)) < -Tol && !f.Any(i => outerVerts.Contains(half[i].from))
                                          && Inside(outerPoly, verts[half[f[0]].from]) && !Inside(Poly(f), point)).ToList();
            holes = holes.Where(h => !holes.Any(o => o != h && Inside(Poly(o), verts[half[h[0]].from]))).ToList();
            foreach (var h in holes) result.Add(Segments(h, half, verts));
            return result;
        }

        /// <summary>Signed plan area of a loop: chords by the shoelace sum, plus the exact circular segment of each arc.</summary>
        public static double SignedArea(IList<BoundarySegment> loop)
        {
            double a = 0;
            foreach (var c in loop.Select(s => s.GetCurve()))
            {
                var pts = c is Arc ? new List<XYZ> { c.GetEndPoint(0), c.GetEndPoint(1) } : c.Tessellate();
                for (int i = 1; i < pts.Count; i++) a += (pts[i - 1].X * pts[i].Y - pts[i].X * pts[i - 1].Y) / 2;
                if (c is Arc arc)
                {
                    var theta = Math.Abs(arc.GetEndParameter(1) - arc.GetEndParameter(0));
                    a += Math.Sign(arc.Normal.Z) * arc.Radius * arc.Radius / 2 * (theta - Math.Sin(theta));
                }
            }
            return a;
        }

        private static bool Inside(List<XYZ> poly, XYZ p)
        {
            bool c = false;
            for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
                if ((poly[i].Y > p.Y) != (poly[j].Y > p.Y) && p.X < (poly[j].X - poly[i].X) * (p.Y - poly[i].Y) / (poly[j].Y - poly[i].Y) + poly[i].X) c = !c;
            return c;
        }

        /// <summary>Joins the consecutive pieces of one source curve into one boundary segment.</summary>
        private static IList<BoundarySegment> Segments(List<int> face, List<(int from, int to, Piece p)> half, List<XYZ> verts)
        {
            bool SameSource(int i, int j) => half[face[i]].p.Source == half[face[j]].p.Source && half[face[i]].p.Id == half[face[j]].p.Id;
            // start at a change of source so a run is not cut in two
            int start = 0;
            for (int i = 0; i < face.Count; i++)
                if (!SameSource(i, (i - 1 + face.Count) % face.Count)) { start = i; break; }
            var list = new List<BoundarySegment>();
            var run = new List<XYZ>();
            Piece src = null;
            for (int k = 0; k < face.Count; k++)
            {
                var h = half[face[(start + k) % face.Count]];
                if (src != null && (src.Source != h.p.Source || src.Id != h.p.Id))
                {
                    list.Add(new BoundarySegment(src.Id, Rebuild(src.Source, run)));
                    run = new List<XYZ>();
                }
                if (run.Count == 0) run.Add(verts[h.from]);
                run.Add(verts[h.to]);
                src = h.p;
            }
            if (src != null) list.Add(new BoundarySegment(src.Id, Rebuild(src.Source, run)));
            return list;
        }

        private static bool Same(XYZ a, XYZ b) => a != null && b != null && a.DistanceTo(b) < Join;

        private static Curve Rebuild(Curve source, List<XYZ> pts)
        {
            var a = pts[0]; var b = pts[^1];
            if (source is Line || pts.Count == 2 && source is not Arc) return Line.Between(a, b);
            if (source is Arc && pts.Count >= 3)
            {
                try { return Arc.Create(a, b, pts[pts.Count / 2]); }
                catch (Autodesk.Revit.Exceptions.ArgumentException) { return Line.Between(a, b); }
            }
            return pts.Count == 2 ? Line.Between(a, b) : NurbSpline.CreateCurve(pts, pts.Select(_ => 1.0).ToList());
        }

        /// <summary>Flattens the curves to straight pieces (arcs and splines tessellated) and splits them where they cross.</summary>
        private static List<Piece> Split(List<(ElementId Id, Curve Curve)> curves)
        {
            var raw = new List<Piece>();
            foreach (var (id, c) in curves)
            {
                if (c == null || !c.IsBound) continue;
                var t = c.Tessellate().Select(p => new XYZ(p.X, p.Y, 0)).ToList();
                for (int i = 1; i < t.Count; i++)
                    if (t[i].DistanceTo(t[i - 1]) > Tol) raw.Add(new Piece { Id = id, Source = c, A = t[i - 1], B = t[i] });
            }
            var result = new List<Piece>();
            foreach (var p in raw)
            {
                var cuts = new List<double> { 0, 1 };
                var d = p.B - p.A; var len2 = d.DotProduct(d);
                foreach (var q in raw)
                {
                    if (q == p) continue;
                    var x = Line.SegmentIntersection(p.A, p.B, q.A, q.B, true, true);
                    if (x != null) cuts.Add((x - p.A).DotProduct(d) / len2);
                    // touching ends (T-junctions, collinear overlaps)
                    foreach (var e in new[] { q.A, q.B })
                    {
                        var s = (e - p.A).DotProduct(d) / len2;
                        if (s > 0 && s < 1 && (p.A + d * s).DistanceTo(e) < Join) cuts.Add(s);
                    }
                }
                cuts = cuts.Distinct().OrderBy(s => s).ToList();
                for (int i = 1; i < cuts.Count; i++)
                {
                    var a = p.A + d * cuts[i - 1]; var b = p.A + d * cuts[i];
                    if (a.DistanceTo(b) > Join) result.Add(new Piece { Id = p.Id, Source = p.Source, A = a, B = b });
                }
            }
            // collinear overlaps give duplicates: keep one
            var unique = new List<Piece>();
            foreach (var p in result)
                if (!unique.Any(u => (Same(u.A, p.A) && Same(u.B, p.B)) || (Same(u.A, p.B) && Same(u.B, p.A)))) unique.Add(p);
            return unique;
        }
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    public partial class Room : SpatialElement
    {
        public Room(Document document) : base(document) { Category = Category.Of(document, BuiltInCategory.OST_Rooms); }
        internal override IEnumerable<(ElementId, Curve)> BoundaryCurves() =>
            Document.AllElements().OfType<Wall>().Where(w => w.LevelId == LevelId && w.Location is LocationCurve)
                .Select(w => (w.Id, ((LocationCurve)w.Location).Curve));
    }
}
