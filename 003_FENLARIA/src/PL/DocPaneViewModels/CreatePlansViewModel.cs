/*
 * Loads the project's levels when the page loads and shows them through a filterable collection
 * view that can hide levels already holding plans. The create command makes plans for every
 * checked level inside one transaction group. For each new view it saves area plan data whose type
 * is picked by the active project's MUNI_TYPE. A second mechanism keeps the check state of the
 * grid's selected levels in step, so checking one selected level checks the other enabled selected
 * levels too. FilteredLevels is null until PageLoaded has run, so anything that calls
 * ApplyLevelFilter must come after it.
 */
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using FENLARIA.BL;
using FENLARIA.BL.BuisinessServices;
using FENLARIA.DL.DataServices;
using FENLARIA.DL.Models;
using FENLARIA.DL.RevitAccess.Helpers;
using FENLARIA.PL.Models;
using FENLARIA.PL.Pages;
using FENLARIA.PL.ViewModels;
using FENLARIA.SL;
using FENLARIA.Utils;

namespace FENLARIA.PL.DocPaneViewModels
{
    public class CreatePlansViewModel : BasePageViewModel
    {
        /// <summary>
        /// _projectService supplies the levels and creates the plan views; _dataService stores the
        /// per-plan building data.
        /// </summary>
        private readonly IProjectService _projectService;
        private readonly IDataService _dataService;
        private readonly IApplicationSettingsService _applicationSettingsService;

        private BuildingPM _building;
        private ObservableCollection<LevelPM> _levels;
        /// <summary>
        /// Created inline so the constructor can hook CollectionChanged on it; a collection
        /// assigned later through the setter is not hooked by the constructor.
        /// </summary>
        private ObservableCollection<LevelPM> _selectedLevels = new ObservableCollection<LevelPM>();
        /// <summary>
        /// Holds exactly the levels that currently have OnLevelIsCheckedChanged attached, so
        /// unsubscribing works even after SelectedLevels has already changed.
        /// </summary>
        private readonly List<LevelPM> _subscribedLevels = new List<LevelPM>();
        /// <summary>
        /// The default view of Levels, assigned in PageLoaded; null before then.
        /// </summary>
        private ICollectionView _filteredLevels;

        private bool _isCreateColorSchema;

        // По умолчанию включается
        private bool _isNotShowExistingViews = true;

        /// <summary>
        /// Each label resolves its text through ResourceEmbeddedSrv with the key returned by
        /// GetPropertyName().
        /// </summary>
        public string BTN_OK => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string BTN_CANCEL => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string BTN_CHECK_ALL => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string BTN_UNCHECK_ALL => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string CREATE_PLANS_IMG_TOOLTIP_IS_AREA_PLAN_EXIST => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string CREATE_PLANS_TEXT_SELECT_LVLS_TO_CREATE_VIEWS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string CREATE_PLANS_TEXT_CREATE_SET_COLOR_FILL_SCHM => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string CREATE_PLANS_DATAGRID_HEADER_LVL => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string CREATE_PLANS_DATAGRID_HEADER_ELEVATION => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string PLANS_CREATION_WINDOW_TEXT_AREA_PLAN_CREATION => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string PLANS_CREATION_WINDOW_TEXT_DO_NOT_SHOW_EXIST_VIEWS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public BuildingPM Building
        {
            get => _building;
            set
            {
                // SetProperty notifies only when the value changes; the explicit OnPropertyChanged
                // that follows notifies again, and also when the value is unchanged.
                SetProperty(ref _building, value);
                OnPropertyChanged(nameof(Building));
            }
        }
        public ObservableCollection<LevelPM> Levels
        {
            get => _levels;
            set
            {
                SetProperty(ref _levels, value);
                OnPropertyChanged(nameof(Levels));
            }
        }

        public ICollectionView FilteredLevels
        {
            get { return _filteredLevels; }
            set
            {
                SetProperty(ref _filteredLevels, value);
                OnPropertyChanged(nameof(FilteredLevels));
            }
        }

        public ObservableCollection<LevelPM> SelectedLevels
        {
            get { return _selectedLevels; }
            set
            {
                SetProperty(ref _selectedLevels, value);
                OnPropertyChanged(nameof(SelectedLevels));
            }
        }

        public bool IsCreateColorSchema
        {
            get { return _isCreateColorSchema; }
            set
            {
                SetProperty(ref _isCreateColorSchema, value);
                OnPropertyChanged(nameof(IsCreateColorSchema));
            }
        }

        public bool IsNotShowExistingViews
        {
            get { return _isNotShowExistingViews; }
            set
            {
                SetProperty(ref _isNotShowExistingViews, value);
                OnPropertyChanged(nameof(IsNotShowExistingViews));

                // Refilters at once so the grid follows the checkbox; if this setter runs before
                // PageLoaded, FilteredLevels is still null and this call throws.
                ApplyLevelFilter();
            }
        }

