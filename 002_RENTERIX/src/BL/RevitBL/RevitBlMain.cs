/*
 * Holds the Revit application handle and the business-layer services as settable properties. One
 * instance can then be registered behind IRevitDataProviders and shared. Nothing here creates or
 * checks these values, so callers must fill them.
 */
using Autodesk.Revit.UI;
using RENTERIX.BL.RevitBL.ComponentsUtils;
using RENTERIX.BL.RevitBL.RevUtils;
using RENTERIX.BL.Services;
using RENTERIX.DL.RevitDataProviders;

namespace RENTERIX.BL.RevitBL
{
    public class RevitBlMain : IRevitDataProviders
    {
        public UIApplication UiApp { get; set; }
        public ICatalogSrv CatalogServ { get; set; }
        public IRevitDataProvider SrvMain { get; set; }
        public IRevitApiUtils ApiUtils { get; set; }
        public IUiUtils UiUtils { get; set; }
        public ICatalogInstancesManager ElementMan { get; set; }
        public ICatalogWorkSets CatalogWorkSets { get; set; }
    }
}
