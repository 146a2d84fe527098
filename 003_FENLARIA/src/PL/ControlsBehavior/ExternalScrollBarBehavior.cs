/*
 * Drives a ScrollBar placed outside a DataGrid as the grid's vertical scroll bar. Two attached
 * properties are set on the grid: IsEnabled hooks Loaded and Unloaded, and
 * VerticalScrollBarElement names the external bar. On Loaded, the grid's first inner ScrollViewer
 * is found and its own vertical bar is hidden. Its scroll and size events then run
 * UpdateExternalBarFromViewer, which copies range, viewport and offset into the external bar; the
 * bar's ValueChanged goes back through OnExternalBarValueChanged to scroll the viewer. One State
 * object per grid holds the viewer and the bar, and is reachable from the grid through
 * StateProperty and from the bar through ExtBarStateProperty.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace FENLARIA.PL.ControlsBehavior
{
    public static class ExternalScrollBarBehavior
    {
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(ExternalScrollBarBehavior),
                new PropertyMetadata(false, OnIsEnabledChanged));

        public static readonly DependencyProperty VerticalScrollBarElementProperty =
            DependencyProperty.RegisterAttached("VerticalScrollBarElement", typeof(ScrollBar), typeof(ExternalScrollBarBehavior),
                new PropertyMetadata(default(ScrollBar), OnElementChanged));

        private static readonly DependencyProperty StateProperty =
            DependencyProperty.RegisterAttached("State", typeof(State), typeof(ExternalScrollBarBehavior), new PropertyMetadata(null));

        /// <summary>
        /// Second attached slot that stores the grid's State on the external bar itself, so the
        /// bar's ValueChanged handler can reach the viewer without walking the visual tree.
        /// </summary>
        private static readonly DependencyProperty ExtBarStateProperty =
            DependencyProperty.RegisterAttached("ExtBarState", typeof(State), typeof(ExternalScrollBarBehavior), new PropertyMetadata(null));

        public static void SetIsEnabled(DependencyObject element, bool value) => element.SetValue(IsEnabledProperty, value);
        public static bool GetIsEnabled(DependencyObject element) => (bool)element.GetValue(IsEnabledProperty);

        public static void SetVerticalScrollBarElement(DependencyObject element, ScrollBar value) => element.SetValue(VerticalScrollBarElementProperty, value);
        public static ScrollBar GetVerticalScrollBarElement(DependencyObject element) => (ScrollBar)element.GetValue(VerticalScrollBarElementProperty);

        private static void SetState(DependencyObject element, State state) => element.SetValue(StateProperty, state);
        private static State GetState(DependencyObject element) => (State)element.GetValue(StateProperty);

        private static void SetExtBarState(DependencyObject element, State state) => element.SetValue(ExtBarStateProperty, state);
        private static State GetExtBarState(DependencyObject element) => (State)element.GetValue(ExtBarStateProperty);

        private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not DataGrid grid) return;

            // A State is created on first use and stored at once, so the grid keeps the same
            // object whichever of the two attached properties changes first.
            State state = GetState(grid) ?? new State();
            SetState(grid, state);

            if ((bool)e.NewValue)
            {
                grid.Loaded += OnGridLoaded;
                grid.Unloaded += OnGridUnloaded;
            }
            else
            {
                // Turning the behavior off removes the load hooks, unsubscribes the viewer and the
                // bar, and clears Viewer and ExternalBar in the State.
                grid.Loaded -= OnGridLoaded;
                grid.Unloaded -= OnGridUnloaded;
                Detach(state);
            }
        }

        /// <summary>
        /// Runs whenever the bar property changes, including to null; the old bar's handler and
        /// back-reference are removed before the new bar is stored.
        /// </summary>
        private static void OnElementChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not DataGrid grid) return;

            State state = GetState(grid) ?? new State();
            SetState(grid, state);

            // detach antigo
            if (state.ExternalBar != null)
            {
                state.ExternalBar.ValueChanged -= OnExternalBarValueChanged;
                SetExtBarState(state.ExternalBar, null);
            }

            // associar novo
            state.ExternalBar = e.NewValue as ScrollBar;
            // Before the grid has loaded, Viewer is still null, so this Attach does nothing and
            // OnGridLoaded attaches the bar later.
            Attach(grid, state);
        }

        private static void OnGridLoaded(object sender, RoutedEventArgs _)
        {
            var grid = sender as DataGrid;
            if (grid is null) return;

            State state = GetState(grid) ?? new State();
            SetState(grid, state);

            // tenta obter o ScrollViewer interno
            state.Viewer = FindVisualChild<ScrollViewer>(grid);

            // FindVisualChild searches depth first, so Viewer is the first ScrollViewer met in the
            // grid's visual tree; if none is found, Attach below returns early.
            if (state.Viewer != null)
            {
                // escondemos o scrollbar nativo do DataGrid
                state.Viewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;

                // Eventos para sincronizar
                state.Viewer.ScrollChanged += OnViewerScrollChanged;
                // SizeChanged is watched as well as ScrollChanged, so the bar's range and enabled
                // state follow changes in the viewer's size.
                state.Viewer.SizeChanged += OnViewerSizeChanged;
            }

            // se existe scrollbar externo, attach
            state.ExternalBar = GetVerticalScrollBarElement(grid);
            // The bar is read again from the attached property because OnElementChanged could not
            // attach it before a viewer existed.
            Attach(grid, state);
        }

        private static void OnGridUnloaded(object sender, RoutedEventArgs _)
        {
            var grid = sender as DataGrid;
            if (grid is null) return;

            State state = GetState(grid);
            if (state is null) return;

            // After unloading, Viewer stays null until the next Loaded finds it again; the
            // attached bar property itself stays set.
            Detach(state);
        }

        private static void Attach(DataGrid grid, State state)
        {
            if (state.Viewer is null) return;
            if (state.ExternalBar is null) return;

            // Configurar scrollbar externo
            ScrollBar externalBar = state.ExternalBar;
            // Orientation and Minimum are forced here, so the bar's values map directly to
            // vertical offsets starting at 0.
            externalBar.Orientation = Orientation.Vertical;
            externalBar.Minimum = 0;

            // associar estado
            SetExtBarState(externalBar, state);

            // detach event se já existir
            externalBar.ValueChanged -= OnExternalBarValueChanged;
            // Removing before adding keeps one subscription even when Attach runs more than once
            // for the same bar, as it does from both OnElementChanged and OnGridLoaded.
            externalBar.ValueChanged += OnExternalBarValueChanged;

            UpdateExternalBarFromViewer(state);
        }

        private static void Detach(State state)
        {
            if (state.Viewer != null)
            {
                state.Viewer.ScrollChanged -= OnViewerScrollChanged;
                state.Viewer.SizeChanged -= OnViewerSizeChanged;
            }

            if (state.ExternalBar != null)
            {
                state.ExternalBar.ValueChanged -= OnExternalBarValueChanged;
                SetExtBarState(state.ExternalBar, null);
            }

            state.Viewer = null;
            state.ExternalBar = null;
        }

        private static void OnViewerScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (sender is not ScrollViewer viewer) return;
            // The viewer is mapped back to its State through the nearest DataGrid ancestor, since
            // the viewer carries no State of its own.
            State state = FindStateForViewer(viewer);
            if (state?.ExternalBar is null) return;
            UpdateExternalBarFromViewer(state);
        }

        private static void OnViewerSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (sender is not ScrollViewer viewer) return;
            State state = FindStateForViewer(viewer);
            if (state?.ExternalBar is null) return;
            UpdateExternalBarFromViewer(state);
        }

        private static void OnExternalBarValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (sender is not ScrollBar sb) return;
            State state = GetExtBarState(sb);
            if (state?.Viewer is null) return;

            // This flag is set while UpdateExternalBarFromViewer writes the bar's Value, so that
            // programmatic change is not sent back as a scroll request.
            if (state.IsUpdatingExternal) return;

            try
            {
                state.IsUpdatingFromControl = true;
                state.Viewer.ScrollToVerticalOffset(e.NewValue);
            }
            finally
            {
                state.IsUpdatingFromControl = false;
            }
        }

        private static void UpdateExternalBarFromViewer(State state)
        {
            if (state.Viewer is null || state.ExternalBar is null) return;

            var viewer = state.Viewer;
            ScrollBar sb = state.ExternalBar;

            // Maximum is the largest vertical offset: with ExtentHeight 1,000 and ViewportHeight
            // 300 it is 700, LargeChange is 300, and a VerticalOffset of 750 is shown as 700.
            double extentHeight = System.Math.Max(0d, viewer.ExtentHeight - viewer.ViewportHeight);
            double offset = viewer.VerticalOffset;
            // LargeChange is held at 1 or more, so a page step never becomes zero, even when the
            // viewport has no height yet.
            double viewport = System.Math.Max(1d, viewer.ViewportHeight);
            double smallChange = 1d; // 1 px

            state.IsUpdatingExternal = true;
            try
            {
                sb.Minimum = 0d;
                sb.Maximum = extentHeight;
                sb.ViewportSize = viewer.ViewportHeight;
                sb.LargeChange = viewport;
                sb.SmallChange = smallChange;
                sb.Value = System.Math.Max(0d, System.Math.Min(offset, extentHeight));
                // When the content fits in the viewport, the range is 0 and the bar is disabled
                // rather than hidden.
                sb.IsEnabled = extentHeight > 0d;
            }
            finally
            {
                // The finally block clears the flag even if a property setter throws, so later bar
                // movements still reach the viewer.
                state.IsUpdatingExternal = false;
            }
        }

        // Helpers
        private static State FindStateForViewer(ScrollViewer viewer)
        {
            // viewer está dentro do DataGrid
            var grid = FindAncestor<DataGrid>(viewer);
            if (grid != null)
            {
                return GetState(grid);
            }
            return null;
        }

        /// <summary>
        /// Depth-first search that checks each child before descending into it, returning the first
        /// match or null.
        /// </summary>
        private static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent is null) return null;
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T t) return t;
                var found = FindVisualChild<T>(child);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>
        /// Walks up the visual tree starting at the element itself, so a start that is already a T
        /// is returned unchanged.
        /// </summary>
        private static T FindAncestor<T>(DependencyObject start) where T : DependencyObject
        {
            var current = start;
            while (current != null)
            {
                if (current is T t) return t;
                current = VisualTreeHelper.GetParent(current);
            }
            return null;
        }

        /// <summary>
        /// Per-grid record shared between the grid and the external bar; Detach empties it, but the
        /// object stays attached to the grid.
        /// </summary>
        private class State
        {
            public ScrollViewer Viewer { get; set; }
            public ScrollBar ExternalBar { get; set; }
            public bool IsUpdatingExternal { get; set; }
            public bool IsUpdatingFromControl { get; set; }
        }
    }
}
