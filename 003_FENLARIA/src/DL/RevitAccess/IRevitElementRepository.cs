/*
 * Declares the data-access contract through which the rest of the program reads and changes a
 * Revit document: project-wide lookups, area schemes, area plans and areas, sheets, families, view
 * display and selection, plan creation, and DXF export support. Most elements are addressed by id
 * strings rather than Revit objects, so layers above can pass plain ids around. Most methods that
 * create, change or show elements return a Task, while most lookups return their results directly.
 */
using Autodesk.Revit.DB;
using FENLARIA.DL.Models;
using FENLARIA.PL.Models;
using FENLARIA.BL.Models;

namespace FENLARIA.DL.RevitAccess;

public interface IRevitElementRepository
{
    #region Project

    /// <summary>
    /// Both the document argument and the result are nullable, and the argument has a default, so
    /// callers may omit it but must handle a missing base point.
    /// </summary>
    Autodesk.Revit.DB.BasePoint? GetProjectBasePoint(Document? doc = null);
    double GetBuildingHeight();
    ProjectInfo GetProjectInfo();
    List<RevitLinkInstance> GetLinks();
    List<Level> GetLevels();
    List<AreaScheme> GetAreaSchemes();
    List<FamilySymbol> GetTitleBlockTypes();

    #endregion

    #region AreaScheme

    /// <summary>
    /// Completes with a nullable scheme, so callers must check the result before building plans or
    /// color schemes on it.
    /// </summary>
    Task<AreaScheme?> CreateNewAreaSchema(string name, 
        MUNI_TYPE muniType, 
        List<MuniCodeDM> muniData);

    /// <summary>
    /// Unlike scheme creation, this is synchronous and its result is non-nullable.
    /// </summary>
    ColorFillScheme CreateAreaPlanColorFillSchema(AreaScheme areaScheme, 
        string parameterName);

    #endregion

    #region AreaPlan 

    List<ViewPlan> GetAreaPlans();
    List<ViewPlan> GetOpenedAreaPlans();
    List<ViewPlan> GetAreaPlansTemplates();
    List<ViewPlan> GetAreaPlanOfSchema(string areaSchemaId);

    #endregion

    #region Area

    List<Area> GetAreas();
    List<Area> GetAreasOnView(string viewId);
    List<ModelCurve> GetAreaBoundary(string areaId);
    List<ModelCurve> GetAreaBoundariesExcept(string areaId);
    Task<Area?> CreateArea(ViewPlan view, UV point);
    List<View> GetViewsOnSheet(string sheetId);

    Task PrepareViewsToExport(ICollection<string> viewIds);
    Task RestoreViewsAfterExport(ICollection<string> viewIds);
    
    /// <summary>
    /// Takes the BL-layer BasePoint, not the Revit BasePoint returned by GetProjectBasePoint. Both
    /// namespaces are imported, hence the fully qualified names. It yields a list of strings.
    /// </summary>
    Task<List<string>> MultiplyMarkByCircleOnActiveView(List<FENLARIA.BL.Models.BasePoint> points, string viewId);
    List<Area> GetAreasOnActiveView(); 
    
    #endregion

    #region Sheet

    List<ViewSheet> GetSheets(string areaSchemaId);
    Task RenameSheet(string sheetId, string newName);
    Task SetAreaPlansOnSheet(MUNI_TYPE muniType, 
        ICollection<string> areaPlanIds, 
        double horOffset, 
        double vertOffset, 
        double maxHeight,
        double maxLength,
        bool isLengthConstant,
        string name, 
        string titleBlockId = "-1");
    /// <summary>
    /// Reports validity as the return value and also hands back an x offset. C# requires the out
    /// parameter to be assigned on every return path, including the invalid case.
    /// </summary>
    bool IsAreaPlanCropBoxValid(string areaPlanId, out double xOffset);

    #endregion
    
    #region Load Family

    Task<Family?> CreateAndLoadFamily();
    Task SetParameterValue(string value, string parameterName, string id);
    Task SetPlanTemplate(string planId, string templateId);

    #endregion
    
    #region TEMP For Test

    string GetAreaTypeHexColor(string viewId, string areaId, string areaTypeName);

    #endregion
    
    #region StatusController

    Task ShowElement(string elementId);
    
    Task ShowElements(ICollection<string> elementIds);
    
    Task ShowAndIsolateElements(ICollection<string> elementIds, 
        ICollection<string> isolatedElementIds);

    Task SelectElements(ICollection<string> elementIds);

    Task SetActiveView(string viewId);

    #endregion

    #region MainWindow

    /// <summary>
    /// buildingName may be omitted, which leaves it as an empty string. The template and area
    /// scheme are passed as id strings, and the levels as a list of ids.
    /// </summary>
    Task<List<ViewPlan>> CreatePlans(
        string areaSchemaId,
        List<string> levelIds, 
        string templateId,
        bool isCreateColorSchema,
        string buildingName = "");

    Task<ViewPlan?> CreatePlan(
        string areaSchemaId,
        string levelIds,
        string templateId
        );

    Task DeleteElement(string id);

    #endregion

    #region ExportDxfService

    Task<Element> CopyElement(string uniqId);
    Task CopyElementsOnView(View sourceView, View targetView, ICollection<ElementId> copiedElementIds);
    /// <summary>
    /// Synchronous and void, unlike CopyElement, CopyElementsOnView and AddAreaTagsToAreas in the
    /// same region, which all return Task.
    /// </summary>
    void SplitAreaWithIsland(Area outerArea, XYZ areaPointMin, XYZ areaPointMax, Line lineMax, Line lineMin);
    List<Line> GetViewCropBoundaries(string viewId);
    Viewport GetViewport(string viewId);
    Task AddAreaTagsToAreas(string viewId, List<string> areasId);

    #endregion

    int GetImageCounOnSheet(string sheetId);
    
}
