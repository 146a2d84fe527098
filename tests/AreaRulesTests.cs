// Rules the area add-in's jobs rest on: the auto-boundary pipeline and the line geometry.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using FENLARIA;
using FENLARIA.BL.AutoBoundary;
using FENLARIA.DL.Helpers;
using FENLARIA.DL.LocalStorageServices;
using FENLARIA.DL.Models;
using FENLARIA.DL.RevitAccess;
using FENLARIA.SL;
using Xunit;

namespace Tests
{
    /// <summary>These tests set the document of the shared Revit data provider: they run apart from other classes.</summary>
    [CollectionDefinition(nameof(AreaRulesTests), DisableParallelization = true)]
    public class AreaRulesCollection { }

    /// <summary>
    /// Belongs to the collection defined above with parallel runs turned off, since several tests
    /// here set the shared provider's document.
    /// </summary>
    [Collection(nameof(AreaRulesTests))]
    public class AreaRulesTests
    {
        /// <summary>
        /// Short builder for the Point2D values used throughout.
        /// </summary>
        static Point2D P(double x, double y) => new(x, y);

        /// <summary>
        /// A straight wall line marked CUT, with 0.5 passed as its fourth argument. This matches
        /// the CUT type and 0.5 thickness that the Revit-wall test expects from real walls.
        /// </summary>
        static DirectLine Wall(string id, double x0, double y0, double x1, double y1) =>
            new(id, P(x0, y0), P(x1, y1), 0.5) { BoundaryType = BoundaryType.CUT };

        /// <summary>
        /// The four rules Execute is given. The gap accuracy is in centimetres (30 by default), and
        /// inner walls can be turned off. The last test shows that dropping MinimalAreaAreaRule
        /// makes Execute throw.
        /// </summary>
        static List<AutoAreaBoundaryBaseRule> Rules(double gapCm = 30, bool innerWalls = true) => new()
        {
            new WallGapAccuracyRule { GapAccuracy = gapCm },
            new IncludeInnerWallsRule { IncludeInnerWalls = innerWalls },
            new MinimalAreaAreaRule { MinimalArea = 1 },
            new ExternalLinePositionRule { ExternalLinePosition = LocationLineOption.WALL_CENTER },
        };

        /// <summary>A 40 x 20 ft house split by one partition into two rooms of 20 x 20 ft.</summary>
        static List<BaseLine> TwoRooms(double partitionGap = 0) => new()
        {
            Wall("1", 0, 0, 40, 0),
            Wall("2", 40, 0, 40, 20),
            Wall("3", 40, 20, 0, 20),
            Wall("4", 0, 20, 0, 0),
            Wall("5", 20, partitionGap, 20, 20),
        };

        /// <summary>
        /// Strict comparisons, so a point lying on the box's edge counts as outside.
        /// </summary>
        static bool Inside(Point2D p, double x0, double y0, double x1, double y1) =>
            p.X > x0 && p.X < x1 && p.Y > y0 && p.Y < y1;

        [Fact]
        public void Area_add_in_without_the_licence_library_stops_at_the_check_and_makes_no_ribbon()
        {
            var revit = new Application();
            var application = new UIControlledApplication(new UIApplication(revit), new ControlledApplication(revit));

            // Starts the add-in on a fresh Revit application with a controlled application around
            // it.
            var result = new FENLARIA.HostApp().OnStartup(application);

            // The licence library can't be loaded: the refusal is logged (and shown) and the start cancelled.
            Assert.Equal(Result.Cancelled, result);
            Assert.Empty(application.GetRibbonPanels("Auto-Area"));
            Assert.DoesNotContain(Autodesk.Windows.ComponentManager.Ribbon.Tabs, t => t.Id == "Auto-Area");
            // The log folder sits beside the add-in assembly; some file in it must name the
            // licence library.
            var logs = Path.Combine(Path.GetDirectoryName(typeof(FENLARIA.HostApp).Assembly.Location)!, "logs");
            Assert.Contains(Directory.GetFiles(logs), f => File.ReadAllText(f).Contains("TCADPROT.dll"));
        }

