using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using RENTERIX.PL.ViewModels;

namespace RENTERIX.RVT.Commands
{
    /// <summary>
    /// Exports the project's catalog mapping rules to an encrypted mapping file (.rcm), which the
    /// import button reads back (MainVM's ExportRvtMapSettingsCmd).
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class ExportProjElementsCmd : IExternalCommand, IExternalCommandAvailability
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            if (!Protect.CheckLicense(ShowHideMainAppPanelCmd.GetVersion()))
                return Result.Cancelled;
            HostApp.HostVM.RvtDataProvider.RvtUIApp = commandData.Application;
            HostApp.IHstApp.GetService<MainVM>().ExportRvtMapSettingsCmd.Execute(null);
            return Result.Succeeded;
        }

        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return applicationData.ActiveUIDocument != null;
        }
    }
}
