using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Media3D;
using FENLARIA.BL.BuisinessServices;
using FENLARIA.DL.Helpers;
using FENLARIA.PL.Helpers;
using FENLARIA.PL.ViewModels;
using FENLARIA.SL;
using FENLARIA.Utils;

namespace FENLARIA.PL.Models
{
    /// <summary>
    /// Base presentation model for every tree item. Each property change except IsDataFilled reruns
    /// DataFilledValidation, which walks up the Parent chain. So assignments cost a climb to the
    /// root.
    /// </summary>
    public class BasePM : ObservableObject
    {
        // NON-VIEW modell
        public IProjectService ProjectService { get => HostApp.GetSrv<IProjectService>(); }
        /// <summary>
        /// These service properties call HostApp.GetSrv on every read and store nothing.
        /// PageManager, by contrast, is resolved once in the constructor.
        /// </summary>
        public IApplicationSettingsService ApplicationSettingsService { get => HostApp.GetSrv<IApplicationSettingsService>(); }
        public StatusManager StatusManager { get => HostApp.GetSrv<StatusManager>(); }
        public IViewsManager ViewsManager { get => HostApp.GetSrv<IViewsManager>(); }
        public IApplicationDialogsService ApplicationDialogsService { get => HostApp.GetSrv<IApplicationDialogsService>(); }
        public IRevitNamingValidator RevitNamingValidator { get => HostApp.GetSrv<IRevitNamingValidator>(); }
        /// <summary>
        /// Virtual items are never visible, whatever the filter says. Any new input to this value
        /// must also raise IsVisisble, as the IsVirtual and IsFiltered setters do.
        /// </summary>
        public bool IsVisisble { get => IsFiltered && !IsVirtual; }

        //Attributes

        private bool _IsVirtual = false;
        /// <summary>
        /// Becomes true if the item is virtual (have not an exact analog in Revit - Project, MasterFloor, SubDepartments).
        /// </summary>
        public bool IsVirtual
        {
            get => _IsVirtual;
            set
            {
                // SetProperty raises PropertyChanged only when the value changes. The explicit
                // call below raises it on every assignment, so even an unchanged set triggers
                // DataFilledValidation.
                SetProperty(ref _IsVirtual, value);
                OnPropertyChanged(nameof(IsVirtual));
                OnPropertyChanged(nameof(IsVisisble));
            }
        }

        private bool _ContainsVirtual = false;
        /// <summary>
        /// Becomes true if the item contains virtual child-item (Level contains virtual SubDepartment).
        /// </summary>
        public bool ContainsVirtual
        {
            get => _ContainsVirtual;
            set
            {
                SetProperty(ref _ContainsVirtual, value);
                OnPropertyChanged(nameof(ContainsVirtual));
            }
        }

        /// <summary>
        /// Defaults to true so items are visible before any search is applied.
        /// </summary>
        private bool _IsFiltered = true;
        /// <summary>
        /// Becomes false if the item doesnt meet the requirements of filtering in the search field.
        /// </summary>
        public bool IsFiltered
        {
            get => _IsFiltered;
            set
            {
                SetProperty(ref _IsFiltered, value);
                OnPropertyChanged(nameof(IsFiltered));
                OnPropertyChanged(nameof(IsVisisble));
            }
        }

        private bool _IsVerified = true;
        /// <summary>
        /// Validates the MProject, MFloor, SubDepartment objects and indicates its compatibility before the start of the plugin procedures: 
        /// 1) similar naming between PM and RVT objects, 2) each MFloor has at least one not ountdated linked file with area-scheme, 3) area-scheme exists in target file, 4) range of PM\RVT objects are not missing.
        /// </summary>
        public bool IsVerified
        {
            get => _IsVerified;
            set
            {
                SetProperty(ref _IsVerified, value);
                OnPropertyChanged(nameof(IsVerified));
                OnPropertyChanged(nameof(IsVerifidedIndicator));
            }
        }