        [Fact]
        public async System.Threading.Tasks.Task Stored_records_of_several_kinds_under_one_schema_read_back_under_their_writer_names()
        {
            var doc = new Autodesk.Revit.DB.Document(new Application());
            var provider = new RevitDataProvider(new ExternalEventRunner()) { ActiveDocument = doc };
            var json = new JsonSrv();
            // The storage provider is given the Revit provider and null; the repository gets the
            // JSON service, a converter and settings.
            var repository = new InternalDataRepository(new InternalDataStorageProvider(provider, null), json,
                new DataStorageConverter(), new ApplicationSettingsService(json));
            var scheme = new Autodesk.Revit.DB.AreaScheme(doc);
            var info = doc.ProjectInformation;

            // Both records go under the same schema GUID and are told apart by their name, here
            // the name of the model type, and by the element's UniqueId.
            await repository.SaveData(SD.NEW_SCHEMA_GUID, nameof(ProjectInfoDataDM), info.UniqueId, new ProjectInfoDataDM { ActiveAreaSchemaId = scheme.UniqueId }, "save");
            await repository.SaveData(SD.NEW_SCHEMA_GUID, nameof(AreaSchemaDataDM), scheme.UniqueId, new AreaSchemaDataDM { ProjectName = "Tower A", Scale = 250 }, "save");

            Assert.Equal(scheme.UniqueId, repository.GetData<ProjectInfoDataDM>(SD.NEW_SCHEMA_GUID, nameof(ProjectInfoDataDM), info.UniqueId).ActiveAreaSchemaId);
            var read = repository.GetData<AreaSchemaDataDM>(SD.NEW_SCHEMA_GUID, nameof(AreaSchemaDataDM), scheme.UniqueId);
            // The tuple compare checks both fields of the second record at once.
            Assert.Equal(("Tower A", 250), (read.ProjectName, read.Scale));
            // An element nothing was written to has no record.
            Assert.Null(repository.GetData<AreaSchemaDataDM>(SD.NEW_SCHEMA_GUID, nameof(AreaSchemaDataDM), new Autodesk.Revit.DB.AreaScheme(doc).UniqueId));
        }

        [Fact]
        public async System.Threading.Tasks.Task Municipal_data_downloads_from_the_data_server_and_names_find_their_code()
        {
            // Removes local copies first, so that GetActualMuniData has to download. The Tel Aviv
            // file is removed too, which is why its local data reads null below.
            foreach (var name in new[] { "metadata.aarea", "jerusalem-data.aarea", "tlv-data.aarea", JO_Munis.JERUSALEM_AREA_BLOCK_NAME })
                if (File.Exists(Path.Combine(SD.APP_DATA_FOLDER_PATH, name)))
                    File.Delete(Path.Combine(SD.APP_DATA_FOLDER_PATH, name));
            var service = new MuniDataService(new JsonSrv());

            var data = await service.GetActualMuniData(FENLARIA.PL.Models.MUNI_TYPE.JERUSALEM);

            // Jerusalem data is kept under its own file name, and the shared metadata file comes
            // down with it.
            Assert.Equal("jerusalem-data.aarea", data.FileName);
            Assert.Contains(data.Codes, c => c.Code == 2 && c.Name == "Balcony");
            Assert.True(File.Exists(Path.Combine(SD.APP_DATA_FOLDER_PATH, "metadata.aarea")));
            // A misspelt name finds the nearest code; the local copy serves once downloaded.
            Assert.Equal(1, service.GetMuniCodeByName("Residental", FENLARIA.PL.Models.MUNI_TYPE.JERUSALEM).Code);
            Assert.Null(service.GetLocalMuniData(FENLARIA.PL.Models.MUNI_TYPE.TEL_AVIV));

            // The block the export inserts for a Jerusalem area comes down beside the data, with its attribute tags.
            var block = await service.GetActualMuniBlockPath(SD.JERUSALEM_AREA_BLOCK_NAME);
            Assert.Equal(Path.Combine(SD.APP_DATA_FOLDER_PATH, JO_Munis.JERUSALEM_AREA_BLOCK_NAME), block);
            // The block file's text holds the HEIGHT_1 key, one of the attribute tags the export
            // fills.
            Assert.Contains(FENLARIA.BL.Models.ShareParameterKeys.HEIGHT_1, File.ReadAllText(block));
        }

