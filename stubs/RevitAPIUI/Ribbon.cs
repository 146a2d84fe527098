// Stand-in for Revit's UI API (RevitAPIUI.dll): ribbon panels and buttons, recorded so a host can list and press them.
using System.Collections.Generic;
using System.Windows.Media;

namespace Autodesk.Revit.UI
{
    public enum ContextualHelpType { Url }

    public partial class ContextualHelp
    {
        public ContextualHelp(ContextualHelpType helpType, string helpPath)
        {
            HelpType = helpType;
            HelpPath = helpPath;
        }

        public ContextualHelpType HelpType { get; }
        public string HelpPath { get; }
    }

    public abstract partial class RibbonItemData
    {
        protected RibbonItemData(string name, string text)
        {
            Name = name;
            Text = text;
        }

        public string Name { get; }
        public string Text { get; set; }
    }

    public abstract partial class ButtonData : RibbonItemData
    {
        protected ButtonData(string name, string text) : base(name, text) { }
        public ImageSource Image { get; set; }
        public ImageSource LargeImage { get; set; }
    }

    public partial class PushButtonData : ButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text)
        {
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
    }

    public partial class PulldownButtonData : ButtonData
    {
        public PulldownButtonData(string name, string text) : base(name, text) { }
    }

    public partial class SplitButtonData : PulldownButtonData
    {
        public SplitButtonData(string name, string text) : base(name, text) { }
    }

    public partial class RibbonItem
    {
        internal RibbonItem(RibbonItemData data)
        {
            Name = data.Name;
            ItemText = data.Text;
        }

        public string Name { get; }
        public string ItemText { get; set; }
        public string ToolTip { get; set; }
        public bool Enabled { get; set; } = true;
        private ContextualHelp _contextualHelp;

        public void SetContextualHelp(ContextualHelp contextualHelp) => _contextualHelp = contextualHelp;
        public ContextualHelp GetContextualHelp() => _contextualHelp;
    }

    /// <summary>The base of the buttons; named Button as the add-in's alias names it.</summary>
    public abstract partial class Button : RibbonItem
    {
        // The images stay on the data, so that a host without WPF can make buttons without loading ImageSource.
        private readonly ButtonData _data;

        internal Button(ButtonData data) : base(data) { _data = data; }

        public ImageSource Image { get => _data.Image; set => _data.Image = value; }
        public ImageSource LargeImage { get => _data.LargeImage; set => _data.LargeImage = value; }
    }

    /// <summary>A button the host presses by creating ClassName from AssemblyName.</summary>
    public partial class PushButton : Button
    {
        internal PushButton(PushButtonData data) : base(data)
        {
            AssemblyName = data.AssemblyName;
            ClassName = data.ClassName;
        }

        public string AssemblyName { get; }
        public string ClassName { get; }
        public string AvailabilityClassName { get; set; }
    }

    public partial class PulldownButton : Button
    {
        private readonly List<PushButton> _items = new List<PushButton>();

        internal PulldownButton(PulldownButtonData data) : base(data) { }

        public PushButton AddPushButton(PushButtonData buttonData)
        {
            var button = new PushButton(buttonData);
            _items.Add(button);
            return button;
        }

        public IList<PushButton> GetItems() => new List<PushButton>(_items);
    }

    public partial class SplitButton : PulldownButton
    {
        internal SplitButton(SplitButtonData data) : base(data) { }
    }

    /// <summary>A panel on a tab; each item added is also put on the AdWindows ribbon under Revit's id.</summary>
    public partial class RibbonPanel
    {
        private readonly List<RibbonItem> _items = new List<RibbonItem>();
        private readonly Autodesk.Windows.RibbonPanel _ribbonPanel;

        internal RibbonPanel(string tabName, string name, Autodesk.Windows.RibbonPanel ribbonPanel)
        {
            TabName = tabName;
            Name = name;
            _ribbonPanel = ribbonPanel;
        }

        internal string TabName { get; }
        public string Name { get; }

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            // Only push, pulldown and split button data are accepted here, and any other data
            // throws ArgumentException; Revit's AddItem also accepts radio button groups, combo
            // boxes and text boxes.
            RibbonItem item = itemData switch
            {
                PushButtonData push => new PushButton(push),
                SplitButtonData split => new SplitButton(split),
                PulldownButtonData pulldown => new PulldownButton(pulldown),
                _ => throw new System.ArgumentException("Unsupported ribbon item data.", nameof(itemData))
            };
            _items.Add(item);
            _ribbonPanel.Source.Items.Add(new Autodesk.Windows.RibbonButton
            {
                Id = $"CustomCtrl_%CustomCtrl_%{TabName}%{Name}%{item.Name}",
                Text = item.ItemText,
                AutomationName = item.ItemText
            });
            return item;
        }

        /// <summary>
        /// The three items are added here as ordinary, separate items, one after another. Revit
        /// stacks them one above another in a single column and also has a two-item overload.
        /// </summary>
        public IList<RibbonItem> AddStackedItems(RibbonItemData item1, RibbonItemData item2, RibbonItemData item3)
            => new List<RibbonItem> { AddItem(item1), AddItem(item2), AddItem(item3) };

        public IList<RibbonItem> GetItems() => new List<RibbonItem>(_items);
    }
}
