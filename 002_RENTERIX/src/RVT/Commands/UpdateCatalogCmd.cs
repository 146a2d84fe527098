/*
 * Ribbon command that, once the licence check passes, hands the data provider the current
 * UIApplication and runs MainVM's UpdateCatFromWebCmd; a failed check returns Cancelled. Unlike
 * the import and export commands, it stays available with no open document.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using RENTERIX.PL.ViewModels;

namespace RENTERIX.RVT.Commands
{
    /// <summary>
    /// Loads the newer catalog from the web service (MainVM's UpdateCatFromWebCmd).
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class UpdateCatalogCmd : IExternalCommand, IExternalCommandAvailability
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            if (!Protect.CheckLicense(ShowHideMainAppPanelCmd.GetVersion()))
                return Result.Cancelled;
            HostApp.HostVM.RvtDataProvider.RvtUIApp = commandData.Application;
            HostApp.IHstApp.GetService<MainVM>().UpdateCatFromWebCmd.Execute(null);
            return Result.Succeeded;
        }

        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return true;
        }
    }
}
