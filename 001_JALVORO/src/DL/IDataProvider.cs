/*
 * Declares the operations the user interface asks of the data side: application settings, loading,
 * converting and editing catalogs, linking Revit elements to catalog entries, calculating results
 * and exporting them to Excel, and highlighting elements in the model. Revit documents are passed
 * as object, so implementations must cast them themselves.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using RENTERIX.PL.Models;
using TCADCATCOM.DL.Models;
using TCADCATCOM.DL.Models.CalcSettings;
using TCADCATCOM.PL.Models;
using TCADCATCOM.SL;
using TCADCATCOM.Utils;

namespace RENTERIX.DL
{
    public interface IDataProvider
    {
        AppSettingsM AppSettingsRead();
        /// <summary>
        /// The bool result reports whether the write succeeded.
        /// </summary>
        bool AppSettingsWrite(AppSettingsM model);
        void LoadCatalogDataCmd();
        /// <summary>
        /// A caller going through this interface gets the default false declared here, whatever
        /// default an implementation declares.
        /// </summary>
        void CatConvertFromXlsxToJson(bool isSaveByPath = false);
        CatalogInfoM GetCatalogInfo(string fullPath);
        void LoadAllCatalogs(string libFullPass);
        void UpdateCatalogUnitDefinitions(CatalogInfoM catalogInfoM);


        /// <summary>
        /// Takes a file path, while GetUnitsRvtCatalog takes no argument at all.
        /// </summary>
        UnitsRvtCatalogM LoadUnitsRvtCatalog(string fileFullPass);
        UnitsRvtCatalogM GetUnitsRvtCatalog();       
        /// <summary>
        /// The same catalog id yields two different model types through these two lookups.
        /// </summary>
        CatalogM GetCatalogMById(string catalogId);
        TCADCATCOM.DL.Models.Catalog GetCatalogById(string catalogId);
        List<CatalogInfoM> GetCatalogInfoColl();
      
        void ExportProjElements(object rvtUiDoc, string catalogUid);
        void ExportSelectedElements(object rvtUiDoc);       
        /// <summary>
        /// RvtCmdType selects which kind of element the command works on, and element ids are
        /// passed as long values.
        /// </summary>
        void GetActiveRvtDocSelection(string itemId, RvtCmdType rvtCmdType);
        void UpdateCatalogDataById(string itemId, List<long> instIds, RvtCmdType rvtCmdType);
        void GetRvtSelectedItemsProps();
        void TestRvtUiDoc();

        void CalculateRvtTypeItem(IList<SelectedTreeViewItemM> childs, String decCatUID, long rvtObjId, string catId);
        void CalculateRvtInstanceItem(long rvtObjId, IList<CatalogIdM> _catalogIds, string decCatUID);
        void OnShowSelectedOnRevit(List<long> elementIds);
        /// <summary>
        /// Int64 and long are the same type, so this takes the same id list as
        /// OnShowSelectedOnRevit.
        /// </summary>
        void OnShowSelectectedTypeOnRevit(List<Int64> elementIds);
        void OnShowRevitItemsWithData();
        void OnShowRvtItemsByCatId(string catElmntId);
        void OnShowRevitItemsWithoutData();
        void UnlinkCatalogData(long rvtObjId, string elvadexCatIdForRemove);
        void ExportRvtMap();
        void ImportRvtMap();
        void RemoveAllRvtMapSettings();
        /// <summary>
        /// The GetRvtElementsRule argument chooses which elements are gathered, and the result is
        /// untyped objects.
        /// </summary>
        List<Object> Calculte(GetRvtElementsRule calculate_type);
        /// <summary>
        /// Returns a bool success flag, while ExportReutToExcel returns void and can only signal
        /// failure by throwing.
        /// </summary>
        bool ExportCalculateItemToExcel(string fileFullPath, ObservableCollection<CalculateItemM> calculateItemMs, string calctTime, string progectName);
        void ExportReutToExcel(string fileFullPath, DataTable DataReut, string calctTime, string progectName);
        ObservableCollection<SelectedCatalogItemM> GetCatElmsFromSelectedRvtObject();
        bool UpdataCatalogByWeb();
        List<object> GetAllRvtSelectedElmnts();
        /// <summary>
        /// onlyPossibles defaults to false for callers going through this interface.
        /// </summary>
        ObservableCollection<ParameterM> GetPossibleParams(string rvtInstElmntUId, string rvtTypeElmntUId, UnitsCatalogM _unitsCatalog, Boolean onlyPossibles = false);
        bool IsRvtElmntContainCatElmnt(RvtCmdType rvtCmdType, String rvtElmntInstId, String catElmntId);
        CatalogElement GetCatElmntFromRvtElmnt(RvtCmdType rvtCmdType, String rvtElmntInstId, string catElmntId);
        void UpdateRvtElmntColl(RvtCmdType rvtCmdType, CatalogElement catElmnt, String rvtElmntInstId);
        List<NotDeclaredCatItem> GetNotDeclaredCatItemColl(string notDeclaredCatId);
        ObservableCollection<TreeItemM> GetCatItemById(string _itemId);
        void UpdateCatalogInfo(string name, string description, string version);
        bool DeleteCatalog(string catUID);
        bool IsRvtElmntContainJoin(string rvtElmntInstId);
        void MoveMouseToActiveViewAndLeftClick();
    }
}
