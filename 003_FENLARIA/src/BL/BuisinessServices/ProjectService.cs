/*
 * Presents a Revit project's area schemas, area plans, areas and sheets to the presentation layer,
 * and sends edits, sheet layout, copying and export back down. Nearly every call is handed to the
 * injected data service, and its business models are mapped to presentation models with the
 * ToPresentation/ToPesentation and ToBuisiness extensions. InitializeProject builds the full
 * active schema tree (floors, their areas, sheets) and stores it in ActiveProject.
 * UpdateSheetById, CreateSheets, Copy, ExportSheet and CopyAreaPlanFromAnotherProjects read
 * ActiveProject, so it must be set before they run. Logging goes through the shared LogSrv
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using FENLARIA.BL.Extensions;
using FENLARIA.BL.Models;
using FENLARIA.DL.DataServices;
using FENLARIA.DL.LocalStorageServices;
using FENLARIA.DL.Models;
using FENLARIA.DL.RevitAccess;
using FENLARIA.DL.RevitAccess.Helpers;
using FENLARIA.Exceptions;
using FENLARIA.Mappers;
using FENLARIA.PL.Helpers;
using FENLARIA.PL.Models;
using FENLARIA.Properties;
using FENLARIA.SL;
using FENLARIA.Utils;
namespace FENLARIA.BL.BuisinessServices;
public class ProjectService : IProjectService
{
    #region FIELDS
    /// <summary>
    /// Centimetres per foot; CreateSheets divides centimetre inputs by it to get feet, so 60.96 cm
    /// becomes 2 ft.
    /// </summary>
    private const double _footToCentimeter = 30.48;

    private readonly IDataService _dataService;
    private readonly IRevitElementRepository _revitElementRepository;
    private readonly IMuniDataService _muniDataService;
    private readonly IApplicationSettingsService _applicationSettingsService;
    private readonly IDatSrv _datSrv;
    private readonly IViewsManager _viewsManager;
    private readonly IInternalDataRepository _internalDataRepository;
    private readonly IRevitDataProvider _revitDataProvider;

    /// <summary>
    /// Cached tree of the active schema, filled by InitializeProject or the setter;
    /// GetActiveProject does not read or update it.
    /// </summary>
    private ProjectPM _activeProject;
    #endregion

    #region PROPERTIES
    public ProjectPM ActiveProject
    {
        get => _activeProject;
        set => _activeProject = value;
    }
    #endregion

    #region CONSTRUCTORS
    public ProjectService(IDataService dataService,
        IRevitElementRepository revitElementRepository,
        IMuniDataService muniDataService,
        IApplicationSettingsService applicationSettingsService,
        IDatSrv datSrv,
        IViewsManager viewsManager,
        IInternalDataRepository internalDataRepository,
        IRevitDataProvider revitDataProvider)
    {
        _dataService = dataService;
        _revitElementRepository = revitElementRepository;
        _muniDataService = muniDataService;
        _applicationSettingsService = applicationSettingsService;
        _datSrv = datSrv;
        _viewsManager = viewsManager;
        _internalDataRepository = internalDataRepository;
        _revitDataProvider = revitDataProvider;
    }
    #endregion

    #region METHODS
    public string GetActiveViewUniqueId()
    {
        return _dataService.GetActiveViewUniqueId();
    }

    public ObservableCollection<LinkPM> GetLinks(COORD_SYSTEM coordSystem)
    {
        return new ObservableCollection<LinkPM>(_dataService.GetLinks(coordSystem).Select(x => LinkMapper.ToPresentation(x)));
    }

    /// <summary>
    /// The int cast truncates each converted coordinate toward zero, so 45.72 becomes 45 and -45.72
    /// becomes -45.
    /// </summary>
    public int[] GetProjectCoordXY(COORD_SYSTEM coordSystem)
    {
        var xy = _dataService.GetProjectCoordinations(coordSystem);
        return new int[] { (int)UnitsConverter.FeetsToCentimeters(xy[0]), (int)UnitsConverter.FeetsToCentimeters(xy[1]) };
    }

    /// <summary>
    /// Throws AAreaException when the project has no active schema id, or when no listed schema has
    /// that id. The isSaveData flag is passed to both the plan and the area queries.
    /// </summary>
    public async Task<ProjectPM> InitializeProject(bool isSaveData = false)
    {
        LogSrv.Instance.Debug(Constants.InitializeProjectWithIsSaveDataDebug + " = " + $"{isSaveData}");

        var projectInfo = _dataService.GetProjectInfo();

        if (projectInfo.ActiveAreaSchemaId == Constants.NoneUniqueId)
        {
            throw new AAreaException(ResourceEmbeddedSrv.Instance.GetResource(Constants.AreaSchemaNotFound));
        }

        LogSrv.Instance.Debug(Constants.CurrentSchemaId + projectInfo.ActiveAreaSchemaId);

        var schemas = _dataService.GetAreaSchemas();
        LogSrv.Instance.Debug($"{Constants.ListOfAreaSchemas} = {schemas.Count}");
        var schema = schemas.FirstOrDefault(x => x.Id == projectInfo.ActiveAreaSchemaId);
        if (schema == null)
        {
            throw new AAreaException(ResourceEmbeddedSrv.Instance.GetResource(Constants.AreaSchemaNotFound));
        }

        LogSrv.Instance.Debug($"{Constants.СurrentAreasSchName} = {schema.Name}, " + $"{Constants.СurrentAreasSchemaId} = {schema.ElementId}");

        // Runs before the floors are requested, so the schema data sent with the plan query comes
        // from the schema after this call.
        schema.CalculateElevationDelta();
        LogSrv.Instance.Debug(Constants.ProjectBasePointDelta + schema.Name);
        schema.Floors = await _dataService.GetAreaPlans(schema.Id, schema.MuniType, schema.ToData(), isSaveData);

        LogSrv.Instance.Debug($"{Constants.ListOfAreaPlans} = {schema.Floors.Count}");

        // Areas are loaded one floor at a time, and each await ends before the next floor starts.
        foreach (var floor in schema.Floors)
        {
            LogSrv.Instance.Debug($"{Constants.CurrentFloorName} = {floor.Name}, " + $"{Constants.CurrentFloorId} = {floor.ElementId}");
            floor.Areas = await _dataService.GetAreas(floor, isSaveData);
            LogSrv.Instance.Debug($"{Constants.ListOfAreas} = {floor.Areas.Count}");
        }

        // A building named by Constants.Auto is dropped when no loaded floor points to its id, and
        // the reduced schema data is saved at once. For example, if floors only reference
        // buildings B1 and B2, Auto is removed and saved.
        var autoBuilding = schema.Buildings.FirstOrDefault(x => x.Name == Constants.Auto);
        if (autoBuilding != null && !schema.Floors.Any(x => x.BuildingId == autoBuilding.Id))
        {
            schema.Buildings.Remove(autoBuilding);
            await _dataService.SaveAreaSchemaData(schema.Id, schema.ToData());
        }

        LogSrv.Instance.Debug($"{Constants.CurrentSchemaName}" + schema.Name + $"{Constants.AreaSchemaIsMissing}");
        schema.Sheets = _dataService.GetSheets(schema.Id);
        LogSrv.Instance.Debug($"{Constants.ListOfAreaPlans} = {schema.Sheets.Count}");
        if (schema == null)
        {
            return null;
        }

        LogSrv.Instance.Debug(Constants.ActiveAreaSchemaDebug1 + schema.Name + Constants.ActiveAreaSchemaDebug2);
        // The tree is stored on the service before it is returned; later calls that read
        // ActiveProject see this instance.
        ActiveProject = schema.ToPresentation();
        LogSrv.Instance.Debug(Constants.ActiveProject + ActiveProject.Name + Constants.ActiveProjectDebug1 + ActiveProject.Data.MuniType.GetDescription());

        return ActiveProject;
    }

    /// <summary>
    /// Collects the plans of every schema except the one whose id matches the active schema. Each
    /// plan gets its own newly mapped copy of its schema as Parent.
    /// </summary>
    public async Task<ObservableCollection<BaseAreaPlanPM>> GetAreaPlansByProjects()
    {
        ObservableCollection<BaseAreaPlanPM> result = new ObservableCollection<BaseAreaPlanPM>();
        var active = GetActiveProject().ToBuisiness();

        switch (active.ElevationBase)
        {
            case ElevationBaseEnum.RELATIVE:
                active.ElevationDelta = _dataService.GetLevels().FirstOrDefault(l => l.Id == active.RelativeLevelId)?.Elevation ?? 0;
                break;
            case ElevationBaseEnum.PROJECT:
                active.ElevationDelta = _dataService.GetProjectBasePointSharedElevation();
                break;
            case ElevationBaseEnum.ABSOLUTE:
                active.ElevationDelta = 0;
                break;
            default:
                break;
        }

        // Schemas are processed one by one, and plans are added in the order the data service
        // returns them.
        var schemas = _dataService.GetAreaSchemas().Where(x => x.Id != active.Id);
        foreach (var schema in schemas)
        {
            var floors = await _dataService.GetAreaPlans(schema.Id, schema.MuniType, schema.ToData(), false);
            foreach (var item in floors)
            {
                var pm = item.ToPesentation();
                pm.Parent = schema.ToPresentation();
                result.Add(pm);
            }
        }

        return result;
    }

    /// <summary>
    /// Unlike GetAreaPlansByProjects, every plan gets the caller's own schema object as Parent, not
    /// a new mapped copy.
    /// </summary>
    public async Task<ObservableCollection<BaseAreaPlanPM>> GetAreaPlansByProject(ProjectPM schema)
    {
        ObservableCollection<BaseAreaPlanPM> result = new ObservableCollection<BaseAreaPlanPM>();
        var defaultSchema = schema.ToBuisiness();
        var floors = await _dataService.GetAreaPlans(defaultSchema.Id, defaultSchema.MuniType, defaultSchema.ToData(), false);
        foreach (var item in floors)
        {
            var pm = item.ToPesentation();
            pm.Parent = schema;
            result.Add(pm);
        }

        return result;
    }

    public async Task<ObservableCollection<BaseAreaPlanPM>> GetOpenedAreaPlans()
    {
        ObservableCollection<BaseAreaPlanPM> result = new ObservableCollection<BaseAreaPlanPM>();
        // The active schema is looked up again in the full schema list to get its MuniType for the
        // open-plan query.
        var active = GetActiveProject().ToBuisiness();
        var schemas = _dataService.GetAreaSchemas();
        var activeSchema = schemas.FirstOrDefault(x => x.Id == active.Id);
        var floors = await _dataService.GetOpenedAreaPlans(activeSchema.MuniType);
        foreach (var item in floors)
        {
            var pm = item.ToPesentation();
            pm.Parent = activeSchema.ToPresentation();
            result.Add(pm);
        }

        return result;
    }

    /// <summary>
    /// Builds a plan node and, recursively, a node for each of its virtual plans. Returns null when
    /// the data service has no plan for the id, and such children are skipped.
    /// </summary>
    public async Task<BaseAreaPlanPM> UpdateAreaPlanById(string elementId, ProjectPM activeProject, BasePM parent, bool isSaved = false)
    {
        AreaSchemaBM defaultSchema = activeProject.ToBuisiness();
        BaseAreaPlanBM plan = await _dataService.GetAreaPlanByElementId(elementId, defaultSchema.Id, defaultSchema.MuniType, defaultSchema.ToData(), isSaved);
        if (plan == null)
        {
            return null;
        }

        LogSrv.Instance.Debug($"Update {plan.Name} {Constants.AreaElementIdDebug1}{elementId} {Constants.IsOfProejctWithIdDebug2} {activeProject.Name} with IsSaved = {isSaved}");

        // Areas are always loaded with false here, whatever isSaved is; isSaved only goes to the
        // plan query above and to the recursive calls.
        plan.Areas = await _dataService.GetAreas(plan, false);
        var planModel = plan.ToPesentation();
        planModel.Parent = parent;
        // A plan whose parent is another plan is marked virtual. Top-level calls pass the project
        // as parent, and the recursive calls below pass the new plan node.
        if (parent is BaseAreaPlanPM)
        {
            planModel.IsVirtual = true;
        }

        foreach (var virtualPlanId in plan.VirtualPlanIds)
        {
            // Recursion passes this plan node as parent, so every nested plan at any depth is
            // flagged virtual and hangs under the plan that lists it.
            var virtualPlan = await UpdateAreaPlanById(virtualPlanId, activeProject, planModel, isSaved);
            if (virtualPlan != null)
            {
                planModel.Children.Add(virtualPlan);
            }
        }

        LogSrv.Instance.Debug($"Update {plan.Name} {Constants.AreaElementIdDebug1}{elementId} Finished!");

        return planModel;
    }

    /// <summary>
    /// Maps the presentation plan back to a business plan so the data service can find the area
    /// within it. Returns null when no area is found.
    /// </summary>
    public BaseAreaPM UpdateAreaById(string elementId, BaseAreaPlanPM areaPlan)
    {
        BaseAreaPlanBM plan = areaPlan.ToBuisiness();
        var area = _dataService.GetAreaByElementId(plan, elementId);
        if (area == null)
        {
            return null;
        }

        LogSrv.Instance.Debug($"{Constants.AreaElementCurrent}{area.Name}, " + $"{Constants.AreaElementIdDebug1}{elementId}, " + $"{Constants.edIsOfAreaPlanWithIdDebug}{areaPlan.Name}");

        var areaModel = area.ToPresentation();
        areaModel.Parent = areaPlan;

        LogSrv.Instance.Debug($"{Constants.AreaWithNameElementContainedInAreaPlanWIthIdDebug1}{area.Name} {Constants.AreaElementIdDebug1}{elementId}{Constants.AreaWithIdContainedInAreaPlanDebug2}");

        return areaModel;
    }

    public SheetPM UpdateSheetById(string elementId, ProjectPM activeProject, BasePM parent)
    {
        // Returns null when the data service finds no sheet for this schema id and element id.
        SheetBM sheet = _dataService.GetSheetByElementId(activeProject.Id, elementId);
        if (sheet == null)
        {
            return null;
        }
        
        LogSrv.Instance.Debug($"{Constants.LogLisOfSheetsCurrentAreaPlan}{sheet.Name}, " + $"{Constants.AreaElementIdDebug1}{elementId}, " + $"{Constants.edIsOfProjectWithIdDebug}{activeProject.Name}");
        
        var sheetModel = sheet.ToPresentation();
        sheetModel.Parent = parent;
        // Viewport children are built only from the direct children of ActiveProject that are area
        // plans with a matching SheetId. Plans nested deeper in the tree are not searched.
        sheetModel.Children = new ObservableCollection<BasePM>(ActiveProject.Children.OfType<BaseAreaPlanPM>().
            Where(x => x.SheetId == sheetModel.Id).Select(u => new ViewportPM()
            {
                Id = u.Id,
                Name = u.Name
            }));

        LogSrv.Instance.Debug($"{Constants.WithNameOfLisOfSheetsContainedInAreaPlanWIthIddDebug}{sheet.Name} {Constants.AreaElementIdDebug1}{elementId}{Constants.AreaWithIdContainedInAreaPlanDebug2}");
        return sheetModel;
    }

    public ObservableCollection<BaseAreaPlanPM> GetAreaPlanTemplates()
    {
        return new ObservableCollection<BaseAreaPlanPM>(_dataService.GetAreaPlanTemplates().Select(x => x.ToPesentation()));
    }

    /// <summary>
    /// A null areaSchemaId falls back to the active schema id from the project info. Plans are
    /// queried with MUNI_TYPE.COMMON and no schema data, only to test which levels hold a plan.
    /// </summary>
    public async Task<ObservableCollection<LevelPM>> GetLevels(string areaSchemaId = null)
    {
        var levels = _dataService.GetLevels();
        var currentSchemaId = areaSchemaId == null ? _dataService.GetProjectInfo().ActiveAreaSchemaId : areaSchemaId;
        var plans = await _dataService.GetAreaPlans(currentSchemaId, MUNI_TYPE.COMMON, null, false);

        // IsContainsPlans is true when any plan has the level's id. Each level is checked against
        // the whole plan list.
        return new ObservableCollection<LevelPM>(levels.Select(l => new LevelPM()
        {
            Id = l.Id,
            Name = l.Name,
            Elevation = l.Elevation,
            IsContainsPlans = plans.Any(p => p.LevelId == l.Id)
        }));
    }

    public bool IsLevelContainsPlan(string areaSchemaId, string levelId)
    {
        var plans = _dataService.GetAreaPlansOfLevel(areaSchemaId, levelId);
        return plans.Any();
    }

    public List<BaseAreaPlanBM> GetAreaPlansByLevel(string areaSchemaId, string levelId)
    {
        return _dataService.GetAreaPlansOfLevel(areaSchemaId, levelId);
    }

    /// <summary>
    /// Получить активную область проекта
    /// </summary>
    /// <returns></returns>
    public ProjectPM GetActiveProject()
    {
        // Returns null, not an exception, in both cases where InitializeProject throws: no active
        // schema id, or no schema with that id.
        var projectInfo = _dataService.GetProjectInfo();
        if (projectInfo.ActiveAreaSchemaId == Constants.NoneUniqueId)
        {
            return null;
        }

        AreaSchemaBM schema = _dataService.GetAreaSchemas().FirstOrDefault(s => s.Id == projectInfo.ActiveAreaSchemaId);
        if (schema == null)
        {
            return null;
        }

        return schema.ToPresentation();
    }

    /// <summary>
    /// Информация о проекте
    /// </summary>
    /// <returns></returns>
    public ProjectInfoPM GetProjectInfo()
    {
        return _dataService.GetProjectInfo().ToPresentation();
    }

    /// <summary>
    /// Схемы площадей в проекте
    /// </summary>
    /// <returns></returns>
    public ObservableCollection<ProjectPM> GetProjects()
    {
        LogSrv.Instance.Debug($"{Constants.ListOfAreaSchemas}");
        // Schemas are ordered by name before mapping.
        return new ObservableCollection<ProjectPM>(_dataService.GetAreaSchemas().OrderBy(s => s.Name).Select(s => s.ToPresentation()));
    }

    /// <summary>
    /// Муниципальное область
    /// </summary>
    /// <param name="muniType"></param>
    /// <returns></returns>
    public async Task<MuniDataPM> GetMuniTypes(MUNI_TYPE muniType)
    {
        return (await _muniDataService.GetActualMuniData(muniType)).ToPresentation();
    }

    /// <summary>
    /// Типы заголовков
    /// </summary>
    /// <returns></returns>
    public List<FamilyTypePM> GetTitleBlockTypes()
    {
        return _dataService.GetTitleBlockTypes().Select(x => x.ToPresentation()).ToList();
    }

    public double GetProjectElevation()
    {
        return _dataService.GetProjectBasePointSharedElevation();
    }

    public Task SaveActiveProject(string projectId)
    {
        return _dataService.SaveProjectInfoData(projectId);
    }

    /// <summary>
    /// Создать новый проект
    /// </summary>
    /// <param name="name"></param>
    /// <param name="description"></param>
    /// <param name="muniType"></param>
    /// <returns></returns>
    public async Task<ProjectPM> CreateNewProject(string name, string description, MUNI_TYPE muniType)
    {
        LogSrv.Instance.Debug($"{Constants.CreateNewProject} = {name} {Constants.CreateNewProjectWithMuniType}{muniType.GetDescription()}");

        return (await _dataService.CreateNewAreaSchema(name, description, muniType)).ToPresentation();
    }

    public async Task SaveProjectData(ProjectPM obj)
    {
        LogSrv.Instance.Debug($"{Constants.SaveAreaSchemaData} {obj.Name}" + Constants.SaveAreaSchemaDataDebug1);
        var schema = obj.ToBuisiness();
        // When a default view template is set, it is applied to every plan of the schema one by
        // one before the schema data is saved. With no template set, only the save runs.
        if (obj.Data.DefaultViewTemplateId != Constants.NoneUniqueId)
        {
            LogSrv.Instance.Debug($"{Constants.SetTemplatesIdForAreaPlan} = {obj.Data.DefaultViewTemplateId}");

            var plans = await _dataService.GetAreaPlans(obj.Id, obj.Data.MuniType, schema.ToData(), false);
            foreach (var plan in plans)
            {
                await SetAreaPlanTemplate(plan.Id, obj.Data.DefaultViewTemplateId);
            }
        }

        await _dataService.SaveAreaSchemaData(schema.Id, schema.ToData());

        LogSrv.Instance.Debug($" {Constants.SaveAreaSchemaData} {obj.Name} " + $"{Constants.SaveData}");
    }

    public async Task SaveAreaPlanData(BaseAreaPlanPM obj)
    {
        LogSrv.Instance.Debug($"{Constants.SaveAreaPlanDataDebug1} {obj.Name}" + Constants.SaveAreaSchemaDataDebug1);

        var areaPlan = obj.ToBuisiness();
        // The floor name is sent only when it differs from the plan name. Name "L1" with FloorName
        // "L1" sends an empty string; Name "L1" with FloorName "Ground" sends "Ground".
        var floorName = areaPlan.Name != areaPlan.FloorName ? areaPlan.FloorName : string.Empty;
        await _dataService.SaveAreaPlanData(floorName, areaPlan.ToData(), areaPlan.Id);
    }

    /// <summary>
    /// Данные площади
    /// </summary>
    /// <param name="obj"></param>
    public async Task SaveAreaData(BaseAreaPM obj)
    {
        LogSrv.Instance.Debug($"{Constants.SaveAreaDataDebug1}{obj.Name}{Constants.SaveAreaSchemaDataDebug1}");

        var area = obj.ToBuisiness();
        // The rename-by-type behaviour setting is read at call time, so a change to it affects the
        // next save.
        await _dataService.SaveAreaData(area.ToData(), area.Id, _applicationSettingsService.ApplicationSettings.BehavioursSettings.IsRenameAreaByType);
    }

    /// <summary>
    /// Shows one element when every item is a boundary line, or warning points when every item is a
    /// point. A mixed list does nothing.
    /// </summary>
    public async Task ShowAreaWarningPoints(string viewId, List<object> data)
    {
        // A null list makes data?.Any() null, and the ?? turns that into true; an empty list gives
        // !false. Both return at once.
        if (!data?.Any() ?? true)
        {
            return;
        }

        if (data.All(x => x is BaseAreaBoundaryLine))
        {
            var lines = data.Cast<BaseAreaBoundaryLine>().ToList();
            // Only the first boundary line's element is shown, even when several lines are passed.
            await _viewsManager.ShowElementOnView(viewId, lines.First().Id);
        }
        else if (data.All(x => x is BasePoint) && data.Count > 0)
        {
            var points = data.Cast<BasePoint>().ToList();
            // The points go to the view with an empty list of strings.
            await _viewsManager.ShowWarningOnView(viewId, points.ToList(), new List<string>());
        }
    }

    public async Task SaveAreasData(IList<BaseAreaPM> obj, bool isSetName)
    {
        await _dataService.SaveAreasData(obj.Select(x => x.ToBuisiness()).ToList(), isSetName);
    }

    /// <summary>
    /// Works on a business copy: the name is updated from the usage type and written to the model,
    /// then returned as a new presentation object.
    /// </summary>
    public async Task<BaseAreaPM> GetAreaNameByCode(BaseAreaPM obj)
    {
        var bm = obj.ToBuisiness();
        await SetNameByAreaBelonging(bm);
        
        return bm.ToPresentation();
    }

    /// <summary>
    /// An exact name match over all codes wins. Otherwise the closest name by Levenshtein distance
    /// is used, taken only from codes that are not 0 and whose name is at least as long as the
    /// input. Returns null if nothing qualifies.
    /// </summary>
    public MuniCodePM GetMuniCodeByName(string name, MUNI_TYPE muniType)
    {
        LogSrv.Instance.Debug($"{Constants.GetMuniCodeByName}{name} and muniType: {muniType.GetDescription()}");

        var codes = _muniDataService.GetLocalMuniData(muniType).Codes.Select(x => x.ToBuisiness()).ToList();

        // OrderBy is stable, so ties keep list order. For input "Park", "Parks" (distance 1) beats
        // "Parking" (distance 3), and "Par" is never a candidate because it is shorter.
        var levenshteinMatch = codes.Where(c => c.Code != 0 && c.Name.Length >= name.Length).Select(c => new { Code = c, Dist = StringExtensions.CalculateLevenshteinDistance(name, c.Name) }).
            OrderBy(x => x.Dist).FirstOrDefault();
        var match = codes.FirstOrDefault(c => c.Name == name)?.ToPresentation() ?? levenshteinMatch?.Code.ToPresentation();

        LogSrv.Instance.Debug($"Код: {match?.Code}, Название: {match?.Name}.");

        return match;
    }

    public async Task SetAreaPlanTemplate(string planId, string templareUniqId)
    {
        LogSrv.Instance.Debug($"{Constants.SetAreaPlanTemplateDebug1}{planId}{Constants.SetAreaPlanTemplateDebug2}{templareUniqId}.");
        await _revitElementRepository.SetPlanTemplate(planId, templareUniqId);
    }

    public async Task SetProjectName(ProjectPM project, string newName)
    {
        LogSrv.Instance.Debug($"{Constants.LogSetProjectName} {project.Name} {Constants.LogSetProjectNameDebug} {newName}");
        // The data service is called only when the name actually changes.
        if (project.Name != newName)
        {
            await _dataService.SetAreaSchemaName(project.Id, newName);
        }
    }

    /// <summary>
    /// The offsets and size limits come in as centimetres and are converted to feet before layout.
    /// The sheet layout uses the MuniType of ActiveProject.
    /// </summary>
    public async Task CreateSheets(ICollection<string> areaPlanIds, double horOffset, double vertOffset, double maxHeight, double maxLength, bool isLengthConstant, string name, string titleBlockId = "-1")
    {
        var horOffsetInFeet = horOffset / _footToCentimeter;
        var vertOffsetInFeet = vertOffset / _footToCentimeter;
        var maxHeightInFeet = maxHeight / _footToCentimeter;
        var maxLengthInFeet = maxLength / _footToCentimeter;
        await _revitElementRepository.SetAreaPlansOnSheet(ActiveProject.Data.MuniType, areaPlanIds, horOffsetInFeet, vertOffsetInFeet, maxHeightInFeet, maxLengthInFeet, isLengthConstant, name, titleBlockId);
    }

    public async Task Delete(string id)
    {
        // The none id is ignored without logging or calling the data service.
        if (id == Constants.NoneUniqueId)
        {
            return;
        }

        LogSrv.Instance.Debug($"{Constants.DeleteAreaPlanWithIdDebug}{id}{Constants.DeleteAreaPlanDebug}");

        await _dataService.Delete(id);
    }
    /// <summary>
    /// Копирует план в Revit.
    /// </summary>
    /// <param name="uniqId">Идентификатор плана</param>
    /// <returns>Копия плана</returns>
    public async Task<BaseAreaPlanPM> Copy(string uniqId)
    {
        // The closure assigns the plan, so it is checked only after the whole transaction group
        // has finished.
        BaseAreaPlanBM plan = null;
        var transManager = new TransactionHelper();
        LogSrv.Instance.Debug($"{Constants.CopyingElementDebug1}{uniqId}{Constants.DeleteAreaPlanDebug}");
        // The copy and the loading of its areas run inside one transaction group named "Copy Area
        // Plan". Returns null when the data service's copy returns null.
        await transManager.UsingTransactionGroupAsync("Copy Area Plan", async () =>
        {
            plan = await _dataService.Copy(uniqId, ActiveProject.Data.MuniType);
            if (plan != null)
            {
                plan.Areas = await _dataService.GetAreas(plan, false);
            }
        });

        if (plan == null)
        {
            return null;
        }

        LogSrv.Instance.Debug($"{Constants.CopyAreaPlanDebug1}{plan.Name}{Constants.AreaWithIdContainedInAreaPlanDebug2}{plan.Id}{Constants.DeleteAreaPlanDebug}");
        
        return plan.ToPesentation();
    }

    public async Task<string> ExportSheet(MUNI_TYPE muniType, List<string> sheetIds)
    {
        // A null or empty id list returns an empty path before any checks or export.
        if (sheetIds == null || sheetIds.Count == 0)
        {
            return string.Empty;
        }

        // Throws AAreaException before any export when a sheet holds an area whose Area is exactly
        // 0.
        CheckForAAreaParameters(sheetIds);
        
        var exportSettings = _applicationSettingsService.ApplicationSettings.ExportSettings;
        // The DWFX path is a fresh export when IsExportDwfx is set. Otherwise it is the configured
        // ExportPath when IsInsertDwfx is set, and empty when neither is set.
        var dwfxPath = exportSettings.IsExportDwfx
            ? await _dataService.ExportSheetToDwfx(sheetIds)
            : exportSettings.IsInsertDwfx ? exportSettings.ExportPath : string.Empty;
        LogSrv.Instance.Debug($"{Constants.ExportSheetIdsDebug1}{sheetIds.Count}{Constants.DwfxPathDebug}{dwfxPath}{Constants.MuniTypeDebug}{muniType.GetDescription()}");

        // The DXF export gets the elevation delta and name of ActiveProject, not of a schema
        // looked up from the sheets.
        var dxfPath = await _dataService.ExportSheetToDxf(sheetIds, muniType, dwfxPath, ActiveProject.Data.ElevationDelta, ActiveProject.Name);

        LogSrv.Instance.Debug($"{Constants.AfterExportSheetToDxfDebug1}{dwfxPath}");

        return dxfPath;
    }

    public Task RestoreViewsAfterExport(List<string> viewIds)
    {
        LogSrv.Instance.Debug($"{Constants.RestoreViewsIdsDebug1}{viewIds.Count}");
        return _dataService.RestoreViewsAfterExport(viewIds);
    }

    /// <summary>
    /// Checks the sheets in order and stops at the first one that holds a zero-area area. The sheet
    /// is found in the ActiveProject tree to put its name in the message.
    /// </summary>
    private void CheckForAAreaParameters(IEnumerable<string> sheetIds)
    {
        LogSrv.Instance.Debug($"{Constants.CheckForAAreaParametersDebug}{sheetIds.Count()}");

        foreach (var sheetId in sheetIds)
        {
            var areasOfSheetWithZeroArea = _dataService.GetAreasOnSheet(sheetId).FirstOrDefault( h => h.Area == 0);
            if (areasOfSheetWithZeroArea != null)
            {
                var sheet = InheritanceHelper.FindElementByUniqueId(ActiveProject, sheetId);
                throw new AAreaException(ResourceEmbeddedSrv.Instance.GetResource(Constants.ExportToDwgEstatesWithZArea) + ": " + sheet.Name + ": " + ResourceEmbeddedSrv.Instance.GetResource(Constants.ExportToDwgEstatesWithZAreaUsedByArea) + ": " + areasOfSheetWithZeroArea.Name + ": " + ResourceEmbeddedSrv.Instance.GetResource(Constants.ExportToDwgEstatesWithZAreaUsedBy1));
            }
        }
    }

    public Task<List<string>> CreatePlans(string areaSchemaId, List<string> levelIds, bool isCreateColorSchema, string buildingName = "")
    {
        LogSrv.Instance.Debug($"{Constants.CreatePlansDebug1}{levelIds.Count}{Constants.AreaWithIdContainedInAreaPlanDebug2}{areaSchemaId}{Constants.CreatePlansDebug2}{isCreateColorSchema}{Constants.AreaWithPlansBuldingNameDebug3}{buildingName}");

        return _dataService.CreatePlans(areaSchemaId, levelIds, isCreateColorSchema, buildingName);
    }

    public bool IsAreaExist(string elementId, out string areaPlanId)
    {
        return _dataService.IsAreaExist(elementId, out areaPlanId);
    }

    public bool IsAreaPlanExist(string elementId, out string areaSchemaId)
    {
        return _dataService.IsAreaPlanEsixt(elementId, out areaSchemaId);
    }

    /// <summary>
    /// Копирует выбранные планы площадей из других проектов в активный проект.
    /// </summary>
    /// <param name="obj">Список выбранных планов площади</param>
    /// <returns>Список скопированных планов</returns>
    public async Task<List<BaseAreaPlanPM>> CopyAreaPlanFromAnotherProjects(ICollection<BaseAreaPlanPM> obj)
    {
        // The data service returns the ids of the new plans in the active schema. Each is rebuilt
        // with ActiveProject as both project and parent, and isSaved set to true.
        var areaPlanIds = await _dataService.CopyAreaPlanFromAnotherProjects(ActiveProject.Id, obj.Select(x => x.Id).ToList());
        var copiedPlans = new List<BaseAreaPlanPM>();
        foreach (var areaPlanId in areaPlanIds)
        {
            var copiedPlan = await UpdateAreaPlanById(areaPlanId, ActiveProject, ActiveProject, isSaved: true);
            // Ids that cannot be rebuilt are left out, so the result can be shorter than the
            // selection.
            if (copiedPlan != null)
            {
                copiedPlans.Add(copiedPlan);
            }
        }

        return copiedPlans;
    }

    public async Task PrepareViewsToExport(List<string> viewIds)
    {
        LogSrv.Instance.Debug($"PrepareViewsToExport: {viewIds.Count} views");
        await _dataService.PrepareViewsToExport(viewIds);
    }

    public Task ClearWarningMarks()
    {
        return _dataService.ClearWarningMarks();
    }

    public async Task AddAreaTagsToAreas(string viewId, List<string> areaIds)
    {
        await _dataService.AddAreaTagsToAreas(viewId, areaIds);
    }

    /// <summary>
    /// Sets the area name to its usage type's name and writes it to the room-name built-in
    /// parameter. Nothing is written when the name already matches.
    /// </summary>
    private async Task SetNameByAreaBelonging(BaseAreaBM area)
    {
        LogSrv.Instance.Debug($"{Constants.SetNameByAreaBelongingDebug}{area.Name} {Constants.SetNameByAreaBelongingDebug1}{area.Name} {Constants.SetNameByAreaBelongingDebug2}{area.UsageTypeNew.Name}");
        
        var newName = area.UsageTypeNew.Name;
        if (area.Name == newName)
        {
            return;
        }

        area.Name = newName;

        await _dataService.SetStringParameterValue(newName, Constants.BuiltInParameterRoomName, area.Id);
    }
    #endregion
}
