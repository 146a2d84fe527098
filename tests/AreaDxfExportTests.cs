// The area add-in's DXF export: a sheet's areas exported through ExportDXFService and read back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using CommunityToolkit.Mvvm.DependencyInjection;
using FENLARIA;
using FENLARIA.BL.BuisinessServices;
using FENLARIA.DL.DataServices;
using FENLARIA.DL.Helpers;
using FENLARIA.DL.LocalStorageServices;
using FENLARIA.DL.Models;
using FENLARIA.DL.RevitAccess;
using FENLARIA.PL.Helpers;
using FENLARIA.PL.Models;
using FENLARIA.SL;
using FENLARIA.SL.ExportDXF;
using Microsoft.Extensions.DependencyInjection;
using WDxf;
using Xunit;

namespace Tests
{
    public class AreaDxfExportTests
    {
        /// <summary>An A3 sheet (420 x 297 mm) holding a 1:100 area plan with one area: a 30 x 20 ft
        /// rectangle whose top side bows out 5 ft as an arc.</summary>
        private static ViewSheet SheetWithOneArea(Document doc)
        {
            using var t = new Transaction(doc, "setup");
            t.Start();
            new BasePoint(doc);
            var level = new FilteredElementCollector(doc).OfClass(typeof(Level)).Cast<Level>().First();
            var scheme = new AreaScheme(doc) { Name = "Municipal" };
            var plan = ViewPlan.CreateAreaPlan(doc, scheme.Id, level.Id);
            plan.Name = "Floor 1";
            plan.CropBoxActive = true;
            plan.CropBox = new BoundingBoxXYZ { Min = new XYZ(-5, -5, 0), Max = new XYZ(35, 30, 0) };
            plan.Outline = new BoundingBoxUV(-0.05, -0.05, 0.35, 0.30);
            plan.BoundingBox = new BoundingBoxXYZ { Min = new XYZ(-5, -5, 0), Max = new XYZ(35, 30, 0) };
            var sketch = SketchPlane.Create(doc, Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero));
            foreach (Curve c in new Curve[]
            {
                Line.CreateBound(new XYZ(0, 0, 0), new XYZ(30, 0, 0)),
                Line.CreateBound(new XYZ(30, 0, 0), new XYZ(30, 20, 0)),
                Arc.Create(new XYZ(30, 20, 0), new XYZ(0, 20, 0), new XYZ(15, 25, 0)),
                Line.CreateBound(new XYZ(0, 20, 0), new XYZ(0, 0, 0)),
            })
                doc.Create.NewAreaBoundaryLine(sketch, c, plan);
            doc.Create.NewArea(plan, new UV(15, 10));

            var family = new Family(doc) { Name = "Title", FamilyCategory = Category.GetCategory(doc, BuiltInCategory.OST_TitleBlocks) };
            var sheet = ViewSheet.Create(doc, new FamilySymbol(doc, family) { Name = "A3" }.Id);
            sheet.Name = "A-101";
            new FilteredElementCollector(doc, sheet.Id).OfCategory(BuiltInCategory.OST_TitleBlocks).First().BoundingBox =
                new BoundingBoxXYZ { Min = XYZ.Zero, Max = new XYZ(420 / 304.8, 297 / 304.8, 0) };
            Viewport.Create(doc, sheet.Id, plan.Id, new XYZ(0.7, 0.5, 0));
            t.Commit();
            return sheet;
        }

        private static double Width(WDxf.Entities.Polyline2D p) => p.Vertexes.Max(v => v.Position.X) - p.Vertexes.Min(v => v.Position.X);

        [Fact]
        public async Task Sheet_export_writes_the_frames_and_texts_of_sheet_plan_and_area_to_a_dxf_that_reads_back()
        {
            IServiceProvider services = AreaServices.Provider.Value;
            var doc = new Application().NewProjectDocument("");
            services.GetRequiredService<IRevitDataProvider>().ActiveDocument = doc;
            ExportSettings export = services.GetRequiredService<IApplicationSettingsService>().ApplicationSettings.ExportSettings;
            export.ExportPath = Directory.CreateTempSubdirectory("dxf").FullName;
            export.IsUseBlocks = false;
            ViewSheet sheet = SheetWithOneArea(doc);

            string path = await services.GetRequiredService<IExportDXFService>().Export(MUNI_TYPE.COMMON, sheet, 1, null, 0, 0);

            Assert.Equal(Path.Combine(export.ExportPath, "A-101.dxf"), path);
            DxfDocument dxf = DxfDocument.Load(path);
            var frames = dxf.Entities.Polylines2D.ToDictionary(p => p.Layer.Name);
            Assert.Equal(new[] { "AREA_FRAME", "FLOOR_FRAME", "PROJECT_FRAME" }, frames.Keys.OrderBy(k => k));
            // Drawn at model size in centimetres: the A3 sheet at 1:100 is 42 m wide, the area 30 ft.
            Assert.Equal(4200, Width(frames["PROJECT_FRAME"]), 0);
            Assert.Equal(30 * 30.48, Width(frames["AREA_FRAME"]), 1);
            // The area's arc side keeps its curve as a bulge: a 5 ft rise on a 30 ft chord.
            Assert.Equal(4, frames["AREA_FRAME"].Vertexes.Count);
            Assert.Equal(1, frames["AREA_FRAME"].Vertexes.Count(v => v.Bulge != 0));
            Assert.Equal(2 * 5 / 30.0, Math.Abs(frames["AREA_FRAME"].Vertexes.Single(v => v.Bulge != 0).Bulge), 3);
            Assert.Equal(new[] { "AREA_BLOCK", "FLOOR_BLOCK", "PROJECT_BLOCK" }, dxf.Entities.Texts.Select(x => x.Layer.Name).OrderBy(k => k));
            Assert.All(dxf.Entities.Texts, x => Assert.False(string.IsNullOrWhiteSpace(x.Value)));
        }
    }
}
