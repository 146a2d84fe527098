/*
 * Base view model for plugin pages. It resolves shared services from the host and exposes page
 * lifecycle, navigation, back and panel-toggle commands that call overridable hooks. It subscribes
 * to the data provider's document-changed event. It keeps one check state across the area plans in
 * SelectedAreaPlans: when one plan's IsChecked changes, every other enabled plan in the collection
 * takes the same value. A tracking list records which plans carry that handler, so the handler can
 * be detached from all of them before any change is propagated.
 */
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Input;
using FENLARIA.DL.RevitAccess;
using FENLARIA.PL.Helpers;
using FENLARIA.PL.Models;
using FENLARIA.PL.Models.Enums;
using FENLARIA.PL.Pages;
using FENLARIA.SL;

namespace FENLARIA.PL.ViewModels
{
    public class BasePageViewModel : BaseViewModel
    {
        public readonly IRevitDataProvider _applicationData;
        private string _title;
        /// <summary>
        /// Resolved from the host container on every access; no reference is kept in a field.
        /// </summary>
        public StatusManager StatusManager => HostApp.GetSrv<StatusManager>();

        private PageManager pageMngr;
        private bool _isVerified;
        private ProjectPM _activeAreaSchema;
        private bool _isInitializing;

        public string Title
        {
            get => _title;
            set
            {
                SetProperty(ref _title, value);
                OnPropertyChanged(nameof(Title));
            }
        }
        public PageManager PageMngr
        {
            get => pageMngr;
            set
            {
                SetProperty(ref pageMngr, value);
                OnPropertyChanged(nameof(PageMngr));
            }
        }
        public bool IsVerified
        {
            get => _isVerified;
            set
            {
                SetProperty(ref _isVerified, value);
                OnPropertyChanged(nameof(IsVerified));
            }
        }
        public ProjectPM ActiveAreaSchema
        {
            get => _activeAreaSchema;
            set
            {
                SetProperty(ref _activeAreaSchema, value);
                OnPropertyChanged(nameof(ActiveAreaSchema));
            }
        }
        public bool IsInitializing
        {
            get => _isInitializing;
            set
            {
                SetProperty(ref _isInitializing, value);
                OnPropertyChanged(nameof(IsInitializing));
            }
        }

        public List<string> _lastSelectedRevitElements = new List<string>();
        ObservableCollection<BaseAreaPlanPM> _selectedAreaPlans = new ObservableCollection<BaseAreaPlanPM>();
        /// <summary>
        /// Plans that currently carry SelectedPlan_PropertyChanged, kept apart from the live
        /// collection so handlers can be removed from plans that have already left it.
        /// </summary>
        private readonly List<BaseAreaPlanPM> _subscribedPlans = new List<BaseAreaPlanPM>();
        public ObservableCollection<BaseAreaPlanPM> SelectedAreaPlans
        {
            get => _selectedAreaPlans;
            // Moves the CollectionChanged handler from the old collection to the new one, then
            // re-hooks the plan handlers so they follow the new contents.
            set
            {
                if (_selectedAreaPlans != null)
                    _selectedAreaPlans.CollectionChanged -= SelectedAreaPlans_CollectionChanged;
                SetProperty(ref _selectedAreaPlans, value);
                if (_selectedAreaPlans != null)
                    _selectedAreaPlans.CollectionChanged += SelectedAreaPlans_CollectionChanged;
                OnPropertyChanged(nameof(SelectedAreaPlans));
                SubscribeSelectedPlans();
            }
        }

        public ICommand PageLoadedCommand { get; }
        public ICommand ContentRenderedCommand { get; }
        public ICommand PageUnloadedCommand { get; }
        public ICommand PageClosingCommand { get; }
        public ICommand PageLoadedAsyncCommand { get; }
        public ICommand NavigateCommand { get; }
        public ICommand HideDocPanelCommand { get; }
        public ICommand BackCommand { get; }

