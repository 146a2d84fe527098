// The area add-in's jobs, run through the services HostApp registers on a project document made here.
// ProjectService hands its callers presentation models, whose base resolves the WPF PageManager: where a
// job maps to one, the test calls the DataService/repository step ProjectService runs before the mapping.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using CommunityToolkit.Mvvm.DependencyInjection;
using FENLARIA;
using FENLARIA.BL.BuisinessServices;
using FENLARIA.BL.Models;
using FENLARIA.DL.DataServices;
using FENLARIA.DL.Helpers;
using FENLARIA.DL.LocalStorageServices;
using FENLARIA.DL.Models;
using FENLARIA.DL.RevitAccess;
using FENLARIA.Mappers;
using FENLARIA.PL.Models;
using FENLARIA.SL;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Putting the class in the AreaRulesTests collection makes xUnit run these tests one after
    /// another with that class's tests, not in parallel with them. The constructor points the data
    /// provider HostApp returns at this class's own document, so tests running side by side would
    /// switch documents under each other.
    /// </summary>
    [Collection(nameof(AreaRulesTests))]
    public class AreaJobsTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test starts with its
        /// own new project document and its own services.
        /// </summary>
        private readonly Document _doc = new Application().NewProjectDocument("");
        private readonly IDataService _data;
        /// <summary>
        /// The repository HostApp registers is called directly for the sheet jobs, below
        /// ProjectService.
        /// </summary>
        private readonly IRevitElementRepository _repository = HostApp.GetSrv<IRevitElementRepository>();
        private readonly ProjectService _projects;

        public AreaJobsTests()
        {
            // The shared data provider is pointed at this test's document before the data and
            // project services are built from the container.
            HostApp.GetSrv<IRevitDataProvider>().ActiveDocument = _doc;
            // The municipal codes come from the data server, through the service HostApp registers.
            var muni = new MuniDataService(HostApp.GetSrv<IJsonSrv>());
            // ActivatorUtilities fills DataService's constructor parameters from Ioc.Default and
            // uses the muni object passed here for the parameter of its type.
            _data = ActivatorUtilities.CreateInstance<DataService>(Ioc.Default, muni);
            // A singleton in HostApp; a fresh one per test here.
            _projects = ActivatorUtilities.CreateInstance<ProjectService>(Ioc.Default, _data, muni, ActivatorUtilities.CreateInstance<ViewsManager>(Ioc.Default));
        }

        /// <summary>
        /// Lists the UniqueId of each Level in the document, in collector order. The tests use it
        /// both to choose the levels that get plans and to count the plans they expect.
        /// </summary>
        private List<string> LevelIds() => new FilteredElementCollector(_doc).OfClass(typeof(Level)).Select(l => l.UniqueId).ToList();

        /// <summary>The wizard's start (ProjectService.CreateNewProject, SaveProjectData, SaveActiveProject, CreatePlans)
        /// below its mapping: a new scheme with one building, saved, made active, with a plan on every level.</summary>
        private async Task<AreaSchemaBM> CreateProject()
        {
            var schema = await _data.CreateNewAreaSchema("COMMON_1", "AreaPlan_", MUNI_TYPE.COMMON);
            // The returned schema is swapped for the one the data service reads back by the same
            // Id, so the building list and the save below start from stored data.
            schema = _data.GetAreaSchemas().Single(s => s.Id == schema.Id);
            schema.Buildings = new List<BuildingBM> { new BuildingBM { Name = "Tower", Id = Guid.NewGuid().ToString(), Number = "2" } };
            // The building has to be saved on the schema before CreatePlans runs, because
            // CreatePlans is given the building only by its name "Tower".
            await _data.SaveAreaSchemaData(schema.Id, schema.ToData());
            await _projects.SaveActiveProject(schema.Id);
            await _projects.CreatePlans(schema.Id, LevelIds(), false, "Tower");
            return schema;
        }

        /// <summary>The first plan of the project, with two 10 x 10 ft areas drawn side by side.</summary>
        private async Task<BaseAreaPlanBM> PlanWithTwoAreas(AreaSchemaBM schema)
        {
            // GetAreaPlans needs the schema Id, its muni type and the schema data converted back
            // with ToData.
            var plans = await _data.GetAreaPlans(schema.Id, MUNI_TYPE.COMMON, schema.ToData());
            // Ordering by elevation makes the chosen plan the same on every run: the lowest one.
            var plan = plans.OrderBy(p => p.Elevation).First();
            var view = (ViewPlan)_doc.GetElement(plan.Id);
            // Revit accepts boundary lines and areas only inside an open transaction. The using
            // statement disposes of it after the commit.
            using var t = new Transaction(_doc, "areas");
            t.Start();
            // The four outer segments trace a 20 x 10 ft rectangle, and the fifth, at x = 10,
            // splits it into two closed 10 x 10 ft cells. Coordinates are in feet, Revit's
            // internal length unit.
            foreach (var (a, b) in new[] { ((0, 0), (20, 0)), ((20, 0), (20, 10)), ((20, 10), (0, 10)), ((0, 10), (0, 0)), ((10, 0), (10, 10)) })
                _doc.Create.NewAreaBoundaryLine(view.SketchPlane, Line.CreateBound(new XYZ(a.Item1, a.Item2, 0), new XYZ(b.Item1, b.Item2, 0)), view);
            // Each area is placed at the centre of one cell: (5, 5) in the left one and, on the
            // next line, (15, 5) in the right one.
            _doc.Create.NewArea(view, new UV(5, 5));
            _doc.Create.NewArea(view, new UV(15, 5));
            t.Commit();
            return plan;
        }

        [Fact]
        public async Task Create_project_makes_the_area_scheme_its_building_and_plans_and_makes_it_active()
        {
            var schema = await CreateProject();

            // Assert.Single with a predicate fails unless exactly one AreaScheme in the document
            // is named COMMON_1, so the job creates no duplicates.
            var scheme = Assert.Single(new FilteredElementCollector(_doc).OfClass(typeof(AreaScheme)).Cast<AreaScheme>(), s => s.Name == "COMMON_1");
            // The active project id stored in project info equals the scheme's Revit UniqueId,
            // which is the same value the data service uses as the schema Id.
            Assert.Equal(scheme.UniqueId, _data.GetProjectInfo().ActiveAreaSchemaId);
            var read = _data.GetAreaSchemas().Single(s => s.Id == scheme.UniqueId);
            Assert.Contains(read.Buildings, b => b.Name == "Tower" && b.Number == "2");
            var plans = await _data.GetAreaPlans(schema.Id, MUNI_TYPE.COMMON, read.ToData());
            // Every level gets exactly one plan, so the plan count equals the level count.
            Assert.Equal(LevelIds().Count, plans.Count);
        }

        [Fact]
        public async Task Create_plans_makes_an_area_plan_per_level_named_for_the_building_with_the_colour_scheme()
        {
            var schema = await _data.CreateNewAreaSchema("COMMON_1", "AreaPlan_", MUNI_TYPE.COMMON);
            // The test relies on the new document having a level named "Level 2". Single throws if
            // there is none or more than one.
            var level = new FilteredElementCollector(_doc).OfClass(typeof(Level)).Cast<Level>().Single(l => l.Name == "Level 2");

            // Only one level is passed, so Assert.Single below checks that exactly one plan id
            // comes back.
            var ids = await _projects.CreatePlans(schema.Id, new List<string> { level.UniqueId }, true, "Annex");

            var plan = (ViewPlan)_doc.GetElement(Assert.Single(ids));
            // Comparing tuples checks the view type, the plan's level and its area scheme in a
            // single assertion.
            Assert.Equal((ViewType.AreaPlan, level.Id, schema.Id), (plan.ViewType, plan.GenLevel.Id, plan.AreaScheme.UniqueId));
            Assert.EndsWith(" - Annex", plan.Name);
            // The colour fill scheme is looked up for the Areas category. The as cast gives null
            // if the element is not a ColorFillScheme, and fill?. then makes the assertion fail
            // instead of throwing.
            var fill = _doc.GetElement(plan.GetColorFillSchemeId(new ElementId(BuiltInCategory.OST_Areas))) as ColorFillScheme;
            Assert.Equal(plan.AreaScheme.Id, fill?.AreaSchemeId);
        }

        [Fact]
        public async Task Create_plans_gives_the_plans_the_project_s_view_template()
        {
            var schema = await _data.CreateNewAreaSchema("COMMON_1", "AreaPlan_", MUNI_TYPE.COMMON);
            schema = _data.GetAreaSchemas().Single(s => s.Id == schema.Id);
            var levels = LevelIds();
            using (var t = new Transaction(_doc, "template"))
            {
                t.Start();
                // schema.Id is a UniqueId string; GetElement resolves it to the scheme element,
                // whose ElementId CreateAreaPlan needs. The template is drawn on the first level.
                var template = ViewPlan.CreateAreaPlan(_doc, _doc.GetElement(schema.Id).Id, _doc.GetElement(levels[0]).Id);
                // Setting IsTemplate turns the new area plan into a view template the plans can be
                // given.
                template.IsTemplate = true;
                schema.DefaultViewTemplateId = template.UniqueId;
                t.Commit();
            }
            // The template id is saved on the schema before CreatePlans runs, so the job can read
            // it from stored data.
            await _data.SaveAreaSchemaData(schema.Id, schema.ToData());

            var ids = await _projects.CreatePlans(schema.Id, levels, false, "Tower");

            // For each created view, its ViewTemplateId is resolved to an element and that
            // element's UniqueId is compared with the stored template id.
            Assert.All(ids, id => Assert.Equal(schema.DefaultViewTemplateId, _doc.GetElement(((View)_doc.GetElement(id)).ViewTemplateId).UniqueId));
        }

        [Fact]
        public void Project_data_an_earlier_version_stored_as_xml_is_read()
        {
            var xml = new System.IO.StringWriter();
            // A model is serialised as XML with only MuniType and Scale set, to serve as the
            // earlier stored format.
            new System.Xml.Serialization.XmlSerializer(typeof(ProjCommonModelXmls)).Serialize(xml, new ProjCommonModelXmls { MuniType = "COMMON", Scale = 50 });

            var project = HostApp.GetSrv<IDataStorageConverter>().Convert<AreaSchemaDataDM>(xml.ToString());

            // If the converter returns null, project?.Scale is null and the assertion fails
            // instead of throwing.
            Assert.Equal(50, project?.Scale);
        }

        [Fact]
        public async Task Project_building_plan_and_area_data_saved_read_back()
        {
            var schema = await CreateProject();
            var plan = await PlanWithTwoAreas(schema);
            // The first area of the plan is the one whose data is saved and then read back by Id.
            var area = (await _data.GetAreas(plan)).First();
            var residential = new MuniCodeDM { Code = 1, Name = "Residential", Color = "FFD966" };

            // Changing the scale and adding a second building, then saving once, checks that both
            // changes persist together.
            schema.Scale = 200;
            schema.Buildings.Add(new BuildingBM { Name = "Annex", Id = Guid.NewGuid().ToString(), Number = "3" });
            await _data.SaveAreaSchemaData(schema.Id, schema.ToData());
            var annex = schema.Buildings.Single(b => b.Name == "Annex");
            // ProjectService passes the floor name where it differs from the plan's, and the setting IsRenameAreaByType (on by default).
            await _data.SaveAreaPlanData("Ground floor", new CommonAreaPlanDataDM { BuildingNum = "3", BuildingId = annex.Id }, plan.Id);
            // The same code object is passed as the new and the previous usage. The area is 98.5
            // and the asset is "A7".
            await _data.SaveAreaData(new CommonAreaDataDM { UsageTypeNew = residential, UsageTypePrev = residential, AreaByUser = 98.5, Asset = "A7" }, area.Id, true);

            // Every value is read back fresh from the document rather than taken from the objects
            // saved above.
            var project = _data.GetAreaSchemas().Single(s => s.Id == schema.Id);
            Assert.Equal(200, project.Scale);
            Assert.Contains(project.Buildings, b => b.Id == annex.Id && b.Number == "3");
            // A COMMON schema yields CommonAreaPlanBM objects, so the cast gives access to the
            // building and floor fields.
            var readPlan = (CommonAreaPlanBM)(await _data.GetAreaPlans(schema.Id, MUNI_TYPE.COMMON, project.ToData())).Single(p => p.Id == plan.Id);
            Assert.Equal(("3", annex.Id, "Ground floor"), (readPlan.BuildingNum, readPlan.BuildingId, readPlan.FloorName));
            var readArea = (CommonAreaBM)(await _data.GetAreas(readPlan)).Single(a => a.Id == area.Id);
            Assert.Equal((1, 98.5, "A7"), (readArea.UsageTypeNew.Code, readArea.AreaByUser, readArea.Asset));
            // The usage name is also written to the Revit area's own AREA_TYPE parameter, not only
            // to the stored data.
            Assert.Equal("Residential", _doc.GetElement(area.Id).get_Parameter(BuiltInParameter.AREA_TYPE).AsString());
        }

        [Fact]
        public async Task Jerusalem_plan_without_its_building_id_finds_its_building_by_name()
        {
            var schema = await _data.CreateNewAreaSchema("JERUSALEM_1", "AreaPlan_", MUNI_TYPE.JERUSALEM);
            schema = _data.GetAreaSchemas().Single(s => s.Id == schema.Id);
            // Add (not a new list) relies on a freshly read schema already having a Buildings
            // list.
            schema.Buildings.Add(new BuildingBM { Name = "Tower", Id = Guid.NewGuid().ToString(), Number = "2" });
            await _data.SaveAreaSchemaData(schema.Id, schema.ToData());
            // Only the first level is passed, so exactly one plan comes back.
            var planId = (await _projects.CreatePlans(schema.Id, LevelIds().Take(1).ToList(), false, "Tower")).Single();
            // Only the building name is stored. The id is left blank.
            await _data.SaveAreaPlanData(null, new JerusalemAreaPlanDataDM { BuildingName = "Tower", BuildingId = string.Empty }, planId);

            var plan = (JerusalemAreaPlanBM)await _data.GetAreaPlanByElementId(planId, schema.Id, MUNI_TYPE.JERUSALEM, schema.ToData());

            // The id read back is the one of the building named "Tower" on the schema, so the read
            // fills the missing id by matching the name.
            Assert.Equal((schema.Buildings.Single(b => b.Name == "Tower").Id, "Tower"), (plan.BuildingId, plan.BuildingName));
        }

        [Fact]
        public async Task Apartment_numbers_are_written_to_the_areas_and_leave_their_names_alone()
        {
            var schema = await CreateProject();
            var plan = await PlanWithTwoAreas(schema);
            var areas = await _data.GetAreas(plan);
            // The area names are captured before the save to check later that only the numbers
            // changed.
            var names = areas.Select(a => a.Name).ToList();
            areas[0].Number = "12";
            areas[1].Number = "14";

            // SetAreaApartmetViewModel saves through ProjectService.SaveAreasData(areas, false).
            await _data.SaveAreasData(areas, false);

            // Ordering by number makes the check independent of the order GetAreas returns the
            // areas in.
            Assert.Equal(new[] { "12", "14" }, (await _data.GetAreas(plan)).OrderBy(a => a.Number).Select(a => a.Number));
            // The names are read from the Revit Area elements themselves and match those captured
            // before the save.
            Assert.Equal(names, areas.Select(a => ((Area)_doc.GetElement(a.Id)).Name));
        }

        [Fact]
        public async Task Sheets_are_created_for_the_plans_and_one_is_renamed()
        {
            var schema = await CreateProject();
            var planIds = (await _data.GetAreaPlans(schema.Id, MUNI_TYPE.COMMON, schema.ToData())).Select(p => p.Id).ToList();
            FamilySymbol titleBlock;
            using (var t = new Transaction(_doc, "title block"))
            {
                t.Start();
                // A title-block family and its A3 type are created in the document, since the job
                // places this type on each sheet by its UniqueId.
                var family = new Family(_doc) { Name = "Title", FamilyCategory = Category.GetCategory(_doc, BuiltInCategory.OST_TitleBlocks) };
                titleBlock = new FamilySymbol(_doc, family) { Name = "A3" };
                // The sizes the job writes on the title block, as the generated family's instance parameters.
                var categories = new CategorySet();
                categories.Insert(family.FamilyCategory);
                foreach (var size in new[] { "ADR_Штамп_Длина_Дин", "ADR_Штамп_Высота_Дин" })
                    _doc.ParameterBindings.Insert(new ExternalDefinition(size, Guid.NewGuid(), SpecTypeId.Length), new InstanceBinding(categories));
                t.Commit();
            }

            // ProjectService.CreateSheets converts the centimetres of the form to feet and calls this.
            await _repository.SetAreaPlansOnSheet(MUNI_TYPE.COMMON, planIds.ToList(), 2 / 30.48, 2 / 30.48, 297 / 30.48, 420 / 30.48, false, "A", titleBlock.UniqueId);
            var sheets = new FilteredElementCollector(_doc).OfClass(typeof(ViewSheet)).Cast<ViewSheet>().ToList();
            Assert.NotEmpty(sheets);
            // The sorted ids of the plans and the sorted view ids of all viewports on all sheets
            // must be equal. This means each plan is placed exactly once and nothing else is
            // placed.
            Assert.Equal(planIds.Select(id => _doc.GetElement(id).Id).OrderBy(i => i.Value), sheets.SelectMany(s => s.GetAllViewports()).Select(v => ((Viewport)_doc.GetElement(v)).ViewId).OrderBy(i => i.Value));

            // The sheet is renamed by its UniqueId, and the name is checked on the same ViewSheet
            // object.
            await _repository.RenameSheet(sheets[0].UniqueId, "Ground floor");
            Assert.Equal("Ground floor", sheets[0].Name);

            // The generated title block needs the template family, which is outside data: without it the job stops with its message.
            var error = await Assert.ThrowsAsync<Exception>(() => _repository.SetAreaPlansOnSheet(MUNI_TYPE.COMMON, planIds.ToList(), 0, 0, 10, 14, false, "B", "-2"));
            // The message starts with the sheet-creation error text and also contains the
            // family-document text.
            Assert.StartsWith(ResourceEmbeddedSrv.Instance.GetResource("CreateSheetsErrorText"), error.Message);
            Assert.Contains(ResourceEmbeddedSrv.Instance.GetResource("FailedToCreateFamilyDocument"), error.Message);
        }

        [Fact]
        public async Task Project_validation_reports_the_sheet_whose_plan_crops_overlap_and_passes_the_other()
        {
            var schema = await CreateProject();
            // After this second call there are two plans per level. The sheets below use the first
            // four plans, so the document needs at least two levels.
            await _projects.CreatePlans(schema.Id, LevelIds(), false, "Annex");
            var planIds = (await _data.GetAreaPlans(schema.Id, MUNI_TYPE.COMMON, schema.ToData())).Select(p => p.Id).ToList();
            // Two plans a sheet, cropped to 40 x 30 ft (0.4 x 0.3 ft at 1:100): 0.2 ft apart on one sheet, 0.5 ft on the other.
            using (var t = new Transaction(_doc, "sheets"))
            {
                t.Start();
                foreach (var (name, step, first) in new[] { ("Overlapping", 0.2, 0), ("Apart", 0.5, 2) })
                {
                    // The sheet is created with InvalidElementId, so it has no title block.
                    var sheet = ViewSheet.Create(_doc, ElementId.InvalidElementId);
                    sheet.Name = name;
                    for (int i = 0; i < 2; i++)
                    {
                        var view = (ViewPlan)_doc.GetElement(planIds[first + i]);
                        view.CropBoxActive = true;
                        // The crop box has to be active for the 40 x 30 ft region to set the size
                        // of the viewport.
                        view.CropBox = new BoundingBoxXYZ { Min = XYZ.Zero, Max = new XYZ(40, 30, 0) };
                        // Viewport.Create takes the centre of the viewport on the sheet. Each
                        // viewport is 0.4 ft wide. At step 0.2 the centres are at 1.0 and 1.2, so
                        // the spans are 0.8 to 1.2 and 1.0 to 1.4, which overlap by 0.2. At step
                        // 0.5 the spans are 0.8 to 1.2 and 1.3 to 1.7, a gap of 0.1.
                        Viewport.Create(_doc, sheet.Id, view.Id, new XYZ(1 + i * step, 1, 0));
                    }
                }
                t.Commit();
            }
            // The settings switch for all checks is off by default; the user turns it on.
            var behaviours = HostApp.GetSrv<IApplicationSettingsService>().ApplicationSettings.BehavioursSettings;
            // The settings object comes from a service HostApp shares, so the finally block turns
            // the switch off again even if an assertion fails.
            behaviours.IsEnableAllValidations = true;
            try
            {
                // As SheetPM.Validation does: the plans on the sheet, as the project tree lists them under it.
                var plans = await _data.GetAreaPlans(schema.Id, MUNI_TYPE.COMMON, schema.ToData());
                // Each sheet is checked against the ids of the plans whose SheetId is that
                // sheet's. ToDictionary relies on the sheet names being distinct.
                var errors = _data.GetSheets(schema.Id).ToDictionary(s => s.Name, s => s.Valid(new SheetValidationData(plans.Where(p => p.SheetId == s.Id).Select(p => p.Id).ToList())));

                Assert.Empty(errors["Apart"]);
                // Exactly one error is reported, and its message quotes the sheet name.
                Assert.Contains("'Overlapping", Assert.Single(errors["Overlapping"]).Message);
            }
            finally { behaviours.IsEnableAllValidations = false; }
        }

        [Fact]
        public async Task Copy_of_an_area_plan_is_a_new_plan_of_the_scheme_with_its_areas()
        {
            var schema = await CreateProject();
            var plan = await PlanWithTwoAreas(schema);

            // ProjectService.Copy runs these two in one transaction group.
            var copy = await _data.Copy(plan.Id, MUNI_TYPE.COMMON);
            // Copy returns the new plan without its areas, so they are loaded in a second step, as
            // ProjectService does.
            copy.Areas = await _data.GetAreas(copy);

            Assert.NotEqual(plan.Id, copy.Id);
            // The copy's name is the source plan's name followed by the suffix shown.
            Assert.Equal(plan.Name + " - копия", copy.Name);
            Assert.Contains(copy.Id, (await _data.GetAreaPlans(schema.Id, MUNI_TYPE.COMMON, schema.ToData())).Select(p => p.Id));
            // Both areas drawn on the source plan exist on the copy.
            Assert.Equal(2, copy.Areas.Count);
        }

        [Fact]
        public void An_empty_sheet_or_floor_name_is_refused_with_its_message()
        {
            // The check the sheet renaming, floor settings and project wizard forms make (the building
            // name's own rule is a WPF ValidationRule and can't run here).
            var validator = HostApp.GetSrv<IRevitNamingValidator>();

            // A name of only whitespace is refused, and the message returned is the one from the
            // resources.
            Assert.False(validator.IsValidRevitName(" ", out var message));
            Assert.Equal(ResourceEmbeddedSrv.Instance.GetResource("MSG_NamingNotEmpty"), message);
            Assert.True(validator.IsValidRevitName("Ground floor", out message));
            // A colon is refused as well. Its message is discarded with _.
            Assert.False(validator.IsValidRevitName("Ground: floor", out _));
        }
    }
}
