/*
 * Hosts the settings view model: the window relays load and close to its commands, vetoes closing
 * while the view model's CanClose is false, and shows a warning dialog whenever the view model
 * raises AllValidationOptionsUnchecked. The subscription to that event follows the DataContext. It
 * moves to a new view model when the context changes and is dropped when the window unloads.
 */
using FENLARIA.PL.DocPaneViewModels;
using MahApps.Metro.Controls.Dialogs;
using Newtonsoft.Json;
using System;
using System.Windows;
using System.Windows.Controls;

namespace FENLARIA.PL.Windows
{
    /// <summary>
    /// Логика взаимодействия для ApplicationSettingsWindow.xaml
    /// </summary>
    public partial class ApplicationSettingsWindow : BaseDialogWindow
    {
        public ApplicationSettingsWindow(ApplicationSettingsViewModel vm)
        {
            MinWidth = 710;
            MinHeight = 700;

            // Закрыть окно, предварительно проверив его.
            Closing += (_, e) =>
            {
                // Reads DataContext rather than the captured vm, so the check follows a replaced
                // view model. This handler is attached before the closing-command handler, so it
                // is invoked first.
                ApplicationSettingsViewModel vm = DataContext as ApplicationSettingsViewModel;
                if (vm is not null)
                {
                    if (!vm.CanClose) e.Cancel = true;
                }
            };

            DataContext = vm;
            InitializeComponent();
            // The view model loads the settings when the window loads and asks about unsaved
            // changes when it closes.
            Loaded += (_, _) => vm.PageLoadedCommand.Execute(this);
            Closing += (_, _) => vm.PageClosingCommand.Execute(this);

            // Переподписаться при смене DataContext.
            DataContextChanged += (_, e) =>
            {
                ApplicationSettingsViewModel oldVm = e.OldValue as ApplicationSettingsViewModel;
                if (oldVm is not null) oldVm.AllValidationOptionsUnchecked -= OnAllValidationOptionsUnchecked;

                ApplicationSettingsViewModel newVm = e.NewValue as ApplicationSettingsViewModel;
                if (newVm is not null) newVm.AllValidationOptionsUnchecked += OnAllValidationOptionsUnchecked;
            };

            // Отписаться от DataContext при закрытии окна.
            Unloaded += (_, _) =>
            {
                ApplicationSettingsViewModel vm = DataContext as ApplicationSettingsViewModel;
                if (vm is not null) vm.AllValidationOptionsUnchecked -= OnAllValidationOptionsUnchecked;
            };

            debug_tab.Visibility = Visibility.Collapsed;

            // DataContext was assigned before the change handler was attached, so that handler
            // never saw the first view model; this subscribes it directly.
            vm.AllValidationOptionsUnchecked += OnAllValidationOptionsUnchecked;
        }

        private async void OnAllValidationOptionsUnchecked(object sender, EventArgs e)
        {
            ApplicationSettingsViewModel vm = DataContext as ApplicationSettingsViewModel;
            // Detached while the dialog is open so further raises do not stack more dialogs;
            // finally reattaches it even if the dialog fails.
            if (vm is not null) vm.AllValidationOptionsUnchecked -= OnAllValidationOptionsUnchecked;
            try
            {
                await this.ShowNegativeMessageAsync(SL.ResourceEmbeddedSrv.Instance.GetResource("message_zero_settings_title"), SL.ResourceEmbeddedSrv.Instance.GetResource("message_zero_settings_message"));
            }
            finally
            {
                if (vm is not null) vm.AllValidationOptionsUnchecked += OnAllValidationOptionsUnchecked;
            }
        }
    }
}
