/*
 * Ribbon command that, once the licence check passes, gives the data provider this session's
 * UIApplication and runs MainVM's ImportRvtMapSettingsCmd. A failed check returns Cancelled
 * without touching the model, and the button is available only while a document is open.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using RENTERIX.PL.ViewModels;

namespace RENTERIX.RVT.Commands
{
    /// <summary>
    /// Imports the catalog data of a mapping file into the project's elements (MainVM's
    /// ImportRvtMapSettingsCmd).
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class ImportProjElementsCmd : IExternalCommand, IExternalCommandAvailability
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            if (!Protect.CheckLicense(ShowHideMainAppPanelCmd.GetVersion()))
                return Result.Cancelled;
            HostApp.HostVM.RvtDataProvider.RvtUIApp = commandData.Application;
            HostApp.IHstApp.GetService<MainVM>().ImportRvtMapSettingsCmd.Execute(null);
            return Result.Succeeded;
        }

        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return applicationData.ActiveUIDocument != null;
        }
    }
}
