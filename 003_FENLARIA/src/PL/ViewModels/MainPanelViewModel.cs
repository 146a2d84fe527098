/*
 * Drives the main dockable panel of the Revit add-in. It reacts to panel visibility changes and to
 * document open and switch events, chooses which page the shared PageManager shows, and exposes
 * the commands for the panel's buttons. Services and the PageManager come from HostApp in the
 * constructor. Whenever PageManager reports a new ActivePage, the page-dependent button flags are
 * raised again. Family documents are routed to a NotificationPage; any other document goes through
 * ActiveProjectCheck, which starts the welcome flow when there is no project and opens the tree
 * view when there is one. Most commands take the page's Frame as their parameter and act on the
 * Page it holds.
 */
using CommunityToolkit.Mvvm.Input;
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using FENLARIA.BL;
using FENLARIA.BL.BuisinessServices;
using FENLARIA.DL.RevitAccess;
using FENLARIA.PL.Helpers;
using FENLARIA.PL.Models;
using FENLARIA.PL.Models.Enums;
using FENLARIA.PL.Pages;
using FENLARIA.PL.Windows;
using FENLARIA.SL;
using System.Windows.Input;
using System.Threading.Tasks;
using Autodesk.Revit.UI;
using FENLARIA.PL.DocPaneViewModels;
using FENLARIA.Utils;
using FENLARIA.Exceptions;
using FENLARIA.DL.Models;
using TextBox = System.Windows.Controls.TextBox;
using Page = System.Windows.Controls.Page;
using FENLARIA.Application.Services;
using System.ComponentModel;

namespace FENLARIA.PL.ViewModels
{
    public class MainPanelViewModel : BaseViewModel
    {
        #region Private members

        private readonly IRevitDataProvider _revitData;
        private readonly IProjectService _projectService;
        private readonly IApplicationSettingsService _applicationSettingsService;
        private readonly IApplicationDialogsService _applicationDialogsService;
        /// <summary>
        /// Resolved once at construction, while the public StatusManager property resolves the
        /// service again on every read; ActiveProjectCheck switches IsService through this field.
        /// </summary>
        private readonly StatusManager _statusManager = HostApp.GetSrv<StatusManager>();
        /// <summary>
        /// Filled once by GetPanelTitle when the instance is created, so the title carries the
        /// executing assembly's version.
        /// </summary>
        private string _panelTitle = GetPanelTitle();
        #endregion

        #region Public Properties
        /// <summary>
        /// Each label is looked up in the embedded resources on every read, keyed through
        /// GetPropertyName; these properties never raise change notifications themselves.
        /// </summary>
        public string BTN_OK => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string BTN_CANCEL => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string MAIN_PANEL_BTN_OPEN_APP_SETTINGS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string MAIN_PANEL_BTN_SCHEDULE_VIEW => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string MAIN_PANEL_BTN_TREE_VIEW => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string MAIN_PANEL_BTN_HELP => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string MAIN_PANEL_MENU_ITEM_HEADER_MENU => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string MAIN_PANEL_MENU_ITEM_HEADER_HOME => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string MAIN_PANEL_MENU_ITEM_HEADER_TEXT_DIR => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string MAIN_PANEL_MENU_ITEM_HEADER_CLOSE => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string PanelTitle
        {
            get => _panelTitle;
            set
            {
                SetProperty(ref _panelTitle, value);
                OnPropertyChanged(nameof(PanelTitle));
            }
        }

        /// <summary>
        /// In this class it is only ever set, to false, by GoHome.
        /// </summary>
        private bool _isZPanelVisibly;
        public bool IsZPanelVisibly
        {
            get => _isZPanelVisibly;
            set
            {
                SetProperty(ref _isZPanelVisibly, value);
                OnPropertyChanged(nameof(IsZPanelVisibly));
            }
        }

        private PageManager pageMngr;
        public PageManager PageMngr
        {
            get => pageMngr;
            set
            {
                SetProperty(ref pageMngr, value);
                OnPropertyChanged(nameof(PageMngr));
            }
        }
        public StatusManager StatusManager => HostApp.GetSrv<StatusManager>();