        /// <summary>
        /// Services must be registered with HostApp before any page view model is built, because
        /// the constructor reads PageManager and IRevitDataProvider from it right away.
        /// </summary>
        public BasePageViewModel()
        {
            PageMngr = HostApp.GetSrv<PageManager>();


            _applicationData = HostApp.GetSrv<IRevitDataProvider>();
            _applicationData.OnDocumentChanged += OnDocumentChanged; 

            PageLoadedCommand = new RelayCommand<object>(PageLoaded);
            ContentRenderedCommand = new RelayCommand<object>(ContentRendered);
            PageUnloadedCommand = new RelayCommand<object>(PageUnloaded);
            PageClosingCommand = new RelayCommand<object>(PageClosing);
            PageLoadedAsyncCommand = new AsyncRelayCommand<object>(PageLoadedAsync);
            NavigateCommand = new RelayCommand<object>(NavigateTo);
            HideDocPanelCommand = new RelayCommand(HideDocPanel);
            BackCommand = new RelayCommand<object>(Back);

            // The field initializer bypasses the SelectedAreaPlans setter, so the initial
            // collection's CollectionChanged handler is attached here.
            SelectedAreaPlans.CollectionChanged += SelectedAreaPlans_CollectionChanged;
        }

        private void SelectedAreaPlans_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SubscribeSelectedPlans();
        }

        /// <summary>
        /// Empty hook that derived pages override; the base class wires it to the data provider's
        /// document-changed event in the constructor.
        /// </summary>
        public virtual void OnDocumentChanged(object sender, Autodesk.Revit.DB.Events.DocumentChangedEventArgs e) { }

        public virtual void PageLoaded(object obj) { }

        public virtual void ContentRendered(object obj) { }
        public virtual void PageUnloaded(object obj) { }
        public virtual void PageClosing(object obj) { }

        /// <summary>
        /// Default hook with nothing to await, so it returns an already completed task.
        /// </summary>
        public virtual Task PageLoadedAsync(object obj = null)
        {
            return Task.CompletedTask;
        }

        public virtual void SetTitle()
        {
            var appVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            Title = ResourceEmbeddedSrv.Instance.GetResource(nameof(FENLARIA)) + $" - {appVersion}";
        }

        /// <summary>
        /// Only the three listed PageNames values change the page; any other value, or an argument
        /// that is not a PageNames, reaches the error log below.
        /// </summary>
        private void NavigateTo(object args)
        {
            if (args is PageNames pageName)
            {
                switch (pageName)
                {
                    case PageNames.TREE_VIEW_PAGE:
                        PageMngr.SetActivePage<TreeViewPage>();
                        return;
                    case PageNames.AREA_SCHEDULE_PAGE:
                        PageMngr.SetActivePage<AreaSimpleTablePage>();
                        return;
                    case PageNames.AREA_SCHEMA_WARNING:
                        PageMngr.SetActivePage<NotificationPage>();
                        return;
                }
            }

            LogSrv.Instance.Error($"Navigation failed. Invalid page name '{args}'");
        }

        public void Back(object obj)
        {
            // Does nothing unless the argument is a BasePageView; going back then depends on the
            // enclosing Frame having history.
            if (obj is BasePageView control)
            {
                var frame = ControlsHelper.FindParent<Frame>(control);
                if (frame.CanGoBack)
                    frame.GoBack();
            }
        }

        private void HideDocPanel()
        {
            DockablePaneService.Instance.ShowHide<MainPanel>();
        }

        /// <summary>
        /// Unsubscribing first means each plan holds at most one handler, however often collection
        /// changes call this method.
        /// </summary>
        public void SubscribeSelectedPlans()
        {
            UnsubscribeSelectedPlans();

            foreach (var plan in _selectedAreaPlans)
            {
                plan.PropertyChanged += SelectedPlan_PropertyChanged;
                _subscribedPlans.Add(plan);
            }
        }

        public void UnsubscribeSelectedPlans()
        {
            foreach (var plan in _subscribedPlans)
            {
                plan.PropertyChanged -= SelectedPlan_PropertyChanged;
            }
            _subscribedPlans.Clear();
        }
        private void SelectedPlan_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(BaseAreaPlanPM.IsChecked))
                return;

            // Handlers are detached before the other plans are set, so those IsChecked changes do
            // not call this method again and cascade.
            UnsubscribeSelectedPlans();

            try
            {
                var changedPlan = (BaseAreaPlanPM)sender;
                var newValue = changedPlan.IsChecked;

                // Example: with A checked, B enabled and C disabled, checking A sets B to true and
                // leaves C unchanged.
                foreach (var plan in SelectedAreaPlans)
                {
                    if (!ReferenceEquals(plan, changedPlan) && plan.IsEnabled)
                    {
                        plan.IsChecked = newValue;
                    }
                }
            }
            finally
            {
                // Runs in finally so the plans are hooked again even if a setter throws.
                SubscribeSelectedPlans();
            }
        }
    }
}