        public ICommand CreateCommand { get; private set; }
        public ICommand CheckAllCommand { get; private set; }
        public ICommand UncheckAllCommand { get; private set; }

        public CreatePlansViewModel(
            IProjectService projectService,
            IDataService dataService,
            IApplicationSettingsService applicationSettingsService)
        {
            // Runs before the services are assigned; SetTitle only reads resources, so this order
            // works.
            SetTitle();

            _projectService = projectService;
            _dataService = dataService;
            _applicationSettingsService = applicationSettingsService;

            // The command parameter is expected to be the hosting Window, which Create closes when
            // it finishes.
            CreateCommand = new AsyncRelayCommand<object>(Create);
            CheckAllCommand = new RelayCommand(CheckAll);
            UncheckAllCommand = new RelayCommand(UncheckAll);

            SelectedLevels.CollectionChanged += SelectedLevels_CollectionChanged;
        }

        /// <summary>
        /// Because this is async void, an exception could not reach the caller, so every failure is
        /// caught here and reported on a notification page.
        /// </summary>
        public override async void PageLoaded(object obj)
        {
            try
            {
                Levels = await _projectService.GetLevels(null);

                // In WPF the default view is shared by every binding to the same collection, so
                // the filter also applies to other controls bound to Levels.
                FilteredLevels = CollectionViewSource.GetDefaultView(Levels);

                ApplyLevelFilter();
            }
            catch (Exception ex)
            {
                string title = ResourceEmbeddedSrv.Instance.GetResource("CREATE_PLANS_WINDOW_TEXT_CREATE_WINDOW_GET_LEVELS_ERROR");
                string msg = ExceptionMsg.GetMsg(ex);
                PageMngr.SetActivePage<NotificationPage>(title);
                LogSrv.Instance.Error(msg);
            }
        }

        private void ApplyLevelFilter()
        {
            if (IsNotShowExistingViews)
            {
                // The filter changes only what the view shows; CheckAll skips hidden levels, while
                // UncheckAll and Create walk Levels, so hidden levels checked earlier still get plans.
                FilteredLevels.Filter = level => !((LevelPM)level).IsContainsPlans;
            }
            else
            {
                FilteredLevels.Filter = null;
            }
            FilteredLevels.Refresh();
        }

        public override void SetTitle()
        {
            base.SetTitle();
            // With a base title "X", the result is "X - " followed by the localized suffix.
            Title = Title + " - " + $"{ResourceEmbeddedSrv.Instance.GetResource("CREATE_PLANS_WINDOW_TITLE_AREA_CREATE")}";
        }