        [Fact]
        public void AutoBoundary_from_the_walls_of_the_active_plan()
        {
            var doc = new Autodesk.Revit.DB.Document(new Application());
            var level = new Autodesk.Revit.DB.Level(doc);
            doc.ActiveView = new Autodesk.Revit.DB.ViewPlan(doc) { GenLevel = level };
            var type = new Autodesk.Revit.DB.WallType(doc) { Width = 0.5 };
            // The same five walls as TwoRooms: a 40 x 20 ft outline and a partition at X = 20.
            foreach (var (x0, y0, x1, y1) in new[] { (0, 0, 40, 0), (40, 0, 40, 20), (40, 20, 0, 20), (0, 20, 0, 0), (20, 0, 20, 20) })
            {
                var wall = new Autodesk.Revit.DB.Wall(doc, Autodesk.Revit.DB.Line.CreateBound(new Autodesk.Revit.DB.XYZ(x0, y0, 0), new Autodesk.Revit.DB.XYZ(x1, y1, 0)), type) { LevelId = level.Id };
                // 10 ft high, so the plan's cut plane (4 ft over the level) cuts it.
                wall.BoundingBox = new Autodesk.Revit.DB.BoundingBoxXYZ { Min = new(System.Math.Min(x0, x1) - 0.25, System.Math.Min(y0, y1) - 0.25, 0), Max = new(System.Math.Max(x0, x1) + 0.25, System.Math.Max(y0, y1) + 0.25, 10) };
            }
            // Sets the document on the provider registered in Ioc.Default, which
            // RvtHelpers.GetLines reads.
            Ioc.Default.GetService<IRevitDataProvider>().ActiveDocument = doc;

            var lines = RvtHelpers.GetLines(Rules());
            var result = new AutoAreaBoundarySrv().Execute(lines, Rules());

            Assert.Equal(5, lines.Count);
            // Every line read from a wall is a cut line carrying the wall type's 0.5 ft width.
            Assert.All(lines, l => Assert.Equal((BoundaryType.CUT, 0.5), (l.BoundaryType, l.WallThickness)));
            // Yields the same two room points as the line-only test below, now from real walls.
            Assert.Equal(2, result.AreaPoints.Count);
        }

        [Fact]
        public async System.Threading.Tasks.Task Split_island_cuts_the_area_round_an_island_into_two()
        {
            var doc = new Autodesk.Revit.DB.Document(new Application());
            var provider = new RevitDataProvider(new ExternalEventRunner()) { ActiveDocument = doc };
            Autodesk.Revit.DB.Area outer, island;
            using (var t = new Autodesk.Revit.DB.Transaction(doc, "setup"))
            {
                t.Start();
                var level = new Autodesk.Revit.DB.Level(doc);
                var plan = Autodesk.Revit.DB.ViewPlan.CreateAreaPlan(doc, new Autodesk.Revit.DB.AreaScheme(doc).Id, level.Id);
                doc.ActiveView = plan;
                // Two nested squares: (0,0)-(30,30) and (10,10)-(20,20). Each is drawn as four
                // boundary lines going round.
                foreach (var (x0, y0, x1, y1) in new[] { (0, 0, 30, 30), (10, 10, 20, 20) })
                    foreach (var (a, b) in new[] { ((x0, y0), (x1, y0)), ((x1, y0), (x1, y1)), ((x1, y1), (x0, y1)), ((x0, y1), (x0, y0)) })
                        doc.Create.NewAreaBoundaryLine(plan.SketchPlane, Autodesk.Revit.DB.Line.CreateBound(new(a.Item1, a.Item2, 0), new(b.Item1, b.Item2, 0)), plan);
                // The point (5,5) lies in the ring between the squares; (15,15) lies in the
                // island.
                outer = doc.Create.NewArea(plan, new Autodesk.Revit.DB.UV(5, 5));
                island = doc.Create.NewArea(plan, new Autodesk.Revit.DB.UV(15, 15));
                t.Commit();
            }
            var service = new RevitAreaSplitService(provider, new RevitElementRepository(provider, null, null, null, null));

            // Preview first, then SplitAsync applies it. The split is along Y with 0 as the last
            // argument.
            var split = await service.ComputePreviewAsync(new[] { outer, island }, FENLARIA.DL.RevitAccess.Helpers.SplitDirection.Y, 0);
            await service.SplitAsync(split);

            var areas = new Autodesk.Revit.DB.FilteredElementCollector(doc).OfClass(typeof(Autodesk.Revit.DB.Area)).Cast<Autodesk.Revit.DB.Area>().ToList();
            // The island keeps its id; every other area is a piece of the ring.
            var parts = areas.Where(a => a.Id != island.Id).ToList();
            Assert.Equal(2, parts.Count);
            // The ring of 30 x 30 round the 10 x 10 island is now two enclosed halves.
            Assert.All(parts, a => Assert.Equal(400, a.Area, 3));
        }

