/*
 * View model for a notification page in a docking pane: it shows a message and an optional list of
 * warnings, with commands to open project settings, open a warnings window, export the warnings to
 * a table file, and go back to the tree view page. The constructor gets its services from HostApp
 * and binds the four commands, and PageLoaded then sets which buttons are visible. The windows it
 * opens hook their Closing events back into this class, so navigation and the clearing of warning
 * marks happen when those windows close. Failures send the user to NotificationPage with a message
 * and are written to the log.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;

using MahApps.Metro.Controls;

using CommunityToolkit.Mvvm.Input;

using FENLARIA.BL.BuisinessServices;
using FENLARIA.DL.RevitAccess;
using FENLARIA.Exceptions;
using FENLARIA.PL.Models;
using FENLARIA.PL.Pages;
using FENLARIA.PL.ViewModels;
using FENLARIA.PL.Windows;
using FENLARIA.SL;
using FENLARIA.Utils;

using pRes = FENLARIA.Properties.Resources;

using WM = System.Windows.Forms;


namespace FENLARIA.PL.DocPaneViewModels
{
    public class NotificationPageViewModel : BasePageViewModel
    {
        #region PrivateFields

        private readonly IRevitDataProvider _revitDataProvider;

        private readonly IProjectService _projectService;

        private readonly IApplicationSettingsService _applicationSettingsService;

        private readonly IApplicationDialogsService _applicationDialogService;

        private readonly ITableExportService _tableExportService;

        private ICommand? _projectSettingsCommand;

        /// <summary>
        /// A null collection and an empty one mean the same thing to the UI: in both cases the
        /// warnings button is hidden.
        /// </summary>
        private ObservableCollection<WarningPM>? _warnings;

        /// <summary>
        /// Starts with a default label until a caller puts in a page-specific text.
        /// </summary>
        private string _message = Labels.NOTIFIC_MSG_1;

        private bool _isReturnButtonVisible;

        private bool _isSettingsButtonVisible;

        private ICommand? _openWarningsCommand;

        private ICommand? _exportCommand;

        private ICommand? _returnCommand;

        #endregion


        #region PublicProperties

        /// <summary>
        /// These localized labels are looked up in the embedded resources on every read, not
        /// cached, with the key from GetPropertyName().
        /// </summary>
        public string AREA_TABLE_BTN_EXPORT_TO_EXCEL => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string AREA_TABLE_BTN_TEXT_DIR => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string BTN_OK => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string BTN_CANCEL => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string BTN_CLOSE => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string NOTIFIC_PAGE_BTN_RETURN => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string NOTIFIC_PAGE_BTN_SHOW_WRN => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string NOTIFIC_PAGE_BTN_SET_PROJ => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string LOAD_PANEL_CTRL_TEXT_LOADING => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string REQUIRED_PROP_MARK_CTRL_TEXT => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string WRNGS_TEXT_LIST_OF_WRNGS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string WRNGS_BTN_TOOLTIP_CHANGE_TXT_DIR => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string WRNGS_BTN_TOOLTIP_EXPORT_REPORT => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string WRNGS_BTN_TOOLTIP_SHOW => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string WRNGS_DATAGRID_HEADER_NAME => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string WRNGS_DATAGRID_MSG => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());



        public string Message
        {
            get => _message;
            set
            {
                _message = value;
                // Raises the change notice even when the value is the same, unlike the SetProperty
                // setters below.
                OnPropertyChanged(nameof(Message));
            }
        }


        public ObservableCollection<WarningPM>? Warnings
        {
            get => _warnings;
            set
            {
                SetProperty(ref _warnings, value);
                OnPropertyChanged(nameof(Warnings));
                // IsWarningsButtonVisible is computed and has no setter, so the only way bindings
                // learn it changed is this notice when Warnings is reassigned.
                OnPropertyChanged(nameof(IsWarningsButtonVisible));
            }
        }


        public bool IsReturnButtonVisible
        {
            get => _isReturnButtonVisible;
            set => SetProperty(ref _isReturnButtonVisible, value);
        }

        
        public bool IsSettingsButtonVisible
        {
            get => _isSettingsButtonVisible;
            set => SetProperty(ref _isSettingsButtonVisible, value);
        }

        /// <summary>
        /// True only for a non-null collection holding at least one item, so an empty collection
        /// hides the button. Adding items to the existing collection does not raise a change for
        /// this property; only assigning Warnings does.
        /// </summary>
        public bool IsWarningsButtonVisible => Warnings != null && Warnings?.Count > 0;

        public ICommand? OpenProjectSettingsCommand
        {
            get => _projectSettingsCommand;
            protected set => _projectSettingsCommand = value;
        }

        public ICommand? OpenWarningsCommand
        {
            get => _openWarningsCommand;
            protected set => _openWarningsCommand = value;
        }

        public ICommand? ExportCommand
        {
            get => _exportCommand;
            protected set => _exportCommand = value;
        }

        public ICommand? ReturnCommand
        {
            get => _returnCommand;
            protected set => _returnCommand = value;
        }

        #endregion


        #region LifeCycle

        public NotificationPageViewModel()
        {
            // Called before the services are resolved, so SetTitle uses only the base title and
            // resources.
            SetTitle();

            _revitDataProvider = HostApp.GetSrv<IRevitDataProvider>();

            _projectService = HostApp.GetSrv<IProjectService>();

            _applicationSettingsService = HostApp.GetSrv<IApplicationSettingsService>();

            _applicationDialogService = HostApp.GetSrv<IApplicationDialogsService>();

            _tableExportService = HostApp.GetSrv<ITableExportService>();

            OpenProjectSettingsCommand = new RelayCommand(executeProjectSettings);

            OpenWarningsCommand = new RelayCommand(executeWarningsCommand);

            ExportCommand = new RelayCommand(executeExportCommand);

            ReturnCommand = new RelayCommand(executeReturnCommand);
        }
        #endregion


        #region InteractionLogic

        private void executeProjectSettings()
        {
            // The Closing handler is attached to the window returned by the dialog service, so the
            // tree view navigation runs when the settings window closes.
            Window window = (Window)_applicationDialogService.ShowWindow<ProjectSettigsWindow>();
            window.Closing += Window_Closing;
        }


        private void executeWarningsCommand()
        {
            try
            {
                // Passes this view model to the window, which lets it work against the same
                // Warnings and commands.
                Window window = (Window)_applicationDialogService.ShowWindow<WarningsWindow>(this);
                window.Closing += Window_Closing_1;
            }
            catch (Exception ex)
            {
                // Any failure to open the window shows a fixed resource message on
                // NotificationPage, while the full exception detail goes only to the log.
                string message = ResourceEmbeddedSrv.Instance.GetResource("EXCEPT_MSG_6");
                string detailMessage = ExceptionMsg.GetMsg(ex);
                PageMngr.SetActivePage<NotificationPage>(message);
                LogSrv.Instance.Error(detailMessage);
            }
        }


        private void executeExportCommand()
        {
            // Needs an active project and export settings; both are read before the try block, so
            // a null there is not caught by the handler below. The suggested file name is the
            // project name followed by a hyphen.
            WM.SaveFileDialog? saveFileDialog = new()
            {
                Filter = pRes.SaveFileDialogFilter,
                Title = pRes.ExportTableSaveFileDialogTitle,
                FileName = _projectService.ActiveProject!.Name + pRes.Hyphen,
                InitialDirectory = _applicationSettingsService.ApplicationSettings!.ExportSettings!.ExportPath
            };

            // Closing or cancelling the dialog leaves without exporting anything.
            if (saveFileDialog.ShowDialog() != WM.DialogResult.OK)
                return;

            string? path = saveFileDialog.FileName;

            try
            {
                // Turns each warning into one row with three columns: ElementId, ElementName (the
                // item's Name) and the exception Message.
                IEnumerable<object> warnings = Warnings!
                    .Select(x => new { x.Item.ElementId, ElementName = x.Item.Name, x.Exception.Message });

                _tableExportService.ExportTable(warnings!, path, true);
            }
            catch (Exception ex)
            {
                string message = ex.Message;
                // Export errors show the raw exception message both on the page and in the log.
                PageMngr.SetActivePage<NotificationPage>(message);
                LogSrv.Instance.Error(message);
            }
        }


        public override void SetTitle()
        {
            base.SetTitle();
            // The page title becomes the base title, then an arrow symbol, then the MSG_13
            // resource text.
            Title = Title + Symbols.ArrowForward + ResourceEmbeddedSrv.Instance.GetResource("MSG_13");
        }


        public override void PageLoaded(object obj)
        {
            // Family documents get neither the return button nor the settings button; any other
            // document gets both.
            if (_revitDataProvider.IsFamilyDocument)
            {
                IsReturnButtonVisible = false;
                IsSettingsButtonVisible = false;
            }
            else
            {
                IsReturnButtonVisible = true;
                IsSettingsButtonVisible = true;
            }
        }


        private void executeReturnCommand()
        {
            try
            {
                // The active project and the warnings are cleared before navigating; setting
                // Warnings to null also hides the warnings button.
                _projectService.ActiveProject = null;
                Warnings = null;
                PageMngr.SetActivePage<TreeViewPage>();
            }
            catch (Exception ex)
            {
                string message = ex.Message;
                PageMngr.SetActivePage<NotificationPage>(message);
                LogSrv.Instance.Error(message);
            }
        }


        // Registered when executeProjectSettings()
        private void Window_Closing(object? sender, CancelEventArgs a)
        {
            try
            {
                // Navigates to the tree view only if the settings window left an active project;
                // otherwise the notification page stays.
                if(_projectService.GetActiveProject() != null)
                    PageMngr.SetActivePage<TreeViewPage>();
            }
            catch (AAreaException ex)
            {
                string message = ex.Message;
                string detatailMessage = ExceptionMsg.GetMsg(ex);
                PageMngr.SetActivePage<NotificationPage>(message);
                LogSrv.Instance.Error(detatailMessage);
            }
            catch (Exception ex)
            {
                string message = ResourceEmbeddedSrv.Instance.GetResource("EXCEPT_MSG_7");
                string detatailMessage = ExceptionMsg.GetMsg(ex);
                PageMngr.SetActivePage<NotificationPage>(message);
                LogSrv.Instance.Error(detatailMessage);
            }
        }


        // Registered when executeWarningsCommand()
        private async void Window_Closing_1(object? sender, CancelEventArgs a)
        {
            // In an async void handler the event returns at the first unfinished await, so the
            // window can close before the marks are cleared, and any exception from
            // ClearWarningMarks is not caught here.
            await _projectService.ClearWarningMarks();
        }

        #endregion
    }
}