        public string IsVerifidedIndicator
        {
            get
            {
                // Unverified items show "!", verified ones "V". The setter of IsVerified raises
                // this derived property.
                if (!IsVerified)
                    return "!";
                else
                    return "V";
            }
        }

        /// <summary>
        /// Becomes false if any of the child items is not filled.
        /// </summary>
        private bool _IsDataFilled = false;
        /// <summary>
        /// Items without children are never recomputed by DataFilledValidation, so they keep the
        /// value assigned to them, false by default.
        /// </summary>
        public bool IsDataFilled
        {
            get => _IsDataFilled;
            set
            {
                SetProperty(ref _IsDataFilled, value);
                OnPropertyChanged(nameof(IsDataFilled));
            }
        }

        private string _ExceptionMessages;
        /// <summary>
        /// PM object exceptions messages. Have a share-notion and is used for binding of all exceptions in the LinkView\MainMenu exception panels. 
        /// </summary>
        public string ExceptionMessages
        {
            get => _ExceptionMessages;
            set
            {
                SetProperty(ref _ExceptionMessages, value);
                OnPropertyChanged(nameof(ExceptionMessages));
            }
        }
        /// <summary>
        /// PM object exceptions collection. Have a share-notion and is used for binding of all exceptions in the LinkView\MainMenu exception panels. 
        /// </summary>
        private ObservableCollection<Exception> _Exceptions;
        /// <summary>
        /// Not initialized here, so it stays null until a derived type or caller assigns a
        /// collection.
        /// </summary>
        public ObservableCollection<Exception> Exceptions
        {
            get => _Exceptions;
            set
            {
                SetProperty(ref _Exceptions, value);
                OnPropertyChanged(nameof(Exceptions));
            }
        }

