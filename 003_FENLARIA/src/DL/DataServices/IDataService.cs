using System.Collections.Generic;
using System.Threading.Tasks;

using Autodesk.Revit.DB;

using FENLARIA.BL.BuisinessServices;
using FENLARIA.BL.Models;
using FENLARIA.DL.Models;
using FENLARIA.PL.Models;

namespace FENLARIA.DL.DataServices
{
    /// <summary>
    /// Returns business models and raw Revit types such as Line and Viewport. Elements are
    /// identified by string ids throughout.
    /// </summary>
    public interface IDataService
    {
        /// <summary>
        /// Get the active view unique id
        /// </summary>
        /// <returns></returns>
        string GetActiveViewUniqueId();

        /// <summary>
        /// Get returns the all revit links
        /// with there id , name and file path.
        /// </summary>
        /// <returns>Returns the revit link file path as <see cref="LinkBM"></see></returns>
        List<LinkBM> GetLinks(COORD_SYSTEM coordSystem);

        /// <summary>
        /// Get the general project information
        /// </summary>
        /// <returns></returns>
        ProjectInfoBM GetProjectInfo();

        /// <summary>
        /// Returns the project base point elevation
        /// related to project(shared) coordinate system
        /// </summary>
        /// <returns></returns>
        double GetProjectBasePointSharedElevation();
        /// <summary>
        /// Returns the project origin elevation
        /// related to project(shared) coordinate system
        /// </summary>
        /// <returns></returns>
        double GetBasePointOriginElevation();

        /// <summary>
        /// Return the project coordination (north - south ; east - west)
        /// that represent the distane from project internal point to the
        /// project point (survey , project , internal)
        /// </summary>
        double[] GetProjectCoordinations(COORD_SYSTEM coordSystem, Document doc = null);

        /// <summary>
        /// Returns the level elements the project
        /// </summary>
        /// <returns></returns>
        List<LevelBM> GetLevels();

        /// <summary>
        /// Returns the area schema elements form the project
        /// </summary>
        /// <returns></returns>
        List<AreaSchemaBM> GetAreaSchemas();

        /// <summary>
        /// Updates the area schema name
        /// </summary>
        /// <param name="newName"></param>
        /// <param name="id"></param>
        Task SetAreaSchemaName(string id, string newName);

        /// <summary>
        /// Returns the areas elements the on specfic sheet
        /// </summary>
        /// <param name="sheetId"></param>
        /// <returns></returns>
        List<BaseAreaBM> GetAreasOnSheet(string sheetId);

        List<BaseAreaBoundaryLine> GetAreaBoundary(string areaId);

        int GetNumberOfPlansContainingArea(string areaId);
        /// <summary>
        /// Uses the same line type as GetAreaBoundary, so the two results can be compared directly.
        /// </summary>
        List<BaseAreaBoundaryLine> GetAreaBoundariesExcept(string areaId);

        Task<AreaSchemaBM> CreateNewAreaSchema(string name, string description, MUNI_TYPE muniType);

        Task<BaseAreaPlanBM> GetAreaPlanByElementId(string elementId, string areaSchemaId, MUNI_TYPE muniType, AreaSchemaDataDM projectData = null, bool isSaved = false);

        /// <summary>
        /// Returns the all area plans independly from muni type
        /// </summary>
        /// <param name="muniType"></param>
        /// <returns></returns>
        Task<List<BaseAreaPlanBM>> GetAreaPlans(string areaSchemaId, MUNI_TYPE muniType, AreaSchemaDataDM projectData = null, bool isSaveData = false);

        /// <summary>
        /// Synchronous, unlike GetAreaPlans and GetOpenedAreaPlans.
        /// </summary>
        List<BaseAreaPlanBM> GetAreaPlansOfLevel(string areaSchemaId, string levelId);

        Task<List<BaseAreaPlanBM>> GetOpenedAreaPlans(MUNI_TYPE muniType);

        /// <summary>
        /// The out value must be assigned on every return, including when the method returns false.
        /// </summary>
        bool IsAreaPlanEsixt(string id, out string areaSchemaId);

        /// <summary>
        /// Takes no area scheme id, unlike the other plan lookups.
        /// </summary>
        List<BaseAreaPlanBM> GetAreaPlanTemplates();

        BaseAreaBM GetAreaByElementId(BaseAreaPlanBM areaPlan, string elementId);

        Task<List<BaseAreaBM>> GetAreas(BaseAreaPlanBM areaPlan, bool isSaveData = false);

        /// <summary>
        /// Here the out value is a level id, while IProjectService.IsAreaExist yields an area plan
        /// id.
        /// </summary>
        bool IsAreaExist(string id, out string levelId);

        /// <summary>
        /// Sheet lookups are scoped by area scheme id.
        /// </summary>
        SheetBM GetSheetByElementId(string areaSchemaId, string elementId);

        List<SheetBM> GetSheets(string areaSchemaId);

        List<FamilyTypeBM> GetTitleBlockTypes();

        Task SaveProjectInfoData(string activeAreaSchemaId);

        Task SaveMuniType(string selectedAreSchemaId, int scale, MUNI_TYPE muniType, ElevationBaseEnum selectedElevationBas, string relatveLevelId);

        Task SaveAreaSchemaData(string selectedAreSchemaId, AreaSchemaDataDM data);

        /// <summary>
        /// The name comes first and the area plan id last. Check argument order, because both are
        /// strings.
        /// </summary>
        Task SaveAreaPlanData(string newName , BaseAreaPlanDataDM data , string areaPlanId);

        /// <summary>
        /// The area id follows the data, while SaveAreaPlanData puts its id last after the name.
        /// </summary>
        Task SaveAreaData(BaseAreaDataDM data , string areaId, bool isSetName);

        Task SaveAreasData(System.Collections.Generic.IList<BaseAreaBM> areas, bool isSetName);

        /// <summary>
        /// Takes the value, then the parameter name, then the element id. All three are strings, so
        /// swapped arguments still compile.
        /// </summary>
        Task SetStringParameterValue(string value, string parameterName, string id);

        Task Delete(string id);

        /// <summary>
        /// Needs a MUNI_TYPE, which IProjectService.Copy does not take.
        /// </summary>
        Task<BaseAreaPlanBM> Copy(string uniqId , MUNI_TYPE muniType);

        /// <summary>
        /// Besides sheet ids, it takes a DWFX folder path, an elevation delta and the project name.
        /// </summary>
        Task<string> ExportSheetToDxf(
      List<string> sheetIds,
      MUNI_TYPE muniType,
      string dwfxFolderPath,
      double elevationDelta,
      string projectName);

        Task<string> ExportSheetToDwfx(System.Collections.Generic.List<string> sheetIds);

        Task<List<string>> CreatePlans(string areaSchemaId, List<string> levelIds, bool isCreateColorSchema, string buildingName = "");

        Task<List<string>> CopyAreaPlanFromAnotherProjects(string areaSchemaId, List<string> planIds);

        Task PrepareViewsToExport(List<string> viewIds);

        Task ClearWarningMarks();
        /// <summary>
        /// Synchronous, unlike its neighbours, and returns Revit Line objects directly.
        /// </summary>
        List<Line> GetViewCropBoundaries(string viewId);
        Viewport GetViewport(string viewId);

        /// <summary>
        /// Takes the same view id list type as PrepareViewsToExport.
        /// </summary>
        Task RestoreViewsAfterExport(List<string> viewIds);

        Task AddAreaTagsToAreas(string viewId, List<string> areaIds);
    }
}
