/*
 * Builds and filters a searchable tree of items for a browser view. BrowserTreeVM holds the root
 * node collection and the search text. Its search and clear commands replace the whole collection
 * with nodes built by the catalog given to its constructor, while ApplyFilter walks the existing
 * nodes and changes their match, visibility and expansion flags in place. BaseTreeItemM is the
 * node: it copies a TreeItemM hierarchy recursively, and its filter passes a stack of ancestors
 * down the recursion so that a match can open and show the nodes above it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Collections.ObjectModel;
using RENTERIX.PL.Models;
using System.Windows;
using System.Windows.Input;

using CommunityToolkit.Mvvm.ComponentModel;
using System.Windows.Threading;

namespace RENTERIX.PL.ViewModels
{
    #region BaseTreeVM
    /// <summary>
    /// Base for view models that need the dispatcher of the thread that creates them; the second
    /// constructor lets a caller supply a dispatcher instead.
    /// </summary>
    public abstract class BaseTreeVM : BaseTree
    {
        public BaseTreeVM()
        {
            // Get dispatcher so the we can update UI. 
            this.dispatcher = Dispatcher.CurrentDispatcher;
        }

        public BaseTreeVM(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }
    }
    #endregion

    #region BM
    public abstract class BM : BaseTree
    {
        public BM()
        {
            // Get dispatcher so the we can update UI. 
            this.dispatcher = Dispatcher.CurrentDispatcher;
        }

        public BM(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }
    }
    #endregion

    public class BrowserTreeVM : BaseTreeVM
    {
        #region BrowserTreeM
        /// <summary>
        /// The search and clear commands assign a new collection here instead of editing the old
        /// one; the setter raises a change only when the reference differs.
        /// </summary>
        public ObservableCollection<BaseTreeItemM> NodesColl
        {
            get
            {
                return root;
            }
            set
            {
                if (root != value)
                {
                    root = value;
                    Notify(Const.ResourceString_NodesColl);
                }
            }
        }
        ObservableCollection<BaseTreeItemM> root = new ObservableCollection<BaseTreeItemM>();
        #endregion
        #region others properties
        public string CurrentCriteria
        {
            get
            {
                return _criteria;
            }
            set
            {
                if (_criteria != value)
                {
                    _criteria = value;
                    Notify(Const.ResourceString_CurrentCriteria);
                }
            }
        }
        string _criteria;
        #endregion
        #region commands
        public ICommand ClearFilterCmd
        {
            get
            {
                return _clearFilterCmd;
            }
            set
            {
                _clearFilterCmd = value;
            }
        }
        ICommand _clearFilterCmd;
        public ICommand SearchCmd
        {
            get
            {
                return _searchCmd;
            }
            set
            {
                _searchCmd = value;
            }
        }
        ICommand _searchCmd;
        #endregion
        /// <summary>
        /// Source of rebuilt trees; with the parameterless constructor it stays null, and then the
        /// search and clear commands leave NodesColl unchanged.
        /// </summary>
        readonly CatalogM _cat = null;
        #region constructors
        public BrowserTreeVM()
            : base()
        {
            InitCommand();
        }
        public BrowserTreeVM(CatalogM cat)
            : this()
        {
            _cat = cat;
        }
        #endregion
        #region methods
        void InitCommand()
        {

            _clearFilterCmd = new ORelayCommand(_clearFilterCmd_execute, _clearFilterCmd_canExecute);
            _searchCmd = new ORelayCommand(_searchCmd_execute, _searchCmd_canExecute);
        }
        #endregion

        #region clear bencrum
        public bool canClearFilter()
        {
            return true;
        }
        /// <summary>
        /// Empties the search text and, when a catalog is present, replaces the tree with the
        /// catalog's Convert1 result.
        /// </summary>
        void _clearFilterCmd_execute(object a)
        {
            CurrentCriteria = string.Empty;
            if (_cat != null)
                NodesColl = new ObservableCollection<BaseTreeItemM>(_cat.Convert1());
        }
        #endregion

        #region search
        public bool canSearch()
        {
            return true;
        }
        void _searchCmd_execute(object a)
        {
            searchProcessor();
        }
        /// <summary>
        /// Rebuilds the tree from the catalog using the current criteria; the nodes' own filter is
        /// not used on this path.
        /// </summary>
        void searchProcessor()
        {
            if (!(_cat == null))
            {
                NodesColl = new ObservableCollection<BaseTreeItemM>(_cat.Convert2(null, CurrentCriteria));
            }
        }
        #endregion

        #region filter tree
        /// <summary>
        /// Filters the current tree in place instead of rebuilding it, starting each root node with
        /// an empty ancestor stack.
        /// </summary>
        public void ApplyFilter()
        {
            foreach (BaseTreeItemM node in NodesColl)
            {
                filterTree(node);
            }
        }
        /// <summary>
        /// The work is queued on the host view's dispatcher at background priority, so it runs
        /// later on the UI thread, and ApplyFilter returns before any flag changes.
        /// </summary>
        void filterTree(BaseTreeItemM node)
        {
            HostApp.HostView.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => node.filterThreeItems(CurrentCriteria, new Stack<BaseTreeItemM>())));
        }
        #endregion

        #region Command predicates
        bool _clearFilterCmd_canExecute(object a)
        {
            return canClearFilter();
        }


        bool _searchCmd_canExecute(object a)
        {
            return canSearch();
        }
        #endregion
    }
    public class BaseTreeItemM : BM
    {
        #region Properties
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                if (_title != value)
                {
                    _title = value;
                    Notify(Const.ResourceString_Title);
                }
            }
        }
        string _title;

        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                if (_isVisible != value)
                {
                    _isVisible = value;
                    Notify(Const.ResourceString_IsVisible);
                }
            }
        }
        bool _isVisible;

        public object Data
        {
            get
            {
                return _data;
            }
            set
            {
                if (_data != value)
                {
                    _data = value;
                    Notify(Const.ResourceString_Data);
                }
            }
        }
        object _data;

        public BaseTreeItemM Parent
        {
            get
            {
                return _parent;
            }
            set
            {
                if (_parent != value)
                {
                    _parent = value;
                    Notify(Const.ResourceString_Parent);
                }
            }
        }
        BaseTreeItemM _parent;

        public ObservableCollection<BaseTreeItemM> Children
        {
            get
            {
                return children;
            }
            set
            {
                if (children != value)
                {
                    children = value;
                    Notify(Const.ResourceString_Children);
                }
            }
        }
        ObservableCollection<BaseTreeItemM> children = new ObservableCollection<BaseTreeItemM>();

        public bool IsHasError
        {
            get
            {
                return _isHasError;
            }
            set
            {
                if (_isHasError != value)
                {
                    _isHasError = value;
                    Notify(Const.ResourceString_IsHasError);
                }
            }
        }
        bool _isHasError;

        /// <summary>
        /// Changing IsMatch also sets IsVisible to the same value, but only on an actual change, so
        /// a node whose IsVisible was set directly can differ from IsMatch.
        /// </summary>
        public bool IsMatch
        {
            get
            {
                return _isMatch;
            }
            set
            {
                if (_isMatch != value)
                {
                    _isMatch = value;
                    Notify(Const.ResourceString_IsMatch);
                    IsVisible = _isMatch;
                }
            }
        }
        bool _isMatch = true;
        /// <summary>
        /// Opening a node marks each current child as matched, which makes an unmatched child
        /// visible; closing a node leaves its children alone.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    if (_isExpanded)
                    {
                        foreach (var node in Children)
                            node.IsMatch = true;
                    }
                    Notify(Const.ResourceString_IsExpanded);
                }
            }
        }
        bool _isExpanded;
        public bool IsLeaf
        {
            get
            {
                return !Children.Any();
            }
        }
        #endregion
        public BaseTreeItemM()
            : base()
        {
            InitCommand();
        }

        #region Constructors
        /// <summary>
        /// Copies a TreeItemM and its descendants, shown and collapsed; the copies get no Parent,
        /// so uncollapseAndDisplay cannot climb from them.
        /// </summary>
        public BaseTreeItemM(TreeItemM otherObjType)
            : this()
        {
            Title = otherObjType.ItemId + " " + otherObjType.Description;                     
            IsVisible = true;               
            IsExpanded = false;
            otherObjType.Children.ToList().ForEach(x => Children.Add(new BaseTreeItemM(x)));
            
        }
        /// <summary>
        /// Copies a TreeItemM subtree while filtering it. Parent is assigned before the match test
        /// so the upward walk can start from it. Only the title is lowercased, so criteria is
        /// expected in lowercase and must not be null; for criteria "wall", the title "W1 Wall"
        /// becomes "w1 wall" and matches.
        /// </summary>
        public BaseTreeItemM(TreeItemM otherObjType, BaseTreeItemM parent, string criteria)
            : this()
        {
            Title = otherObjType.ItemId + " " + otherObjType.Description;

            Parent = parent;
            if (Title.ToLower().Contains(criteria))
            {
                IsVisible = true;
                IsExpanded = true;
                uncollapseAndDisplay(Parent);
            }
            else
            {
                IsVisible = false;
                IsExpanded = false;
            }
            otherObjType.Children.ToList().ForEach(x => Children.Add(new BaseTreeItemM(x, this, criteria)));
        
        }
        /// <summary>
        /// Climbs the Parent chain, showing and expanding each ancestor, and stops at a null
        /// Parent.
        /// </summary>
        void uncollapseAndDisplay(BaseTreeItemM node)
        {
            if(node != null)
            {
                node.IsVisible = true;
                node.IsExpanded = true;
                uncollapseAndDisplay(node.Parent);
            }
        }

        #endregion

        void InitCommand()
        {
            
        }

        #region filters

        /// <summary>
        /// With empty criteria, this node and every ancestor on the stack are matched and
        /// collapsed. deepiFilter then runs under each ancestor, and because FoundCriteria is false
        /// for empty text, it unmatches the leaves beneath them. The node itself ends visible,
        /// since IsVisible is set directly at the end.
        /// </summary>
        void matchNoCriteria(string criteria, Stack<BaseTreeItemM> group)
        {
            IsMatch = true;
            foreach (BaseTreeItemM item in group)
            {
                item.IsMatch = true;
                item.IsExpanded = false;
                deepiFilter(criteria, item);
            }

            IsExpanded = false;
            IsVisible = true;
        }

        /// <summary>
        /// The ancestors are expanded before deepiFilter runs. Expanding them marks their children
        /// matched, and deepiFilter then unmatches the leaves that lack the criteria, so that
        /// hiding takes effect last.
        /// </summary>
        void matchPositiveCriteria(string criteria, Stack<BaseTreeItemM> group)
        {
            IsMatch = true;
            IsVisible = true;

            foreach (BaseTreeItemM item in group)
            {
                item.IsVisible = true;
                item.IsMatch = true;
                item.IsExpanded = !String.IsNullOrEmpty(criteria);
                deepiFilter(criteria, item);
            }

            IsExpanded = false;
        }

        /// <summary>
        /// Hides the node through IsMatch. Its children are still visited, and a matching child
        /// shows it again through the ancestor stack.
        /// </summary>
        void matchNegativeCriteria()
        {
            IsMatch = false;
            IsVisible = false;
        }

        /// <summary>
        /// Pre-order depth-first pass: each node is classified before its children, and the stack
        /// holds the path from the root to this node's parent, nearest ancestor on top. One stack
        /// is shared by the whole pass, so the Push and Pop around the child loop must stay
        /// balanced for siblings to see the same path.
        /// </summary>
        internal void filterThreeItems(string criteria, Stack<BaseTreeItemM> group)
        {
            if (String.IsNullOrEmpty(criteria))
                matchNoCriteria(criteria, group);
            else if (FoundCriteria(criteria))
                matchPositiveCriteria(criteria, group);
            else 
                matchNegativeCriteria();            
            

            group.Push(this);
            foreach (BaseTreeItemM item in Children)
            {
                item.filterThreeItems(criteria, group);
            }
            group.Pop();
        }

        /// <summary>
        /// False for null or empty criteria; otherwise a case-insensitive substring test on Title.
        /// </summary>
        bool FoundCriteria(string criteria)
        {
            if (String.IsNullOrEmpty(criteria)) return false;
            else if (CompareStrings(Title, criteria)) return true;
            else return false;
        }

        bool CompareStrings(string kod, string criteria)
        {
            if (kod.ToLower().Contains(criteria.ToLower())) return true;
            return false;
        }

        /// <summary>
        /// Recursively visits every descendant of the given node and unmatches leaves whose title
        /// lacks the criteria; it never marks anything matched and leaves inner nodes unchanged.
        /// </summary>
        void deepiFilter(string criteria, BaseTreeItemM restBuyer)
        {            
            foreach (BaseTreeItemM item in restBuyer.Children)
            {
                if (item.IsLeaf && !item.FoundCriteria(criteria))
                {
                    item.IsMatch = false;
                }
                deepiFilter(criteria, item);
            }
        }
        #endregion
    }
}
