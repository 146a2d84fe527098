/*
 * Backs an application settings dialog. When the page loads, it maps the settings held by the
 * settings service into an editable presentation model. It gives the view localized captions,
 * radio-button flags and commands, and on save it maps the model back and passes it to the
 * service. The area-naming lists are edited as separate observable copies, and
 * Save_AreaNameStructure writes them back into the model before any save or comparison. On
 * closing, the mapped model is compared with the service's stored settings and the user is asked
 * about unsaved changes before Exit closes the window. Validation options are watched item by item
 * so the view model can signal when every one of them is unchecked.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using FENLARIA.DL.Models;
using FENLARIA.Mappers;
using FENLARIA.PL.Helpers;
using FENLARIA.PL.Models;
using FENLARIA.PL.Pages;
using FENLARIA.PL.ViewModels;
using FENLARIA.PL.Windows;
using FENLARIA.SL;
using FENLARIA.Utils;

namespace FENLARIA.PL.DocPaneViewModels
{
    /// <summary>
    /// Implements IDataErrorInfo without reporting any errors, and relies on BasePageViewModel for
    /// the title, IsVerified, property notification and the page load and close hooks it overrides.
    /// </summary>
    public class ApplicationSettingsViewModel : BasePageViewModel, IDataErrorInfo
    {
        #region Members


        /// <summary>
        /// Source of the stored settings: Load reads from it, Save writes to it, and PageClosing
        /// compares the edited model against it.
        /// </summary>
        private readonly IApplicationSettingsService _applicationSettingsService;
        /// <summary>
        /// Used only to show the folder picker for the export path.
        /// </summary>
        private readonly IApplicationDialogsService _applicationDialogsService;
        /// <summary>
        /// Backs CanClose and becomes true only in Exit, just before the window is closed.
        /// </summary>
        private bool _isCanClose;
        private string _doubleClickWindowTitle;
        /// <summary>
        /// Radio-button flags. Each pair mirrors one enum in
        /// ApplicationSettings.UserInterfaceSettings, and setting a flag to true writes that enum
        /// value.
        /// </summary>
        private bool _isLeftToRight;
        private bool _isRightToLeft;
        private bool _isPlanSortName;
        private bool _isPlanSortElevation;
        /// <summary>
        /// Editable presentation copy of the settings. It is replaced as a whole by Load and by
        /// Requestor_Restore.
        /// </summary>
        private ApplicationSettingsPM _applicationSettings;
        /// <summary>
        /// Working copy of the area name order that the view edits. It is a different collection
        /// from the model's list until Save_AreaNameStructure copies it back.
        /// </summary>
        public ObservableCollection<AREA_NAME_STRUCTURE> _areaNameStructure;
        /// <summary>
        /// Working copy of the name bricks. The collection is new, but the NameBrickPM objects are
        /// the same ones the model's list holds, so a brick's IsVisible change shows in both.
        /// </summary>
        public ObservableCollection<NameBrickPM> _areaNameStructure2;
        private ICommand _saveCommand;
        private ICommand _restoreCommand;
        private ICommand _openDoubleClickOptionsCommand;
        private ICommand _fileBrowsingCommand;
        private ICommand _hideAreaNameStructureItemCommand;
        private ICommand _showAreaNameStructureItemCommand;
        /// <summary>
        /// The validation option collection whose events are currently subscribed. It is kept so
        /// that exact instance can be unsubscribed later, even after ApplicationSettings has been
        /// replaced.
        /// </summary>
        private ObservableCollection<ValidationOptionPM> boundValidationOptionCollection;
        #endregion Members

        #region Resources

        /// <summary>
        /// Each caption passes what GetPropertyName returns to the embedded resource service.
        /// Nothing is cached, so the text is fetched again on every read.
        /// </summary>
        public string BTN_OK => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string BTN_SAVE => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string BTN_RESTORE => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string BTN_CANCEL => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string APP_PROJ_SETTINGS_CTRL_BOX_HEADER => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string APP_PROJ_SETTINGS_CTRL_NEXT_CREATE_NEW => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string BEHAVIOUR_SETTINGS_CTRL_BOX_HEADER_NAMING_SETTINGS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string BEHAVIOUR_SETTINGS_CTRL_TEXT_RENAME_AREA_BY_TYPE => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string BEHAVIOUR_SETTINGS_CTRL_BOX_HEADER_DATA_UPD_SETTINGS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string BEHAVIOUR_SETTINGS_CTRL_TEXT_AUTO_REFRESH => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string BEHAVIOUR_SETTINGS_CTRL_BOX_HEADER_VALIDATION_SETTINGS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string BEHAVIOUR_SETTINGS_CTRL_TEXT_VALIDATE_ELEMENT => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string BEHAVIOUR_SETTINGS_CTRL_TEXT_VALDATE_ENABLE => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string BEHAVIOUR_SETTINGS_CTRL_BOX_HEADER_COORD_SETTINGS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string BEHAVIOUR_SETTINGS_CTRL_DROPDOWN_WATERMARK_COORD_SYSTEM => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string DEBUG_CTRL_TEXT_SAVE_DECRYTP_DATA => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string DEBUG_CTRL_TEXT_LOG_STACK_TRACE => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string DEBUG_CTRL_TEXT_ISOLATE_WRN_MARK => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string DEBUG_CTRL_TEXT_SHOW_EMPTY_BUILDS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string EXPORT_SETTINGS_CTRL_BOX_HEADER_ROBOT_EXPORT_OPTS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string EXPORT_SETTINGS_CTRL_WATERMARK_FOLDER_DIR => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string EXPORT_SETTINGS_CTRL_TEXT_OPEN_FOLDER_AFTER_EXPORT => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string EXPORT_SETTINGS_CTRL_TEXT_USE_BLOCKS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string EXPORT_SETTINGS_CTRL_TEXT_USE_MODEL_DIR => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string EXPORT_SETTINGS_CTRL_TEXT_EXPORT_DWFX => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string EXPORT_SETTINGS_CTRL_INSERT_DWFX_UNDERLAY => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string EXPORT_SETTINGS_CTRL_INSERT_DWFX_UNDERLAY_COMMENT => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string EXPORT_SETTINGS_CTRL_BOX_HEADER_DWFX_EXPORT_OPTS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string EXPORT_SETTINGS_CTRL_TEXT_ELEM_PROPS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string EXPORT_SETTINGS_CTRL_TEXT_SEPARATE_BOUND_LAYER => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string EXPORT_SETTINGS_CTRL_TEXT_TEXTURE_SETTINGS_FOR_MTRLS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string EXPORT_SETTINGS_CTRL_TEXT_IMG_QUALITY => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string EXPORT_SETTINGS_CTRL_BOX_HEADER_EXCEL_EXPORT_OPTS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string EXPORT_SETTINGS_CTRL_BOX_HEADER_TABLE_VIEW_DBL_CLICK_NAVIGATION => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string EXPORT_SETTINGS_CTRL_BOX_HEADER_VALIDATION_EXPORT_OPTS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string EXPORT_SETTINGS_CTRL_TEXT_VALIDATE_BEFORE_EXPORT => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string UI_SETTINGS_CTRL_BOX_HEADER_TEXT_DIR => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string UI_SETTINGS_CTRL_BOX_HEADER_TREEVIEW_DBL_CLICK_OPTS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string UI_SETTINGS_CTRL_BOX_HEADER_AREA_NAMING_STRUCT => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string UI_SETTINGS_CTRL_BOX_HEADER_SORT_BY => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string UI_SETTINGS_CTRL_BOX_HEADER_SORT_AREA_BY => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string UI_SETTINGS_CTRL_TEXT_SORT_AREA_PLANS_BY => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string UI_SETTINGS_CTRL_TEXT_SORT_AREAS_BY => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string UI_SETTINGS_CTRL_BOX_HEADER_STYLES => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string UI_SETTINGS_CTRL_TEXT_ERROR_COLOR => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string UI_SETTINGS_CTRL_TEXT_WARNING_COLOR => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string APP_SETTINGS_TAB_HEADER_UI => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string APP_SETTINGS_TAB_HEADER_SETTINGS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string APP_SETTINGS_TAB_HEADER_EXPORT_SETTINGS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string APP_SETTINGS_TAB_HEADER_DEBUG => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string EXPORT_SETTINGS_CTRL_TEXT_OPEN_FOLDER_AT_EXPORT_END => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string EXPORT_SETTINGS_CTRL_TEXT_OPEB_AREA_BY_DBL_CLICK_TABLE_VIEW => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string UI_SETTINGS_TEXT_DIR_LEFT_RIGHT => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string UI_SETTINGS_TEXT_DIR_RIGHT_LEFT => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string UI_SETTINGS_AREA_PLANS_SORITNG_VIEW_NAME => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string UI_SETTINGS_AREA_PLANS_SORITNG_ASSOCIATED_LEVEL => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        #endregion Resources

        #region Properties
        /// <summary>
        /// Only Exit sets this to true. PageClosing checks it so it does nothing once the window is
        /// already being closed through Exit.
        /// </summary>
        public bool CanClose { get => _isCanClose; private set => _isCanClose = value; }
        public string DoubleClickWindowTitle
        {
            get => _doubleClickWindowTitle;
            set { base.SetProperty(ref _doubleClickWindowTitle, value); OnPropertyChanged(); }
        }
        public bool IsLeftToRight
        {
            get => _isLeftToRight;
            set
            {
                base.SetProperty(ref _isLeftToRight, value); OnPropertyChanged();
                // Only a true value writes the enum, so unchecking the other button of the pair
                // never overwrites it. ApplicationSettings must be assigned first, and Load does
                // that before InitializeOptions sets these flags.
                if(value)ApplicationSettings.UserInterfaceSettings.TextDirection = TEXT_DIRECTION.LTR;
            }
        }
        public bool IsRightToLeft
        {
            get => _isRightToLeft;
            set {base.SetProperty(ref _isRightToLeft, value); OnPropertyChanged();
                if(value)ApplicationSettings.UserInterfaceSettings.TextDirection = TEXT_DIRECTION.RTL;
            }
        }
        public bool IsPlanSortName
        {
            get => _isPlanSortName;
            set
            {
                base.SetProperty(ref _isPlanSortName, value); OnPropertyChanged();
                // Same pattern for the plan sort order: this setter writes NAME, and
                // IsPlanSortElevation writes ELEVATION.
                if(value)ApplicationSettings.UserInterfaceSettings.PlanSortBy = PLAN_SORT_ORDER_BY.NAME;
            }
        }
        public bool IsPlanSortElevation
        {
            get => _isPlanSortElevation;
            set {base.SetProperty(ref _isPlanSortElevation, value); OnPropertyChanged();
                if(value)ApplicationSettings.UserInterfaceSettings.PlanSortBy = PLAN_SORT_ORDER_BY.ELEVATION;
            }
        }
        public ApplicationSettingsPM ApplicationSettings
        {
            get => _applicationSettings;
            set { base.SetProperty(ref _applicationSettings, value); OnPropertyChanged(); }
        }
        public ObservableCollection<AREA_NAME_STRUCTURE> AreaNameStructure
        {
            get => _areaNameStructure;
            set { base.SetProperty(ref _areaNameStructure, value); OnPropertyChanged(); }
        }
        public ObservableCollection<NameBrickPM> AreaNameStructure2
        {
            get => _areaNameStructure2;
            set
            {
                base.SetProperty(ref _areaNameStructure2, value); OnPropertyChanged();
            }
        }
        public ICommand SaveCommand { get => _saveCommand; private set => _saveCommand = value; } // Binded Control Save Button
        public ICommand RestoreCommand { get => _restoreCommand; private set => _restoreCommand = value; }
        public ICommand OpenDoubleClickOptionsCommand { get => _openDoubleClickOptionsCommand; private set => _openDoubleClickOptionsCommand = value; }
        public ICommand FileBrowsingCommand { get => _fileBrowsingCommand; private set => _fileBrowsingCommand = value; }
        public ICommand HideAreaNameStructureItemCommand { get => _hideAreaNameStructureItemCommand; private set => _hideAreaNameStructureItemCommand = value; }
        public ICommand ShowAreaNameStructureItemCommand { get => _showAreaNameStructureItemCommand; private set => _showAreaNameStructureItemCommand = value; }
        #endregion Properties

        #region Action
        /// <summary>
        /// Raised by OnValidationIsCheckedChanged each time an IsChecked change leaves every
        /// validation option unchecked. The view model itself does not change any option in
        /// response.
        /// </summary>
        public event EventHandler AllValidationOptionsUnchecked;
        #endregion Action

        #region ErrorHandler
        /// <summary>
        /// Both IDataErrorInfo members return an empty string, so the view sees no error for the
        /// object or for any column.
        /// </summary>
        public string Error => string.Empty;
        public string this[string columnName] => string.Empty;
        #endregion ErrorHandler

        /// <summary>
        /// Only builds the title and wires the commands; the settings are not read until
        /// PageLoaded, so ApplicationSettings stays null until then. The generic commands receive
        /// the view's CommandParameter, such as the window for Save or the item for Hide and Show.
        /// </summary>
        public ApplicationSettingsViewModel(IApplicationSettingsService applicationSettingsService, IApplicationDialogsService applicationDialogsService)
        {
            SetTitle();
            _applicationSettingsService = applicationSettingsService;
            _applicationDialogsService = applicationDialogsService;
            this.SaveCommand = new RelayCommand<object>(Requestor_Save);
            this.RestoreCommand = new RelayCommand(Requestor_Restore);
            this.OpenDoubleClickOptionsCommand = new RelayCommand<object>(Requestor_OpenDoubleClickOptions);
            this.FileBrowsingCommand = new RelayCommand(Requestor_OpenFileBrowserDialog);
            this.HideAreaNameStructureItemCommand = new RelayCommand<object>(Requestor_HideAreaNameStructureItem);
            this.ShowAreaNameStructureItemCommand = new RelayCommand<object>(Requestor_ShowAreaNameStructureItemHandler);
        }

        public override void PageLoaded(object obj)
        {
            // Runs on every page load, so the presentation model is rebuilt from the service each
            // time the page appears.
            Load();
        }
        /// <summary>
        /// Decides whether closing the dialog needs a keep-or-discard prompt, and ends every
        /// handled path in Exit, either directly or through Requestor_Save.
        /// </summary>
        public override async void PageClosing(object obj)
        {
            // Only dialog windows are handled; for any other sender this method does nothing.
            if (!(obj is BaseDialogWindow window)) { return; }
            // Refreshes IsVerified from the model so the prompt and the save decision below use
            // the current value.
            Requestor_OnPropertyChanged();
            // The edited lists live in separate collections and must be written back before the
            // comparison. Otherwise a change to the area naming alone would not count as a change.
            if (ApplicationSettings != null) Save_AreaNameStructure();
            // The edited model is mapped to data form so it can be compared with the service's
            // stored settings object of the same kind.
            var hasChanges = await ComparerHelper.HasChanges(ApplicationSettingsMapper.ToData(ApplicationSettings), this._applicationSettingsService.ApplicationSettings);
            MessageDialogResult? result = null;
            if (hasChanges && !CanClose)
            {
                // An affirmative answer saves only when IsVerified is true; a negative answer
                // discards the edits and closes.
                result = IsVerified
                    ? await window.ShowAffirmativeAndNegativeMessageAsync(ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod()), ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod()))
                    : await window.ShowAffirmativeAndNegativeMessageAsync(ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod()), ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod()));
                if (result == MessageDialogResult.Affirmative)
                {
                    try
                    {
                        // An affirmative answer with unverified settings closes without saving,
                        // the same result as a negative answer.
                        if (IsVerified)
                        {
                            LogSrv.Instance.Info(MethodBase.GetCurrentMethod());
                            // Requestor_Save closes the window itself through Exit once the save
                            // is done.
                            Requestor_Save(window);
                            LogSrv.Instance.Info(MethodBase.GetCurrentMethod());
                        }
                        else
                        {
                            Exit(window);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The window is closed before the notification page is shown, so a failure
                        // here does not leave the dialog open.
                        Exit(window);
                        string message = ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod());
                        string exceptionMessage = ExceptionMsg.GetMsg(ex);
                        PageMngr.SetActivePage<NotificationPage>(message, null);
                        LogSrv.Instance.Error(exceptionMessage);
                    }
                }
                else
                {
                    Exit(window);
                }
            }
            else if (!hasChanges && !CanClose)
            {
                Exit(window);
            }
        }
        public override void SetTitle()
        {
            // The base title is extended here. The double-click title is then built from the
            // already extended Title, so it carries both suffixes: a base "T" with lookups "S1"
            // and "S2" gives Title "T S1" and DoubleClickWindowTitle "T S1 S2".
            base.SetTitle();
            this.Title = $"{this.Title} {ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod())}";
            this.DoubleClickWindowTitle = $"{this.Title} {ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod())}";
        }
        #region Main
        private void Load()
        {
            try
            {
                LogSrv.Instance.Info(MethodBase.GetCurrentMethod());
                // ToPresentation builds the editable model. InitializeOptions must follow, because
                // the radio flags, list copies and event subscriptions all depend on this new
                // instance.
                this.ApplicationSettings = ApplicationSettingsMapper.ToPresentation(this._applicationSettingsService.ApplicationSettings);
                InitializeOptions();
                LogSrv.Instance.Info(MethodBase.GetCurrentMethod());
            }
            catch (Exception ex)
            {
                string message = ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod());
                string exceptionMessage = ExceptionMsg.GetMsg(ex);
                PageMngr.SetActivePage<NotificationPage>(message, null);
                LogSrv.Instance.Error(exceptionMessage);
            }
        }
        private void InitializeOptions()
        {
            // Any text direction other than LTR selects right-to-left, and any sort order other
            // than NAME selects elevation. For example, RTL sets IsRightToLeft to true, whose
            // setter writes RTL back unchanged.
            if (ApplicationSettings.UserInterfaceSettings.TextDirection == TEXT_DIRECTION.LTR) this.IsLeftToRight = true; else this.IsRightToLeft = true;
            if (ApplicationSettings.UserInterfaceSettings.PlanSortBy == PLAN_SORT_ORDER_BY.NAME) this.IsPlanSortName = true; else this.IsPlanSortElevation = true;
            // Copies the model's lists into new collections so the view edits working copies; the
            // model lists change only when Save_AreaNameStructure runs.
            this.AreaNameStructure = new ObservableCollection<AREA_NAME_STRUCTURE>(this.ApplicationSettings.UserInterfaceSettings.AreaNamingStructure.AreaNameStructure);
            this.AreaNameStructure2 = new ObservableCollection<NameBrickPM>(this.ApplicationSettings.UserInterfaceSettings.AreaNamingStructure.AreaNameStructure2);
            // Syncs IsVerified with the freshly loaded or restored model.
            Requestor_OnPropertyChanged();
            // Any property change on the naming structure, such as a flag set by the Show command,
            // writes the working lists back through Save_AreaNameStructure.
            this.ApplicationSettings.UserInterfaceSettings.AreaNamingStructure.PropertyChanged += RequestorHandler_AreaNameStructure_PropertyChanged;
            // Moves the validation subscriptions to the current model's option collection.
            CreateValidationOptionCollection();
        }
        /// <summary>
        /// Called by the Save button and by PageClosing, and in both cases receives the window to
        /// close.
        /// </summary>
        private void Requestor_Save(object obj)
        {
            try
            {
                LogSrv.Instance.Info(MethodBase.GetCurrentMethod());
                Save();
                Exit(obj as MetroWindow);
                LogSrv.Instance.Info(MethodBase.GetCurrentMethod());
            }
            catch (Exception ex)
            {
                // The window is closed even when the save fails, and the user is told through the
                // notification page.
                Exit(obj as MetroWindow);
                string message = ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod());
                string exceptionMessage = ExceptionMsg.GetMsg(ex);
                PageMngr.SetActivePage<NotificationPage>(message, null);
                LogSrv.Instance.Error(exceptionMessage);
            }
        }
        private void Requestor_Restore()
        {
            try
            {
                LogSrv.Instance.Info(MethodBase.GetCurrentMethod());
                // Defaults come from a new ApplicationSettings object and exist only in memory
                // until saved. Closing afterwards compares those defaults with the stored
                // settings, so the prompt appears if they differ.
                this.ApplicationSettings = ApplicationSettingsMapper.ToPresentation(new ApplicationSettings());
                InitializeOptions();
                LogSrv.Instance.Info(MethodBase.GetCurrentMethod());
            }
            catch (Exception ex)
            {
                string message = ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod());
                string exceptionMessage = ExceptionMsg.GetMsg(ex);
                PageMngr.SetActivePage<NotificationPage>(message, null);
                LogSrv.Instance.Error(exceptionMessage);
            }
        }
        private void Save()
        {
            // The working lists are written into the model first, so the mapped data saved below
            // contains the user's area naming edits.
            Save_AreaNameStructure();
            this._applicationSettingsService.Save(ApplicationSettingsMapper.ToData(this.ApplicationSettings));
        }
        private void Exit(MetroWindow window)
        {
            // Set before Close so that the closing logic, reached through PageClosing, sees the
            // flag and does nothing further.
            CanClose = true;
            window.Close();
        }
        #endregion Main

        #region RequestHandler
        /// <summary>
        /// Opens the double-click options dialog from a user control by locating its parent window.
        /// </summary>
        private void Requestor_OpenDoubleClickOptions(object obj)
        {
            if(!(obj is UserControl userControl)) { return; }
            var mainWindow = ControlsHelper.FindParent<Window>(userControl);
            if(mainWindow is null)return;
            // The parent window is hidden while the modal dialog is open, and the Closing handler
            // shows it again however the dialog is closed.
            mainWindow.Visibility = Visibility.Collapsed;
            // Shares this view model as DataContext, so the dialog's bindings edit the same
            // ApplicationSettings instance.
            var doubleClickOptionsDialog = new DoubleClickOptionsDialog() { Owner = mainWindow, DataContext = this };
            doubleClickOptionsDialog.Closing += OnWindowClosing;
            // The local handler captures mainWindow, so the window that was hidden is the one made
            // visible again.
            void OnWindowClosing(object sender, CancelEventArgs arg) { mainWindow.Visibility = Visibility.Visible; }
            doubleClickOptionsDialog.ShowDialog();
        }
        private void Requestor_OpenFileBrowserDialog()
        {
            var val = _applicationDialogsService.ShowFolderBrowserDialog(ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod()), true);
            // An empty result keeps the current path. For example, with an export path "D" and a
            // result of "", the path stays "D"; a non-empty result replaces it.
            this.ApplicationSettings.ExportSettings.ExportPath = val == string.Empty ? this.ApplicationSettings.ExportSettings.ExportPath : val;
        }
        private void RequestorHandler_AreaNameStructure_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Keeps the model's lists in step whenever the naming structure reports a change.
            Save_AreaNameStructure();
        }
        private void Save_AreaNameStructure()
        {
            // The handler is detached while the lists are reassigned so this method is not
            // re-entered through its own PropertyChanged subscription, then attached again at the
            // end.
            ApplicationSettings.UserInterfaceSettings.AreaNamingStructure.PropertyChanged -= RequestorHandler_AreaNameStructure_PropertyChanged;
            ApplicationSettings.UserInterfaceSettings.AreaNamingStructure.AreaNameStructure = new ObservableCollection<AREA_NAME_STRUCTURE>(AreaNameStructure);
            // Each side receives a fresh copy built from the other, so the view's collection and
            // the model's collection are never the same instance after this runs.
            AreaNameStructure = new ObservableCollection<AREA_NAME_STRUCTURE>(ApplicationSettings.UserInterfaceSettings.AreaNamingStructure.AreaNameStructure);
            ApplicationSettings.UserInterfaceSettings.AreaNamingStructure.AreaNameStructure2 = new ObservableCollection<NameBrickPM>(AreaNameStructure2);
            AreaNameStructure2 = new ObservableCollection<NameBrickPM>(ApplicationSettings.UserInterfaceSettings.AreaNamingStructure.AreaNameStructure2);
            ApplicationSettings.UserInterfaceSettings.AreaNamingStructure.PropertyChanged += RequestorHandler_AreaNameStructure_PropertyChanged;
        }
        private void Requestor_OnPropertyChanged()
        {
            // A missing model counts as not verified.
            bool isVerified = this.ApplicationSettings?.IsVerified ?? false;
            IsVerified = isVerified;
        }
        /// <summary>
        /// Hides a brick by clearing its IsVisible flag. The brick object is shared with the
        /// model's list, so the model sees the change directly.
        /// </summary>
        private void Requestor_HideAreaNameStructureItem(object obj)
        {
            if(!(obj is NameBrickPM nameBrickPM)) return;
            nameBrickPM.IsVisible = false;
        }
        /// <summary>
        /// Showing works from an AREA_NAME_STRUCTURE value rather than a brick, and sets the
        /// matching IsShow flag on the naming structure.
        /// </summary>
        private void Requestor_ShowAreaNameStructureItemHandler(object obj) 
        {
            if(!(obj is AREA_NAME_STRUCTURE Option))return;
            // Values without a case leave the settings unchanged.
            switch (Option)
            {
                case AREA_NAME_STRUCTURE.CODE_NEW:
                    ApplicationSettings.UserInterfaceSettings.AreaNamingStructure.IsShowAreaCodeNumber = true;
                    break;
                case AREA_NAME_STRUCTURE.CODE_OLD:
                    ApplicationSettings.UserInterfaceSettings.AreaNamingStructure.IsShowAreaCodeNumberOld = true;
                    break;
                case AREA_NAME_STRUCTURE.NAME:
                    ApplicationSettings.UserInterfaceSettings.AreaNamingStructure.IsShowAreaName = true;
                    break;
                case AREA_NAME_STRUCTURE.TYPE_NEW:
                    ApplicationSettings.UserInterfaceSettings.AreaNamingStructure.IsShowAreaTypeName = true;
                    break;
                case AREA_NAME_STRUCTURE.TYPE_OLD:
                    ApplicationSettings.UserInterfaceSettings.AreaNamingStructure.IsShowAreaTypeNameOld = true;
                    break;
                case AREA_NAME_STRUCTURE.NUMBER:
                    ApplicationSettings.UserInterfaceSettings.AreaNamingStructure.IsShowAreaNumber = true;
                    break;
            }
        }

        #endregion RequestHandler

        #region Validation CheckBox List
        //CheckBox Validate All Elements Handler
        private void CreateValidationOptionCollection()
        {
            // Detaching first means a reload or restore moves every subscription to the new
            // collection, instead of leaving handlers on the old one or subscribing twice.
            DetachValidationOptionCollection();
            // With no settings or no validation collection, nothing is bound, and
            // OnValidationIsCheckedChanged then returns early.
            boundValidationOptionCollection = ApplicationSettings?.BehavioursSettings?.ValidationConfiguration;
            if(boundValidationOptionCollection == null) return;
            boundValidationOptionCollection.CollectionChanged += OnCollectionChanged;
            foreach (var validationOption in boundValidationOptionCollection)
            {
                validationOption.PropertyChanged += OnValidationIsCheckedChanged;
            }
        }
        private void DetachValidationOptionCollection()
        {
            // Nothing is subscribed yet, for example on the first load.
            if (boundValidationOptionCollection == null) return;
            boundValidationOptionCollection.CollectionChanged -= OnCollectionChanged;
            foreach (var validationOption in boundValidationOptionCollection)
            {
                validationOption.PropertyChanged-= OnValidationIsCheckedChanged;
            }
            // Cleared so a second call finds nothing to detach.
            boundValidationOptionCollection = null;
        }
        /// <summary>
        /// Keeps the per-item IsChecked subscriptions matched to the items currently in the
        /// collection as options are added or removed.
        /// </summary>
        private void OnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems.OfType<ValidationOptionPM>())
                {
                    item.PropertyChanged -= OnValidationIsCheckedChanged;
                }
            }

            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems.OfType<ValidationOptionPM>())
                {
                    item.PropertyChanged += OnValidationIsCheckedChanged;
                }
            }
        }
        private void OnValidationIsCheckedChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsChecked changes matter; other property notifications from an option are
            // ignored.
            if (e.PropertyName != nameof(ValidationOptionPM.IsChecked))
                return;
            var items = boundValidationOptionCollection;
            // All returns true for an empty sequence, so without this guard an empty list would
            // count as all unchecked.
            if (items == null || items.Count == 0)
                return;
            // For example, with three options of which two are unchecked, unchecking the third
            // raises the event, while checking any option does not.
            bool allUnchecked = items.All(v => !v.IsChecked);
            if (allUnchecked)
            {
                AllValidationOptionsUnchecked?.Invoke(this, EventArgs.Empty);
            }
        }
        #endregion Validation CheckBox List
    }
}
