using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using RENTERIX.DL;
using RENTERIX.PL.ViewModels;

namespace RENTERIX.RVT.Commands
{
    /// <summary>
    /// Runs the data provider's ExportProjElements on the active document for the active catalog.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class ExportProjElementsCmd : IExternalCommand, IExternalCommandAvailability
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            if (!Protect.CheckLicense(ShowHideMainAppPanelCmd.GetVersion()))
                return Result.Cancelled;
            HostApp.HostVM.RvtDataProvider.RvtUIApp = commandData.Application;
            var catalogUid = HostApp.IHstApp.GetService<MainVM>().ActiveCatalogInfo.Uid;
            HostApp.IHstApp.GetService<IDataProvider>().ExportProjElements(commandData.Application.ActiveUIDocument, catalogUid);
            return Result.Succeeded;
        }

        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return applicationData.ActiveUIDocument != null;
        }
    }
}
