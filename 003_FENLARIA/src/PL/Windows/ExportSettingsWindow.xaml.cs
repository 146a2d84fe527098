using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using FENLARIA.PL.DocPaneViewModels;

namespace FENLARIA.PL.Windows
{
    /// <summary>
    /// Окно настроек экспорта
    /// </summary>
    public partial class ExportSettingsWindow : BaseDialogWindow
    {
        public ExportSettingsWindow(ApplicationSettingsViewModel vm)
        {
            Closing += OnClosing;
            DataContext = vm;
            InitializeComponent();
            // The view model loads the settings when the window loads and asks about unsaved
            // changes when it closes.
            Loaded += (_, _) => vm.PageLoadedCommand.Execute(this);
            Closing += (_, _) => vm.PageClosingCommand.Execute(this);
        }

        /// <summary>
        /// Closing is cancelled while the view model reports CanClose false; any other DataContext
        /// lets the window close.
        /// </summary>
        private void OnClosing(object? sender, CancelEventArgs e)
        {
            if (DataContext is ApplicationSettingsViewModel vm && vm.CanClose == false)
            {
                e.Cancel = true;
            }
        }
    }
}