        [Fact]
        public void Ellipse_creator_replaces_an_ellipse_with_a_chain_of_arcs_lying_on_it()
        {
            // Half of an ellipse with radii 10 and 5, from (10,0) over (0,5) to (-10,0).
            var ellipse = Autodesk.Revit.DB.Ellipse.CreateCurve(Autodesk.Revit.DB.XYZ.Zero, 10, 5, Autodesk.Revit.DB.XYZ.BasisX, Autodesk.Revit.DB.XYZ.BasisY, 0, System.Math.PI);

            // Replaces the half ellipse with arcs.
            var arcs = new FENLARIA.RvtTopCmds.SplitEllipseCmd().GenerateArcsFromEllipse(ellipse);

            // The number of arcs is whatever GetOptimalSegments gives for radii 10 and 5.
            Assert.Equal(FENLARIA.RvtTopCmds.SplitEllipseCmd.GetOptimalSegments(10, 5), arcs.Count);
            Assert.True(arcs[0].GetEndPoint(0).IsAlmostEqualTo(ellipse.GetEndPoint(0)));
            Assert.True(arcs[^1].GetEndPoint(1).IsAlmostEqualTo(ellipse.GetEndPoint(1)));
            // Each arc must start where the one before ends, so the chain has no gaps.
            for (int i = 1; i < arcs.Count; i++)
                Assert.True(arcs[i].GetEndPoint(0).IsAlmostEqualTo(arcs[i - 1].GetEndPoint(1)));
            Assert.All(arcs, a =>
            {
                // The midpoint of each arc by normalised parameter. It must satisfy x²/100 + y²/25
                // = 1 to two decimals, i.e. lie on the ellipse and not just meet it at the ends.
                var m = a.Evaluate(0.5, true);
                Assert.Equal(1, m.X * m.X / 100 + m.Y * m.Y / 25, 2);
            });
        }

        [Theory]
        [InlineData(".xlsx")]
        [InlineData(".csv")]
        public void Area_table_exports_to_a_sheet_and_imports_back_row_by_row(string extension)
        {
            // A unique temporary name per run, with the extension that picks the format.
            var file = Path.Combine(Path.GetTempPath(), $"area-table-{System.Guid.NewGuid():N}{extension}");
            // Anonymous rows; their property names become the column headings.
            var rows = new List<object> { new { Number = "1", Name = "Living", Area = 24.5 }, new { Number = "2", Name = "Balcony", Area = 6.0 } };
            var service = new TableExportService();

            service.ExportTable(rows, file, false);
            var table = service.ImportTable(file);
            File.Delete(file);

            // A header row of the column names, then one row per area.
            Assert.Equal(new object[] { "Number", "Name", "Area" }, table[0].Select(c => c?.ToString()));
            Assert.Equal(3, table.Count);
            Assert.Equal("Balcony", table[2][1]?.ToString());
            Assert.Equal(6.0, System.Convert.ToDouble(table[2][2], System.Globalization.CultureInfo.InvariantCulture));
            // The file was deleted above, so importing a missing file gives an empty table.
            Assert.Empty(service.ImportTable(file));
        }

