// Stand-in for Revit's UI API (RevitAPIUI.dll): dockable panes, registered and shown or hidden in memory.
using System;
using System.Collections.Generic;
using System.Windows;

namespace Autodesk.Revit.UI
{
    public enum DockPosition { Top, Left, Right, Bottom, Floating, Tabbed }

    public enum EditorInteractionType { LightTouchOnly, Modal }

    public partial class EditorInteraction
    {
        public EditorInteraction(EditorInteractionType type) { InteractionType = type; }
        public EditorInteractionType InteractionType { get; set; }
    }

    public partial class DockablePaneState
    {
        public DockPosition DockPosition { get; set; }
    }

    public partial class DockablePaneProviderData
    {
        public FrameworkElement FrameworkElement { get; set; }
        public DockablePaneState InitialState { get; set; }
        public bool VisibleByDefault { get; set; }
        public EditorInteraction EditorInteraction { get; set; }
    }

    public interface IDockablePaneProvider
    {
        void SetupDockablePane(DockablePaneProviderData data);
    }

    public partial class DockablePaneId
    {
        public DockablePaneId(Guid guid) { Guid = guid; }
        public Guid Guid { get; }
    }

    /// <summary>A registered pane; it starts shown when its provider asked to be visible by default.</summary>
    public partial class DockablePane : IDisposable
    {
        internal static readonly Dictionary<Guid, DockablePane> Registered = new Dictionary<Guid, DockablePane>();
        private bool _shown;

        internal DockablePane(DockablePaneId id, bool shown)
        {
            Id = id;
            _shown = shown;
        }

        public DockablePaneId Id { get; }

        public static bool PaneIsRegistered(DockablePaneId id) => Registered.ContainsKey(id.Guid);

        internal static DockablePane Get(DockablePaneId id)
            => Registered.TryGetValue(id.Guid, out DockablePane pane) ? pane
               : throw new Autodesk.Revit.Exceptions.InvalidOperationException($"The pane {id.Guid} is not registered.");

        public bool IsShown() => _shown;
        /// <summary>
        /// Show and Hide only set the flag IsShown reads here; Revit also shows or hides the pane's
        /// window.
        /// </summary>
        public void Show() => _shown = true;
        public void Hide() => _shown = false;
        public void Dispose() { }
    }
}
