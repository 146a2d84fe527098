/*
 * Keeps the panel in step with Revit through two application events. On subscribes the handlers
 * and Off removes them, so the two calls should be paired; calling On twice would run each handler
 * twice per event. Start-up gives the data provider a UIApplication built from the raw
 * Application, and each activated view replaces it with the event's sender.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;

using TCADCATCOM.DL.Models;

using RENTERIX.PL.ViewModels;

namespace RENTERIX.RVT
{
    /// <summary>
    /// The application events the panel follows: once Revit is up, the RvtDataProvider gets the
    /// UIApplication; each activated view makes its document MainVM's current document.
    /// </summary>
    public class RvtEvents
    {
        private readonly UIControlledApplication _app;

        public RvtEvents(UIControlledApplication app)
        {
            _app = app;
        }

        public void On()
        {
            _app.ControlledApplication.ApplicationInitialized += OnApplicationInitialized;
            _app.ViewActivated += OnViewActivated;
        }

        public void Off()
        {
            _app.ControlledApplication.ApplicationInitialized -= OnApplicationInitialized;
            _app.ViewActivated -= OnViewActivated;
        }

        private void OnApplicationInitialized(object sender, ApplicationInitializedEventArgs e)
        {
            HostApp.HostVM.RvtDataProvider.RvtUIApp = new UIApplication(sender as Application);
        }

        private void OnViewActivated(object sender, ViewActivatedEventArgs e)
        {
            HostApp.HostVM.RvtDataProvider.RvtUIApp = sender as UIApplication;
            // Each view activation replaces the current document, including when the user switches
            // between open documents.
            MainVM.CurDocument = new ActiveViewDocument(e.Document);
        }
    }
}