        [Fact]
        public void Sheet_DXFs_join_side_by_side_in_the_project_index()
        {
            var folder = Directory.CreateTempSubdirectory("area-index").FullName;
            var paths = new List<string>();
            foreach (var name in new[] { "A-101", "A-102" })
            {
                // An A3 frame (420 x 297) ending at its right edge, as a sheet export draws it.
                var sheet = new WDxf.DxfDocument();
                // A closed rectangle whose vertexes run from x = 0 to 420.
                sheet.Entities.Add(new WDxf.Entities.Polyline2D(new List<WDxf.Entities.Polyline2DVertex> { new(0, 297), new(0, 0), new(420, 0), new(420, 297) }, true));
                sheet.Save(Path.Combine(folder, name + ".dxf"));
                paths.Add(Path.Combine(folder, name + ".dxf"));
            }
            var settings = new ApplicationSettingsService(new JsonSrv());
            // Load comes first, so the folder set on the next line is not replaced by the loaded
            // settings.
            settings.Load();
            settings.ApplicationSettings.ExportSettings.ExportPath = folder;
            // Only the settings service is given; every other dependency is null.
            var export = new FENLARIA.SL.ExportDXF.ExportDXFService(null, null, null, settings, null, null, null, null);

            var index = export.ExportIndex(FENLARIA.PL.Models.MUNI_TYPE.COMMON, paths, "Tower");

            Assert.Equal(Path.Combine(folder, "Tower.dxf"), index);
            Assert.All(paths, p => Assert.False(File.Exists(p)));
            var frames = WDxf.DxfDocument.Load(index).Entities.Polylines2D.ToList();
            Assert.Equal(2, frames.Count);
            // One sheet sits at X = 0 and the other one sheet width, 420, away.
            Assert.Equal(new[] { 0.0, 420.0 }, frames.Select(f => f.Vertexes.Min(v => v.Position.X)).OrderBy(x => x));
            // Removes the temporary folder and the index written in it.
            Directory.Delete(folder, true);
        }

        [Fact]
        public void AutoBoundary_turns_wall_lines_into_one_point_per_room()
        {
            var result = new AutoAreaBoundarySrv().Execute(TwoRooms(), Rules());

            Assert.Equal(2, result.AreaPoints.Count);
            // Single needs exactly one point in each 20 x 20 room.
            Assert.Single(result.AreaPoints, p => Inside(p, 0, 0, 20, 20));
            Assert.Single(result.AreaPoints, p => Inside(p, 20, 0, 40, 20));
            // The partition is the only inner wall; the four outer walls (split at the partition) form the shell.
            Assert.All(result.InternalWallLines, l => Assert.Equal(20, l.StartPoint.X, 3));
            // The bottom and top walls come back as 20 + 20 pieces each, so the outer length stays
            // 2 · 40 + 2 · 20 = 120.
            Assert.Equal(40 * 2 + 20 * 2, result.ExternalWallLines.Sum(l => l.Length), 3);
        }

        [Fact]
        public void AutoBoundary_closes_a_gap_within_the_accuracy_and_leaves_a_wider_one_open()
        {
            // The partition stops 0.5 ft (15 cm) short of the bottom wall.
            var patched = new AutoAreaBoundarySrv().Execute(TwoRooms(0.5), Rules(gapCm: 30));
            // At 5 cm the gap stays open, the two rooms join into one region, and there is a
            // single point.
            var open = new AutoAreaBoundarySrv().Execute(TwoRooms(0.5), Rules(gapCm: 5));

            Assert.Equal(2, patched.AreaPoints.Count);
            Assert.Single(open.AreaPoints);
        }

        [Fact]
        public void AutoBoundary_without_inner_walls_gives_no_inner_lines_and_needs_every_rule()
        {
            // With inner walls off, the partition gives no inner lines.
            var result = new AutoAreaBoundarySrv().Execute(TwoRooms(), Rules(innerWalls: false));
            Assert.Empty(result.InternalWallLines);

            var missing = Rules().Where(r => r is not MinimalAreaAreaRule).ToList();
            // Execute needs all four rule types; with the minimal-area rule removed it throws
            // InvalidOperationException.
            Assert.Throws<System.InvalidOperationException>(() => new AutoAreaBoundarySrv().Execute(TwoRooms(), missing));
        }

