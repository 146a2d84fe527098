/*
 * Keeps two vertical scroll bars in step with a ScrollViewer's vertical scroll position. The bars
 * are the named left and right parts of the viewer's template. When the attached Enable flag
 * becomes true, Attach is queued. Attach looks up both template parts, stores them in a per-viewer
 * State object held in a private attached property, and subscribes to the viewer's ScrollChanged
 * and to each bar's ValueChanged. Scrolling the viewer runs UpdateBars, which copies range,
 * viewport and offset into both bars. Dragging either bar runs ScrollViewerSync, which scrolls the
 * viewer and so, through ScrollChanged, moves the other bar. The two flags in State stop these
 * paths from feeding back into each other.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace FENLARIA.PL.ControlsBehavior
{
    public static class DualVerticalScrollBarsBehavior
    {
        public static readonly DependencyProperty EnableProperty =
            DependencyProperty.RegisterAttached("Enable", typeof(bool), typeof(DualVerticalScrollBarsBehavior),
                new PropertyMetadata(false, OnEnableChanged));

        private static readonly DependencyProperty StateProperty =
            DependencyProperty.RegisterAttached("State", typeof(State), typeof(DualVerticalScrollBarsBehavior), new PropertyMetadata(null));

        public static void SetEnable(DependencyObject element, bool value) => element.SetValue(EnableProperty, value);
        public static bool GetEnable(DependencyObject element) => (bool)element.GetValue(EnableProperty);

        private static void SetState(DependencyObject element, State state) => element.SetValue(StateProperty, state);
        private static State GetState(DependencyObject element) => (State)element.GetValue(StateProperty);

        private static void OnEnableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not ScrollViewer viewer) return;

            if ((bool)e.NewValue)
            {
                // Attach is queued at Loaded priority instead of running here, so it happens after
                // the pending layout pass, when the viewer's template and sizes are in place.
                viewer.Dispatcher.InvokeAsync(() => Attach(viewer), DispatcherPriority.Loaded);
            }
            else
            {
                Detach(viewer);
            }
        }

        private static void Attach(ScrollViewer viewer)
        {
            // Evita duplicar handlers
            Detach(viewer);

            // Garante template aplicado
            viewer.ApplyTemplate();

            ScrollBar leftScrollBar = viewer.Template?.FindName("PART_VerticalScrollBarLeft", viewer) as ScrollBar;
            ScrollBar rightScrollBar = viewer.Template?.FindName("PART_VerticalScrollBarRight", viewer) as ScrollBar;

            // If the template lacks either named part, nothing is subscribed and no State is
            // stored, so a later Detach does nothing.
            if (leftScrollBar is null || rightScrollBar is null) return;

            var state = new State
            {
                Viewer = viewer,
                Left = leftScrollBar,
                Right = rightScrollBar
            };

            SetState(viewer, state);

            // The Tag is the only link from a bar back to its viewer; OnRangeBaseValueChanged
            // reads it to find the State.
            leftScrollBar.Tag = viewer;
            rightScrollBar.Tag = viewer;

            viewer.ScrollChanged += OnViewerScrollChanged;
            leftScrollBar.ValueChanged += OnRangeBaseValueChanged;
            rightScrollBar.ValueChanged += OnRangeBaseValueChanged;

            UpdateBars(state);
        }

        private static void Detach(ScrollViewer viewer)
        {
            var state = GetState(viewer);
            if (state is null) return;

            viewer.ScrollChanged -= OnViewerScrollChanged;
            state.Left.ValueChanged -= OnRangeBaseValueChanged;
            state.Right.ValueChanged -= OnRangeBaseValueChanged;

            SetState(viewer, null);
        }

        private static void OnViewerScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (sender is not ScrollViewer viewer) return;
            State state = GetState(viewer);
            if (state is null) return;

            UpdateBars(state);
        }

        private static void OnRangeBaseValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (sender is not FrameworkElement element) return;
            if (element.Tag is not ScrollViewer viewer) return;

            State state = GetState(viewer);
            if (state is null) return;

            // Bar values written by UpdateBars raise ValueChanged too; this check keeps them from
            // being sent back to the viewer as a user scroll.
            if (state.UpdatingBars) return;

            ScrollViewerSync(state, e.NewValue);
        }

        private static void UpdateBars(State state)
        {
            if (state.SuppressExternalUpdate) return;
            state.UpdatingBars = true;

            ScrollViewer viewer = state.Viewer;

            // ScrollableHeight is the largest offset, so each bar's range runs from 0 to that
            // value; 1,000 px of content in a 300 px viewport gives Maximum 700 and ViewportSize
            // 300, which sets the thumb size.
            double maximumVerticalOffset = viewer.ScrollableHeight;
            double viewportHeight = viewer.ViewportHeight;
            double verticalOffset = viewer.VerticalOffset;

            state.Left.Maximum = Math.Max(0, maximumVerticalOffset);
            state.Right.Maximum = Math.Max(0, maximumVerticalOffset);

            state.Left.ViewportSize = Math.Max(0, viewportHeight);
            state.Right.ViewportSize = Math.Max(0, viewportHeight);

            // A bar's Value is only written when it differs from the offset by at least 1e-6, so
            // ValueChanged is not raised for no real movement.
            if (!DoubleUtil.AreClose(state.Left.Value, verticalOffset))
                state.Left.Value = verticalOffset;
            if (!DoubleUtil.AreClose(state.Right.Value, verticalOffset))
                state.Right.Value = verticalOffset;

            state.UpdatingBars = false;
        }

        private static void ScrollViewerSync(State state, double value)
        {
            // While this flag is set UpdateBars returns at once, so the bars are not rewritten
            // during the scroll request.
            state.SuppressExternalUpdate = true;
            // The bar value is clamped to the scrollable range: with ScrollableHeight 700, a value
            // of 720 becomes 700 and -5 becomes 0.
            double newValue = Math.Max(0, Math.Min(value, state.Viewer.ScrollableHeight));
            state.Viewer.ScrollToVerticalOffset(newValue);
            state.SuppressExternalUpdate = false;
        }

        private static class DoubleUtil
        {
            private const double Precision = 1e-6;
            /// <summary>
            /// Two doubles count as equal when they differ by less than 1e-6, so 100.0000004 and
            /// 100 are treated as the same offset.
            /// </summary>
            public static bool AreClose(double a, double b) => Math.Abs(a - b) < Precision;
        }

        /// <summary>
        /// Per-viewer record held in the private State attached property; it exists only between a
        /// successful Attach and the next Detach.
        /// </summary>
        private class State
        {
            public ScrollViewer Viewer;
            public ScrollBar Left;
            public ScrollBar Right;
            public bool UpdatingBars;
            public bool SuppressExternalUpdate;
        }
    }
}
