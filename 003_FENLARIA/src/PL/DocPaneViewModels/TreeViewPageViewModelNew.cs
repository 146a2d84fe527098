using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FENLARIA.BL.BuisinessServices;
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
    /// Page view model for the tree pane; it overrides PageLoaded and PageUnloaded from
    /// BasePageViewModel to attach and detach its Revit event handlers.
    /// </summary>
    public class TreeViewPageViewModelNew : ViewModels.BasePageViewModel
    {
        /// <summary>
        /// Project service that owns ActiveProject and rebuilds or deletes nodes by id; every tree
        /// change that comes from Revit goes through its Update*, Is*Exist and Delete methods.
        /// </summary>
        private readonly IProjectService _dataProvider;
        private readonly IApplicationSettingsService _applicationSettingsService;
        private readonly DL.RevitAccess.IRevitDataProvider _revitDataProvider;
        private readonly IApplicationDialogsService _applicationDialogsService;
        /// <summary>
        /// Used only by ShowSelectedAreasAsync, to show several areas of one plan on a view in a
        /// single call.
        /// </summary>
        public IViewsManager _viewsManager;
        /// <summary>
        /// True for two or more selected nodes; notifications come from OnSelectedElementsChanged
        /// and from the Revit selection handler, because this getter has no setter to raise them.
        /// </summary>
        public bool IsMultiSlection => SelectedElements.Count > 1;


        /// <summary>
        /// Every caption and tooltip property below is computed on each get by passing the result
        /// of GetPropertyName() to the embedded resource service. Nothing is cached in this class
        /// and none of them raise change notifications.
        /// </summary>
        public string WRN_IMAGE_WARNINGS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string WRN_IMAGE_CLICK_TO_SHOW_WRN => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_SHOW_ON_VIEW => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_AREA_SETTINGS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_AREA_NAME_BY_CODE => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_CODE_BY_AREA_NAME => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_CREATE_SHEET => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_PROJ_EXPORT => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_OPEN_SHEET => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_SHEET_EXPORT => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_OPEN_AREA_PLAN => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_AREA_PLAN_SETTINGS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_REFRESH => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_COPY => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_SET_AREA_APART_NUM => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_REMOVE => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string TREE_VIEW_PAGE_IMG_TOOLTIP_CREATE_AREA_PLANS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_IMG_TOOLTIP_CREATE_AREA_PLANS_DBL_CLICK => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_IMG_TOOLTIP_ACTIVE_PROJ => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_IMG_TOOLTIP_DBL_CLICK_EXPAND => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_IMG_TOOLTIP_DBL_CLICK_OPEN_SHEET => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_IMG_TOOLTIP_SHEET => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_IMG_TOOLTIP_SHEET_NAME => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_IMG_TOOLTIP_AREA_PLAN => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_IMG_TOOLTIP_PLAN_ON_SHEET => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_IMG_TOOLTIP_PLAN_NOT_ON_SHEET => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_IMG_TOOLTIP_VIRTUAL_AREA_PLANS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_IMG_TOOLTIP_DBL_CLICK_SHOW_AREA_ON_PLAN => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_IMG_TOOLTIP_PROJ_SHEETS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_IMG_DBL_CLICK_PLAN => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_IMG_VIEWPORT => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string TREE_VIEW_PAGE_TEXT_TOOLTIP_PROJ_NAME => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_TEXT_TOOLTIP_DBL_CLICK_PROJ_SETTINGS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_TEXT_TOOLTIP_MUNI_TYPE => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_TEXT_TOOLTIP_PROJ_ELEVATION_BASE => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_TEXT_TOOLTIP_PLAN_NAME => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_TEXT_TOOLTIP_DBL_CLICK_PLAN_SETTINGS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_TEXT_TOOLTIP_PLAN_ELEVATION => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_TEXT_TOOLTIP_DBL_CLICK_SETTINGS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_TEXT_TOOLTIP_CODE_NAME => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string TREE_VIEW_PAGE_BTN_TOOLTIP_REFRESH_PROJ => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_BTN_TOOLTIP_CREATE_NEW_SHEET => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_BTN_TOOLTIP_PROJ_EXPORT => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_BTN_TOOLTIP_RUN_VALIDATION => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_BTN_TOOLTIP_VALIDATION_CONFIG => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_BTN_TOOLTIP_OPEN_SELCTED_ELEM_SETTINGS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string TREE_VIEW_PAGE_BTN_TOOLTIP_SHOW_SELCTED_ELEM => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string TREE_VIEW_PAGE_BTN_TOOLTIP_CREATE_AREA_PLANS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string TREE_VIEW_PAGE_BTN_TOOLTIP_COPY_PLANS_ANOTHER_PROJ => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_BTN_TOOLTIP_COPY_PLANS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string TREE_VIEW_PAGE_BTN_TOOLTIP_DELETE_SELECTED_ELEM => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_TAB_PROJECT => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_TAB_SHEETS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());



        public string TREE_VIEW_PAGE_BTN_TOOLTIP_REFRESH => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_BTN_TOOLTIP_CHECK_PROJ => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_CREATE_NEW_BUILD => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_DELETE_PROJ => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_EXPAND_All => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_COLLAPSE_ALL => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string CONTEXT_MENU_BTN_EDIT => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_CREATE_AREA_PLAN => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_IMPORT_AREA_SCHEME => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string CONTEXT_MENU_BTN_DELETE => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string CONTEXT_MENU_BTN_REFRESH => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_TEXT_BUILD => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string CONTEXT_MENU_BTN_OPEN => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_DUPLICATE => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string CONTEXT_MENU_BTN_SWAP => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_DELETE_LVL => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_RENAME => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());


        /// <summary>
        /// Maps node Id to its IsExpanded flag. SaveExpandedStates fills it before the tree is
        /// cleared or re-sorted, RestoreExpandedStates reads it back afterwards, and OnPanelVisible
        /// empties it. Entries for nodes that no longer exist are never removed.
        /// </summary>
        public Dictionary<string, bool> ExpandedStates
        {
            get => _expandedStates;
            set
            {
                _expandedStates = value;
                OnPropertyChanged(nameof(ExpandedStates));
            }
        }
        private Dictionary<string, bool> _expandedStates = new Dictionary<string, bool>();

        public PageManager PageManager => HostApp.GetSrv<PageManager>();
        /// <summary>
        /// IsValidationEnabled and the show and settings button flags read these settings, so
        /// replacing them raises those dependent properties as well.
        /// </summary>
        public ApplicationSettingsPM ApplicationSettings
        {
            get => _applicationSettings;
            set
            {
                SetProperty(ref _applicationSettings, value);
                OnPropertyChanged(nameof(ApplicationSettings));
                OnPropertyChanged(nameof(IsShowContextButtonVisible));
                OnPropertyChanged(nameof(IsSettingsContextButtonVisible));
                OnPropertyChanged(nameof(ExpandedStates));
                OnPropertyChanged(nameof(IsValidationEnabled));
            }
        }
        private ApplicationSettingsPM _applicationSettings;

        /// <summary>
        /// Setting the query does not filter by itself; the tree is filtered only when ApplyFilter
        /// runs, through ApplyFilterCommand or during CreateTreeView.
        /// </summary>
        public string SearchQuery
        {
            get => _searchQuery;
            set
            {
                SetProperty(ref _searchQuery, value);
                OnPropertyChanged(nameof(SearchQuery));
            }
        }
        private string _searchQuery = string.Empty;
        /// <summary>
        /// After CreateTreeView this collection holds exactly one element, the ActiveAreaSchema
        /// root, and every other node hangs below it.
        /// </summary>
        public ObservableCollection<BasePM> Items
        {
            get => _items;
            set
            {
                SetProperty(ref _items, value);
                OnPropertyChanged(nameof(Items));
            }
        }

        private ObservableCollection<BasePM> _items = new ObservableCollection<BasePM>();
        /// <summary>
        /// Every context-button flag is computed from SelectedElement, so the setter raises each of
        /// them. SortTreeView clears it and then sets it again around a sort, which fires these
        /// notifications twice.
        /// </summary>
        public BasePM SelectedElement
        {
            get => _selectedElement;
            set
            {
                SetProperty(ref _selectedElement, value);
                OnPropertyChanged(nameof(SelectedElement));
                OnPropertyChanged(nameof(IsShowContextButtonVisible));
                OnPropertyChanged(nameof(IsSettingsContextButtonVisible));
                OnPropertyChanged(nameof(IsRefreshContextButtonVisible));
                OnPropertyChanged(nameof(IsRemoveContextButtonVisible));
                OnPropertyChanged(nameof(IsProjectContextButtonVisible));
                OnPropertyChanged(nameof(IsAreaPlanContextButtonVisible));
                OnPropertyChanged(nameof(IsAreaContextButtonVisible));
                OnPropertyChanged(nameof(IsSheetContextButtonVisible));
                OnPropertyChanged(nameof(IsValidationEnabled));
            }
        }
        private BasePM _selectedElement;
        /// <summary>
        /// The constructor attaches OnSelectedElementsChanged to the collection created by this
        /// field initializer, so the add and remove notifications for IsMultiSlection come from
        /// that instance.
        /// </summary>
        public ObservableCollection<BasePM> SelectedElements
        {
            get => _SelectedElements;
            set
            {
                SetProperty(ref _SelectedElements, value);
                OnPropertyChanged(nameof(SelectedElements));
                OnPropertyChanged(nameof(IsShowContextButtonVisible));
                OnPropertyChanged(nameof(SelectedAreas));
            }
        }

        private ObservableCollection<BasePM> _SelectedElements = new ObservableCollection<BasePM>();

        /// <summary>
        /// A new collection is built on every get, filtered to BaseAreaPM nodes. A change
        /// notification is raised only when SelectedElements is replaced, not when items are added
        /// to it or removed from it.
        /// </summary>
        public ObservableCollection<BasePM> SelectedAreas => new ObservableCollection<BasePM>(SelectedElements.Where(SelectedElements => SelectedElements is BaseAreaPM));
        public ObservableCollection<ValidateOption> ValidateOptions
        {
            get => validateOptions;
            set
            {
                SetProperty(ref validateOptions, value);
                OnPropertyChanged(nameof(ValidateOptions));
            }
        }
        /// <summary>
        /// By default the validation picker offers exactly two options, project and plan.
        /// </summary>
        private ObservableCollection<ValidateOption> validateOptions = new ObservableCollection<ValidateOption>()
        {
            ValidateOption.PROJECT,
            ValidateOption.PLAN,
        };

        public ValidateOption SelectedValidateOption
        {
            get => _selectedValidateOption;
            set
            {
                SetProperty(ref _selectedValidateOption, value);
                OnPropertyChanged(nameof(SelectedValidateOption));
                OnPropertyChanged(nameof(IsValidationEnabled));
            }
        }
        private ValidateOption _selectedValidateOption;

        /// <summary>
        /// True when at least one validation configuration entry is checked, and false when no
        /// settings have been loaded yet.
        /// </summary>
        public bool IsValidationEnabled => ApplicationSettings?.BehavioursSettings.ValidationConfiguration.Any(x => x.IsChecked) ?? false;

        /// <summary>
        /// Area plans and sheets enable the show button only for a single selection, while areas
        /// enable it at any count. For example, two selected plans give Count 2, so the first
        /// clause fails and the result is false. If SelectedElements were null, the lifted
        /// comparison null &lt;= 1 would give false.
        /// </summary>
        public bool IsShowContextButtonVisible =>
            (SelectedElement is BaseAreaPlanPM && SelectedElements?.Count <= 1) ||
            SelectedElement is BaseAreaPM ||
            (SelectedElement is SheetPM && SelectedElements?.Count <= 1);

        /// <summary>
        /// The project always gets the settings button; plans and areas get it only when at most
        /// one node is selected.
        /// </summary>
        public bool IsSettingsContextButtonVisible =>
            SelectedElement is ProjectPM ||
            (SelectedElement is BaseAreaPlanPM && SelectedElements?.Count <= 1) ||
            (SelectedElement is BaseAreaPM && SelectedElements?.Count <= 1);

        /// <summary>
        /// Refresh is offered only for a single plan, area or sheet; a multi-selection hides it for
        /// every type.
        /// </summary>
        public bool IsRefreshContextButtonVisible =>
            (SelectedElement is BaseAreaPlanPM && SelectedElements?.Count <= 1) ||
            (SelectedElement is BaseAreaPM && SelectedElements?.Count <= 1) ||
            (SelectedElement is SheetPM && SelectedElements?.Count <= 1);


        /// <summary>
        /// Remove stays visible for multi-selections because RemoveItem switches to a batch delete
        /// when more than one node is selected.
        /// </summary>
        public bool IsRemoveContextButtonVisible =>
            SelectedElement is BaseAreaPlanPM ||
            SelectedElement is BaseAreaPM ||
            SelectedElement is SheetPM;
        /// <summary>
        /// These per-type flags select which context-menu group the view shows for the current
        /// SelectedElement.
        /// </summary>
        public bool IsProjectContextButtonVisible =>
            SelectedElement is ProjectPM;

        public bool IsAreaPlanContextButtonVisible =>
            SelectedElement is BaseAreaPlanPM;
        public bool IsAreaContextButtonVisible =>
            SelectedElement is BaseAreaPM;
        public bool IsSheetContextButtonVisible =>
            SelectedElement is SheetPM;

        #region Commands

        public ICommand UpdateDataCommand { get; private set; }
        public ICommand ChangeTextDirectionCommand { get; private set; }
        public ICommand CreateSheetCommand { get; private set; }
        public ICommand ExportCommand { get; private set; }
        public ICommand ContextSettingsButtonCommand { get; private set; }
        public ICommand ContextShowButtonCommand { get; private set; }
        public ICommand ContextCreatePlanButtonCommand { get; private set; }
        public ICommand ContextCopyPlanButtonCommand { get; private set; }
        public ICommand ContextCopyPlanFromProjectButtonCommand { get; private set; }
        public ICommand ContextDeleteButtonCommand { get; private set; }
        public ICommand ApplyFilterCommand { get; private set; }
        public ICommand ClearFilterCommand { get; private set; }
        public ICommand CheckProjectCommand { get; private set; }
        public ICommand CheckPlanCommand { get; private set; }
        public ICommand CheckCommand { get; private set; }
        public ICommand DeleteCommand { get; private set; }

        #endregion
        /// <summary>
        /// Binds each command to a private handler. Generic RelayCommand&lt;object&gt; instances
        /// receive the view's CommandParameter, which most handlers expect to be the hosting Page
        /// and quietly ignore otherwise. Revit document and selection events are not subscribed
        /// here; that happens in SubscribeDocumentChanged once a page has loaded.
        /// </summary>
        public TreeViewPageViewModelNew(
            IProjectService projectService,
            IApplicationSettingsService applicationSettingsService,
            DL.RevitAccess.IRevitDataProvider revitDataProvider,
            IApplicationDialogsService applicationDialogsService,
            IViewsManager viewsManager)
        {
            _dataProvider = projectService;
            _applicationSettingsService = applicationSettingsService;
            _revitDataProvider = revitDataProvider;
            _applicationDialogsService = applicationDialogsService;
            _viewsManager = viewsManager;
            UpdateDataCommand = new RelayCommand<object>(PageReloaded);
            ChangeTextDirectionCommand = new RelayCommand<object>(ToggleFlowDirection);
            CreateSheetCommand = new RelayCommand<object>(OpenItemInNewTab);
            ExportCommand = new RelayCommand<object>(Export);
            ContextSettingsButtonCommand = new RelayCommand<object>(OpenSettings);
            ContextShowButtonCommand = new RelayCommand<object>(ShowItem);
            ContextDeleteButtonCommand = new RelayCommand<object>(RemoveItem);
            ApplyFilterCommand = new RelayCommand(ApplyFilter);
            ClearFilterCommand = new RelayCommand(ClearFilter);
            CheckProjectCommand = new RelayCommand(CheckProject);
            CheckPlanCommand = new RelayCommand(CheckPlan);
            CheckCommand = new RelayCommand<object>(Check);
            ContextCreatePlanButtonCommand = new RelayCommand<object>(CreateProjectAreaPlans);
            ContextCopyPlanButtonCommand = new RelayCommand<object>(CopyAreaPlanAsync);
            ContextCopyPlanFromProjectButtonCommand = new RelayCommand<object>(CopyAreaPlanFromProject);
            DeleteCommand = new RelayCommand(CheckDeleteBuilds);
            SelectedElements.CollectionChanged += OnSelectedElementsChanged;
            // Panel visibility changes reset the expanded-state map and collapse the tree; see
            // OnPanelVisible.
            DockablePaneService.Instance.OnPanelVisisbleChanged += OnPanelVisible;
        }


        /// <summary>
        /// Deletes whole buildings: each level of every selected building is deleted through the
        /// service, the building is removed from the project data, and the project is saved after
        /// each building. Nothing happens unless every selected node is a BuildingPM and the user
        /// confirms.
        /// </summary>
        private async void CheckDeleteBuilds()
        {
            try
            {
                List<string> selectedIds;


                // Deleting the view that is currently open in Revit is refused before any
                // confirmation is shown.
                var activeView = _revitDataProvider.ActiveUIDocument.ActiveView;

                // Only the direct children of the selected nodes are checked. For example, if a
                // building's child area plan has the Id equal to the active view's UniqueId, a
                // warning naming that view is shown and the method returns.
                if (SelectedElements.SelectMany(elem => elem.Children).OfType<BaseAreaPlanPM>().Any(ap => ap.Id == activeView.UniqueId.ToString()))
                {
                    string planName = string.Join(",", new[] { activeView.Name });
                    var warningMsg = ResourceEmbeddedSrv.Instance.GetResource("WRN_IMAGE_CHANGE_PLAN_VIEW") + $"\n{planName}";
                    PageManager.SetActivePage<NotificationPage>(warningMsg);
                    return;
                }

                // The ids are copied into a list before the confirmation is awaited, so the delete
                // loop works on that list rather than on the live selection.
                selectedIds = SelectedElements.Select(x => x.Id).ToList();
                string Validationproj = string.Join("\n", SelectedElements.Select(x => x.Name));
                // If any selected node is not a building, the method ends without a message.
                if (SelectedElements.All(x => x is Models.BuildingPM))
                {
                    var trueNumber = await Helpers.ConfirmActionHelper.ShowConfirmPage(ResourceEmbeddedSrv.Instance.GetResource("QUESTION_DELETE_BUILD") + "\n" + Validationproj + "\n");
                    if (trueNumber == true)
                    {
                        StatusManager.StartLong();
                        var transactionHelper = new DL.RevitAccess.Helpers.TransactionHelper();
                        await transactionHelper.UsingTransactionGroupAsync(ResourceEmbeddedSrv.Instance.GetResource("TRANSACTION_BUILD_DELETE"),
                        async () =>
                        {

                            foreach (var id in selectedIds)
                            {

                                // First throws when the id is no longer among the project's
                                // buildings.
                                var building = _dataProvider.ActiveProject.Data.Buildings.First(x => x.Id == id);

                                // Levels are deleted one at a time and in order, each awaited
                                // before the next.
                                foreach (var level in building.Children)
                                {
                                    await _dataProvider.Delete(level.Id);
                                }
                                _dataProvider.ActiveProject.Data.Buildings.Remove(building);
                                // Saving inside the loop persists each building's removal on its
                                // own, before the next building is handled.
                                await _dataProvider.SaveProjectData(_dataProvider.ActiveProject);
                            }

                        });
                    }

                }
            }
            catch (Exception ex)
            {
                // Clears the busy flag before the error page is shown; the finally block then
                // calls StopLong on every path, including the early returns.
                StatusManager.IsLoading = false;
                ShowException(ex);
            }
            finally
            {
                StatusManager.StopLong();
            }
        }

        /// <summary>
        /// Formats the exception once and uses that same text for the notification page and for the
        /// error log.
        /// </summary>
        private void ShowException(Exception ex)
        {
            string message = ExceptionMsg.GetMsg(ex);
            PageManager.SetActivePage<NotificationPage>(message);
            LogSrv.Instance.Error(message);
        }

        /// <summary>
        /// Add and remove on the selection collection change the multi-selection state and whether
        /// the show button applies.
        /// </summary>
        private void OnSelectedElementsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(IsShowContextButtonVisible));
            OnPropertyChanged(nameof(IsMultiSlection));
        }

        /// <summary>
        /// obj must be the hosting Page. Handlers are detached first so nothing reacts to Revit
        /// events while loading runs. The finally block reattaches them on every path, including
        /// the early return for a non-Page argument and the error path.
        /// </summary>
        public override async void PageLoaded(object obj)
        {
            try
            {
                UnsubscribeDocumentChanged();
                if (obj is not Page page)
                    return;
                StatusManager.StartLong();
                // Settings are read again from the service and mapped to the presentation model on
                // every load, which also refreshes the bound button flags.
                this.ApplicationSettings = Mappers.ApplicationSettingsMapper
                    .ToPresentation(_applicationSettingsService.ApplicationSettings);

                // The cached project is compared with the one the service reports as active. If
                // there is none, or the Ids differ (for example after switching to another Revit
                // document), the project is fully reloaded and saved inside a transaction group;
                // otherwise only the tree is rebuilt from the cache.
                ActiveAreaSchema = _dataProvider.ActiveProject;
                var activeProject = _dataProvider.GetActiveProject();
                if (activeProject == null || ActiveAreaSchema?.Id != activeProject?.Id)
                {
                    var transactionHelper = new DL.RevitAccess.Helpers.TransactionHelper();
                    await transactionHelper.UsingTransactionGroupAsync(ResourceEmbeddedSrv.Instance.GetResource("TRANSACTION_INFO_NAME_LBL"),
                        () => LoadProjectData(true));
                }
                else
                {
                    CreateTreeView();
                }
                // Only the root and its grouped children are expanded, then the tree is sorted,
                // and UpdateLayout makes the page measure the new tree at once.
                ExpandAll(Items);
                SortTreeView();
                page.UpdateLayout();
            }
            catch (Exception ex)
            {
                StatusManager.IsLoading = false;
                string message = ExceptionMsg.GetMsg(ex);
                PageMngr.SetActivePage<NotificationPage>(message);
                LogSrv.Instance.Error(message);
                // Errors are matched by comparing the message with localized resource texts. The
                // zero-project error only shows the notification, while empty or wrong project
                // settings also open the project settings window.
                if (ex.Message != ResourceEmbeddedSrv.Instance.GetResource("ZERO_PROJECT_EXCEPTION"))
                {
                    if (ex.Message == ResourceEmbeddedSrv.Instance.GetResource("EMPTY_PROJECT_SETTINGS_EXCEPTION") ||
                        ex.Message == ResourceEmbeddedSrv.Instance.GetResource("WRONG_PROJECT_SETTINGS_EXCEPTION"))
                    {
                        _applicationDialogsService.ShowWindow<ProjectSettigsWindow>();
                    }
                }
            }
            finally
            {
                SubscribeDocumentChanged();
                StatusManager.StopLong();
            }
        }

        /// <summary>
        /// Expands each top-level node and, for a ProjectPM, each of its non-null GroupedChildren;
        /// deeper levels keep their current state.
        /// </summary>
        private static void ExpandAll(ObservableCollection<Models.BasePM> elements)
        {
            foreach (var element in elements)
            {
                element.IsExpanded = true;
                if(element is Models.ProjectPM projectPM && projectPM.GroupedChildren != null)
                {
                    foreach (var child in projectPM.GroupedChildren)
                    {
                        if (child == null) continue;
                        child.IsExpanded = true;
                    }
                }
            }
        }

        private void OnDocumentChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            OnPropertyChanged(nameof(IsValidationEnabled));
        }

        /// <summary>
        /// Manual refresh: runs ProjectRefresh inside a transaction group named by a resource
        /// string; the command parameter is ignored.
        /// </summary>
        public async void PageReloaded(object obj)
        {
            var transactionHelper = new DL.RevitAccess.Helpers.TransactionHelper();
            await transactionHelper.UsingTransactionGroupAsync(ResourceEmbeddedSrv.Instance.GetResource("TRANSACTION_UPDATING_DATA"),
                ProjectRefresh);
        }


        /// <summary>
        /// Reloads the project with saving enabled, marks every node verified, and runs the project
        /// check when automatic checking is on. On an empty or wrong project settings error it
        /// switches to the welcome page and loads it; other errors show a generic message while the
        /// full text goes to the log.
        /// </summary>
        public async Task ProjectRefresh()
        {
            try
            {

                UnsubscribeDocumentChanged();
                StatusManager.StartLong();
                await LoadProjectData(true);

                // SelectAndExpandItem sets IsVerified to true on every node, so the optional
                // CheckProject below starts from a clean state and decides the flags again.
                SelectAndExpandItem(ActiveAreaSchema);


                if (ApplicationSettings.BehavioursSettings.IsAutomaticCheck)
                {
                    ActiveAreaSchema.CheckProject();
                }
                // The finally block still calls StopLong and resubscribes, including after the
                // early return to the welcome page.
                StatusManager.IsLoading = false;
            }
            catch (Exception ex)
            {
                StatusManager.IsLoading = false;
                string message = string.Empty;
                if (ex.Message == ResourceEmbeddedSrv.Instance.GetResource("EMPTY_PROJECT_SETTINGS_EXCEPTION") ||
                    ex.Message == ResourceEmbeddedSrv.Instance.GetResource("WRONG_PROJECT_SETTINGS_EXCEPTION"))
                {
                    message = ex.Message;
                    PageManager.SetActivePage<WelcomePage>();
                    (PageManager.ActivePage.DataContext as WelcomePageViewModel).PageLoaded(null);
                    return;
                }
                message = ResourceEmbeddedSrv.Instance.GetResource("EXCEPTION_LBL");
                string logMessage = ExceptionMsg.GetMsg(ex);
                PageMngr.SetActivePage<NotificationPage>(message);
                LogSrv.Instance.Error(logMessage);
            }
            finally
            {
                SubscribeDocumentChanged();
                StatusManager.StopLong();
            }
        }

        /// <summary>
        /// Replaces ActiveAreaSchema with the project returned by the service, then sorts it and
        /// rebuilds the visible tree around it.
        /// </summary>
        private async Task LoadProjectData(bool isSaveData = false)
        {
            ActiveAreaSchema = await _dataProvider.InitializeProject(isSaveData);
            SortTreeView();
            CreateTreeView();
        }
        /// <summary>
        /// Order matters here. States are saved before Items is cleared, and the root is grouped
        /// and given viewports before the filter runs. States are restored last, because for a
        /// ProjectPM the restore walks GroupedChildren, which GroupProjectChildren has just
        /// rebuilt.
        /// </summary>
        private void CreateTreeView()
        {
            SaveExpandedStates(Items);
            Items.Clear();
            Items.Add(ActiveAreaSchema);
            ActiveAreaSchema.GroupProjectChildren();
            CreateViewports();
            ApplyFilter();
            RestoreExpandedStates(Items);
        }

        /// <summary>
        /// Attached to the root's Children in SubscribeDocumentChanged, so any add or remove
        /// directly under the project, such as a new area plan, re-sorts the tree.
        /// </summary>
        private void OnTreeViewItemModified(object sender, NotifyCollectionChangedEventArgs e)
        {
            SortTreeView();
        }

        /// <summary>
        /// Keeps both expanded state and selection across a sort. It saves states and the selected
        /// Id, clears the selection, sorts, then finds the node with that Id again and selects it.
        /// If SortChildren replaces node instances, the lookup picks up the new object. It logs and
        /// returns without doing anything when there is no tree or root.
        /// </summary>
        public void SortTreeView()
        {
            if (Items == null || ActiveAreaSchema == null)
            {
                LogSrv.Instance.Error(ResourceEmbeddedSrv.Instance.GetResource("BASE_AREA_TREEVIEW_IS_EMTY"));
                return;
            }
            SaveExpandedStates(Items);
            var selectedElementId = SelectedElement?.Id;
            //ОБНОВЛЕНИЕ ЭЛЕМЕНТОВ ИЕРАРХИИ И СОХРАНЕНИЕ ТЕКУЩЕГО ОБЬЕКТА
            SelectedElement = null;
            ActiveAreaSchema.SortChildren();
            SelectedElement = InheritanceHelper.FindElementByUniqueId(ActiveAreaSchema, selectedElementId);
            RestoreExpandedStates(Items);
        }
        /// <summary>
        /// Rebuilds viewport nodes from scratch: every sheet in the first sheet collection under
        /// the root gets one ViewportPM per root-level area plan whose SheetId equals the sheet's
        /// Id. The viewport copies the plan's Name and Id. For example, plans A and B with SheetId
        /// S1 give sheet S1 two viewports, and any viewports it had before are discarded.
        /// </summary>
        private void CreateViewports()
        {
            var sheetCollection = ActiveAreaSchema.Children.FirstOrDefault(x => x is Models.SheetCollectionPM) as Models.SheetCollectionPM;
            foreach (var sheet in sheetCollection.Children)
            {
                var areaPlans = ActiveAreaSchema.Children
                    .Where(x => x is Models.BaseAreaPlanPM)
                    .Cast<Models.BaseAreaPlanPM>()
                    .Where(x => x.SheetId == sheet.Id);

                sheet.Children = new ObservableCollection<BasePM>();

                foreach (var areaPlan in areaPlans)
                {
                    var viewport = new Models.ViewportPM()
                    {
                        Name = areaPlan.Name,
                        Id = areaPlan.Id,
                    };
                    sheet.Children.Add(viewport);
                }
            }
        }
        /// <summary>
        /// Recursively sets IsVerified to true on the given node and on all nodes reachable through
        /// Children.
        /// </summary>
        private void SelectAndExpandItem(BasePM item)
        {
            if (item == null)
                return;

            item.IsVerified = true;
            if (item.Children != null)
            {
                foreach (var child in item.Children)
                {
                    SelectAndExpandItem(child);
                }
            }
        }

        /// <summary>
        /// Detaches the root collection handler and the Revit document and selection handlers
        /// attached when the page loaded.
        /// </summary>
        public override void PageUnloaded(object obj)
        {
            UnsubscribeDocumentChanged();
        }

        /// <summary>
        /// Switches the first TreeView found inside the page between left-to-right and
        /// right-to-left layout; does nothing if the argument is not a Page or no TreeView is
        /// found.
        /// </summary>
        private void ToggleFlowDirection(object obj)
        {
            if (!(obj is Page p))
                return;
            var treeView = ControlsHelper.FindChild<TreeView>(p);
            if (treeView == null)
                return;
            treeView.FlowDirection = treeView.FlowDirection == FlowDirection.LeftToRight ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        }

        /// <summary>
        /// Acts on the sheet collection according to the selected tab: tab 0 opens its settings,
        /// tab 1 opens export, but only when there is at least one sheet. Any other tab index does
        /// nothing.
        /// </summary>
        private void OpenItemInNewTab(object obj)
        {
            if (!(obj is Page p))
                return;
            var tabControl = ControlsHelper.FindChild<TabControl>(p);
            if (tabControl == null)
                return;

            var selectedItem = ActiveAreaSchema.Children.FirstOrDefault(x => x is SheetCollectionPM);
            if (selectedItem == null)
                return;

            if (tabControl.SelectedIndex == 0)
            {

                selectedItem.OpenSettings(p);
            }
            else if (tabControl.SelectedIndex == 1)
            {
                var sheets = ActiveAreaSchema.Children.FirstOrDefault(x => x is SheetCollectionPM) as SheetCollectionPM;
                if (sheets == null || sheets.Children.Count == 0) return;
                selectedItem.OpenExport(p);
            }
        }

        /// <summary>
        /// Handlers attach to the Children collection of the root as it is at call time. Because
        /// LoadProjectData replaces ActiveAreaSchema, UnsubscribeDocumentChanged has to run before
        /// every reload so that the old collection is detached.
        /// </summary>
        private void SubscribeDocumentChanged()
        {
            if (ActiveAreaSchema?.Children != null)
            {
                ActiveAreaSchema.Children.CollectionChanged += OnTreeViewItemModified;
            }
            _revitDataProvider.OnDocumentChanged += OnTreeviewDocumentChanged;
            _revitDataProvider.OnSelectionChanged += OnRevitDataProviderOnSelectionChanged;
        }

        private void UnsubscribeDocumentChanged()
        {
            if (ActiveAreaSchema?.Children != null)
            {
                ActiveAreaSchema.Children.CollectionChanged -= OnTreeViewItemModified;
            }

            _revitDataProvider.OnDocumentChanged -= OnTreeviewDocumentChanged;
            _revitDataProvider.OnSelectionChanged -= OnRevitDataProviderOnSelectionChanged;

        }
        private void OnRevitDataProvider_OnDocumentChanged(object sender, EventArgs e)
        {
            PageReloaded(null);
        }

        /// <summary>
        /// Opens export for the first sheet collection under the root; the null checks make it do
        /// nothing when there is no project or no collection.
        /// </summary>
        private void Export(object obj)
        {
            if (!(obj is Page p))
                return;

            var sheetsCollection = this.ActiveAreaSchema?.Children.OfType<SheetCollectionPM>().FirstOrDefault();
            sheetsCollection?.OpenExport(p);




        }

        #region Helpers
        /// <summary>
        /// Walks the tree depth-first and records IsExpanded for every node with a non-null Id. For
        /// a ProjectPM it walks GroupedChildren instead of Children, and it never descends into a
        /// SheetPM, whose viewport children are rebuilt every time. For example, an expanded
        /// project P with a collapsed group G gives {P: true, G: false}.
        /// </summary>
        private void SaveExpandedStates(IEnumerable<BasePM> children)
        {
            if (children == null || ExpandedStates == null)
            {
                LogSrv.Instance.Error(ResourceEmbeddedSrv.Instance.GetResource("SAVE_EXPAND_TREE_LIST_TREE_NULL"));
                return;
            }

            foreach (var item in children)
            {
                if (item == null)
                    continue;

                // A node without an Id cannot be a key, so it is logged and skipped together with
                // its whole subtree.
                if (item.Id == null)
                {
                    LogSrv.Instance.Error(ResourceEmbeddedSrv.Instance.GetResource("SAVE_EXPAND_TREE_LIST_TREE_ID_NULL"));
                    continue;
                }

                ExpandedStates[item.Id] = item.IsExpanded;

                if (item is not Models.SheetPM && item.Children != null && item.Children.Any())
                {
                    // A project's own state is already stored when its GroupedChildren are null;
                    // the continue only skips its descendants.
                    if (item is Models.ProjectPM) {

                    var groupedChildren = ((Models.ProjectPM)item).GroupedChildren;
                        if(groupedChildren == null)
                        {
                            LogSrv.Instance.Error(ResourceEmbeddedSrv.Instance.GetResource("SAVE_EXPAND_TREE_LIST_TREE_GRUPSID_NULL"));
                            continue;
                        }
                        SaveExpandedStates(groupedChildren);
                    }
                    else
                    {
                        SaveExpandedStates(item.Children);
                    }
                }
            }
        }
        /// <summary>
        /// Mirrors SaveExpandedStates over the same traversal, so the keys line up. Nodes with no
        /// stored entry keep their current IsExpanded value, which matters right after
        /// OnPanelVisible has emptied the map.
        /// </summary>
        private void RestoreExpandedStates(IEnumerable<BasePM> children)
        {
            if (children == null || ExpandedStates == null)
            {
                LogSrv.Instance.Error(ResourceEmbeddedSrv.Instance.GetResource("RESTOR_EXPAND_TREE_LIST_TREE_NULL"));

                return;
            }
            foreach (var item in children)
            {
                if (item == null)
                    continue;

                if (item.Id == null)
                {
                    LogSrv.Instance.Error(ResourceEmbeddedSrv.Instance.GetResource("RESTOR_EXPAND_TREE_LIST_TREE_ID_NULL"));
                    continue;
                }

                if (ExpandedStates.TryGetValue(item.Id, out bool wasExpanded))
                {
                    item.IsExpanded = wasExpanded;
                }

                if (item.Children != null && item.Children.Any() && item is not Models.SheetPM && item.Children != null && item.Children.Any())
                {
                    if (item is Models.ProjectPM)
                    {

                        var groupedChildren = ((Models.ProjectPM)item).GroupedChildren;
                        if (groupedChildren == null)
                        {
                            LogSrv.Instance.Error(ResourceEmbeddedSrv.Instance.GetResource("RESTOR_EXPAND_TREE_LIST_TREE_GRUPSID_NULL"));
                            continue;
                        }
                        RestoreExpandedStates(groupedChildren);
                    }
                    else
                    {
                        RestoreExpandedStates(item.Children);
                    }
                }
            }
        }

        /// <summary>
        /// The settings command is reachable only when IsSettingsContextButtonVisible holds, so it
        /// delegates to whatever SelectedElement is.
        /// </summary>
        private void OpenSettings(object obj)
        {
            SelectedElement.OpenSettings(obj);
        }

        /// <summary>
        /// A single selection shows that node. A multi-selection made up only of areas is shown
        /// together on one view. A mixed multi-selection falls back to showing just
        /// SelectedElement.
        /// </summary>
        private async void ShowItem(object obj)
        {
            if (SelectedElements.Count < 2)
            {
                SelectedElement.ShowItem(obj);
            }
            else
            {
                if (SelectedElements.All(x => x is Models.BaseAreaPM))
                {
                    await ShowSelectedAreasAsync();
                }
                else
                {
                    SelectedElement.ShowItem(obj);
                }
            }
        }

        /// <summary>
        /// Uses the parent of the first selected area as the target and sends only the selected
        /// areas that share that parent's Id. For example, a1 and a2 under plan P1 plus a3 under
        /// P2, with a1 first, shows a1 and a2 on P1; a3 is dropped.
        /// </summary>
        private async Task ShowSelectedAreasAsync()
        {
            try
            {
                var parent = SelectedElements[0].Parent;
                var selected_elementsIds = SelectedElements.Where(x => x.Parent.Id == parent.Id).Select(x => x.Id).ToList();
                await _viewsManager.ShowElementsOnView(
                    parent.Id,
                    selected_elementsIds
                    );
            }
            catch (Exception ex)
            {
                string message = ExceptionMsg.GetMsg(ex);
                PageMngr.SetActivePage<NotificationPage>(message);
                LogSrv.Instance.Error(message);
            }
        }

        /// <summary>
        /// With zero or one node selected, the node's own RemoveItem handles confirmation and
        /// deletion; larger selections go through one confirmation and one transaction group.
        /// </summary>
        private async void RemoveItem(object obj)
        {
            if (SelectedElements.Count <= 1)
            {
                SelectedElement.RemoveItem(obj);
                return;
            }
            await RemoveSelectedItemsAsync();
        }

        private async Task RemoveSelectedItemsAsync()
        {
            try
            {
                // The confirmation text puts the selected count between two resource strings; only
                // an explicit true continues, so a cancel or null result returns.
                var trueNumber = await Helpers.ConfirmActionHelper.ShowConfirmPage($"{ResourceEmbeddedSrv.Instance.GetResource("CONFIRM_DELETE_ON_TREE_A")}{SelectedElements.Count}\n{ResourceEmbeddedSrv.Instance.GetResource("CONFIRM_DELETE_ON_TREE_B")}\n");
                if (trueNumber != true)
                    return;

                var transactionHelper = new DL.RevitAccess.Helpers.TransactionHelper();
                await transactionHelper.UsingTransactionGroupAsync(ResourceEmbeddedSrv.Instance.GetResource("TRANSACTION_DELETE_ON_TREE"),
                    DeleteSelectedElementsAsync);
            }
            catch (Exception ex)
            {
                string message = ExceptionMsg.GetMsg(ex);
                PageMngr.SetActivePage<NotificationPage>(message);
                LogSrv.Instance.Error(message);
            }
        }

        /// <summary>
        /// Deletes the selected ids one by one in collection order, awaiting each; the tree nodes
        /// themselves are not edited in this method.
        /// </summary>
        private async Task DeleteSelectedElementsAsync()
        {
            foreach (var element in SelectedElements)
            {
                await _dataProvider.Delete(element.Id);
            }
        }

        /// <summary>
        /// Calls IsMatchFilter on the top-level items only and discards its result; any recursion
        /// into children happens inside IsMatchFilter.
        /// </summary>
        private void ApplyFilter()
        {
            foreach (var item in Items)
            {
                item.IsMatchFilter(this.SearchQuery);
            }
        }

        /// <summary>
        /// Does not clear SearchQuery itself; it re-applies the filter only once the query is
        /// blank. For example, with the query "A" still in the box it does nothing.
        /// </summary>
        private void ClearFilter()
        {
            if (String.IsNullOrWhiteSpace(SearchQuery))
            {
                ApplyFilter();
            }
        }
        /// <summary>
        /// Recursive filter: it stops at a parent that does not match and descends only into
        /// matching children that have a Children collection.
        /// </summary>
        private void ApplyFilterTextBox(Models.BasePM parent, string query)
        {
            if (!parent.IsMatchFilter(query))
                return;
            foreach (var child in parent.Children)
            {
                if (!child.IsMatchFilter(query))
                    continue;

                if (child.Children != null)
                    this.ApplyFilterTextBox(child, query);
            }
        }

        /// <summary>
        /// Persists the current settings, runs the project-wide check, and reports the root's
        /// warning count on the status bar. Exactly one warning uses the singular resource text,
        /// more use the plural one, and none gives the success message. Exceptions are only logged
        /// and are never shown to the user.
        /// </summary>
        private void CheckProject()
        {
            if (Items == null)
                return;

            try
            {
                StatusManager.IsLoading = true;
                _applicationSettingsService.Save(Mappers.ApplicationSettingsMapper.ToData(ApplicationSettings));
                _dataProvider.ActiveProject.CheckProject();

                if (ActiveAreaSchema.Warnings?.Count > 0)
                {
                    if (ActiveAreaSchema.Warnings?.Count == 1)
                    {

                        StatusManager.Error($"{ActiveAreaSchema.Warnings?.Count ?? 0}{ResourceEmbeddedSrv.Instance.GetResource("WARNINGS")}");
                    }
                    else
                    {
                        StatusManager.Error($"{ActiveAreaSchema.Warnings?.Count ?? 0}{ResourceEmbeddedSrv.Instance.GetResource("WARNINGS_A")}");
                    }
                }
                else
                {
                    StatusManager.Info(ResourceEmbeddedSrv.Instance.GetResource("CONFIRM_VALIDATE_PROJECT"));
                }
            }
            catch (Exception ex)
            {
                LogSrv.Instance.Error(ex.Message);
            }
            finally
            {
                StatusManager.IsLoading = false;
            }
        }

        /// <summary>
        /// Validates the selected area plan's children and counts problems as the unverified
        /// children plus one if the plan itself is unverified. For example, an unverified plan with
        /// 2 of 5 children unverified reports 3. Only an area plan selection is handled.
        /// </summary>
        private void CheckPlan()
        {
            if (!(SelectedElement is Models.BaseAreaPlanPM selectedBasePlan))
                return;

            try
            {
                StatusManager.IsLoading = true;
                _applicationSettingsService.Save(Mappers.ApplicationSettingsMapper.ToData(ApplicationSettings));
                selectedBasePlan.ValidateChildren();
                if (!selectedBasePlan.IsVerified || selectedBasePlan.Children.Any(x => !x.IsVerified))
                {
                    var warningNumber = selectedBasePlan.Children?.Count(x => !x.IsVerified) ?? 0;
                    var planWarning = !selectedBasePlan.IsVerified ? 1 : 0;
                    StatusManager.Warning($"{warningNumber + planWarning}{ResourceEmbeddedSrv.Instance.GetResource("WARNINGS_A")}");
                }
                else
                {
                    StatusManager.Info(ResourceEmbeddedSrv.Instance.GetResource("CONFIRM_VALIDATE_PROJECT"));
                }
            }
            catch (Exception ex)
            {
                LogSrv.Instance.Error(ex.Message);
            }
            finally
            {
                StatusManager.IsLoading = false;
            }
        }

        /// <summary>
        /// Refuses with a notification page when no validation option is checked; otherwise it runs
        /// the project-wide check.
        /// </summary>
        private void Check(object obj)
        {
            if (!ApplicationSettings.BehavioursSettings.ValidationConfiguration.Any(config => config.IsChecked))
            {
                string message = ResourceEmbeddedSrv.Instance.GetResource("VALIDATE_OPTIONS_UNAVAILABLE_EXCEPTION");
                PageMngr.SetActivePage<NotificationPage>(message);
                return;
            }
            CheckProject();
        }

        /// <summary>
        /// Needs a ProjectPM selection and a Page argument, then hands the page to the project's
        /// copy-from-another-project flow.
        /// </summary>
        private void CopyAreaPlanFromProject(object obj)
        {
            if (!(SelectedElement is ProjectPM projectPM))
                return;

            if (!(obj is Page p))
                return;
            projectPM.CopyAreaPlansFromAnotherProject(p);
        }

        /// <summary>
        /// Needs an area plan selection and a Page argument; the copy itself is done by the plan's
        /// Copy method.
        /// </summary>
        private void CopyAreaPlanAsync(object obj)
        {
            if (!(SelectedElement is BaseAreaPlanPM basePlan))
                return;

            if (!(obj is Page p))
                return;
            basePlan.Copy(p);
        }

        #endregion

        /// <summary>
        /// Needs a ProjectPM selection and a Page argument, then opens the project's OpenSettings2
        /// flow on that page.
        /// </summary>
        private void CreateProjectAreaPlans(object obj)
        {
            ProjectPM projectPM = SelectedElement as ProjectPM;
            if (projectPM == null)
                return;

            if (!(obj is Page p))
                return;

            projectPM.OpenSettings2(p);
        }

        /// <summary>
        /// Ignores document changes while the main dockable panel is hidden. During the incremental
        /// update the Revit selection handler is detached, so selection events raised in the
        /// meantime are not mirrored into the tree, and it is reattached before the tree selection
        /// is set again.
        /// </summary>
        public async void OnTreeviewDocumentChanged(object sender, Autodesk.Revit.DB.Events.DocumentChangedEventArgs e)
        {
            if (!DockablePaneService.Instance.Get<MainPanel>().IsShown())
                return;
            _revitDataProvider.OnSelectionChanged -= OnRevitDataProviderOnSelectionChanged;
            await OnRevitDataProvider_OnDocumentChanged(e);
            _revitDataProvider.OnSelectionChanged += OnRevitDataProviderOnSelectionChanged;

            SelectElementsOnTree(_applicationData.SelectedElementsUniqueIds);
        }

        /// <summary>
        /// Applies one Revit change set: added ids first, then modified, then deleted, all
        /// converted with ToString. The tree is then sorted, the project's children regrouped and
        /// expanded states restored. Any exception shows a notification page and is logged, so the
        /// async void caller never sees it.
        /// </summary>
        private async Task OnRevitDataProvider_OnDocumentChanged(Autodesk.Revit.DB.Events.DocumentChangedEventArgs e)
        {
            try
            {
                SaveExpandedStates(Items);

                var addedIds = e.GetAddedElementIds().Select(x => x.ToString()).ToList();
                var modifiedIds = e.GetModifiedElementIds().Select(x => x.ToString()).ToList();
                var deletedIds = e.GetDeletedElementIds().Select(x => x.ToString()).ToList();

                await AddByIdsAsync(addedIds);
                await UpdateByIdsAsync(modifiedIds);
                await RemoveByIdsAsync(deletedIds);
                SortTreeView();
                ActiveAreaSchema.GroupProjectChildren();
                RestoreExpandedStates(Items);
            }
            catch (Exception ex)
            {
                var message = $"{ResourceEmbeddedSrv.Instance.GetResource("EXCEPTION_INFO_A_LBL")}\n{ex.Message}";
                var errorMessage = ExceptionMsg.GetMsg(ex);
                PageMngr.SetActivePage<NotificationPage>(errorMessage);
                LogSrv.Instance.Error(errorMessage);
            }
        }

        /// <summary>
        /// For each added id, three cases are tried in turn. An area plan owned by the active
        /// project is added under the root. An area is added under every plan on its level, but
        /// only with automatic update on. Then, for every id, a sheet is attempted under the first
        /// sheet collection.
        /// </summary>
        private async Task AddByIdsAsync(List<string> elementIds)
        {
            if (elementIds == null || ActiveAreaSchema == null || _dataProvider == null)
            {
                LogSrv.Instance.Error("Элементы, схема или провайдер данных отсутствуют.");
                return;
            }

            // An empty list is a normal case and returns quietly, unlike a null list, which is
            // logged.
            if (elementIds.Count == 0) return;

            foreach (var elementId in elementIds)
            {
                var parentId = string.Empty;
                if (_dataProvider.IsAreaPlanExist(elementId, out parentId))
                {
                    if (ActiveAreaSchema.Children == null)
                    {
                        LogSrv.Instance.Error($"{ResourceEmbeddedSrv.Instance.GetResource("MODIFYING_ELEMENT_WITH_NO_CHILDREN_ERROR")}{elementId}");
                        continue;
                    }
                    // When the plan belongs to another parent, execution falls through to the area
                    // and sheet checks for the same id.
                    if (ActiveAreaSchema.Id == parentId)
                    {
                        // The active project is passed as both the project and the parent of the
                        // new plan node.
                        var selectedPlan = await _dataProvider.UpdateAreaPlanById(elementId, ActiveAreaSchema, ActiveAreaSchema, false);
                        if (selectedPlan != null)
                        {
                            // Skips a plan that is already a root child, so the same id reported
                            // twice does not give duplicate nodes.
                            if (ActiveAreaSchema.Children.Any(x => x.Id == selectedPlan.Id))
                                continue;

                            // Adding to the root's Children fires OnTreeViewItemModified and so
                            // re-sorts the tree before the new plan is selected.
                            ActiveAreaSchema.Children.Add(selectedPlan);

                            SelectedElement = selectedPlan;
                            // Missing behaviour settings skip validation for this plan only; the
                            // continue moves on to the next id.
                            if (ApplicationSettings?.BehavioursSettings == null)
                            {
                                LogSrv.Instance.Error(ResourceEmbeddedSrv.Instance.GetResource("INCORRECT_SETTINGS_FILE"));
                                continue;
                            }
                            if (ApplicationSettings.BehavioursSettings.IsAutomaticCheck)
                            {
                                selectedPlan.Validation();
                            }
                        }
                        continue;
                    }
                }

                if (_dataProvider.IsAreaExist(elementId, out parentId) && parentId != "00000000000000000000000000000000-00000000")
                {
                    if (ApplicationSettings?.BehavioursSettings == null)
                    {
                        LogSrv.Instance.Error(ResourceEmbeddedSrv.Instance.GetResource("INCORRECT_SETTINGS_FILE"));
                        // Unlike the plan branch, this return and the one below end the whole
                        // loop, so none of the remaining added ids are processed, including their
                        // sheet checks.
                        return;
                    }
                    if (!ApplicationSettings.BehavioursSettings.IsAutomaticUpdate)
                    {
                        return;
                    }
                    var plans = InheritanceHelper.GetAllChildren<BaseAreaPlanPM>(ActiveAreaSchema);
                    if (plans == null)
                    {
                        LogSrv.Instance.Error($"{ResourceEmbeddedSrv.Instance.GetResource("NO_PLANS_IN_PROJECT_FOR_ELEMENT")}{elementId}");
                        continue;
                    }

                    // The parentId reported for an area is matched against each plan's LevelId, so
                    // an area is added to every plan that shares its level. ToList takes a
                    // snapshot before any plan's Children is replaced.
                    foreach (var plan in plans.Where(x => x.LevelId == parentId).ToList())
                    {
                        // When the area cannot be built for this plan, the whole plan is refreshed
                        // instead.
                        var selectedArea = _dataProvider.UpdateAreaById(elementId, plan);
                        if (selectedArea == null)
                        {
                            plan.RefreshItem();
                            continue;
                        }

                        if (plan.Children == null)
                        {
                            LogSrv.Instance.Error($"{ResourceEmbeddedSrv.Instance.GetResource("PLAN_NO_CHILDREN_FOR_MODIFIED_ELEMENT_ERROR")}{elementId}");
                            continue;
                        }

                        if (plan.Children.Any(x => x.Id == selectedArea.Id))
                            continue;

                        plan.Children.Add(selectedArea);
                        // Re-sorts by Name into a new collection; null names sort first. The
                        // plan's Children instance is replaced rather than reordered in place.
                        plan.Children = new ObservableCollection<BasePM>(plan.Children.OrderBy(x => x?.Name));

                        SelectedElement = selectedArea;
                        if (ApplicationSettings.BehavioursSettings.IsAutomaticCheck)
                        {
                            selectedArea.Validation();
                        }
                    }
                }

                // The sheet attempt runs for every id that did not continue earlier; only a
                // non-null result from UpdateSheetById is appended.
                var sheets = InheritanceHelper.GetAllChildren<SheetCollectionPM>(ActiveAreaSchema);
                if (sheets == null)
                {
                    LogSrv.Instance.Error($"{ResourceEmbeddedSrv.Instance.GetResource("NO_SHEETS_IN_PROJECT_FOR_ELEMENT")}{elementId}");
                    continue;
                }

                var sheetCollection = sheets.FirstOrDefault();
                if (sheetCollection == null)
                {
                    LogSrv.Instance.Error($"В проекте нет коллекции листов для элемента с ID: {elementId}");
                    continue;
                }

                var sheet = _dataProvider.UpdateSheetById(elementId, ActiveAreaSchema, sheetCollection);
                if (sheet != null)
                {
                    if (sheetCollection.Children == null)
                    {
                        LogSrv.Instance.Error($"{ResourceEmbeddedSrv.Instance.GetResource("LIST_COLLECTION_HAS_NO_CHILDREN_FOR_ELEMENT")}{elementId}");
                        continue;
                    }

                    sheetCollection.Children.Add(sheet);
                    // Sheets are kept in Name order by rebuilding the collection after each add.
                    sheetCollection.Children = new ObservableCollection<BasePM>(sheetCollection.Children.OrderBy(x => x?.Name));

                    // New sheets are always validated, while plans and areas are validated only
                    // when IsAutomaticCheck is on.
                    sheet.Validation();
                }
            }
        }


        /// <summary>
        /// For each deleted id, removes every node whose ElementId matches from its parent's
        /// Children. If one of the matches is the project itself, the tree is cleared and fully
        /// reloaded, and the method returns at once because the reload replaces the whole tree.
        /// </summary>
        private async Task RemoveByIdsAsync(List<string> elementIds)
        {
            if (elementIds == null || ActiveAreaSchema == null)
            {
                LogSrv.Instance.Error($"{ResourceEmbeddedSrv.Instance.GetResource("ELEMENTS_HIERARCHY_PROVIDER_EXCEPTION")}");
                return;
            }

            if (elementIds.Count == 0) return;

            foreach (var elementId in elementIds)
            {
                // A list is returned because more than one node can carry the same ElementId; each
                // match is removed.
                var cashedDataList = InheritanceHelper.FindElementsByElementId(ActiveAreaSchema, elementId);
                if (cashedDataList == null)
                {
                    LogSrv.Instance.Error($"{ResourceEmbeddedSrv.Instance.GetResource("CASHED_DATA_NULL_EXCEPTION")}{elementId}");
                    continue;
                }

                foreach (var cashedData in cashedDataList)
                {
                    if (cashedData == null)
                        continue;

                    if (cashedData is ProjectPM)
                    {
                        if (Items == null)
                        {
                            LogSrv.Instance.Error($"{ResourceEmbeddedSrv.Instance.GetResource("PROJECT_TREEVIEW_NULL_EXCEPTION")}");
                            return;
                        }

                        // Clearing Items first leaves the tree empty while ProjectRefresh rebuilds
                        // it.
                        Items.Clear();

                        await ProjectRefresh();
                        return;
                    }

                    var parentElement = cashedData.Parent;
                    if (parentElement == null)
                    {
                        LogSrv.Instance.Error(ResourceEmbeddedSrv.Instance.GetResource("MISSING_PARENT_ELEMENT_EXCEPTION") + cashedData.Id);
                        continue;
                    }

                    // The node is removed from its parent's Children; a parent whose Children is
                    // null is left unchanged.
                    parentElement.Children?.Remove(cashedData);
                }
            }
        }


        /// <summary>
        /// Handles modified ids. An id that matches no node is tried as a new or newly named sheet,
        /// and viewports are rebuilt if it is one. For matching nodes, a project change triggers a
        /// full refresh, a plan is refreshed in place, an area is rebuilt inside its plan, and a
        /// sheet is refreshed with its viewports rebuilt.
        /// </summary>
        private async Task UpdateByIdsAsync(List<string> elementIds)
        {
            if (elementIds == null || ActiveAreaSchema == null)
            {
                LogSrv.Instance.Error($"{ResourceEmbeddedSrv.Instance.GetResource("ELEMENTS_HIERARCHY_PROVIDER_EXCEPTION")}");
                return;
            }

            if (elementIds.Count == 0) return;

            foreach (var elementId in elementIds)
            {
                var cashedDataList = InheritanceHelper.FindElementsByElementId(ActiveAreaSchema, elementId);
                if (cashedDataList == null)
                {
                    LogSrv.Instance.Error($"{ResourceEmbeddedSrv.Instance.GetResource("CASHED_DATA_NULL_EXCEPTION")}{elementId}");
                    continue;
                }

                // An empty list of matches is not treated as an error, and the loop below then
                // simply does nothing for this id.
                if (cashedDataList.Count == 0)
                {
                    var sheetCollection = InheritanceHelper.GetAllChildren<SheetCollectionPM>(ActiveAreaSchema)?.FirstOrDefault();
                    if (sheetCollection == null)
                    {
                        LogSrv.Instance.Error($"{ResourceEmbeddedSrv.Instance.GetResource("NO_LISTS_FOUND_IN_HIERARCHY")}{elementId}");
                        continue;
                    }

                    var sheetPM = this._dataProvider.UpdateSheetById(elementId, this.ActiveAreaSchema, sheetCollection);
                    if (sheetPM != null)
                    {
                        if (sheetCollection.Children == null)
                        {
                            LogSrv.Instance.Error($"{ResourceEmbeddedSrv.Instance.GetResource("SELECTED_SHEET_COLLECTION_HAS_NO_SHEETS")}{elementId}");
                            continue;
                        }

                        sheetCollection.Children.Add(sheetPM);
                        sheetCollection.Children = new ObservableCollection<BasePM>(sheetCollection.Children.OrderBy(x => x?.Name));

                        CreateViewports();
                    }
                }

                foreach (var cashedData in cashedDataList)
                {
                    if (cashedData == null)
                        continue;

                    // Project, plan and area changes are applied only with automatic update on;
                    // sheets are not gated by that setting.
                    if (cashedData is ProjectPM ||
                        cashedData is BaseAreaPlanPM ||
                        cashedData is BaseAreaPM)
                    {
                        if (ApplicationSettings?.BehavioursSettings == null)
                        {
                            LogSrv.Instance.Error($"{ResourceEmbeddedSrv.Instance.GetResource("INCORRECT_SETTINGS_FILE")}");
                            continue;
                        }

                        if (!ApplicationSettings.BehavioursSettings.IsAutomaticUpdate)
                        {
                            continue;
                        }
                    }

                    if (cashedData is ProjectPM)
                    {
                        await ProjectRefresh();
                    }
                    else if (cashedData is BaseAreaPlanPM areaPlan)
                    {
                        await areaPlan.RefreshItemAsync();
                    }
                    else if (cashedData is BaseAreaPM)
                    {
                        UpdateAreaInParentPlan(cashedData);
                    }
                    else if (cashedData is SheetPM sheet)
                    {
                        sheet.RefreshItem();
                        CreateViewports();
                    }
                }
            }
        }


        /// <summary>
        /// Rebuilds a plan node in place: if its parent is a ProjectPM and lists it, the plan is
        /// rebuilt by ElementId, given the old Children and put back at the same index. If the
        /// parent does not list it, the grandparent is tried the same way. Any parent that is not a
        /// ProjectPM returns at once.
        /// </summary>
        private async Task UpdateParentAreaPlanFromArea(Models.BasePM modifiedElement)
        {
            Models.BasePM parentPlan = modifiedElement.Parent;
            if (!(parentPlan is Models.ProjectPM))
                return;

            int index = parentPlan.Children.IndexOf(modifiedElement);
            if (index != -1)
            {
                var selectedPlan = await _dataProvider.UpdateAreaPlanById(modifiedElement.ElementId, ActiveAreaSchema, parentPlan, false);
                selectedPlan.Children = modifiedElement.Children;
                parentPlan.Children[index] = selectedPlan;
                if (ApplicationSettings.BehavioursSettings.IsAutomaticCheck)
                {
                    selectedPlan.Validation();
                }
                return;
            }
            parentPlan = modifiedElement.Parent.Parent;
            index = parentPlan.Children.IndexOf(modifiedElement);
            if (index != -1)
            {
                var selectedPlan = await _dataProvider.UpdateAreaPlanById(modifiedElement.ElementId, ActiveAreaSchema, parentPlan, false);
                selectedPlan.Children = modifiedElement.Children;
                parentPlan.Children[index] = selectedPlan;
                if (ApplicationSettings.BehavioursSettings.IsAutomaticCheck)
                {
                    selectedPlan.Validation();
                }
            }
        }

        /// <summary>
        /// Rebuilds an area node by ElementId and puts it back at the same index in its parent
        /// plan, so the order is kept without re-sorting. When the area can no longer be built, its
        /// node is removed instead. It returns if the plan does not contain the node.
        /// </summary>
        private void UpdateAreaInParentPlan(Models.BasePM modifiedArea)
        {
            var parentPlan = modifiedArea.Parent as BaseAreaPlanPM;
            int index = parentPlan.Children.IndexOf(modifiedArea);
            if (index == -1)
                return;

            var updatedArea = _dataProvider.UpdateAreaById(modifiedArea.ElementId, parentPlan);
            if (updatedArea == null)
            {
                // Remove takes out the first equal element, which is the node found at index.
                parentPlan.Children?.Remove(parentPlan.Children[index]);
                return;
            }

            parentPlan.Children[index] = updatedArea;
            if (ApplicationSettings.BehavioursSettings.IsAutomaticCheck)
            {
                updatedArea.Validation();
            }
        }

        /// <summary>
        /// Same replace-or-remove pattern for a sheet inside its parent; viewports are rebuilt
        /// afterwards because they hang under sheets.
        /// </summary>
        private void UpdateSheetInParent(Models.BasePM modifiedSheet)
        {
            var parent = modifiedSheet.Parent;
            int index = parent.Children.IndexOf(modifiedSheet);
            if (index == -1)
                return;

            var updatedSheet = _dataProvider.UpdateSheetById(modifiedSheet.ElementId, ActiveAreaSchema, parent);
            if (updatedSheet == null)
            {
                parent.Children.RemoveAt(index);
            }
            else
            {
                parent.Children[index] = updatedSheet;
            }
            CreateViewports();
        }

        /// <summary>
        /// The sender is expected to be a List&lt;string&gt; of Revit unique ids. The tree is
        /// always deselected first, then every node matching one of the ids is marked as selected;
        /// an empty list just clears the tree selection.
        /// </summary>
        private void OnRevitDataProviderOnSelectionChanged(object sender, EventArgs e)
        {
            var selectedIds = sender as List<string>;
            if (selectedIds.Count == 0)
            {
                DeselectTree(Items);
                return;
            }
            DeselectTree(Items);
            SelectElementsOnTree(selectedIds);
            OnPropertyChanged(nameof(IsMultiSlection));
        }

        /// <summary>
        /// Marks every node that matches each unique id as selected without clearing the others;
        /// callers deselect the tree first.
        /// </summary>
        private void SelectElementsOnTree(List<string> selectedIds)
        {
            if (selectedIds == null || ActiveAreaSchema == null)
            {
                LogSrv.Instance.Error($"{ResourceEmbeddedSrv.Instance.GetResource("ELEMENTS_HIERARCHY_PROVIDER_EXCEPTION")}");
                return;
            }

            foreach (var id in selectedIds)
            {
                var elements = InheritanceHelper.FindElementsByUniqueId(ActiveAreaSchema, id);
                if (elements == null)
                {
                    LogSrv.Instance.Error($"{ResourceEmbeddedSrv.Instance.GetResource("NO_ELEMENTS_FOUND_BY_UNIQUE_ID")}{id}");
                    continue;
                }

                foreach (var element in elements)
                {
                    if (element == null)
                        continue;

                    element.IsSelected = true;
                }
            }
        }
        /// <summary>
        /// Recursively clears IsSelected through Children; GroupedChildren are not visited.
        /// </summary>
        private void DeselectTree(ObservableCollection<Models.BasePM> elements)
        {
            if (elements == null)
                return;

            foreach (var element in elements)
            {
                if (element == null)
                    continue;

                element.IsSelected = false;

                if (element.Children != null)
                {
                    DeselectTree(element.Children);
                }
            }
        }


        /// <summary>
        /// Collects selected nodes depth-first through Children, each parent before its
        /// descendants. For example, a selected project with a selected plan under it returns
        /// [project, plan].
        /// </summary>
        private ObservableCollection<Models.BasePM> GetSelectedElements(ObservableCollection<Models.BasePM> elements)
        {
            var selectedBuilds = new List<Models.BasePM>();

            foreach (var element in elements)
            {
                if (element == null)
                    continue;

                if (element.IsSelected)
                {
                    selectedBuilds.Add(element);
                }

                if (element.Children != null && element.Children.Any())
                {
                    selectedBuilds.AddRange(GetSelectedElements(element.Children));
                }
            }

            return new ObservableCollection<Models.BasePM>(selectedBuilds);
        }
        /// <summary>
        /// Runs on every visibility change, whether shown or hidden, because isShown is not
        /// checked. It empties the expanded-state map and collapses every node, so a later restore
        /// has nothing stored and leaves the tree collapsed until states are saved again.
        /// </summary>
        private void OnPanelVisible(bool isShown)
        {
            try
            {
                ExpandedStates?.Clear();
                foreach (var item in Items)
                {
                    item.CollapseAllChildren();
                }
            }
            catch (Exception ex)
            {
                var message = ExceptionMsg.GetMsg(ex);
                PageMngr.SetActivePage<NotificationPage>(message);
                LogSrv.Instance.Error(message);
            }
        }
    }
}