        /// <summary>
        /// The four page-state flags have no backing fields; they are recomputed from
        /// PageMngr.ActivePage and reach the view only when OnPageManagerPropertyChanged raises
        /// them again.
        /// </summary>
        public bool IsTreeViewButtonsVisible => PageMngr.ActivePage is AreaSimpleTablePage;

        public bool IsTableButtonEnabled => PageMngr.ActivePage is TreeViewPage;

        public bool IsHomeButtonEnabled => PageMngr.ActivePage is not WelcomePage;

        public bool IsShowWelcome => PageMngr.ActivePage is WelcomePage;

        public ICommand HelpCommand { get; private set; }

        public RelayCommand<object> NavigateToCmd { get; private set; }
        public RelayCommand<object> GoHomeCmd { get; private set; }
        public RelayCommand HidePanelCmd { get; private set; }
        public ICommand ChangeTextDirectionCommand { get; private set; }
        public ICommand ExportProjectCommand { get; private set; }
        public ICommand CreateSheetCommand { get; private set; }
        public ICommand ShowSelectedCommand { get; private set; }
        public ICommand OpenSettingsCommand { get; private set; }

        /// <summary>
        /// InitCommands runs first so every command property is set before any event can fire; the
        /// handlers subscribed below are what make the panel follow document and visibility
        /// changes.
        /// </summary>
        public MainPanelViewModel()
        {
            InitCommands();
            _revitData = HostApp.GetSrv<IRevitDataProvider>();
            _projectService = HostApp.GetSrv<IProjectService>();
            _applicationSettingsService = HostApp.GetSrv<IApplicationSettingsService>();
            _applicationDialogsService = HostApp.GetSrv<IApplicationDialogsService>();

            PageMngr = HostApp.GetSrv<PageManager>();
            PageMngr.PropertyChanged += OnPageManagerPropertyChanged;

            _revitData.OnDocumentOpened += OnDocumentOpened;
            _revitData.OnDocumentSwitched += OnDocumentSwitched;

            DockablePaneService.Instance.OnPanelVisisbleChanged += OnPanelVisisbleChanged;
        }

