// Stand-in for Revit's API (RevitAPI.dll): views, plans, sheets and viewports held in memory.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum ViewType
    {
        FloorPlan = 1, AreaPlan = 116, DrawingSheet = 6
    }

    public partial class View : Element
    {
        public View(Document document) : base(document) { Category = Category.Of(document, BuiltInCategory.OST_Views); }
        public ViewType ViewType { get; set; }
        public bool IsTemplate { get; set; }
        public int Scale { get; set; } = 100;
        public XYZ Origin { get; set; } = XYZ.Zero;
        public Level GenLevel { get; set; }
        public ElementId ViewTemplateId { get; set; } = ElementId.InvalidElementId;
        public bool CropBoxActive { get; set; }
        public bool CropBoxVisible { get; set; } = true;
        public BoundingBoxXYZ CropBox { get; set; } = new BoundingBoxXYZ();
        public BoundingBoxUV Outline { get; set; } = new BoundingBoxUV();
        internal override bool DependsOn(Element other) => base.DependsOn(other) || (GenLevel != null && other.Id == GenLevel.Id);
        internal override void AfterCopy(Element source, Transform transform, Func<ElementId, ElementId> map)
        {
            var s = (View)source;
            _nonControlled = s._nonControlled.ToList(); _hidden = null;
            if (GenLevel != null && Document.GetElement(map(GenLevel.Id)) is Level l) GenLevel = l;
            ViewTemplateId = map(ViewTemplateId);
        }
        public SketchPlane SketchPlane { get; set; }
        private List<ElementId> _nonControlled = new();
        public ICollection<ElementId> GetNonControlledTemplateParameterIds() => _nonControlled.ToList();
        public void SetNonControlledTemplateParameterIds(ICollection<ElementId> ids) { _nonControlled = ids.ToList(); Touch(); }
        // temporary hide/isolate: the set of elements still shown, or null when not active
        private HashSet<ElementId> _hidden;
        public bool IsTemporaryHideIsolateActive() => _hidden != null;
        public void IsolateElementsTemporary(ICollection<ElementId> elementIds) => _hidden = new HashSet<ElementId>(elementIds);
        public bool IsElementVisibleInTemporaryViewMode(TemporaryViewMode mode, ElementId elementId) => _hidden == null || _hidden.Contains(elementId);
        public ViewCropRegionShapeManager GetCropRegionShapeManager() => new ViewCropRegionShapeManager(this);
        protected override Parameter BuiltInParameterOf(BuiltInParameter parameterId) => parameterId switch
        {
            BuiltInParameter.VIS_GRAPHICS_EXT_REFS => Parameter.Live(this, parameterId, StorageType.None, () => null, null),
            _ => base.BuiltInParameterOf(parameterId)
        };
        internal override IEnumerable<BuiltInParameter> OwnBuiltIns => base.OwnBuiltIns.Append(BuiltInParameter.VIS_GRAPHICS_EXT_REFS);
    }

    public enum TemporaryViewMode { TemporaryHideIsolate = 1 }
    public enum DisplayStyle { Wireframe = 1, HLR = 2 }
    public enum PlanViewPlane { TopClipPlane = 0, CutPlane = 1, BottomClipPlane = 2, ViewDepthPlane = 4 }

    public partial class PlanViewRange
    {
        private readonly Dictionary<PlanViewPlane, double> _offsets = new()
        {
            [PlanViewPlane.TopClipPlane] = 7.5, [PlanViewPlane.CutPlane] = 4, [PlanViewPlane.BottomClipPlane] = 0, [PlanViewPlane.ViewDepthPlane] = 0,
        };
        public double GetOffset(PlanViewPlane plane) => _offsets.TryGetValue(plane, out var d) ? d : 0;
    }

    /// <summary>The crop shape of a view: its crop box outline as one loop.</summary>
    public partial class ViewCropRegionShapeManager
    {
        private readonly View _view;
        internal ViewCropRegionShapeManager(View view) { _view = view; }
        public bool CanHaveShape => true;
        public IList<CurveLoop> GetCropShape()
        {
            if (_view.CropShape != null) return new List<CurveLoop> { CurveLoop.CreateViaCopy(_view.CropShape) };
            var b = _view.CropBox;
            var t = b.Transform;
            var p = new[] { new XYZ(b.Min.X, b.Min.Y, b.Min.Z), new XYZ(b.Max.X, b.Min.Y, b.Min.Z), new XYZ(b.Max.X, b.Max.Y, b.Min.Z), new XYZ(b.Min.X, b.Max.Y, b.Min.Z) }.Select(t.OfPoint).ToList();
            if (p[0].DistanceTo(p[2]) < 1e-9) return new List<CurveLoop>();
            var loop = new CurveLoop();
            for (int i = 0; i < 4; i++) loop.Append(Line.CreateBound(p[i], p[(i + 1) % 4]));
            return new List<CurveLoop> { loop };
        }
    }

    public partial class View
    {
        internal CurveLoop CropShape { get; set; }
    }

    public partial class ViewSet : System.Collections.IEnumerable
    {
        private readonly List<View> _items = new();
        public int Size => _items.Count;
        public bool IsEmpty => _items.Count == 0;
        public bool Insert(View view) { if (_items.Contains(view)) return false; _items.Add(view); return true; }
        public bool Contains(View view) => _items.Contains(view);
        public System.Collections.IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    public partial class ViewPlan : View
    {
        public ViewPlan(Document document) : base(document) { ViewType = ViewType.FloorPlan; }
        public ElementId AreaSchemeId { get; set; } = ElementId.InvalidElementId;
        public AreaScheme AreaScheme => Document.GetElement(AreaSchemeId) as AreaScheme;
        public static ViewPlan CreateAreaPlan(Document document, ElementId areaSchemeId, ElementId levelId)
        {
            document.RequireModifiable();
            var level = document.GetElement(levelId) as Level;
            var z = level?.Elevation ?? 0;
            return new ViewPlan(document)
            {
                ViewType = ViewType.AreaPlan, AreaSchemeId = areaSchemeId, GenLevel = level, LevelId = levelId, Name = level?.Name ?? "",
                Origin = new XYZ(0, 0, z), SketchPlane = SketchPlane.Create(document, Plane.CreateByNormalAndOrigin(XYZ.BasisZ, new XYZ(0, 0, z)))
            };
        }
        internal override bool DependsOn(Element other) => base.DependsOn(other) || other.Id == AreaSchemeId;
        internal override void AfterCopy(Element source, Transform transform, Func<ElementId, ElementId> map)
        {
            base.AfterCopy(source, transform, map);
            AreaSchemeId = map(AreaSchemeId);
            _colorFillSchemes = new Dictionary<ElementId, ElementId>(((ViewPlan)source)._colorFillSchemes.ToDictionary(kv => kv.Key, kv => map(kv.Value)));
        }
        internal Dictionary<ElementId, ElementId> _colorFillSchemes = new();
        public ElementId GetColorFillSchemeId(ElementId categoryId) => _colorFillSchemes.TryGetValue(categoryId, out var id) ? id : ElementId.InvalidElementId;
        public void SetColorFillSchemeId(ElementId categoryId, ElementId schemeId) { _colorFillSchemes[categoryId] = schemeId; Touch(); }
        public DisplayStyle DisplayStyle { get; set; } = DisplayStyle.Wireframe;
        public PlanViewRange GetViewRange() => _viewRange;
        private PlanViewRange _viewRange = new PlanViewRange();
    }

    public partial class ViewSheet : View
    {
        public ViewSheet(Document document) : base(document) { ViewType = ViewType.DrawingSheet; Category = Category.Of(document, BuiltInCategory.OST_Sheets); }
        public string SheetNumber { get; set; } = "";
        public static ViewSheet Create(Document document, ElementId titleBlockTypeId)
        {
            document.RequireModifiable();
            var n = document.AllElements().OfType<ViewSheet>().Count() + 1;
            var sheet = new ViewSheet(document) { SheetNumber = "A" + n, Name = "Unnamed" };
            if (titleBlockTypeId != ElementId.InvalidElementId && document.GetElement(titleBlockTypeId) is FamilySymbol symbol)
                new FamilyInstance(document, symbol) { OwnerViewId = sheet.Id, Location = new LocationPoint(XYZ.Zero) };
            return sheet;
        }
        public ICollection<ElementId> GetAllViewports() =>
            Document.AllElements().OfType<Viewport>().Where(v => v.SheetId == Id).Select(v => v.Id).ToList();
    }

    public partial class Viewport : Element
    {
        public Viewport(Document document) : base(document) { Category = Category.Of(document, BuiltInCategory.OST_Viewports); }
        public ElementId SheetId { get; internal set; } = ElementId.InvalidElementId;
        public ElementId ViewId { get; internal set; } = ElementId.InvalidElementId;
        private XYZ _center = XYZ.Zero;
        public ViewportRotation Rotation { get; set; }
        public static bool CanAddViewToSheet(Document document, ElementId viewSheetId, ElementId viewId) =>
            document.GetElement(viewSheetId) is ViewSheet && document.GetElement(viewId) is View v && v is not ViewSheet
            && !document.AllElements().OfType<Viewport>().Any(p => p.ViewId == viewId);
        public static Viewport Create(Document document, ElementId viewSheetId, ElementId viewId, XYZ point)
        {
            document.RequireModifiable();
            if (!CanAddViewToSheet(document, viewSheetId, viewId)) throw new Autodesk.Revit.Exceptions.ArgumentException("The view cannot be added to the sheet.");
            return new Viewport(document) { SheetId = viewSheetId, ViewId = viewId, OwnerViewId = viewSheetId, _center = point };
        }
        public void SetBoxCenter(XYZ point) { _center = point; Touch(); }
        /// <summary>The viewport box on the sheet: the view's crop box (or its elements' extent) at the view scale.</summary>
        public Outline GetBoxOutline()
        {
            var view = Document.GetElement(ViewId) as View;
            double w = 0, h = 0;
            if (view != null)
            {
                var box = view.CropBoxActive ? view.CropBox : BoxOf(Document.AllElements().Where(e => e.OwnerViewId == view.Id || (view.GenLevel != null && e.LevelId == view.GenLevel.Id))
                    .Select(e => e.get_BoundingBox(view)).Where(b => b != null).SelectMany(b => new[] { b.Min, b.Max }));
                if (box != null) { w = (box.Max.X - box.Min.X) / view.Scale; h = (box.Max.Y - box.Min.Y) / view.Scale; }
            }
            return new Outline(new XYZ(_center.X - w / 2, _center.Y - h / 2, 0), new XYZ(_center.X + w / 2, _center.Y + h / 2, 0));
        }
        internal override bool DependsOn(Element other) => other.Id == SheetId || other.Id == ViewId;
        internal override void AfterCopy(Element source, Transform transform, Func<ElementId, ElementId> map) { SheetId = map(SheetId); ViewId = map(ViewId); }
    }

    public enum ViewportRotation { None = 0, Clockwise = 1, Counterclockwise = 2 }
}
