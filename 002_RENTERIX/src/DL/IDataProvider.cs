/*
 * Declares the data-access contract that the rest of the plugin calls for its work. It covers
 * reading and writing settings, loading and converting catalogs, linking catalog items to Revit
 * elements by id, showing elements, moving the element map in and out, and exporting reports to
 * Excel. Ids travel as strings for catalog items and as long or string values for Revit elements.
 * Many members return void, so a caller gets no result to inspect and sees only their effect.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using TCADCATCOM.DL.Models;
using TCADCATCOM.DL.Models.CalcSettings;
using TCADCATCOM.PL.Models;
using TCADCATCOM.Utils;
using RENTERIX.PL.Models;

namespace RENTERIX.DL
{
  public interface IDataProvider
  {
    AppSettingsM AppSettingsRead();

    /// <summary>
    /// Overload that takes a data path instead of reading settings from the default place.
    /// </summary>
    AppSettingsM AppSettingsRead(string apaDataPath);

    bool AppSettingsWrite(AppSettingsM model);

    void RvtTestCmd(string msg);

    void LoadCatalogDataCmd();

    /// <summary>
    /// isSaveByPath defaults to false, so a call with no argument takes the false branch of the
    /// implementation.
    /// </summary>
    void CatConvertFromXlsxToJson(bool isSaveByPath = false);

    CatalogInfoM GetCatalogInfo(string fullPath);

    void LoadAllCatalogs(string libFullPass);

    void UpdateCatalogUnitDefinitions(CatalogInfoM catalogInfoM);

    UnitsRvtCatalogM LoadUnitsRvtCatalog(string fileFullPass);

    UnitsRvtCatalogM GetUnitsRvtCatalog();

    RENTERIX.PL.Models.CatalogM GetCatalogMById(string catalogId);

    Catalog GetCatalogById(string catalogId);

    List<CatalogInfoM> GetCatalogInfoColl();

    /// <summary>
    /// rvtUiDoc is typed object, so the compiler does not check the argument; the implementing
    /// class decides what it accepts.
    /// </summary>
    void ExportProjElements(object rvtUiDoc, string catalogUid);

    void ExportSelectedElements(object rvtUiDoc);

    void GetActiveRvtDocSelection(string itemId, RvtCmdType rvtCmdType);

    /// <summary>
    /// instIds holds Revit element ids as long values, unlike the string ids used by most other
    /// members here.
    /// </summary>
    void UpdateCatalogDataById(string itemId, List<long> instIds, RvtCmdType rvtCmdType);

    void GetRvtSelectedItemsProps();

    void CalculateRvtTypeItem(IList<SelectedTreeViewItemM> childs, string decCatUID, long rvtObjId, string catId);

    void CalculateRvtInstanceItem(long rvtObjId, IList<CatalogIdM> _catalogIds, string decCatUID);

    void TestRvtUiDoc();

    void OnShowSelectedOnRevit(List<long> elementIds);

    void OnShowSelectectedTypeOnRevit(List<long> elementIds);

    void OnShowRevitItemsWithData();

    void OnShowRvtItemsByCatId(string catElmntId);

    void OnShowRevitItemsWithoutData();

    void UnlinkCatalogData(long rvtObjId, string elvadexCatIdForRemove);

    void ExportRvtMap();

    void ImportRvtMap();

    void RemoveAllRvtMapSettings();

    /// <summary>
    /// Returns List&lt;object&gt;, so callers must cast each entry to the type the implementation
    /// puts in.
    /// </summary>
    List<object> Calculte(GetRvtElementsRule calculate_type);

    bool ExportCalculateItemToExcel(string fileFullPath, ObservableCollection<CalculateItemM> calculateItemMs, string calctTime, string progectName);

    void ExportReutToExcel(string fileFullPath, DataTable DataReut, string calctTime, string progectName);

    ObservableCollection<SelectedCatalogItemM> GetCatElmsFromSelectedRvtObject();

    bool UpdataCatalogByWeb();

    List<object> GetAllRvtSelectedElmnts();

    /// <summary>
    /// onlyPossibles defaults to false; the parameter order differs from the service method of the
    /// same name.
    /// </summary>
    ObservableCollection<ParameterM> GetPossibleParams(string rvtInstElmntUId, string rvtTypeElmntUId, UnitsCatalogM _unitsCatalog, bool onlyPossibles = false);

    bool IsRvtElmntContainCatElmnt(RvtCmdType rvtCmdType, string rvtElmntInstId, string catElmntId);

    CatalogElement GetCatElmntFromRvtElmnt(RvtCmdType rvtCmdType, string rvtElmntInstId, string catElmntId);

    void UpdateRvtElmntColl(RvtCmdType rvtCmdType, CatalogElement catElmnt, string rvtElmntInstId);

    List<NotDeclaredCatItem> GetNotDeclaredCatItemColl(string notDeclaredCatId);

    ObservableCollection<TreeItemM> GetCatItemById(string _itemId);

    void UpdateCatalogInfo(string name, string description, string version);

    bool DeleteCatalog(string catUID);

    /// <summary>
    /// Schema name, field name and field documentation of the catalog data kept on elements.
    /// </summary>
    string GetRvtMapSchemaGuid();

    string GetRvtMapFieldGuid();

    string GetRvtMapFieldName();

    /// <summary>
    /// Takes Revit View and ElementId types directly rather than the string or long ids used
    /// elsewhere in this interface.
    /// </summary>
    void CopyElements(View sourceView, List<ElementId> elementsToCopy);

    bool IsRvtElmntContainJoin(string rvtElmntInstId);

    void MoveMouseToActiveViewAndLeftClick();
  }
}
