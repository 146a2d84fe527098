/*
 * Backs a page that creates sheets from area plans in the active Revit project. The constructor
 * picks sheet size limits from the project's municipality type and wires the commands. PageLoaded
 * loads the title block types, builds a filterable view over AreaPlans, and attaches the per-plan
 * check handlers and a document-changed handler. Checking plans drives CheckIsVerified, which
 * updates IsVerified and the prompt message, and the IDataErrorInfo indexer validates
 * CustomLength. CreateSheets asks before replacing sheets for plans already on one, saves the
 * sheet settings, calls the project service, refreshes every plan and closes the host window,
 * while document changes swap modified plans for reloaded items.
 */
using Autodesk.Revit.DB.Events;
using CommunityToolkit.Mvvm.Input;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Ink;
using System.Windows.Input;
using FENLARIA.BL.BuisinessServices;
using FENLARIA.DL.RevitAccess;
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
    /// Implements IDataErrorInfo so that bound fields get their validation text from the indexer
    /// below.
    /// </summary>
    public class AreaSheetsManagerViewModel : BasePageViewModel, IDataErrorInfo
    {
        #region Ctor

        /// <summary>
        /// Needs an active project, because ActiveProject.Data is read at once to choose the size
        /// limits.
        /// </summary>
        public AreaSheetsManagerViewModel(IProjectService projectService, IRevitDataProvider revitDataProvider,
                                 IApplicationSettingsService applicationSettingsService)
        {
            // SetTitle runs before the services are stored, which works because it uses only the
            // base title and a resource lookup.
            SetTitle();
            // Starts true and is recomputed by CheckIsVerified once the page loads or a plan's
            // check state changes.
            IsVerified = true;
            _projectService = projectService;
            _revitDataProvider = revitDataProvider;
            _applicationSettingsService = applicationSettingsService;

            // COMMON, COMMON_2 and TEL_AVIV give a length of 1400 and JERUSALEM gives 1500, all
            // with height 90. Any other type leaves MaxSheetLength at 0 and the height at its
            // field default of 90.
            switch (_projectService.ActiveProject.Data.MuniType)
            {
                case MUNI_TYPE.COMMON:
                    MaxSheetLength = 1400;
                    MaxSheetHeight = 90;
                    break;
                case MUNI_TYPE.COMMON_2:
                    MaxSheetLength = 1400;
                    MaxSheetHeight = 90;
                    break;
                case MUNI_TYPE.JERUSALEM:
                    MaxSheetLength = 1500;
                    MaxSheetHeight = 90;
                    break;
                case MUNI_TYPE.TEL_AVIV:
                    MaxSheetLength = 1400;
                    MaxSheetHeight = 90;
                    break;
                default:
                    break;
            }
            VerticalOffset = 2;
            HorizontalOffset = 2;
            // Manual length starts from the municipality maximum. For example, a JERUSALEM project
            // starts with CustomLength 1500, while an unmatched type starts at 0 and fails
            // validation until the user enters a value.
            CustomLength = MaxSheetLength;
            CheckCommand = new RelayCommand(Check);
            UncheckCommand = new RelayCommand(Uncheck);
            _uncheckOnSheetCommand = new RelayCommand(UncheckOnSheet);
            // The command parameter is handed to CreateSheets, which needs the page's UserControl
            // to find the hosting window.
            _CreateSheetsCommand = new AsyncRelayCommand<object>(CreateSheets);
        }
        #endregion

        #region Localized resources

        /// <summary>
        /// Each localized property looks up a resource keyed by its own name. The getter runs as a
        /// method named get_ plus the property name, and stripping that prefix leaves, for example,
        /// BTN_CHECK_ALL, so renaming a property changes the key it reads.
        /// </summary>
        public string BTN_CHECK_ALL =>
            ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.Replace("get_", ""));

        public string VALIDATION_MSG_SELECT_PLAN_TO_CONTINUE =>
            ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.Replace("get_", ""));
        public string SHEETS_MNGR_TEXT_DO_NOT_SHOW_PLANS_ON_SHEET =>
            ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.Replace("get_", ""));

        public string BTN_UNCHECK_ALL =>
            ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.Replace("get_", ""));

        public string BTN_CLOSE =>
            ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.Replace("get_", ""));

        public string SHEETS_MNGR_BOX_HEADER_TITLE_BLOCK =>
            ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.Replace("get_", ""));

        public string SHEETS_MNGR_TEXT_TITLE_BLOCK_TYPE =>
            ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.Replace("get_", ""));
        public string SHEETS_MNGR_TEXT_CREATE_TITLE_BLOCK_FAMILY =>
            ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.Replace("get_", ""));
        public string SHEETS_MNGR_TEXT_TOOLTIP_CREATE_TITLE_BLOCK_FAMILY =>
            ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.Replace("get_", ""));
        
        public string SHEETS_MNGR_TEXT_MAX_SHEET_HEIGHT =>
            ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.Replace("get_", ""));
        public string SHEETS_MNGR_TEXT_MAX_SHEET_LENGTH =>
            ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.Replace("get_", ""));
        public string SHEETS_MNGR_BTN_TOOLTIP_UNCHECK_ALL_ON_SHEET =>
            ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.Replace("get_", ""));

        public string SHEETS_MNGR_DATAGRID_HEADER_IS_SELECTED =>
            ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.Replace("get_", ""));
        public string SHEETS_MNGR_DATAGRID_HEADER_NAME =>
            ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.Replace("get_", ""));
        public string SHEETS_MNGR_DATAGRID_HEADER_ELEVATION =>
            ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.Replace("get_", ""));
        public string SHEETS_MNGR_DATAGRID_HEADER_BUILD =>
           ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.Replace("get_", ""));
        public string SHEETS_MNGR_DATAGRID_HEADER_VIRTUAL_PLANS =>
            ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.Replace("get_", ""));
        public string SHEETS_MNGR_TEXT_HORIZONT_OFFSET =>
           ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.Replace("get_", ""));
        public string SHEETS_MNGR_TEXT_VERTIC_OFFSET =>
           ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.Replace("get_", ""));
        public string SHEETS_MNGR_BTN_CREATE =>
            ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.Replace("get_", ""));
        public string SHEETS_MNGR_TEXT_SHEET_NAME =>
            ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.Replace("get_", ""));
        public string SHEETS_MNGR_WATERMARK_PLEASE_FILL_OUT =>
            ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.Replace("get_", ""));
        public string SHEETS_MNGR_TEXT_SELECT_VIEW_TO_INCLUDE_IN_SHEET =>
            ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.Replace("get_", ""));
        public string BTN_RADIO_YES =>
            ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.Replace("get_", ""));
        public string BTN_RADIO_NO =>
            ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.Replace("get_", ""));
        public string WATERMARK_PLEASE_FILL =>
            ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.Replace("get_", ""));
        public int Value
        {
            get { return _value; }
            set
            {
                SetProperty(ref _value, value);
                OnPropertyChanged();
            }
        }
        public int MaxValue
        {
            get { return _maxValue; }
            set
            {
                SetProperty(ref _maxValue, value);
                OnPropertyChanged();
            }
        }
        public string SheetName
        {
            get { return _sheetName; }
            set
            {
                SetProperty(ref _sheetName, value);
                OnPropertyChanged();
            }
        }
        public string Message
        {
            get { return _message; }
            set
            {
                SetProperty(ref _message, value);
                OnPropertyChanged();
            }
        }
        public bool IsCreateTitleBlock
        {
            get { return _isCreateTitleBlock; }
            set
            {
                SetProperty(ref _isCreateTitleBlock, value);
                OnPropertyChanged();
            }
        }
        public FamilyTypePM SelectedTitleBlockType
        {
            get { return _selectedTitleBlockType; }
            set
            {
                SetProperty(ref _selectedTitleBlockType, value);
                OnPropertyChanged();
            }
        }
        public ObservableCollection<FamilyTypePM> TitleBlockTypes
        {
            get { return _titleBlockTypes; }
            set
            {
                SetProperty(ref _titleBlockTypes, value);
                OnPropertyChanged();
            }
        }
        public ObservableCollection<BaseAreaPlanPM> AreaPlans
        {
            get { return _areaPlans; }
            set
            {
                SetProperty(ref _areaPlans, value);
            }
        }
        public ICollectionView FilteredPlans
        {
            get { return _filteredPlans; }
            set
            {
                SetProperty(ref _filteredPlans, value);
                OnPropertyChanged();
            }
        }
        public double MaxSheetHeight
        {
            get { return _maxSheetHeight; }
            set
            {
                SetProperty(ref _maxSheetHeight, value);
                OnPropertyChanged();
            }
        }
        public double MaxSheetLength
        {
            get { return _maxSheetLength; }
            set
            {
                SetProperty(ref _maxSheetLength, value);
                OnPropertyChanged();
            }
        }
        public double HorizontalOffset
        {
            get { return _horizontalOffset; }
            set
            {
                SetProperty(ref _horizontalOffset, value);
                OnPropertyChanged();
            }
        }
        public double VerticalOffset
        {
            get { return _verticalOffset; }
            set
            {
                SetProperty(ref _verticalOffset, value);
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Also raises IsNotLengthAuto, which is computed from this value and has no setter of its
        /// own to announce the change.
        /// </summary>
        public bool IsLengthAuto
        {
            get { return _isLengthAuto; }
            set
            {
                SetProperty(ref _isLengthAuto, value);
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsNotLengthAuto));
            }
        }
        public bool IsNotLengthAuto
        {
            get { return !IsLengthAuto; }
        }
        public double CustomLength
        {
            get { return _customLength; }
            set
            {
                SetProperty(ref _customLength, value);
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Changing this reapplies the grid filter at once; FilterDataGrid dereferences
        /// FilteredPlans, which is assigned in PageLoaded.
        /// </summary>
        public bool IsNotShowPlansOnSheet
        {
            get { return _isNotShowPlansOnSheet; }
            set
            {
                SetProperty(ref _isNotShowPlansOnSheet, value);
                OnPropertyChanged();
                FilterDataGrid();
            }
        }
        /// <summary>
        /// Returns true when no plan in AreaPlans is checked. With three unchecked plans it is
        /// true, and checking any one of them makes it false.
        /// </summary>
        public bool IsPlansSelected
        {
            get { return !AreaPlans.Any(x => x.IsChecked); }
        }

        public ICommand CreateSheetsCommand => _CreateSheetsCommand;

        public ICommand CheckCommand { get; }

        public ICommand UncheckCommand { get; }
        public ICommand UncheckOnSheetCommand => _uncheckOnSheetCommand;

        /// <summary>
        /// The object-level error text is always empty; validation messages come only from the
        /// per-property indexer.
        /// </summary>
        public string Error => "";

        /// <summary>
        /// Validation runs as a side effect of WPF asking for a column's error. For CustomLength, 0
        /// gives the not-filled message and a negative value gives the negative-value message, and
        /// both force IsVerified to false. A positive CustomLength, or any other column, falls
        /// through to CheckIsVerified, which can still set IsVerified to false when no plan is
        /// checked.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                if (columnName == nameof(CustomLength))
                {
                    if (CustomLength == 0)
                    {
                        IsVerified = false;
                        return ResourceEmbeddedSrv.Instance.GetResource($"VALIDATION_MSG_FIELD_NOT_FILLED");
                    }
                    if (CustomLength < 0)
                    {
                        IsVerified = false;
                        return ResourceEmbeddedSrv.Instance.GetResource($"VALIDATION_MSG_NEGATIVE_VALUE");
                    }
                }
                CheckIsVerified();
                return string.Empty;
            }
        }

        /// <summary>
        /// IsVerified needs both a positive CustomLength and at least one checked plan.
        /// CustomLength 1400 with two checked plans gives true, while 1400 with none checked gives
        /// false and shows the select-apartment prompt. When AreaPlans is null, the comparison with
        /// false fails, so the default select-view message is shown.
        /// </summary>
        public void CheckIsVerified()
        {
            IsVerified = CustomLength > 0 && AreaPlans?.Any(x => x.IsChecked) == true;
            if (AreaPlans?.Any(x => x.IsChecked) == false)
            {
                Message = ResourceEmbeddedSrv.Instance.GetResource(@"SELECT_APARTMENT_FOR_LIST");
            }
            else
            {
                Message = ResourceEmbeddedSrv.Instance.GetResource(@"SHEETS_MNGR_TEXT_SELECT_VIEW_TO_INCLUDE_IN_SHEET");
            }
            OnPropertyChanged(nameof(IsPlansSelected));
        }
        #endregion

        #region Fields

        private readonly IProjectService _projectService;
        private readonly IRevitDataProvider _revitDataProvider;
        private readonly IApplicationSettingsService _applicationSettingsService;
        private int _value;
        private int _maxValue;
        /// <summary>
        /// The initial prompt is the same text that the else branch of CheckIsVerified shows.
        /// </summary>
        private string _message = ResourceEmbeddedSrv.Instance.GetResource(@"SHEETS_MNGR_TEXT_SELECT_VIEW_TO_INCLUDE_IN_SHEET");
        /// <summary>
        /// True by default, so CreateSheets passes the fixed "-2" id instead of
        /// SelectedTitleBlockType unless the user turns this off.
        /// </summary>
        private bool _isCreateTitleBlock = true;
        private string _sheetName;
        private FamilyTypePM _selectedTitleBlockType;
        private ObservableCollection<FamilyTypePM> _titleBlockTypes;
        /// <summary>
        /// Starts as an empty collection, so the Any calls over AreaPlans have a list to read
        /// before any plan is added.
        /// </summary>
        private ObservableCollection<BaseAreaPlanPM> _areaPlans = new ObservableCollection<BaseAreaPlanPM>();
        private ICollectionView _filteredPlans;
        /// <summary>
        /// Matches the constructor's heights and is kept when the municipality type is unmatched.
        /// </summary>
        private double _maxSheetHeight = 90;
        /// <summary>
        /// Has no initializer, so it stays 0 when the constructor's switch matches no municipality
        /// type.
        /// </summary>
        private double _maxSheetLength;
        private double _horizontalOffset = 2;
        private double _verticalOffset = 2;
        private bool _isLengthAuto = true;
        private double _customLength;
        /// <summary>
        /// True, so plans that are already on a sheet are hidden on first load.
        /// </summary>
        private bool _isNotShowPlansOnSheet = true;
        private readonly ICommand _CreateSheetsCommand;

        private readonly ICommand _uncheckOnSheetCommand;
        #endregion

        #region Commands Implementation

        /// <summary>
        /// Runs only when the parameter is a UserControl and at least one plan is checked;
        /// otherwise it returns before anything changes. The host window is found first because
        /// both the replace confirmations and the final close use it.
        /// </summary>
        private async Task CreateSheets(object obj)
        {
            Window window;
            if (obj is UserControl control && AreaPlans.Any(x => x.IsChecked))
            {
                window = ControlsHelper.FindParent<Window>(control);
            }
            else
            {
                return;
            }
            try
            {
                // Paired with SubscribeSelectedPlans in finally, so the pairing holds even when an
                // exception or the no-plans return leaves the try.
                UnsubscribeSelectedPlans();
                Message = ResourceEmbeddedSrv.Instance.GetResource(@"CREATING_SHEETS");
                // Settings are saved before any sheet is created, so they are stored even when
                // creation fails or no plan survives confirmation.
                SaveConfiguration();
                List<string> selectedElementIds = new List<string>();
                foreach (var plan in AreaPlans)
                {
                    if (plan.IsChecked)
                    {
                        // A plan already on a sheet is sent only if the user confirms replacing
                        // that sheet. The dialog names the plan and the existing sheet, whose name
                        // is null when the sheet id no longer resolves. Declining skips just that
                        // plan: three checked plans, one of them on a sheet and declined, send two
                        // ids.
                        if (plan.IsOnSheet)
                        {
                            var sheetName = InheritanceHelper.FindElementByUniqueId(_projectService.ActiveProject, plan.SheetId)?.Name;
                            var result = await ((BaseDialogWindow)window).ShowAffirmativeAndNegativeMessageAsync(ResourceEmbeddedSrv.Instance.GetResource("SHEET_REPLACE_QUESTION"), ""
                                + ResourceEmbeddedSrv.Instance.GetResource("SHEET_REPLACE_QUESTION_TEXT")
                                + Environment.NewLine + plan.Name + Environment.NewLine + ResourceEmbeddedSrv.Instance.GetResource("SHEET_REPLACE_QUESTION_TEXT_2")
                                + Environment.NewLine + sheetName + Environment.NewLine + ResourceEmbeddedSrv.Instance.GetResource("SHEET_REPLACE_QUESTION_TEXT_3"));
                            if (result != MessageDialogResult.Affirmative)
                            {
                                continue;
                            }
                        }
                        selectedElementIds.Add(plan.Id);
                    }
                }

                // When every checked plan was declined, nothing is created, but finally still runs
                // and the window still closes.
                if (selectedElementIds.Count == 0)
                {
                    Message= ResourceEmbeddedSrv.Instance.GetResource(@"CREATING_SHEETS_NO_ABAILABLE_PLANS");
                    return;
                }
                // Auto mode uses the municipality maximum length, and manual mode uses
                // CustomLength. The value goes in the argument after MaxSheetHeight, and
                // IsNotLengthAuto tells the service which mode applies.
                var sheetHeight = IsLengthAuto ? MaxSheetLength : CustomLength;
                
                // The progress count equals the number of ids sent, and StopLong in finally ends
                // it on every path.
                StatusManager.StartLong(selectedElementIds.Count);
                // When a title block is to be created, the fixed "-2" id is sent. Otherwise the Id
                // of SelectedTitleBlockType is sent, which requires a selected type.
                if (IsCreateTitleBlock)
                {
                    await _projectService.CreateSheets(selectedElementIds, HorizontalOffset, VerticalOffset, MaxSheetHeight, sheetHeight, IsNotLengthAuto, SheetName, "-2");
                }
                else
                {
                    await _projectService.CreateSheets(selectedElementIds, HorizontalOffset, VerticalOffset, MaxSheetHeight, sheetHeight, IsNotLengthAuto, SheetName, SelectedTitleBlockType.Id);
                }

                // Every plan in AreaPlans is refreshed, checked or not, one at a time and in
                // order.
                for (int i = 0; i < AreaPlans.Count; i++)
                {
                    await AreaPlans[i].RefreshItemAsync();
                }

                Message = ResourceEmbeddedSrv.Instance.GetResource(@"CREATING_SHEETS_DONE");
            }
            catch (Exception ex)
            {
                // A failure clears the loading flag, shows the notification page with the
                // exception text and logs that text.
                StatusManager.IsLoading = false;
                var msg = ExceptionMsg.GetMsg(ex);
                PageMngr.SetActivePage<NotificationPage>(msg);
                LogSrv.Instance.Error(msg);
            }
            finally
            {
                StatusManager.StopLong();
                SubscribeSelectedPlans();
                // The window closes after success, after a failure and after the no-plans return
                // alike, so the message set just before goes away with it.
                window.Close();
            }
        }

        /// <summary>
        /// Setting each item raises its PropertyChanged, and every item with the handler attached
        /// reruns CheckIsVerified, once per plan.
        /// </summary>
        private void Check()
        {
            foreach (var item in AreaPlans)
            {
                item.IsChecked = true;
            }
        }
        private void Uncheck()
        {
            foreach (var item in AreaPlans)
            {
                item.IsChecked = false;
            }
        }
        /// <summary>
        /// Clears only plans already on a sheet and leaves the rest as they are. After Check, this
        /// leaves only the plans without a sheet selected.
        /// </summary>
        private void UncheckOnSheet()
        {
            foreach (var item in AreaPlans)
            {
                if (item.IsOnSheet)
                {
                    item.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// SaveSettings copies the values into the in-memory settings before Save persists them; in
        /// the reverse order, Save would store the old values.
        /// </summary>
        private void SaveConfiguration()
        {
            SaveSettings();
            _applicationSettingsService.Save();
        }

        /// <summary>
        /// Replaces each modified plan with a freshly loaded item at the same position and keeps its
        /// check state. An empty list does nothing.
        /// </summary>
        private async Task OnDocumentChanged(List<string> elementIds)
        {
            if (elementIds.Count == 0)
            {
                return;
            }
            foreach (var id in elementIds)
            {
                // Matches on the plan's ElementId string, which is compared with the ToString form
                // of the Revit element id.
                var plan = AreaPlans.FirstOrDefault(x => x.ElementId == id);
                if (plan == null)
                {
                    continue;
                }
                var index = AreaPlans.IndexOf(plan);
                if (index == -1)
                {
                    continue;
                }
                // A plan whose parent is not a ProjectPM ends the whole loop with return, so the
                // ids after it in the list are not processed.
                var proj = plan.Parent as ProjectPM;
                if (proj == null)
                {
                    return;
                }
                var newItem = await _projectService.UpdateAreaPlanById(plan.ElementId, proj, plan.Parent, false);
                // The reloaded item takes the old check state before the handler is attached, so
                // copying it does not rerun CheckIsVerified.
                newItem.IsChecked = plan.IsChecked;
                // The handler moves from the old item to the new one, so the discarded plan stops
                // driving validation and the replacement takes over.
                plan.PropertyChanged -= OnBasePlanViewModelPropertyChanged;
                newItem.PropertyChanged += OnBasePlanViewModelPropertyChanged;
                // Assigning by index replaces the element in place, which ObservableCollection
                // reports as a replace, so the plan keeps its position in the grid and in the
                // filtered view.
                AreaPlans[index] = newItem;
            }
        }
        /// <summary>
        /// An async void event handler, so exceptions are caught and logged here because nothing
        /// awaits it. Only modified element ids are passed on, converted to strings to match the
        /// plans; added or deleted elements are not looked at.
        /// </summary>
        public override async void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            try
            {
                var changedElementIds = e.GetModifiedElementIds().Select(x => x.ToString()).ToList();
                await OnDocumentChanged(changedElementIds);

            }

            catch (Exception ex)
            {
                var msg = ExceptionMsg.GetMsg(ex);
                LogSrv.Instance.Error(msg);
            }
        }

        /// <summary>
        /// Only IsChecked changes matter here; other plan property changes are ignored.
        /// </summary>
        private void OnBasePlanViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(BaseAreaPlanPM.IsChecked))
            {
                CheckIsVerified();
                OnPropertyChanged(nameof(IsPlansSelected));
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// The handler is removed first and added again in finally, so repeated loads do not stack
        /// subscriptions and even a failed load still listens for document changes.
        /// </summary>
        public override void PageLoaded(object obj)
        {
            try
            {
                _revitDataProvider.OnDocumentChanged -= OnDocumentChanged;
                TitleBlockTypes = new ObservableCollection<FamilyTypePM>(_projectService.GetTitleBlockTypes());
                // Null when the project has no title block types.
                SelectedTitleBlockType = TitleBlockTypes.FirstOrDefault();
                // Each load resets the page to automatic length.
                IsLengthAuto = true;
                // WPF returns the same default view for the same collection, so the filter set on
                // it applies wherever AreaPlans is shown through that default view.
                FilteredPlans = CollectionViewSource.GetDefaultView(AreaPlans);
                FilterDataGrid();
                LoadSettings();
                foreach (var plan in AreaPlans)
                {
                    // Check handlers are attached on each load; PropertyChanged from these plans
                    // feeds CheckIsVerified.
                    plan.PropertyChanged += OnBasePlanViewModelPropertyChanged;
                }
                CheckIsVerified();
            }
            catch (Exception ex)
            {
                // A load failure shows a localized notification page and logs the exception text
                // separately.
                var msg1 = ResourceEmbeddedSrv.Instance.GetResource(@"MSG_APARTMENTS_NOT_ALL_SHEETS_CREATED");
                var msg2 = ExceptionMsg.GetMsg(ex);
                PageMngr.SetActivePage<NotificationPage>(msg1);
                LogSrv.Instance.Error(msg2);
            }
            finally
            {
                _revitDataProvider.OnDocumentChanged += OnDocumentChanged;
            }
        }

        public override void SetTitle()
        {
            base.SetTitle();
            // Appends the localized page name to the base title after " - ".
            Title = Title + " - " + ResourceEmbeddedSrv.Instance.GetResource("SHEETS_MNGR_TEXT_USER_PLANS");
        }

        /// <summary>
        /// When plans on sheets are hidden, the filter keeps only items whose IsOnSheet is false; a
        /// null filter shows every plan. Refresh reevaluates the view, since a plain collection
        /// view does not re-filter when an item's property changes.
        /// </summary>
        private void FilterDataGrid()
        {
            if (IsNotShowPlansOnSheet)
            {
                FilteredPlans.Filter = level => ((BaseAreaPlanPM)level).IsOnSheet == false;
                FilteredPlans.Refresh();
                return;
            }
            FilteredPlans.Filter = null;
            FilteredPlans.Refresh();
        }

        private void LoadSettings()
        {

        }

        /// <summary>
        /// Writes four values into the shared settings object; CustomLength, IsLengthAuto and
        /// SheetName are not stored. Writing them to storage happens afterwards in
        /// SaveConfiguration.
        /// </summary>
        private void SaveSettings()
        {
            _applicationSettingsService.ApplicationSettings.ExportSettings.SheetConfiguration.MaxSheetLength = MaxSheetLength;
            _applicationSettingsService.ApplicationSettings.ExportSettings.SheetConfiguration.MaxSheetHeight = MaxSheetHeight;
            _applicationSettingsService.ApplicationSettings.ExportSettings.SheetConfiguration.VerticalOffet = VerticalOffset;
            _applicationSettingsService.ApplicationSettings.ExportSettings.SheetConfiguration.HorizontalOffet = HorizontalOffset;
        }
        #endregion


    }
}
