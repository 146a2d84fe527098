/*
 * Connects the data layer to the Revit model by handing the base class's UIApplication to
 * SharedParamBL or CommandBL. Where those take lists, ids are first wrapped in CatalogDataM
 * objects. The service also keeps an in-memory list of catalog data: GetAllCatalogData refills it,
 * and the fill and reset methods replace it. GetSelectedCatalogItems reads the current Revit
 * selection and groups the picked elements by their Catalog_id parameter.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;
using System.Linq;
using TCADCATCOM.PL.Models;
using TCADCATCOM.Utils;
using RENTERIX.BL.RevitBL;
using RENTERIX.BL.RibbonBL;
using RENTERIX.BL.SettingsBl;
using RENTERIX.PL.ViewModels;

namespace RENTERIX.DL.RevitDataProviders
{
    public class RevitBridgeSrv : AbstractDataProvider, IDataProvider
    {
        private List<CatalogDataM> _allCatalogDataM = new List<CatalogDataM>();
        private List<SelectedCatalogItemM> _selectedCatalogItemMs = new();
        /// <summary>
        /// Returns the stored list itself, not a copy, so a caller that changes it changes the list
        /// this service holds.
        /// </summary>
        public List<CatalogDataM> AllCatalogDataM
        {
            get
            {
                return _allCatalogDataM;
            }
            set
            {
                _allCatalogDataM = value;
            }
        }
        public RevitBridgeSrv(UIApplication uiapp) : base(uiapp)
        {

        }
        public void GetAllCatalogData()
        {
            // Replaces the in-memory list with the one SharedParamBL returns for this application.
            _allCatalogDataM = SharedParamBL.GetAllCatalogData(_uiapp); 
        }
        public void OnShowSelectedOnRevit(List<long> rvtelementids)
        {
            CommandBL.ShowSelectedInRevit(_uiapp, rvtelementids);
        }
        public void OnShowSelectectedTypeOnRevit(List<long> rvtelementids)
        {
            CommandBL.ShowSelectedTypeInRevit(_uiapp, rvtelementids);
        }
        public void ResetCatalogName(string guid, string newname)
        {
            SharedParamBL.ResetCatalogNameInMemory(_uiapp, guid, newname);
        }
        public TreeItemM GetCatalogItemById(Guid uid, long catalog_id)
        {
            TreeItemM result = SharedParamBL.GetCatalogItemById(_uiapp, uid, catalog_id);
            return result;
        }
        public void UpdateCatalogDataById(long catalog_id, List<long> instanceids, RvtCmdType command)
        {
            // The single catalog id and its instance ids go into a one-element list because the
            // SharedParamBL update methods take lists. RvtCmdType.Instance writes element shared
            // parameters, and every other command value goes to the custom-parameter update.
            CatalogDataM cdm = new CatalogDataM();
            cdm.Catalog_id = catalog_id;
            cdm.InstanceIds = instanceids;
            List<CatalogDataM> result = new List<CatalogDataM>();
            result.Add(cdm);
            if(command == RvtCmdType.Instance)
            {
                SharedParamBL.UpdateElementSharedParamsByCatalogItem(_uiapp, result);
            }
            else
            {
                SharedParamBL.UpdateCustomParametersByCatalogItem(_uiapp, result);
            }

        }
        public void UpdateSubCatalogDataById(long subcatalog_id, List<long> instanceids, RvtCmdType command)
        {
            CatalogDataM cdm = new CatalogDataM();
            cdm.Catalog_id = subcatalog_id;
            cdm.InstanceIds = instanceids;
            List<CatalogDataM> result = new List<CatalogDataM>();
            result.Add(cdm);
            // Only the Instance command triggers an update here; for any other command the method
            // returns without a call.
            if (command == RvtCmdType.Instance)
            {
                SharedParamBL.UpdateSubCatalogSharedParamsByCatalogItem(_uiapp, result);
            }

        }
        public void FillAllCatalogDataM(List<CatalogDataM> catalogdata)
        {
            AllCatalogDataM = catalogdata;
        }
        public void ResetAllCatalogData()
        {
            AllCatalogDataM = new List<CatalogDataM>();
        }
        public List<SelectedCatalogItemM> GetSelectedCatalogItems()
        {
            List<SelectedCatalogItemM> result = new List<SelectedCatalogItemM>();
            // Reads the live Revit selection on each call rather than a cached list.
            var selection = _uiapp.ActiveUIDocument.Selection;
            var picked = selection.GetElementIds().ToList();

            foreach(var item in picked)
            {
                var ele = _uiapp.ActiveUIDocument.Document.GetElement(item);
                // LookupParameter returns null when the element has no parameter with that name,
                // and such elements are skipped below.
                Parameter catalog_id_param = ele.LookupParameter("Catalog_id");
                Parameter definition_param = ele.LookupParameter("Definition");

                if(catalog_id_param != null)
                {
                    long catalogId = catalog_id_param.AsInteger();
                    // Elements that share a Catalog_id join one entry. Picking elements 101 and
                    // 102 with Catalog_id 5 and element 103 with Catalog_id 7 gives two entries: 5
                    // holding [101, 102] and 7 holding [103]. The result list is scanned once for
                    // each picked element.
                    SelectedCatalogItemM catalogItemM = result.FirstOrDefault(c => c.Catalog_id == catalogId);
                    if(catalogItemM == null)
                    {
                        catalogItemM = new SelectedCatalogItemM(catalogId);
                        result.Add(catalogItemM);
                    }
                    catalogItemM.Instance_Ids.Add((long)ele.Id.Value);
                }
            }


            return result;
        }
    }
}
