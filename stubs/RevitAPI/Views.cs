// Stand-in for Revit's API (RevitAPI.dll): views, plans, sheets and viewports held in memory.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum ViewType
    {
        Undefined = 0, FloorPlan = 1, EngineeringPlan = 115, AreaPlan = 116, CeilingPlan = 2, Elevation = 3, Section = 117,
        Detail = 118, ThreeD = 4, Schedule = 5, DraftingView = 10, DrawingSheet = 6, Legend = 11, Report = 8, ProjectBrowser = 7,
        SystemBrowser = 12, CostReport = 13, LoadsReport = 14, PresureLossReport = 15, PanelSchedule = 16, ColumnSchedule = 17, Walkthrough = 124, Rendering = 125, Internal = 214
    }

    public partial class View : Element
    {
        public View(Document document) : base(document) { Category = Category.Of(BuiltInCategory.OST_Views); }
        public ViewType ViewType { get; set; }
        public bool IsTemplate { get; set; }
        public int Scale { get; set; } = 100;
        public XYZ Origin { get; set; } = XYZ.Zero;
        public XYZ ViewDirection { get; set; } = XYZ.BasisZ;
        public XYZ UpDirection { get; set; } = XYZ.BasisY;
        public XYZ RightDirection { get; set; } = XYZ.BasisX;
        public Level GenLevel { get; set; }
        public ElementId ViewTemplateId { get; set; } = ElementId.InvalidElementId;
        public bool CropBoxActive { get; set; }
        public bool CropBoxVisible { get; set; } = true;
        public BoundingBoxXYZ CropBox { get; set; } = new BoundingBoxXYZ();
        public BoundingBoxUV Outline { get; set; } = new BoundingBoxUV();
        public bool CanBePrinted => !IsTemplate;
        internal override bool DependsOn(Element other) => base.DependsOn(other) || (GenLevel != null && other.Id == GenLevel.Id);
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
            return new ViewPlan(document) { ViewType = ViewType.AreaPlan, AreaSchemeId = areaSchemeId, GenLevel = level, LevelId = levelId, Name = level?.Name ?? "" };
        }
        internal override bool DependsOn(Element other) => base.DependsOn(other) || other.Id == AreaSchemeId;
    }

    public partial class ViewSheet : View
    {
        public ViewSheet(Document document) : base(document) { ViewType = ViewType.DrawingSheet; Category = Category.Of(BuiltInCategory.OST_Sheets); }
        public string SheetNumber { get; set; } = "";
        public bool IsPlaceholder { get; set; }
        public static ViewSheet Create(Document document, ElementId titleBlockTypeId)
        {
            document.RequireModifiable();
            var n = document.AllElements().OfType<ViewSheet>().Count() + 1;
            var sheet = new ViewSheet(document) { SheetNumber = "A" + n, Name = "Unnamed" };
            if (titleBlockTypeId != ElementId.InvalidElementId && document.GetElement(titleBlockTypeId) is FamilySymbol symbol)
                new FamilyInstance(document, symbol) { OwnerViewId = sheet.Id, Location = new LocationPoint(XYZ.Zero) };
            return sheet;
        }
        public ISet<ElementId> GetAllPlacedViews() => new HashSet<ElementId>(GetAllViewports().Select(id => ((Viewport)Document.GetElement(id)).ViewId));
        public ICollection<ElementId> GetAllViewports() =>
            Document.AllElements().OfType<Viewport>().Where(v => v.SheetId == Id).Select(v => v.Id).ToList();
    }

    public partial class Viewport : Element
    {
        public Viewport(Document document) : base(document) { Category = Category.Of(BuiltInCategory.OST_Viewports); }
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
        public XYZ GetBoxCenter() => _center;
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
    }

    public enum ViewportRotation { None = 0, Clockwise = 1, Counterclockwise = 2 }
}
