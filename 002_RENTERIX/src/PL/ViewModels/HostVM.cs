using System.Windows.Threading;

using Autodesk.Revit.UI;

using RENTERIX.PL.Views;
using RENTERIX.RVT;

namespace RENTERIX.PL.ViewModels
{
    /// <summary>
    /// View model of the dockable HostView: the view it shows, the dispatcher of its thread and the
    /// Revit side of the jobs, reached through the external event.
    /// </summary>
    public class HostVM : BaseVM
    {
        public HostVM(ExternalEvent exEvent, RvtRequestHandler handler, Dispatcher dispatcher)
        {
            HostDispatcher = dispatcher;
            RvtDataProvider = new RvtDataProvider(exEvent, handler);
        }

        public Dispatcher HostDispatcher { get; }

        public RvtDataProvider RvtDataProvider { get; }

        private BaseView _mainPanelView;
        public BaseView MainPanelView
        {
            get => _mainPanelView;
            set => SetProperty(ref _mainPanelView, value);
        }
    }
}