        private bool _IsEnabled = true;
        /// <summary>
        /// Becomes false if the item appears to be a target of the algorithm execution.
        /// </summary>
        public bool IsEnabled
        {
            get => _IsEnabled;
            set
            {
                SetProperty(ref _IsEnabled, value);
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        private bool _IsChecked = false;
        /// <summary>
        /// Flag for exclusion/inclusion of the item from\in the area-scheme export finction
        /// </summary>
        public bool IsChecked
        {
            get => _IsChecked;
            set
            {
                SetProperty(ref _IsChecked, value);
                OnPropertyChanged(nameof(IsChecked));
            }
        }

        private bool _IsSelected = false;
        /// <summary>
        /// Flag for the item color indication within MainMenu TreeView
        /// </summary>
        public bool IsSelected
        {
            get => _IsSelected;
            set
            {
                SetProperty(ref _IsSelected, value);
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        private bool _IsExpanded = false;
        /// <summary>
        /// Flag for indication of item expanders
        /// </summary>
        public bool IsExpanded
        {
            get => _IsExpanded;
            set
            {
                SetProperty(ref _IsExpanded, value);
                OnPropertyChanged(nameof(IsExpanded));
            }
        }
        // For navigation 
        private PageManager _PageManager;
        public PageManager PageManager
        {
            get => _PageManager;
            set
            {
                SetProperty(ref _PageManager, value);
                OnPropertyChanged(nameof(PageManager));
            }
        }
        // Attributes

        private string _Id;
        /// <summary>
        /// PM object identification attribute (was used in LinkView for identification of a PMs in different DataContext)
        /// </summary>
        public string Id
        {
            get => _Id;
            set
            {
                SetProperty(ref _Id, value);
                OnPropertyChanged(nameof(Id));
            }
        }

        private string _ElementId;
        /// <summary>
        /// PM object linked file identification attribute (is used for finding, obtaining and anchoring to a linked fileionstance in Revit Document)
        /// </summary>
        public string ElementId
        {
            get => _ElementId;
            set
            {
                SetProperty(ref _ElementId, value);
                OnPropertyChanged(nameof(ElementId));
            }
        }

        private string _Name;
        /// <summary>
        /// PM object name attribute (MEP\MAMEP section name, SDpmt, master floor and level name)
        /// </summary>
        public string Name
        {
            get => _Name;
            set
            {
                SetProperty(ref _Name, value);
                OnPropertyChanged(nameof(Name));
            }
        }

        private BasePM _Parent;
        /// <summary>
        /// Anchor to the parent item for a quick search and backlink
        /// </summary>
        public BasePM Parent
        {
            get => _Parent;
            set
            {
                SetProperty(ref _Parent, value);
                OnPropertyChanged(nameof(Parent));
            }
        }
        private ObservableCollection<BasePM> _Children;
        /// <summary>
        /// All existing child items of the selected object
        /// </summary>
        public ObservableCollection<BasePM> Children
        {
            get => _Children;
            set
            {
                SetProperty(ref _Children, value);
                OnPropertyChanged(nameof(Children));
            }
        }
        /// <summary>
        /// Prevents multiple dialog windows
        /// </summary>
        private bool _IsPopupDialogOpen;
        public bool IsPopupDialogOpen
        {
            get => _IsPopupDialogOpen;
            set
            {
                SetProperty(ref _IsPopupDialogOpen, value);
                OnPropertyChanged(nameof(IsPopupDialogOpen));
            }
        }
        public ICommand OpenSettingsCommand { get; set; }
        public ICommand OpenSettings2Command { get; set; }
        public ICommand OpenSettings3Command { get; set; }
        public ICommand OpenExportCommand { get; set; }
        public ICommand ShowItemCommand { get; set; }
        public ICommand RemoveItemCommand { get; set; }
        public ICommand ExportCommand { get; set; }
        public ICommand DoubleClickCommand { get; set; }
        public ICommand CopyCommand { get; set; }
        public ICommand RefreshItemCommand { get; set; }
        public ICommand RefreshItemAsyncCommand { get; set; }
        public ICommand ExpandAllChildrenCommand { get; set; }
        public ICommand CollapseAllChildrenCommand { get; set; }
        //resources
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_REFRESH { get => ResourceEmbeddedSrv.Instance.GetResource( GetPropertyName() ) ; }
        /// <summary>
        /// These getters, including the one just above, use their own property name as the resource
        /// key through GetPropertyName. Renaming a property changes the key it reads.
        /// </summary>
        public string TREE_VIEW_PAGE_BTN_TOOLTIP_REFRESH { get => ResourceEmbeddedSrv.Instance.GetResource( GetPropertyName() ) ; }
        public string TREE_VIEW_PAGE_BTN_TOOLTIP_CHECK_PROJ { get => ResourceEmbeddedSrv.Instance.GetResource( GetPropertyName() ) ; }
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_CREATE_NEW_BUILD { get => ResourceEmbeddedSrv.Instance.GetResource( GetPropertyName() ) ; }
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_DELETE_PROJ { get => ResourceEmbeddedSrv.Instance.GetResource( GetPropertyName() ) ; }
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_EXPAND_All { get => ResourceEmbeddedSrv.Instance.GetResource( GetPropertyName() ) ; }
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_COLLAPSE_ALL { get => ResourceEmbeddedSrv.Instance.GetResource( GetPropertyName() ) ; }
        public string CONTEXT_MENU_BTN_EDIT { get => ResourceEmbeddedSrv.Instance.GetResource( GetPropertyName() ) ; }
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_CREATE_AREA_PLAN { get => ResourceEmbeddedSrv.Instance.GetResource( GetPropertyName() ) ; }
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_IMPORT_AREA_SCHEME { get => ResourceEmbeddedSrv.Instance.GetResource( GetPropertyName() ) ; }
        public string CONTEXT_MENU_BTN_DELETE { get => ResourceEmbeddedSrv.Instance.GetResource( GetPropertyName() ) ; }
        public string CONTEXT_MENU_BTN_REFRESH { get => ResourceEmbeddedSrv.Instance.GetResource( GetPropertyName() ) ; }
        public string TREE_VIEW_PAGE_TEXT_BUILD { get => ResourceEmbeddedSrv.Instance.GetResource( GetPropertyName() ) ; }
        public string CONTEXT_MENU_BTN_OPEN { get => ResourceEmbeddedSrv.Instance.GetResource( GetPropertyName() ) ; }
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_DUPLICATE { get => ResourceEmbeddedSrv.Instance.GetResource( GetPropertyName() ) ; }
        public string CONTEXT_MENU_BTN_SWAP { get => ResourceEmbeddedSrv.Instance.GetResource( GetPropertyName() ) ; }
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_DELETE_LVL { get => ResourceEmbeddedSrv.Instance.GetResource( GetPropertyName() ) ; }
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_RENAME { get => ResourceEmbeddedSrv.Instance.GetResource( GetPropertyName() ) ; }

        //metods
        public BasePM()
        {
            // Resolved once and stored, unlike the service properties above.
            PageManager = HostApp.GetSrv<PageManager>();
            OpenSettingsCommand = new RelayCommand<object>(OpenSettings);
            OpenSettings2Command = new RelayCommand<object>(OpenSettings2);
            OpenSettings3Command = new RelayCommand<object>(OpenSettings3);
            OpenExportCommand = new RelayCommand<object>(OpenExport);
            ShowItemCommand = new RelayCommand<object>(ShowItem);
            RemoveItemCommand = new RelayCommand<object>(RemoveItem);
            ExportCommand = new AsyncRelayCommand<object>(Export);
            DoubleClickCommand = new RelayCommand<object>(DoubleClick);
            CopyCommand = new RelayCommand<object>(Copy);
            RefreshItemCommand = new RelayCommand(RefreshItem);
            RefreshItemAsyncCommand = new AsyncRelayCommand(RefreshItemAsync);
            ExpandAllChildrenCommand = new RelayCommand(ExpandAllChildren);
            CollapseAllChildrenCommand = new RelayCommand(CollapseAllChildren);
            // Subscribed last, so property sets made earlier in this constructor do not trigger
            // validation. Sets made in derived constructors do.
            this.PropertyChanged += OnAnyPropetyChanged;
        }
        /// <summary>
        /// Command targets and hooks are no-ops here; derived models override the ones they need.
        /// </summary>
        public virtual void OpenSettings(object obj) { }
        public virtual void OpenSettings2(object obj) { }
        public virtual void OpenSettings3(object obj) { }
        public virtual void OpenExport(object obj) { }
        public virtual void ShowItem(object obj) { }
        public virtual void RemoveItem(object obj) { }
        public virtual void DoubleClick(object obj) { }
        public virtual Task Export(object obj) { return Task.CompletedTask; }
        public virtual void Copy(object obj) { }
        public virtual Task RefreshItemAsync() { return Task.CompletedTask; }
        public virtual void RefreshItem() { }
        public virtual void Validation() { }
        public virtual void OnDataPropertyChanged(object sender, PropertyChangedEventArgs e) { }

        /// <summary>
        /// Recursively applies the search filter to the item and its children. Returns true if the item stays visible.
        /// </summary>
        /// <param name="search"></param>
        public virtual bool IsMatchFilter(string search)
        {
            // A blank or null search keeps every item visible.
            bool s = string.IsNullOrWhiteSpace(search);
            // Case-insensitive substring match, for example "lev" matches "Level 1". Name must not
            // be null when the search is not blank.
            bool m = !s && Name.ToLower().Contains(search.ToLower());
            bool n = false;
            if (Children is not null)
            {
                foreach (var item in Children)
                {
                    // No early break, so every child subtree gets its own IsFiltered updated.
                    if (item.IsMatchFilter(search)) n=true;
                }
            }

            // A match on this item overrides the children's results above: all descendants are
            // shown and the ancestors are expanded. The item itself is not expanded.
            if (m)
            {
                ShowAllChildren();
                ExpandAllParents(this);
            }
            IsFiltered = s || m || n;
            return IsFiltered;
        }

        /// <summary>
        /// Returns all selected items of the given type within the active project. If none are selected, returns the item that called the method.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public ObservableCollection<T> GetSelectedItems<T>() where T : BasePM
        {
            var ds = HostApp.GetSrv<IApplicationDialogsService>();
            // Searches the whole active project tree, not only this item's subtree.
            var oc = new ObservableCollection<T>(InheritanceHelper.GetAllChildren<T>(HostApp.GetSrv<IProjectService>().ActiveProject).Where(x => x.IsSelected).ToList());
            if (oc.Count < 1)
            {
                // When nothing is selected, this item is returned. If it is not a T, the
                // collection holds a single null.
                T item = this as T;
                oc = new ObservableCollection<T>() { item };
            }
            return oc;
        }
        public virtual object GetSortKey()
        {
            return Name;
        }
        public virtual void SortChildren() { }
        /// <summary>
        /// Sets this item to true only when all children are filled. For example, children [true,
        /// false] give false. The item then pushes the result up to its parent. Explicit recursion
        /// is needed because setting IsDataFilled is ignored by OnAnyPropetyChanged.
        /// </summary>
        public virtual void DataFilledValidation()
        {
            // Leaves and empty lists keep their current IsDataFilled.
            if (Children is null || Children.Count == 0) return;
            IsDataFilled= Children.All(child => child.IsDataFilled);
            if (Parent is null) return;
            Parent.DataFilledValidation();
        }
        public virtual void ExpandAllChildren()
        {
            if (Children is null) return;
            // All() is also true for an empty list, so items with no children or only virtual
            // children keep their expander state.
            if (Children.All(x => x.IsVirtual)) return;
            IsExpanded = true;
            foreach (var child in Children)
            {
                // Virtual children are skipped, and so is their subtree.
                if (child is not null && !child.IsVirtual) child.ExpandAllChildren();
            }
        }
        public virtual void CollapseAllChildren()
        {
            if (Children is null) return;
            // Same rule as ExpandAllChildren: no children or only virtual children leave the state
            // unchanged.
            if (Children.All(x => x.IsVirtual)) return;
            IsExpanded = false;
            foreach (var child in Children)
            {
                if (child is not null && !child.IsVirtual) child.CollapseAllChildren();
            }
        }
        private void OnAnyPropetyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Without this guard, setting IsDataFilled inside DataFilledValidation would re-enter
            // the handler on every set and never end.
            if (e.PropertyName == nameof(IsDataFilled)) return;
            DataFilledValidation();
        }

        /// <summary>
        /// Expands the ancestors of the given item, not the item itself. The Parent chain must end
        /// in null.
        /// </summary>
        public void ExpandAllParents(BasePM item)
        {
            if (item.Parent is null) return;
            item.Parent.IsExpanded = true;
            ExpandAllParents(item.Parent);
        }

        /// <summary>
        /// Marks every descendant as passing the filter. Virtual ones remain hidden through
        /// IsVisisble.
        /// </summary>
        public void ShowAllChildren()
        {
            if (Children is null) return;
            foreach (var child in Children)
            {
                child.IsFiltered = true;
                child.ShowAllChildren();
            }
        }

        public void RefreshTree(DependencyObject p)
        {
            // Refreshes the nearest Frame above p in the visual tree; does nothing when there is
            // none.
            ControlsHelper.FindParent<Frame>(p)?.Refresh();
        }

        public void WriteError(Exception ex)
        {
            string msg = ExceptionMsg.GetMsg(ex);
            // The formatted message is shown on the notification page first, then logged.
            PageManager.SetActivePage<Pages.NotificationPage>(msg, null);
            LogSrv.Instance.Error(msg);
        }
        public string GetPropertyName()
        {
           // Frame 1 is the caller. The name is returned only when the caller is a property
           // getter, for example get_CONTEXT_MENU_BTN_EDIT gives CONTEXT_MENU_BTN_EDIT. Any other
           // caller gets an empty string.
           return new StackTrace().GetFrame(1)?.GetMethod() is MethodBase method && method.IsSpecialName && method.Name.StartsWith("get_") ? method.Name.Substring(4) : string.Empty;
        }
    }
}
