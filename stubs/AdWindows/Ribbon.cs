// Stand-in for Revit's UI API (AdWindows.dll): the host's ribbon as plain lists in memory.
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace Autodesk.Windows
{
    public static partial class ComponentManager
    {
        public static RibbonControl Ribbon { get; } = new RibbonControl();
        public static QuickAccessToolBarSource QuickAccessToolBar { get; } = new QuickAccessToolBarSource();
        public static IntPtr ApplicationWindow { get; set; }
    }

    public partial class RibbonControl
    {
        public List<RibbonTab> Tabs { get; } = new List<RibbonTab>();
    }

    public partial class RibbonTab
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public bool IsVisible { get; set; } = true;
        public List<RibbonPanel> Panels { get; } = new List<RibbonPanel>();
    }

    public partial class RibbonPanel
    {
        public RibbonPanelSource Source { get; set; } = new RibbonPanelSource();
    }

    public partial class RibbonPanelSource
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public List<RibbonItem> Items { get; } = new List<RibbonItem>();
    }

    public partial class RibbonItem
    {
        public string Id { get; set; }
        public string Text { get; set; }
        public string AutomationName { get; set; }
        public ImageSource Image { get; set; }
        public ImageSource LargeImage { get; set; }
    }

    public partial class RibbonButton : RibbonItem
    {
    }

    public partial class RibbonRowPanel : RibbonItem
    {
        public List<RibbonItem> Items { get; } = new List<RibbonItem>();
    }

    public partial class QuickAccessToolBarSource
    {
        public List<RibbonItem> Items { get; } = new List<RibbonItem>();
        public void AddStandardItem(RibbonItem item) => Items.Add(item);
        public void InsertStandardItem(int index, RibbonItem item) => Items.Insert(index, item);
    }
}

namespace Autodesk.Private.Windows.System
{
    // The namespace is named by a using directive of the add-in; nothing in it is called.
    public static partial class NamespaceMarker
    {
    }
}
