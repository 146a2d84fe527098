// Stand-in for MahApps.Metro's MetroWindow: a plain WPF window whose template shows the right
// window commands on a bar in WindowTitleBrush above the content, framed in GlowBrush, and which
// can drop the system minimise and maximise buttons.
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
        static MetroWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MetroWindow), new FrameworkPropertyMetadata(typeof(MetroWindow)));
        }

        public static readonly DependencyProperty RightWindowCommandsProperty =
            DependencyProperty.Register(nameof(RightWindowCommands), typeof(WindowCommands), typeof(MetroWindow));
        public static readonly DependencyProperty WindowTitleBrushProperty =
            DependencyProperty.Register(nameof(WindowTitleBrush), typeof(Brush), typeof(MetroWindow), new PropertyMetadata(Brushes.Transparent));
        public static readonly DependencyProperty GlowBrushProperty =
            DependencyProperty.Register(nameof(GlowBrush), typeof(Brush), typeof(MetroWindow));
        public static readonly DependencyProperty ShowMinButtonProperty =
            DependencyProperty.Register(nameof(ShowMinButton), typeof(bool), typeof(MetroWindow), new PropertyMetadata(true, OnCaptionButtonChanged));
        public static readonly DependencyProperty ShowMaxRestoreButtonProperty =
            DependencyProperty.Register(nameof(ShowMaxRestoreButton), typeof(bool), typeof(MetroWindow), new PropertyMetadata(true, OnCaptionButtonChanged));

        public WindowCommands RightWindowCommands { get => (WindowCommands)GetValue(RightWindowCommandsProperty); set => SetValue(RightWindowCommandsProperty, value); }
        public Brush WindowTitleBrush { get => (Brush)GetValue(WindowTitleBrushProperty); set => SetValue(WindowTitleBrushProperty, value); }
        public Brush GlowBrush { get => (Brush)GetValue(GlowBrushProperty); set => SetValue(GlowBrushProperty, value); }
        public bool ShowMinButton { get => (bool)GetValue(ShowMinButtonProperty); set => SetValue(ShowMinButtonProperty, value); }
        public bool ShowMaxRestoreButton { get => (bool)GetValue(ShowMaxRestoreButtonProperty); set => SetValue(ShowMaxRestoreButtonProperty, value); }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            ApplyCaptionButtons();
        }

        private static void OnCaptionButtonChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((MetroWindow)d).ApplyCaptionButtons();

        private const int GWL_STYLE = -16, WS_MAXIMIZEBOX = 0x10000, WS_MINIMIZEBOX = 0x20000;
        [DllImport("user32.dll")] private static extern int GetWindowLong(IntPtr hWnd, int index);
        [DllImport("user32.dll")] private static extern int SetWindowLong(IntPtr hWnd, int index, int value);

        private void ApplyCaptionButtons()
        {
            IntPtr handle = new WindowInteropHelper(this).Handle;
            if (handle == IntPtr.Zero) return;
            int style = GetWindowLong(handle, GWL_STYLE);
            style = ShowMinButton ? style | WS_MINIMIZEBOX : style & ~WS_MINIMIZEBOX;
            style = ShowMaxRestoreButton ? style | WS_MAXIMIZEBOX : style & ~WS_MAXIMIZEBOX;
            SetWindowLong(handle, GWL_STYLE, style);
        }
    }
}