        /// <summary>
        /// Changes to other PageManager properties, such as PagesColl, are ignored.
        /// </summary>
        private void OnPageManagerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PageManager.ActivePage))
            {
                OnPropertyChanged(nameof(IsHomeButtonEnabled));
                OnPropertyChanged(nameof(IsTableButtonEnabled));
                OnPropertyChanged(nameof(IsTreeViewButtonsVisible));
                OnPropertyChanged(nameof(IsShowWelcome));
            }
        }

        /// <summary>
        /// Acts only when the panel becomes visible; hiding it does nothing. Exceptions are logged
        /// and not rethrown into the pane service's event.
        /// </summary>
        private void OnPanelVisisbleChanged(bool value)
        {
            if (value)
            {

                try
                {
                    // Family documents get a warning page and skip the project check entirely.
                    if (_revitData.IsFamilyDocument)
                    {
                        // Проект семейства
                        // warning
                        string content = SD.DIALOG_MSG_WRN_MODEL_IS_FAMILY;
                        PageMngr.SetActivePage<NotificationPage>(content);
                        return;
                    }
                    ActiveProjectCheck();
                }
                catch (Exception ex)
                {

                    LogSrv.Instance.Error("ошибка при OnPanelVisisbleChanged " + ex.Message);
                }
             
            }
        }

        /// <summary>
        /// Handler for the provider's document-switched event; errors are logged and not rethrown.
        /// </summary>
        private void OnDocumentSwitched(object sender, EventArgs e)
        {
            try
            {
                LogSrv.Instance.Info("Документ изменился: " + _revitData?.ActiveDocument?.Title + ".rvt");
                if (_revitData.IsFamilyDocument)
                {
                    // Проект семейства
                    // warning
                    string content = ResourceEmbeddedSrv.Instance.GetResource(nameof(SD.WRN_MODEL_IS_FAMIL));
                    PageMngr.SetActivePage<NotificationPage>(content);
                    return;
                }
                // Clearing ActiveProject before the check keeps the previous document's project
                // from staying set for the new document.
                _projectService.ActiveProject = null;
                ActiveProjectCheck();
            }
            catch (Exception ex)
            {
                LogSrv.Instance.Error($"OnDocumentSwitched: {ex.Message}");
            }
        }

        /// <summary>
        /// Same flow as the switch handler, with the extra step of hiding the main panel.
        /// </summary>
        private void OnDocumentOpened(object sender, EventArgs e)
        {
            try
            {
                LogSrv.Instance.Info(string.Format("Документ {0}.rvt открылся", _revitData?.ActiveDocument?.Title));
                if (_revitData.IsFamilyDocument)
                {
                    // Проект семейства
                    // warning
                    string content = ResourceEmbeddedSrv.Instance.GetResource(nameof(SD.WRN_MODEL_IS_FAMIL));
                    PageMngr.SetActivePage<NotificationPage>(content);
                    return;
                }
                _projectService.ActiveProject = null;
                // The panel is hidden before the check; ActiveProjectCheck only logs and returns
                // whenever the panel is not reported as shown.
                DockablePaneService.Instance.Get<MainPanel>()?.Hide();
                ActiveProjectCheck();
            }
            catch (Exception ex)
            {
                LogSrv.Instance.Error($"OnDocumentOpened: {ex.Message}");
            }

        }

        /// <summary>
        /// Picks the panel's page for the current document. projectPM is read before the visibility
        /// test, so GetActiveProject runs even when the panel is closed. With no project, the
        /// status switches to service mode, a welcome window opens whose closing starts the
        /// creation wizard, and WelcomePage is shown with PageLoaded called directly. With a
        /// project, TreeViewPage is shown and its Frame refreshed.
        /// </summary>
        private void ActiveProjectCheck()
        {
            DockablePane mainPanel = DockablePaneService.Instance.Get<MainPanel>();
            ProjectPM projectPM = _projectService.GetActiveProject();
            if (!mainPanel.IsShown())
            {
                LogSrv.Instance.Info("Основная панель закрыта");
                return;
            }
            LogSrv.Instance.Info("Основная панель открыта");
            if (projectPM == null)
            {
                if (mainPanel.IsShown())
                {
                    if (!_statusManager.IsService)
                        _statusManager.IsService = true;
                    // Yes значит WELCOME 
                    LogSrv.Instance.Info("Основная панель открыта -> Yes значит WELCOME");
                    // посплывающее окно приветствия
                    Window wndWelcomeToProjCreation = new WelcomeToProjCreationWindow();
                    wndWelcomeToProjCreation.Show();
                    // Show does not block, so the handler is attached before the user can close
                    // the window; closing it always leads to the wizard.
                    wndWelcomeToProjCreation.Closed += (s, e) => ShowProjectCreationWizard();
                }
                PageMngr.SetActivePage<WelcomePage>();
                // After SetActivePage<WelcomePage> returns, ActivePage is a WelcomePage, because a
                // duplicate would have thrown instead.
                var page = (PageMngr.ActivePage as WelcomePage).DataContext as WelcomePageViewModel;
                page.PageLoaded(null);
                return;
            }
            // No то sheet schedule
            LogSrv.Instance.Info("Основная панель открыта -> No  значит sheet schedule");
            PageMngr.SetActivePage<TreeViewPage>();
            var dObj = PageMngr.ActivePage as DependencyObject;
            // The hosting Frame is found by walking up from the page; if there is none, nothing is
            // refreshed.
            ControlsHelper.FindParent<Frame>(dObj)?.Refresh();
        }

        /// <summary>
        /// Static so it can serve the field initializer of _panelTitle; the version is the
        /// four-part assembly version appended after "ver.".
        /// </summary>
        private static string GetPanelTitle()
        {
            string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            return ResourceEmbeddedSrv.Instance.GetResource(nameof(SD.MAIN_PANEL_TITLE)) + $" ver.{version}";
        }
        #endregion
        #region Debug Commands

        #region RelayCommands

        /// <summary>
        /// Only NavigateToCmd gets a CanExecute delegate, and CanNavigateTo returns true, so every
        /// command is always enabled.
        /// </summary>
        private void InitCommands()
        {
            NavigateToCmd = new RelayCommand<object>((args) => NavigateTo(args), (args) => CanNavigateTo());
            HelpCommand = new AsyncRelayCommand(OpenHelp);
            GoHomeCmd = new RelayCommand<object>((args) => GoHome(args));
            HidePanelCmd = new RelayCommand(HidePanel);
            ChangeTextDirectionCommand = new RelayCommand<object>(ChangeTextDirection);
            ExportProjectCommand = new RelayCommand<object>(ExportProject);
            CreateSheetCommand = new RelayCommand<object>(CreateSheet);
            ShowSelectedCommand = new RelayCommand<object>(ShowSelectedItems);
            OpenSettingsCommand = new RelayCommand<object>(OpenSettings);
        }
        /// <summary>
        /// bool.TryParse sets isCorrect to false when parsing fails, so any argument whose text is
        /// not "True" (case-insensitive), for example "False" or "abc", reopens the previous
        /// document. "True" hides the Z panel and shows WelcomePage, which also drops every other
        /// cached page.
        /// </summary>
        private void GoHome(object obj)
        {
            bool isCorrect = true;
            bool.TryParse(obj.ToString(), out isCorrect);
            if (!isCorrect)
            {
                // Opening a document goes through ExternalEventRunner because Revit API calls must
                // run in Revit's API context, not directly from a WPF command.
                _revitData.ExternalEventRunner.Run(
                    uiapp => uiapp.OpenAndActivateDocument(_revitData.PreviousDocument.PathName));
                return;
            }
            IsZPanelVisibly = false;
            PageMngr.SetActivePage<WelcomePage>();
        }
        private void HidePanel()
        {
            DockablePaneService.Instance.ShowHide<MainPanel>();
        }
        private bool CanNavigateTo()
        {
            return true;
        }
        /// <summary>
        /// Arguments that are not PageNames values, or values outside the three handled cases, fall
        /// through to the error log and leave the page unchanged.
        /// </summary>
        private void NavigateTo(object args)
        {
            if (args is PageNames pageName)
            {
                switch (pageName)
                {
                    case PageNames.WELCOME_PAGE:
                        PageMngr.SetActivePage<WelcomePage>();
                        return;
                    case PageNames.TREE_VIEW_PAGE:
                        PageMngr.SetActivePage<TreeViewPage>();
                        return;
                    case PageNames.AREA_SCHEDULE_PAGE:
                        PageMngr.SetActivePage<AreaSimpleTablePage>();
                        return;
                }
            }
            LogSrv.Instance.Error($"{nameof(NavigateTo)}: args несоответствует перечислению.====>{args}");
        }

        /// <summary>
        /// Needs a Frame whose Content is a Page; otherwise it returns silently. A settings hash is
        /// taken before the dialog opens and compared when it closes, so the frame is refreshed
        /// only when a setting changed: unchanged settings give equal hashes and no refresh.
        /// </summary>
        private void OpenSettings(object obj)
        {
            Frame frame = obj as Frame;
            if (frame == null)
            {
                return;
            }
            if (frame.Content is not Page)
            {
                return;
            }
            try
            {
                var oldHash = ComparerHelper.GetHash(_applicationSettingsService.ApplicationSettings);
                ApplicationSettingsWindow wndSettings = _applicationDialogsService.ShowWindow<ApplicationSettingsWindow>();
                wndSettings.Closing += (sender, arg) =>
                {
                    string hash = ComparerHelper.GetHash(_applicationSettingsService.ApplicationSettings);
                    if (!oldHash.Equals(hash))
                        frame.Refresh();
                };
            }
            catch (Exception ex)
            {
                // If opening the dialog fails, the loading indicator is turned off and the error
                // text is shown on NotificationPage.
                StatusManager.IsLoading = false;
                PageMngr.SetActivePage<NotificationPage>(ex.Message);
                LogSrv.Instance.Error(ex.Message);
            }
        }

        /// <summary>
        /// Toggles the first TreeView found in the frame's page between right-to-left and
        /// left-to-right; does nothing without a Frame or a TreeView.
        /// </summary>
        private void ChangeTextDirection(object obj)
        {
            Frame frame = obj as Frame;
            if (frame == null) return;
            TreeView treeView = ControlsHelper.FindChild<TreeView>(frame.Content as Page);
            if (treeView == null) return;
            treeView.FlowDirection = (treeView.FlowDirection == FlowDirection.RightToLeft)
                ? FlowDirection.LeftToRight : FlowDirection.RightToLeft;
        }
        /// <summary>
        /// Opens the sheet settings of the SheetCollectionPM found under the frame; it returns if
        /// no collection is found.
        /// </summary>
        private void CreateSheet(object obj)
        {
            Frame frame = obj as Frame;
            if (frame == null) return;
            var page = frame.Content as Page;
            SheetCollectionPM collection = GetSheetCollection(frame);
            if (collection == null) return;
            collection.OpenSettings(page);
        }

        /// <summary>
        /// The export path depends on the page: TreeViewPage exports through its sheet collection,
        /// AreaSimpleTablePage through its AreaTableViewModel's ExcelExport, and any other page is
        /// ignored.
        /// </summary>
        private void ExportProject(object obj)
        {
            Frame frame = obj as Frame;
            if (frame == null) return;
            var page = frame.Content as Page;
            if (page is TreeViewPage)
            {
                SheetCollectionPM collection = GetSheetCollection(frame);
                if (collection == null) return;
                collection.OpenExport(page);
            }
            else if (page is AreaSimpleTablePage excTable)
            {
                var dc = excTable.DataContext as AreaTableViewModel;
                dc.ExcelExport();
            }
        }

        /// <summary>
        /// Each ProjectPM in the tree's items overwrites res with its first SheetCollectionPM
        /// child, or null, and the first item that is not a ProjectPM stops the loop. With items
        /// [projectA, projectB] the result comes from projectB; with [other, projectA] it is null.
        /// </summary>
        private SheetCollectionPM GetSheetCollection(DependencyObject dObj)
        {
            SheetCollectionPM res = null;
            TreeView treeView = ControlsHelper.FindChild<TreeView>(dObj);
            if (treeView == null)
                return res;
            foreach (var item in treeView.ItemsSource)
            {
                ProjectPM project = item as ProjectPM;
                if (project == null)
                    break;
                res = project.Children.FirstOrDefault(x => x is SheetCollectionPM) as SheetCollectionPM;
            }
            return res;
        }

        /// <summary>
        /// async void to match the command's Action&lt;object&gt;; only an AreaSimpleTablePage is
        /// handled, by awaiting its view model's ShowSelectedItems.
        /// </summary>
        private async void ShowSelectedItems(object obj)
        {
            Frame frame = obj as Frame;
            if (frame == null) return;
            var page = frame.Content as Page;
            if (page is AreaSimpleTablePage table)
            {
                var dc = table.DataContext as AreaTableViewModel;
                await dc.ShowSelectedItems();
            }

        }

        /// <summary>
        /// A new XpsViewerSrv is created on each call.
        /// </summary>
        private async Task OpenHelp()
        {
            XpsViewerSrv xpsViewerSrv = new();
            await xpsViewerSrv.ShowUserGuideAsync(1);
        }

        #endregion

        /// <summary>
        /// Opened with no owner and no data context. When the wizard closes, TreeViewPage is shown
        /// if a project now exists; otherwise the current page stays. An AAreaException's own
        /// message goes to the user, while other exceptions show a generic resource text; both log
        /// the full text from ExceptionMsg.
        /// </summary>
        private void ShowProjectCreationWizard()
        {
            LogSrv.Instance.Info("Вызов майстре создания");
            Window wnd = _applicationDialogsService.ShowWindow<ProjectCreationWizardWindow>(owner: null, dataContext: null);
            wnd.Closing += (sender, arg) =>
            {
                try
                {
                    LogSrv.Instance.Info("Проверяем есть ли проект после закрытия майстре создания");
                    if (_projectService.GetActiveProject() != null) // Если Проект создан
                    {
                        PageMngr.SetActivePage<TreeViewPage>();
                    }
                }
                catch (AAreaException aex)
                {
                    string tmp = aex.Message;
                    string msg = ExceptionMsg.GetMsg(aex);
                    PageMngr.SetActivePage<NotificationPage>(tmp);
                    LogSrv.Instance.Error(msg);
                }
                catch (Exception ex)
                {
                    string tmp = ResourceEmbeddedSrv.Instance.GetResource(nameof(SD.MSG_PROJ_MNGR_ERR_UNDEFINED));
                    string msg = ExceptionMsg.GetMsg(ex);
                    PageMngr.SetActivePage<NotificationPage>(tmp);
                    LogSrv.Instance.Error(msg);
                }
            };
        }
        #endregion
    }
}
