// Stand-in for Revit's UI API (RevitAPIUI.dll): the UI application an add-in gets at startup.
using System;
using System.Collections.Generic;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI.Events;
using Autodesk.Windows;

namespace Autodesk.Revit.UI
{
    /// <summary>
    /// Tabs go on the AdWindows ribbon (ComponentManager.Ribbon); panels are kept here and listed
    /// by tab. The UI events are those of the session's UIApplication, which is their sender.
    /// </summary>
    public partial class UIControlledApplication
    {
        private const string AddInsTab = "Add-Ins";
        private readonly UIApplication _uiApplication;
        private readonly List<RibbonPanel> _panels = new List<RibbonPanel>();

        public UIControlledApplication(UIApplication uiApplication, ControlledApplication controlledApplication)
        {
            _uiApplication = uiApplication;
            ControlledApplication = controlledApplication;
        }

        public ControlledApplication ControlledApplication { get; }
        public IntPtr MainWindowHandle { get; set; }

        public event EventHandler<ViewActivatedEventArgs> ViewActivated
        {
            add => _uiApplication.ViewActivated += value;
            remove => _uiApplication.ViewActivated -= value;
        }

        public event EventHandler<DialogBoxShowingEventArgs> DialogBoxShowing
        {
            add => _uiApplication.DialogBoxShowing += value;
            remove => _uiApplication.DialogBoxShowing -= value;
        }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged
        {
            add => _uiApplication.SelectionChanged += value;
            remove => _uiApplication.SelectionChanged -= value;
        }

        public void CreateRibbonTab(string tabName)
        {
            if (FindTab(tabName) != null)
                throw new ArgumentException($"A tab named \"{tabName}\" already exists.", nameof(tabName));
            ComponentManager.Ribbon.Tabs.Add(new RibbonTab { Id = tabName, Title = tabName });
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            RibbonTab tab = FindTab(tabName) ?? throw new ArgumentException($"No tab named \"{tabName}\".", nameof(tabName));
            if (GetRibbonPanels(tabName).Exists(p => p.Name == panelName))
                throw new ArgumentException($"The tab \"{tabName}\" already has a panel \"{panelName}\".", nameof(panelName));
            var ribbonPanel = new Autodesk.Windows.RibbonPanel();
            ribbonPanel.Source.Id = panelName;
            ribbonPanel.Source.Title = panelName;
            tab.Panels.Add(ribbonPanel);
            var panel = new RibbonPanel(tabName, panelName, ribbonPanel);
            _panels.Add(panel);
            return panel;
        }

        /// <summary>The panels this add-in made on the Add-Ins tab.</summary>
        public List<RibbonPanel> GetRibbonPanels() => GetRibbonPanels(AddInsTab);

        public List<RibbonPanel> GetRibbonPanels(string tabName) => _panels.FindAll(p => p.TabName == tabName);

        /// <summary>Asks the provider for its pane at once, as Revit does on registration.</summary>
        public void RegisterDockablePane(DockablePaneId id, string title, IDockablePaneProvider provider)
        {
            if (DockablePane.PaneIsRegistered(id))
                throw new ArgumentException($"The pane {id.Guid} is already registered.", nameof(id));
            var data = new DockablePaneProviderData();
            // Only VisibleByDefault is kept from the provider's data here; the framework element,
            // initial state and editor interaction it sets are not used, though Revit builds the
            // pane from them.
            provider.SetupDockablePane(data);
            DockablePane.Registered[id.Guid] = new DockablePane(id, data.VisibleByDefault);
        }

        public DockablePane GetDockablePane(DockablePaneId id) => DockablePane.Get(id);

        private static RibbonTab FindTab(string tabName) => ComponentManager.Ribbon.Tabs.Find(t => t.Id == tabName);
    }
}
