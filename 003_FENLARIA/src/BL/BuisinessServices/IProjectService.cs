/*
 * Declares the project-level service that returns PM view models for area schemas, area plans,
 * areas, sheets, levels, links and title blocks, and that saves changes back. Most calls that read
 * from or write to the model return Task and must be awaited. Some lookups are synchronous, such
 * as GetProjectCoordXY, IsAreaExist and GetTitleBlockTypes. ActiveProject is a settable property
 * for the current project, separate from the GetActiveProject method. GroupHandlingOption names
 * four choices for grouped elements: cancel, skip, process in place, or ungroup before processing.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Autodesk.Revit.UI;

using FENLARIA.BL.AutoBoundary;
using FENLARIA.BL.Models;
using FENLARIA.DL.Helpers;
using FENLARIA.DL.Models;
using FENLARIA.DL.RevitAccess;
using FENLARIA.PL.Models;

namespace FENLARIA.BL.BuisinessServices
{
    /// <summary>
    /// Cancel is the first member, so an option that was never set reads as Cancel.
    /// </summary>
    public enum GroupHandlingOption
    {
        Cancel,
        Skip,
        ProcessInPlace,
        UngroupAndProcess
    }

    public interface IProjectService
    {
        ProjectPM ActiveProject { get; set; }

        string GetActiveViewUniqueId();
        ObservableCollection<LinkPM> GetLinks(COORD_SYSTEM coordSystem);

        /// <summary>
        /// Gives the project coordinates as integers for the chosen origin, while
        /// IDataService.GetProjectCoordinations gives them as doubles.
        /// </summary>
        int[] GetProjectCoordXY(COORD_SYSTEM coordSystem);

        /// <summary>
        /// Get the active project from the revit schema
        /// </summary>
        /// <returns>Returns the active project object as the view model representatation</returns>
        Task<ProjectPM> InitializeProject(bool isSaveData = false);

        /// <summary>
        /// Rebuilds the sheet view model for one element id within the given project.
        /// </summary>
        SheetPM UpdateSheetById(string elementId, ProjectPM activeProject, BasePM parent);

        FENLARIA.PL.Models.BaseAreaPM UpdateAreaById(string elementId, FENLARIA.PL.Models.BaseAreaPlanPM areaPlan);
        Task<FENLARIA.PL.Models.BaseAreaPlanPM> UpdateAreaPlanById(string elementId, ProjectPM activeProject, BasePM parent, bool isSaved = false);

        ObservableCollection<BaseAreaPlanPM> GetAreaPlanTemplates();

        Task<ObservableCollection<BaseAreaPlanPM>> GetAreaPlansByProjects();
        Task<ObservableCollection<BaseAreaPlanPM>> GetAreaPlansByProject(ProjectPM schema);
        Task<ObservableCollection<BaseAreaPlanPM>> GetOpenedAreaPlans();
        ProjectPM GetActiveProject();
        Task SetProjectName(ProjectPM project, string newName);
        ProjectInfoPM GetProjectInfo();
        double GetProjectElevation();

        Task<ObservableCollection<LevelPM>> GetLevels(string areaSchemaId = null);

        /// <summary>
        /// Only answers yes or no. GetAreaPlansByLevel below returns BM models rather than PM ones
        /// for the same schema and level pair.
        /// </summary>
        bool IsLevelContainsPlan(string areaSchemaId, string levelId);

        List<BaseAreaPlanBM> GetAreaPlansByLevel(string areaSchemaId, string levelId);

        ObservableCollection<ProjectPM> GetProjects();

        Task<MuniDataPM> GetMuniTypes(MUNI_TYPE muniType);

        List<FamilyTypePM> GetTitleBlockTypes();

        Task<ProjectPM> CreateNewProject(string name, string description, MUNI_TYPE muniType);

        Task SaveActiveProject(string projectId);

        /// <summary>
        /// Saves the project data into revit schema
        /// </summary>
        /// <param name="obj">The project object which represent the project data</param>
        Task SaveProjectData(ProjectPM obj);

        Task SaveAreaPlanData(BaseAreaPlanPM obj);

        Task SaveAreaData(FENLARIA.PL.Models.BaseAreaPM obj);
        Task ShowAreaWarningPoints(string viewId, System.Collections.Generic.List<object> data);

        Task SaveAreasData(System.Collections.Generic.IList<FENLARIA.PL.Models.BaseAreaPM> obj, bool isSetName);

        Task<FENLARIA.PL.Models.BaseAreaPM> GetAreaNameByCode(FENLARIA.PL.Models.BaseAreaPM obj);

        MuniCodePM GetMuniCodeByName(string name, MUNI_TYPE muniType);

        /// <summary>
        /// templareUniqId takes the template's unique id as a string.
        /// </summary>
        Task SetAreaPlanTemplate(string planId, string templareUniqId);

        /// <summary>
        /// The offsets and maximum sizes are plain doubles with no unit stated here. titleBlockId
        /// defaults to the string "-1" when omitted.
        /// </summary>
        Task CreateSheets(System.Collections.Generic.ICollection<string> areaPlanIds, double horOffset, double vertOffset, double maxHeight, double maxLength, bool isLengthConstant, string name, string titleBlockId = "-1");

        Task Delete(string id);

        Task<FENLARIA.PL.Models.BaseAreaPlanPM> Copy(string uniqId);

        /// <summary>
        /// Resolves to the string ids of the plans it creates; buildingName defaults to an empty
        /// string.
        /// </summary>
        Task<System.Collections.Generic.List<string>> CreatePlans(string areaSchemaId, System.Collections.Generic.List<string> levelIds, bool isCreateColorSchema, string buildingName = "");

        /// <summary>
        /// Like IsAreaPlanExist below, returns a bool and passes back the owning id through an out
        /// parameter: the area plan here, the area schema there.
        /// </summary>
        bool IsAreaExist(string elementId, out string areaPlanId);
        Task<string> ExportSheet(MUNI_TYPE muniType, System.Collections.Generic.List<string> sheetIds);
        bool IsAreaPlanExist(string elementId, out string areaSchemaId);
        Task<List<BaseAreaPlanPM>> CopyAreaPlanFromAnotherProjects(ICollection<BaseAreaPlanPM> obj);
        /// <summary>
        /// PrepareViewsToExport and RestoreViewsAfterExport both take a list of view ids and are
        /// named as the steps before and after an export.
        /// </summary>
        Task PrepareViewsToExport(System.Collections.Generic.List<string> viewIds);
        Task ClearWarningMarks();
        Task RestoreViewsAfterExport(System.Collections.Generic.List<string> viewIds);
        Task AddAreaTagsToAreas(string viewId, System.Collections.Generic.List<string> areaIds);
    }
}
