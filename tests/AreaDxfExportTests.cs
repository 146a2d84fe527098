// The area add-in's DXF export: a sheet's areas exported through ExportDXFService and read back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using FENLARIA;
using FENLARIA.DL.LocalStorageServices;
using FENLARIA.DL.Models;
using FENLARIA.DL.RevitAccess;
using FENLARIA.PL.Models;
using FENLARIA.SL;
using FENLARIA.SL.ExportDXF;
using WDxf;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Joins the AreaRulesTests collection, which has parallel runs turned off, because ExportSheet
    /// sets the document of the shared Revit data provider just as those tests do.
    /// </summary>
    [Collection(nameof(AreaRulesTests))]
    public class AreaDxfExportTests
    {
        /// <summary>An A3 sheet (420 x 297 mm) holding a 1:100 area plan with one area: a 30 x 20 ft
        /// rectangle whose top side bows out 5 ft as an arc.</summary>
        private static ViewSheet SheetWithOneArea(Document doc, string name)
        {
            // Builds an area plan whose crop box spans 40 x 35 ft. Its sheet outline is that box
            // divided by 100 (-0.05..0.35 by -0.05..0.30 ft), so the plan sits on the sheet at
            // 1:100.
            using var t = new Transaction(doc, "setup");
            t.Start();
            // Uses the first level of the new project document as the plan's level.
            var level = new FilteredElementCollector(doc).OfClass(typeof(Level)).Cast<Level>().First();
            var scheme = new AreaScheme(doc) { Name = "Municipal" };
            var plan = ViewPlan.CreateAreaPlan(doc, scheme.Id, level.Id);
            plan.Name = "Floor 1";
            plan.CropBoxActive = true;
            plan.CropBox = new BoundingBoxXYZ { Min = new XYZ(-5, -5, 0), Max = new XYZ(35, 30, 0) };
            plan.Outline = new BoundingBoxUV(-0.05, -0.05, 0.35, 0.30);
            plan.BoundingBox = new BoundingBoxXYZ { Min = new XYZ(-5, -5, 0), Max = new XYZ(35, 30, 0) };
            var sketch = SketchPlane.Create(doc, Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero));
            // Four boundary curves close the area: three straight sides, and an arc from (30,20)
            // through (15,25) to (0,20) that rises 5 ft over the 30 ft top side.
            foreach (Curve c in new Curve[]
            {
                Line.CreateBound(new XYZ(0, 0, 0), new XYZ(30, 0, 0)),
                Line.CreateBound(new XYZ(30, 0, 0), new XYZ(30, 20, 0)),
                Arc.Create(new XYZ(30, 20, 0), new XYZ(0, 20, 0), new XYZ(15, 25, 0)),
                Line.CreateBound(new XYZ(0, 20, 0), new XYZ(0, 0, 0)),
            })
                doc.Create.NewAreaBoundaryLine(sketch, c, plan);
            // The area's point (15,10) lies inside the rectangle, so it picks up the closed
            // boundary drawn above.
            doc.Create.NewArea(plan, new UV(15, 10));

            var family = new Family(doc) { Name = "Title", FamilyCategory = Category.GetCategory(doc, BuiltInCategory.OST_TitleBlocks) };
            var sheet = ViewSheet.Create(doc, new FamilySymbol(doc, family) { Name = "A3" }.Id);
            sheet.Name = name;
            // Sizes the title block to A3 in feet (420 / 304.8 ≈ 1.378 by 297 / 304.8 ≈ 0.974), so
            // the export can take the sheet's size from it.
            new FilteredElementCollector(doc, sheet.Id).OfCategory(BuiltInCategory.OST_TitleBlocks).First().BoundingBox =
                new BoundingBoxXYZ { Min = XYZ.Zero, Max = new XYZ(420 / 304.8, 297 / 304.8, 0) };
            // Places the viewport at (0.7, 0.5) ft, near the middle of the A3 sheet.
            Viewport.Create(doc, sheet.Id, plan.Id, new XYZ(0.7, 0.5, 0));
            t.Commit();
            return sheet;
        }

        /// <summary>
        /// Spread of the vertexes along X. For the area frame the arc's bulge adds no X extent, so
        /// this is still the 30 ft side.
        /// </summary>
        private static double Width(WDxf.Entities.Polyline2D p) => p.Vertexes.Max(v => v.Position.X) - p.Vertexes.Min(v => v.Position.X);

        /// <summary>Exports the sheet of a new project (texts or blocks for the data) and reads the DXF back.</summary>
        private static async Task<(string Path, string Folder, DxfDocument Dxf)> ExportSheet(bool useBlocks, string sheetName = "A-101", string underlay = null)
        {
            // Each call starts a fresh project and makes it the active document of the shared
            // provider that the export services read.
            var doc = new Application().NewProjectDocument("");
            HostApp.GetSrv<IRevitDataProvider>().ActiveDocument = doc;
            // The municipality's data, downloaded as the add-in does when a project is made; the export reads the local copy.
            await HostApp.GetSrv<IMuniDataService>().GetActualMuniData(MUNI_TYPE.COMMON);
            ExportSettings export = HostApp.GetSrv<IApplicationSettingsService>().ApplicationSettings.ExportSettings;
            // A new temporary folder per call. ExportPath is a shared setting, so after several
            // calls it names the folder of the last one, which is where ExportIndex then writes.
            export.ExportPath = Directory.CreateTempSubdirectory("dxf").FullName;
            export.IsUseBlocks = useBlocks;
            ViewSheet sheet = SheetWithOneArea(doc, sheetName);

            // The returned path is the written file, which is read back with the WDxf loader.
            string path = await HostApp.GetSrv<IExportDXFService>().Export(MUNI_TYPE.COMMON, sheet, 1, underlay, 0, 0);

            return (path, export.ExportPath, DxfDocument.Load(path));
        }

        [Fact]
        public async Task Sheet_export_writes_the_frames_and_texts_of_sheet_plan_and_area_to_a_dxf_that_reads_back()
        {
            var (path, folder, dxf) = await ExportSheet(useBlocks: false);

            // The sheet file is named after the sheet and lands in the export folder.
            Assert.Equal(Path.Combine(folder, "A-101.dxf"), path);
            // ToDictionary throws on a repeated layer, so this also requires exactly one polyline
            // per layer.
            var frames = dxf.Entities.Polylines2D.ToDictionary(p => p.Layer.Name);
            Assert.Equal(new[] { "AREA_FRAME", "FLOOR_FRAME", "PROJECT_FRAME" }, frames.Keys.OrderBy(k => k));
            // Drawn at model size in centimetres: the A3 sheet at 1:100 is 42 m wide, the area 30 ft.
            Assert.Equal(4200, Width(frames["PROJECT_FRAME"]), 0);
            // 30 ft is 914.4 cm; the frame is compared to one decimal.
            Assert.Equal(30 * 30.48, Width(frames["AREA_FRAME"]), 1);
            // The area's arc side keeps its curve as a bulge: a 5 ft rise on a 30 ft chord.
            Assert.Equal(4, frames["AREA_FRAME"].Vertexes.Count);
            Assert.Equal(1, frames["AREA_FRAME"].Vertexes.Count(v => v.Bulge != 0));
            // A bulge is twice the arc's rise over its chord: 2 · 5 / 30 ≈ 0.333. The sign depends
            // on the drawing direction, hence Math.Abs.
            Assert.Equal(2 * 5 / 30.0, Math.Abs(frames["AREA_FRAME"].Vertexes.Single(v => v.Bulge != 0).Bulge), 3);
            // Without blocks, each of the three data blocks is written as text on its own layer.
            Assert.Equal(new[] { "AREA_BLOCK", "FLOOR_BLOCK", "PROJECT_BLOCK" }, dxf.Entities.Texts.Select(x => x.Layer.Name).OrderBy(k => k));
            Assert.All(dxf.Entities.Texts, x => Assert.False(string.IsNullOrWhiteSpace(x.Value)));
        }

        [Fact]
        public async Task Sheet_export_with_a_pdf_underlay_adds_it_to_the_dxf()
        {
            string pdf = Path.Combine(Directory.CreateTempSubdirectory("pdf").FullName, "plan.pdf");
            File.WriteAllText(pdf, "%PDF-1.4");

            var (_, _, dxf) = await ExportSheet(useBlocks: false, underlay: pdf);

            // The definition keeps only the file name, not the full temporary path that was passed
            // in.
            Assert.Equal("plan.pdf", Assert.Single(dxf.Entities.Underlays).Definition.File);
        }

        [Fact]
        public async Task Sheet_export_with_blocks_inserts_the_municipal_blocks_with_their_attributes_filled()
        {
            var (_, _, dxf) = await ExportSheet(useBlocks: true);

            // With blocks on, the data comes as inserts and no text is written.
            Assert.Empty(dxf.Entities.Texts);
            var inserts = dxf.Entities.Inserts.ToDictionary(i => i.Layer.Name);
            Assert.Equal(new[] { "AREA_BLOCK", "FLOOR_BLOCK", "PROJECT_BLOCK" }, inserts.Keys.OrderBy(k => k));
            // Each block is named after its file and keeps the file's drawing and attribute definitions.
            Assert.Equal("COMMON_AREA", inserts["AREA_BLOCK"].Block.Name);
            Assert.NotEmpty(inserts["AREA_BLOCK"].Block.Entities);
            // Single throws if a tag is missing or appears twice on the insert.
            string Value(string layer, string tag) => inserts[layer].Attributes.Single(a => a.Tag == tag).Value;
            Assert.Equal("1", Value("PROJECT_BLOCK", "level"));
            Assert.Equal("Floor 1", Value("FLOOR_BLOCK", "ROOM_NAME"));
            Assert.Equal("1", Value("AREA_BLOCK", "NUMBER"));
            // Attributes stay where the block file puts them relative to the insertion point.
            WDxf.Entities.Insert area = inserts["AREA_BLOCK"];
            WDxf.Entities.AttributeDefinition number = area.Block.AttributeDefinitions.Single(d => d.Tag == "NUMBER");
            // Worked through with the same rule as the Insert constructor: an insert at Y = 100
            // with a definition at Y = 5 and the block origin at Y = 0 puts the attribute at 105.
            Assert.Equal(area.Position.Y + number.Position.Y - area.Block.Origin.Y, area.Attributes.Single(a => a.Tag == "NUMBER").Position.Y, 6);
        }

        [Fact]
        public async Task Index_export_sets_the_sheet_dxfs_side_by_side_in_one_file_and_removes_them()
        {
            var first = await ExportSheet(useBlocks: true, "A-101");
            // This second call leaves ExportPath on its own folder, so the index is expected in
            // second.Folder.
            var second = await ExportSheet(useBlocks: true, "A-102");

            string index = HostApp.GetSrv<IExportDXFService>().ExportIndex(MUNI_TYPE.COMMON, new List<string> { first.Path, second.Path }, "Tower");

            Assert.Equal(Path.Combine(second.Folder, "Tower.dxf"), index);
            // The sheet files given to ExportIndex are deleted once they are merged.
            Assert.False(File.Exists(first.Path) || File.Exists(second.Path));
            DxfDocument dxf = DxfDocument.Load(index);
            // The last sheet sits at X = 0 and the one before it one sheet width (4200 cm) to its right.
            var sheetFrames = dxf.Entities.Polylines2D.Where(p => p.Layer.Name == "PROJECT_FRAME").Select(p => p.Vertexes.Min(v => v.Position.X)).OrderBy(x => x);
            Assert.Equal(new[] { 0.0, 4200.0 }, sheetFrames.Select(x => Math.Round(x, 1)));
            // Three inserts per sheet times two sheets.
            Assert.Equal(6, dxf.Entities.Inserts.Count());
            Assert.All(dxf.Entities.Inserts, i => Assert.NotEmpty(i.Attributes));
        }

        [Fact]
        public async Task Index_export_for_COMMON_2_gives_the_project_index_and_the_ArcGIS_file_without_its_scale_sheet()
        {
            var sheet = await ExportSheet(useBlocks: false, "C2-1");
            var arcGis = await ExportSheet(useBlocks: false, "C2-ArcGIS");
            var scale = await ExportSheet(useBlocks: false, "C2-ArcGIS-scale");

            // Three sheet files are passed in; the asserts that follow count the sheet frames in
            // each output file and check that all three inputs are gone.
            string index = HostApp.GetSrv<IExportDXFService>().ExportIndex(MUNI_TYPE.COMMON_2, new List<string> { sheet.Path, arcGis.Path, scale.Path }, "C2");

            // Loads the file anew on each call and counts its PROJECT_FRAME polylines, one per
            // sheet drawn into it.
            int SheetFrames(string path) => DxfDocument.Load(path).Entities.Polylines2D.Count(p => p.Layer.Name == "PROJECT_FRAME");
            Assert.Equal(1, SheetFrames(index));
            Assert.Equal(1, SheetFrames(Path.Combine(arcGis.Folder, "C2_ArcGIS.dxf")));
            Assert.False(File.Exists(sheet.Path) || File.Exists(arcGis.Path) || File.Exists(scale.Path));

            // A sheet already named as the ArcGIS file keeps its drawing.
            var other = await ExportSheet(useBlocks: false, "C2-2");
            var named = await ExportSheet(useBlocks: false, "C2_ArcGIS");
            // The result is not used here; only the effect on the file named C2_ArcGIS is checked.
            HostApp.GetSrv<IExportDXFService>().ExportIndex(MUNI_TYPE.COMMON_2, new List<string> { other.Path, named.Path }, "C2");
            Assert.Equal(1, SheetFrames(named.Path));
        }
    }
}
