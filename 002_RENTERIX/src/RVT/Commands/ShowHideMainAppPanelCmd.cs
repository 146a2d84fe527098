/*
 * Owns the dockable panel. At start-up ExecuteByUIControlledApplication creates the request
 * handler and its external event, builds the HostView with them and registers it under PaneId;
 * later, each button press toggles the pane. PaneId is built once from SD.DOCK_PANE_ID, so
 * registration and GetDockablePane use the same id.
 */
using System;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using RENTERIX.PL.Views;

namespace RENTERIX.RVT.Commands
{
    /// <summary>
    /// Registers the dockable HostView at start and shows or hides it when pressed.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class ShowHideMainAppPanelCmd : IExternalCommand, IExternalCommandAvailability
    {
        public static DockablePaneId PaneId { get; } = new DockablePaneId(new Guid(SD.DOCK_PANE_ID));

        /// <summary>
        /// Builds the panel with its external event; the HostView sets HostApp.HostVM.
        /// </summary>
        public static void ExecuteByUIControlledApplication(UIControlledApplication a, string title)
        {
            // The handler and event are created before the view because the view is built from
            // them.
            var handler = new RvtRequestHandler();
            var exEvent = ExternalEvent.Create(handler);
            HostApp.HostView = new HostView(exEvent, handler);
            a.RegisterDockablePane(PaneId, title, HostApp.HostView);
        }

        public static string GetVersion()
        {
            // The version string the other commands pass to Protect.CheckLicense.
            return "TElvaDex " + typeof(ShowHideMainAppPanelCmd).Assembly.GetName().Version;
        }

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            HostApp.HostVM.RvtDataProvider.RvtUIApp = commandData.Application;
            DockablePane pane = commandData.Application.GetDockablePane(PaneId);
            // A shown pane is hidden; any other state shows it.
            if (pane.IsShown())
                pane.Hide();
            else
                pane.Show();
            return Result.Succeeded;
        }

        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return true;
        }
    }
}