        private async Task Create(object obj)
        {
            var createWdw = obj as Window;
            // If the parameter is not a Window or no level is checked, nothing happens and the
            // window stays open.
            if (createWdw == null || !Levels.Any(x => x.IsChecked))
            {
                return;
            }

            try
            {
                var selectedLevelIds = Levels
                    .Where(x => x.IsChecked)
                    .Select(y => y.Id)
                    .ToList();

                var activeProject = _projectService.ActiveProject;
                // The progress total is the number of checked levels: each pass of the loop below
                // calls UpdateProgress once, so 3 levels give 3 steps.
                StatusManager.StartLong(selectedLevelIds.Count, true);
                // Each id is wrapped in its own list, so CreatePlans is called once per level; for
                // example ["a","b"] becomes [["a"],["b"]].
                IEnumerable<List<string>> selectedLevelIdsCollection = selectedLevelIds.Select(x => new List<string> { x });
                // All plan creations and data saves run inside a single transaction group named by
                // the localized title.
                await new TransactionHelper().UsingTransactionGroupAsync(ResourceEmbeddedSrv.Instance.GetResource("CREATE_PLANS_WINDOW_TITLE_PLAN_CREATE"), async () =>
                {
                    foreach (var levelIdsByType in selectedLevelIdsCollection)
                    {
                        var newPlanViewModels = await _projectService.CreatePlans(
                            activeProject.Id,
                            levelIdsByType,
                            false,
                            Building.Name);

                        foreach (var planViewId in newPlanViewModels)
                        {
                            // Jerusalem stores the building name, while the other three types
                            // store the building number; for any other MuniType no data is saved
                            // for the new view.
                            if (activeProject.Data.MuniType == MUNI_TYPE.COMMON)
                            {
                                var data = new CommonAreaPlanDataDM()
                                {
                                    BuildingNum = Building.Number,
                                    BuildingId = Building.Id,
                                };
                                await _dataService.SaveAreaPlanData(string.Empty, data, planViewId);
                            }
                            else if (activeProject.Data.MuniType == MUNI_TYPE.COMMON_2)
                            {
                                var data = new Common2AreaPlanDataDM()
                                {
                                    BuildingNum = Building.Number,
                                    BuildingId = Building.Id,
                                };
                                await _dataService.SaveAreaPlanData(string.Empty, data, planViewId);
                            }
                            else if (activeProject.Data.MuniType == MUNI_TYPE.JERUSALEM)
                            {
                                var data = new JerusalemAreaPlanDataDM()
                                {
                                    BuildingName = Building.Name,
                                    BuildingId = Building.Id,
                                };
                                await _dataService.SaveAreaPlanData(string.Empty, data, planViewId);
                            }
                            else if (activeProject.Data.MuniType == MUNI_TYPE.TEL_AVIV)
                            {
                                var data = new TelAvivAreaPlanDataDM()
                                {
                                    BuildingNum = Building.Number,
                                    BuildingId = Building.Id,
                                };

                                await _dataService.SaveAreaPlanData(string.Empty, data, planViewId);
                            }
                        }
                        
                        StatusManager.UpdateProgress();
                    }
                });

                // Set only when the whole group completes without an exception.
                StatusManager.IsNeedRefresh = true;
            }
            catch (Exception ex)
            {
                // On failure the loading flag is cleared here; StopLong in finally runs on both
                // the success and the failure path.
                StatusManager.IsLoading = false;

                string title = ResourceEmbeddedSrv.Instance.GetResource("CREATE_PLANS_WINDOW_TITLE_PLAN_CREATE_ERR");
                string msg = ExceptionMsg.GetMsg(ex);
                PageMngr.SetActivePage<NotificationPage>(title);
                LogSrv.Instance.Error(msg);
            }
            finally
            {
                StatusManager.StopLong();
                // The window closes whether creation succeeded or failed; errors are reported
                // through the notification page and the log.
                createWdw.Close();
            }
        }
        #region Выбор всех/снятия со всех
        private void CheckAll()
        {
            foreach (LevelPM item in Levels)
            {
                // Uses the same test as the view filter, so levels hidden by the filter stay as
                // they are.
                if (IsNotShowExistingViews && item.IsContainsPlans)
                    continue;
                item.IsChecked = true;
            }
        }
        private void UncheckAll()
        {
            foreach (LevelPM item in Levels)
            {
                // Walks the full Levels list, so levels hidden by the filter are unchecked too.
                item.IsChecked = false;
            }
        }

        #endregion

        #region Обработчик события: выбора/снятия выбора для этажей с одинаковой высотной отметкой
        // соответствующие подписки на события (при смене выделения)
        public void SubscribeSelectedLevels()
        {
            // SubscribeSelectedLevels can then be called any number of times and still leaves each
            // selected level with exactly one handler attached.
            UnsubscribeSelectedLevels(); // чтобы точно не было дубликата

            foreach (LevelPM lvl in SelectedLevels)
            {
                lvl.PropertyChanged += OnLevelIsCheckedChanged;
                _subscribedLevels.Add(lvl);
            }
        }

        // и соответственно отписка
        public void UnsubscribeSelectedLevels()
        {
            foreach (LevelPM lvl in _subscribedLevels)
            {
                // Detaches through the recorded list rather than SelectedLevels, which may already
                // hold different items.
                lvl.PropertyChanged -= OnLevelIsCheckedChanged;
            }
            _subscribedLevels.Clear();
        }

        // обработчик события: выбора/снятия выбора для этажей с одинаковой высотной отметкой
        private void OnLevelIsCheckedChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any other property change on a level is ignored.
            if (e.PropertyName != nameof(LevelPM.IsChecked))
                return;

            // Handlers are detached before the other levels are set, so their own IsChecked
            // changes do not re-enter this method; finally reattaches them even if a setter
            // throws. For example, with A, B and C selected, checking A checks B and C.
            UnsubscribeSelectedLevels();
            try
            {
                var source = (LevelPM)sender;
                bool newValue = source.IsChecked;

                foreach (LevelPM lvl in SelectedLevels)
                {
                    // The source already holds the new value, and disabled levels keep their
                    // state.
                    if (lvl != source && lvl.IsEnabled)
                    {
                        lvl.IsChecked = newValue;
                    }
                }
            }
            finally
            {
                SubscribeSelectedLevels();
            }
        }

        // обработчик изменения списка выбранных этажей
        private void SelectedLevels_CollectionChanged(object s, NotifyCollectionChangedEventArgs a)
        {
            // Any add, remove or reset rebuilds every subscription from the current
            // SelectedLevels, because subscribing clears the old ones first.
            SubscribeSelectedLevels();
        }
        #endregion
    }
    
}
