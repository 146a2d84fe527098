/*
 * Base for the dialog windows: it fixes a default size, takes theme brushes from the embedded
 * resource service, makes the Revit main window the owner and adds a help button that opens the
 * document viewer. Escape closes the window unless IsShowMessage is set. The two extension methods
 * set that flag while a MahApps message dialog is awaited and clear it afterwards, so Escape does
 * not close the window behind the dialog. Derived constructors run after this one, so their size
 * settings override these defaults.
 */
using MahApps.Metro.Controls;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FENLARIA.PL.Windows
{
    public class BaseDialogWindow : MetroWindow
    {
        /// <summary>
        /// True while an in-window message dialog is shown; the Escape handler checks it.
        /// </summary>
        public bool IsShowMessage { get; set; }

        public BaseDialogWindow()
        {
            MinWidth = 540;
            MinHeight = 540;
            // Derived windows that change only MinWidth or MinHeight keep this initial size unless
            // they also set Width or Height.
            Width = MinWidth;
            Height = MinHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ResizeMode = ResizeMode.CanResizeWithGrip;
            Background = SL.ResourceEmbeddedSrv.Instance.GetStyleResource("colors_light_4_brush") as System.Windows.Media.Brush;
            BorderBrush = SL.ResourceEmbeddedSrv.Instance.GetStyleResource("colors_light_32_brush") as System.Windows.Media.Brush;
            WindowTitleBrush = SL.ResourceEmbeddedSrv.Instance.GetStyleResource("colors_dark_88_brush") as System.Windows.Media.Brush;
            // The chained assignment gives GlowBrush and BorderBrush the same brush, overwriting
            // the BorderBrush set above.
            GlowBrush = BorderBrush = SL.ResourceEmbeddedSrv.Instance.GetStyleResource("colors_light_32_brush") as System.Windows.Media.Brush;

            // With CenterOwner, the dialog opens centered over this window.
            Owner = RvtTopCmds.Helpers.RevitWindowHandler.GetRevitWindow();
            ShowMinButton = false;
            ShowMaxRestoreButton = false;
            AddHelpButton();
            KeyDown += OnKeyDown;
            Closing += OnClosing;
        }

        private Button _helpButton;
        private void AddHelpButton()
        {
            _helpButton = new Button
            {
                ToolTip = "Справка",
                Content = new Image()
                {
                    Source = new System.Windows.Media.Imaging.BitmapImage(
                        new Uri("pack://application:,,,/FENLARIA;component/Images/AppImages/km.png")),
                    Height = 16,
                    Width = 16
                }
            };
            _helpButton.Click += HelpClick;
            // The commands collection may not exist yet, so one is created before the button is
            // added.
            if (RightWindowCommands == null) RightWindowCommands = new MahApps.Metro.Controls.WindowCommands();
            RightWindowCommands.Items.Add(_helpButton);
        }

        /// <summary>
        /// Lets a derived window drop the help button. Any failure is logged, not rethrown, and a
        /// second call does nothing because the field is cleared.
        /// </summary>
        public void RemoveHelpButton()
        {
            try
            {
                if (_helpButton != null && RightWindowCommands is not null)
                {
                    RightWindowCommands.Items.Remove(_helpButton);
                    _helpButton.Click -= HelpClick;
                    _helpButton = null;
                }
            }
            catch(Exception ex)
            {
                SL.LogSrv.Instance.Error("BaseDialogWindow - ошибка при удалении кнопки HelpButton: " + ex.Message);
            }
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            // Returns focus to the owner so it is active again once the dialog closes.
            Owner.Focus();
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape && !IsShowMessage) Close();
        }

        /// <summary>
        /// Has the routed-event handler signature so it can be wired directly to a button's Click
        /// in XAML.
        /// </summary>
        public void Close(object sender, RoutedEventArgs e)
        {
            Close();
        }
        void HelpClick(object sender, RoutedEventArgs e)
        {
            new DocumentViewerWindow().Show();
        }

    }

    public static class BaseDialogWindowExtesions
    {
        /// <summary>
        /// Позитивное диалоговое окно с Yes / No 
        /// </summary>
        public async static Task<MahApps.Metro.Controls.Dialogs.MessageDialogResult> ShowAffirmativeAndNegativeMessageAsync(this BaseDialogWindow w, string title, string message)
        {
            // Set before the dialog opens and cleared after it returns, so Escape cannot close
            // this window underneath it.
            w.IsShowMessage = true;
            MahApps.Metro.Controls.Dialogs.MetroDialogSettings dialogSettings = new MahApps.Metro.Controls.Dialogs.MetroDialogSettings
            {
                AffirmativeButtonText = SL.ResourceEmbeddedSrv.Instance.GetResource("message_button_ok") ?? "",
                CustomResourceDictionary = new System.Windows.ResourceDictionary { Source = new System.Uri("pack://application:,,,/FENLARIA;component/StyleAndTemplates/BaseDefaultTheme.xaml", UriKind.Absolute) },
                ColorScheme = MahApps.Metro.Controls.Dialogs.MetroDialogColorScheme.Theme
            };
            // Waits until the user picks a button; the choice is returned as the MahApps result.
            MahApps.Metro.Controls.Dialogs.MessageDialogResult result = await MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(w, title, message, MahApps.Metro.Controls.Dialogs.MessageDialogStyle.AffirmativeAndNegative, dialogSettings);
            w.IsShowMessage = false;
            return result;

        }

        /// <summary>
        /// Same flow as the method above, but its affirmative button carries the cancel text
        /// resource; an absent resource gives an empty label.
        /// </summary>
        public async static Task<MahApps.Metro.Controls.Dialogs.MessageDialogResult> ShowNegativeMessageAsync(this BaseDialogWindow w, string title, string message)
        {
            w.IsShowMessage = true;
            MahApps.Metro.Controls.Dialogs.MetroDialogSettings dialogSettings = new MahApps.Metro.Controls.Dialogs.MetroDialogSettings
            {
                AffirmativeButtonText = SL.ResourceEmbeddedSrv.Instance.GetResource("message_button_cancel") ?? "",
                CustomResourceDictionary = new System.Windows.ResourceDictionary { Source = new System.Uri("pack://application:,,,/FENLARIA;component/StyleAndTemplates/BaseDefaultTheme.xaml", UriKind.Absolute) },
                ColorScheme = MahApps.Metro.Controls.Dialogs.MetroDialogColorScheme.Theme
            };
            MahApps.Metro.Controls.Dialogs.MessageDialogResult result = await MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(w, title, message, MahApps.Metro.Controls.Dialogs.MessageDialogStyle.AffirmativeAndNegative, dialogSettings);
            w.IsShowMessage = false;
            return result;
        }
    }
}
