/*
 * Implements IDataProvider by forwarding calls to a RevitBlMain container whose SrvMain is a
 * RevitBridgeSrv. Initialize must run first. It stores the UIApplication, and only when a MainVM
 * service is found does it build the catalog services from the active catalog, create the bridge
 * and register the container as IRevitDataProviders. SrvMain is set only there, so every
 * forwarding call relies on Initialize having found MainVM.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;
using TCADCATCOM.PL.Models;
using TCADCATCOM.Utils;
using RENTERIX.BL;
using RENTERIX.BL.RevitBL;
using RENTERIX.BL.Services;
using RENTERIX.DL.RevitDataProviders;
using RENTERIX.PL.ViewModels;

namespace RENTERIX.DL
{
    public class RevitModelDataProvider : IDataProvider
    {
        private List<SelectedCatalogItemM> _selectedCatalogItemMs = new();
        private RevitBlMain _container = new();
        /// <summary>
        /// Private and never set to true in this class, so Initialize always takes the Revit
        /// branch.
        /// </summary>
        private bool IsTestEnv = false;
        public List<SelectedCatalogItemM> SelectedCatalogItemMs
        {
            get { return _selectedCatalogItemMs; }
            set
            {
                _selectedCatalogItemMs = value;
            }
        }
        /// <summary>
        /// Checks only that the container exists. Since the field initializer creates it, this
        /// check passes even before Initialize has set SrvMain.
        /// </summary>
        private void EnsureInitialized()
        {
            if (_container == null)
            {
                throw new InvalidOperationException("Data provider is not initialized.");
            }
        }
        
        public void Initialize(UIApplication uiapp)
        {
            if (_container == null)
            {
                _container = new RevitBlMain();
            }

            if (IsTestEnv == false)
            {
                // UiApp must be stored before InitializeProject, which builds CatalogWorkSets from
                // _container.UiApp.
                _container.UiApp = uiapp;
                var mainVm = HostApp.IHstApp.GetService<MainVM>();
                if(mainVm != null)
                {
                    // This is an explicit cast, so an ActiveCatalogInfo of any other type throws
                    // InvalidCastException here.
                    ActiveCatalogTreeM treem = (ActiveCatalogTreeM)mainVm.ActiveCatalogInfo;
                    InitializeProject(treem);
                    _container.SrvMain = new RevitBridgeSrv(uiapp);
                    // The factory returns this same container, so every resolution of
                    // IRevitDataProviders gets the instance filled in above.
                    HostApp.IHstApp.IHost.Services.AddScoped<IRevitDataProviders>(e => _container);
                }
            }
        }
        public void ResetAllCatalogData()
        {
            EnsureInitialized();
            _container.SrvMain.ResetAllCatalogData();
        }
        public List<SelectedCatalogItemM> GetSelectedCatalogItems()
        {
            EnsureInitialized();
            return _container.SrvMain.GetSelectedCatalogItems();
        }
        public void OnShowSelectedOnRevit(List<long> ids)
        {
            _container.SrvMain.OnShowSelectedOnRevit(ids);
        }
        public void OnShowSelectectedTypeOnRevit(List<long> ids)
        {
            _container.SrvMain.OnShowSelectectedTypeOnRevit(ids);
        }
        public void ResetCatalogName(string guid, string newname)
        {
            _container.SrvMain.ResetCatalogName(guid, newname);
        }
        public TreeItemM GetCatalogItemById(Guid uid, long catalog_id)
        {
            EnsureInitialized();
            TreeItemM result = _container.SrvMain.GetCatalogItemById(uid, catalog_id);
            return result;
        }
        public void FillAllCatalogDataM(List<CatalogDataM> catalogdata)
        {
        }
        
        public bool InitializeProject(ActiveCatalogTreeM treem)
        {
            bool result = false;

            if(_container == null)
            {
                _container = new RevitBlMain();
            }

            // CatalogServ is replaced only when the catalog Uid parses as a Guid; otherwise any
            // earlier service stays in place.
            if (Guid.TryParse(treem.Uid, out Guid guid))
            {
                _container.CatalogServ = new CatalogBL(guid);
            }
            _container.CatalogWorkSets = new RENTERIX.BL.RibbonBL.CatalogWorkSets(_container.UiApp);

            // Nothing sets result, so the method returns false in every case.
            return result;
        }

        public void UpdateCatalogDataById(long catalog_id, List<long> instanceids, RvtCmdType command)
        {
            _container.SrvMain.UpdateCatalogDataById(catalog_id, instanceids, command);
        }

        public void UpdateSubCatalogDataById(long subcatalog_id, List<long> instanceids, RvtCmdType command)
        {
            _container.SrvMain.UpdateSubCatalogDataById(subcatalog_id, instanceids, command);
        }
    }
}