        [Fact]
        public void LineSplitter_cuts_crossing_walls_at_their_crossing()
        {
            // A horizontal and a vertical wall cross at (5,5). Each is cut there into two 5 ft
            // pieces, 4 in all.
            var pieces = LineSplitter.SplitLines(new List<BaseLine> { Wall("a", 0, 5, 10, 5), Wall("b", 5, 0, 5, 10) });

            Assert.Equal(4, pieces.Count);
            Assert.All(pieces, l => Assert.Equal(5, l.Length, 6));
            // Each piece has one end at the crossing.
            Assert.All(pieces, l => Assert.True(l.StartPoint.IsEqualTo(P(5, 5)) || l.EndPoint.IsEqualTo(P(5, 5))));
            // Pieces keep the wall they came from.
            Assert.Equal(2, pieces.Count(l => l.ElementId == "a"));

            // A three-quarter arc round (0,0), from (5,0) through (-5,0) to (0,-5), crossed at (0,5).
            var arcPieces = LineSplitter.SplitLines(new List<BaseLine> { new ArcLine("c", P(5, 0), P(0, -5), P(-5, 0)), Wall("d", 0, 0, 0, 10) });
            // The arc passes through (0,5), so wall d, from (0,0) to (0,10), is cut there into two
            // pieces.
            Assert.Equal(2, arcPieces.Count(l => l.ElementId == "d"));
            // The arc pieces still add up to three quarters of a circle of radius 5: ¾ · 2π · 5 =
            // 7.5π.
            Assert.Equal(7.5 * System.Math.PI, arcPieces.Where(l => l.ElementId == "c").Sum(l => l.Length), 6);
        }

        [Fact]
        public void LineGapPatcher_extends_a_wall_end_to_the_wall_it_falls_short_of()
        {
            // Wall b starts at (5, 0.3), 0.3 ft above wall a.
            var lines = new List<BaseLine> { Wall("a", 0, 0, 10, 0), Wall("b", 5, 0.3, 5, 10) };

            // A reach of 0.5 covers the 0.3 gap, so b is extended to (5,0). A reach of 0.1 does
            // not, so no line ends there.
            var joined = LineGapPatcher.ConnectAll(lines, 0.5);
            var none = LineGapPatcher.ConnectAll(lines, 0.1);

            Assert.Contains(joined, l => l.ElementId == "b" && (l.StartPoint.IsEqualTo(P(5, 0)) || l.EndPoint.IsEqualTo(P(5, 0))));
            Assert.DoesNotContain(none, l => l.StartPoint.IsEqualTo(P(5, 0)) || l.EndPoint.IsEqualTo(P(5, 0)));
        }

        [Fact]
        public void InnerContoursFinder_finds_each_closed_room_with_a_point_inside_and_drops_small_ones()
        {
            var square = new List<BaseLine> { Wall("1", 0, 0, 10, 0), Wall("2", 10, 0, 10, 10), Wall("3", 10, 10, 0, 10), Wall("4", 0, 10, 0, 0) };

            // The third argument decides what is kept: 1 keeps the 100 sq ft room and 150 drops
            // it.
            var found = InnerContoursFinder.GetContoursParameters(square, 0.01, 1);
            var tooSmall = InnerContoursFinder.GetContoursParameters(square, 0.01, 150);

            var contour = Assert.Single(found.Contours);
            // Math.Abs is taken because the area's sign follows the winding of the contour.
            Assert.Equal(100, System.Math.Abs(contour.Area), 6);
            Assert.True(Inside(Assert.Single(found.Points), 0, 0, 10, 10));
            Assert.Empty(tooSmall.Contours);
        }

        [Fact]
        public void PolygonPointResolver_moves_a_point_that_lies_in_another_polygon_out_of_it()
        {
            var outer = new List<Point2D> { P(0, 0), P(10, 0), P(10, 10), P(0, 10) };
            var inner = new List<Point2D> { P(4, 4), P(6, 4), P(6, 6), P(4, 6) };

            // Both polygons start with the point (5,5), which also lies in the inner square.
            var points = PolygonPointResolver.ResolvePointConflicts(new List<PolygonWithPoint>
            {
                new(outer, P(5, 5)),
                new(inner, P(5, 5)),
            }, 0.01);

            Assert.Equal(2, points.Count);
            // The outer room's point leaves the inner room but stays in its own; the inner one keeps its point.
            Assert.False(Inside(points[0], 4, 4, 6, 6));
            Assert.True(PolygonPointResolver.IsPointInPolygon(points[0], outer, 0.01));
            Assert.True(points[1].IsEqualTo(P(5, 5)));
        }

        [Fact]
        public void LineHelpers_corner_point_of_two_walls_and_none_for_parallel_ones()
        {
            // The lines are taken as unbounded: y = 0 and x = 12 meet at (12,0) although neither
            // segment reaches it.
            Assert.True(Wall("a", 0, 0, 10, 0).GetCornerPoint(Wall("b", 12, 3, 12, 8)).IsEqualTo(P(12, 0)));
            // The two diagonals of the 10 x 10 square cross at its centre.
            Assert.True(Wall("a", 0, 0, 10, 10).GetCornerPoint(Wall("b", 0, 10, 10, 0)).IsEqualTo(P(5, 5)));
            // Parallel lines have no corner, so the result is null.
            Assert.Null(Wall("a", 0, 0, 10, 0).GetCornerPoint(Wall("b", 0, 2, 10, 2)));
        }

        [Fact]
        public void LineHelpers_point_on_a_line_within_tolerance_and_inside_it_only_between_the_ends()
        {
            var line = Wall("a", 0, 0, 10, 0);

            Assert.True(LineHelpers.IsOnLine(P(5, 0.001), line));
            // The tolerance (0.02) is a distance, whatever the line's length.
            Assert.True(LineHelpers.IsOnLine(P(5, 0.015), line));
            // An end point counts as on the line, and (11,0) past the end does not.
            Assert.True(LineHelpers.IsOnLine(P(10, 0), line));
            Assert.False(LineHelpers.IsOnLine(P(5, 1), line));
            Assert.False(LineHelpers.IsOnLine(P(11, 0), line));
            Assert.True(LineHelpers.IsOnLineInsert(P(5, 0), line));
            // IsOnLineInsert leaves the end points out, so only (5,0) passes.
            Assert.False(LineHelpers.IsOnLineInsert(P(10, 0), line));
        }

        [Fact]
        public void LineHelpers_arc_centre_radius_and_length_along_the_arc()
        {
            // Half circle of radius 5 round (0,0), from (5,0) through (0,5) to (-5,0).
            var arc = new ArcLine("a", P(5, 0), P(-5, 0), P(0, 5));
            // The other half, through (0,-5).
            var lower = new ArcLine("b", P(5, 0), P(-5, 0), P(0, -5));
            // A quarter, through the middle of its sweep.
            var quarter = new ArcLine("c", P(5, 0), P(0, 5), P(5 * System.Math.Sqrt(0.5), 5 * System.Math.Sqrt(0.5)));

            Assert.True(arc.GetCircleCenter().IsEqualTo(P(0, 0)));
            Assert.Equal(5, arc.GetRadius(), 9);
            Assert.Equal(5 * System.Math.PI, arc.Length, 9);
            // The through point picks the half: the lower arc has the same ends but still measures
            // 5π.
            Assert.Equal(5 * System.Math.PI, lower.Length, 9);
            // A quarter circle of radius 5 is 2.5π.
            Assert.Equal(2.5 * System.Math.PI, quarter.Length, 9);
            // A 6-8-10 right triangle: the line from (0,0) to (6,8) is 10 long.
            Assert.Equal(10, Wall("d", 0, 0, 6, 8).Length, 9);
        }

        [Fact]
        public void LineHelpers_sort_chains_lines_end_to_end_and_free_points_are_the_open_ends()
        {
            var lines = new List<BaseLine> { Wall("3", 10, 10, 0, 10), Wall("1", 0, 0, 10, 0), Wall("2", 10, 0, 10, 10) };

            // Sorts the list in place into the chain 1-2-3 or 3-2-1.
            LineHelpers.SortLine(lines);

            for (int i = 1; i < lines.Count; i++)
            {
                var prev = lines[i - 1];
                var next = lines[i];
                Assert.Contains(new[] { prev.StartPoint, prev.EndPoint }, p => p.IsEqualTo(next.StartPoint) || p.IsEqualTo(next.EndPoint));
            }
            // The first line's open end is (0,0) when the chain starts with wall 1, or (0,10) when
            // it starts with wall 3.
            Assert.True(Assert.Single(LineHelpers.GetFreePoints(lines[0], lines)).IsEqualTo(lines[0].ElementId == "1" ? P(0, 0) : P(0, 10)));
            // The middle line touches a line at both ends, so it has no free point.
            Assert.Empty(LineHelpers.GetFreePoints(lines[1], lines));
        }
    }
}
