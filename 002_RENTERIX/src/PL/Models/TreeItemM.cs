/*
 * A node model for the catalog tree. Each node holds an item id, a description, pricing, unit
 * details, a data payload and child nodes. Two filtering approaches set the display flags
 * IsVisible, IsExpanded and IsMatchSearchCriteria. FilterTreeViewItem works bottom-up through
 * return values. findItemsByCriteria2 works top-down and keeps the path of ancestors on a stack.
 * Clone makes a deep copy of the child tree and of the attached data.
 */
using System.Collections.ObjectModel;
using System.Windows;

using CommunityToolkit.Mvvm.Input;
using TCADCATCOM.PL.Models;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System;

namespace RENTERIX.PL.Models;

public class TreeItemM : BaseM, ITreeItemM, ICloneable
{
    #region DataMembers        
    ObservableCollection<TreeItemM> _Children = new ObservableCollection<TreeItemM>();
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    string _ItemId = string.Empty;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    string _Description = string.Empty;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    string _ItemCategoryName = string.Empty;
    #endregion

    #region Contructors
    /// <summary>
    /// Registers TestCmd and starts the node collapsed, unmatched and visible.
    /// </summary>
    public TreeItemM()
    {
        registerCommand();
        revealTreeViewItemCommands();
    }

    /// <summary>
    /// Resets only the three display flags, and ClearFilterTreeViewItem reuses it on each node.
    /// </summary>
    private void revealTreeViewItemCommands()
    {
        IsExpanded = false;
        IsMatchSearchCriteria = false;
        IsVisible = true;
    }

    #endregion


    #region Methods
    public void ClearFilterTreeViewItem()
    {
        revealTreeViewItemCommands();

        if (Children != null)
        {
            foreach (TreeItemM child in Children)
            {
                child.ClearFilterTreeViewItem();
            }
        }

    }

    /// <summary>
    /// Walks the tree depth-first. The stack holds the ancestors of the current node: the node is
    /// pushed before its children are visited and popped afterwards. A matching node marks itself
    /// and every ancestor as matched and visible, and it expands the ancestors. A node that does
    /// not match is hidden, but a matching descendant found later makes it visible again. For
    /// example, with A &gt; B &gt; C where only C's description contains "door", A and B are first
    /// hidden, and then C's match reveals and expands both. Because IsCriteriaMatched rejects empty
    /// criteria, an empty search hides every node.
    /// </summary>
    internal void findItemsByCriteria2(string criteria, Stack<TreeItemM> control)
    {
        if (this.IsCriteriaMatched(criteria))
        {

            this.IsMatchSearchCriteria = true;
            this.IsVisible = true;

            foreach (var item in control)
            {

                item.IsMatchSearchCriteria = true;
                item.IsVisible = true;
                item.IsExpanded = !string.IsNullOrEmpty(criteria);

                // Goes through the ancestor's whole subtree and clears the match flag only on
                // leaves that do not match. Inner nodes keep the flag that was just set. The
                // subtree is walked again for each ancestor on the stack.
                void toggleControlVisibilityAccordingToCriteria(string searchCriteria, TreeItemM item)
                {

                    foreach (TreeItemM child in item.Children)
                    {

                        if (child.IsLeaf && !child.IsCriteriaMatched(searchCriteria))
                        {
                            child.IsMatchSearchCriteria = false;
                        }

                        toggleControlVisibilityAccordingToCriteria(searchCriteria, child);
                    }
                }


                toggleControlVisibilityAccordingToCriteria(criteria, item);

            }

            // The matching node itself stays collapsed; only its ancestors are expanded.
            this.IsExpanded = false;

        }
        else
        {
            this.IsMatchSearchCriteria = false;
            this.IsVisible = false;
        }

        control.Push(this);

        foreach (var item in this.Children)
            item.findItemsByCriteria2(criteria, control);

        control.Pop();
    }

    /// <summary>
    /// Null or empty criteria never match. Otherwise the criteria is compared case-insensitively as
    /// a substring of ItemId or Description.
    /// </summary>
    public bool IsCriteriaMatched(string criteria)
    {
        var isMatched = false;

        if (string.IsNullOrEmpty(criteria))
        {
            return isMatched;
        }


        if (compareCriteria(ItemId, criteria) || compareCriteria(Description, criteria))
        {
            return true;
        }

        return isMatched;
    }

    private bool compareCriteria(string value, string criteria)
    {
        if (value.ToLower().Contains(criteria.ToLower())) return true;

        return false;
    }

    /// <summary>
    /// Works the same way as the bottom-up filter on the other tree model. Children are filtered
    /// first, a node is visible if it or a descendant matches, and it is expanded only when a
    /// descendant matched. Empty or null text clears the subtree and returns true.
    /// </summary>
    public bool FilterTreeViewItem(string searchText)
    {
        bool treeItemChildMatched = false;
        if (string.IsNullOrEmpty(searchText))
        {
            ClearFilterTreeViewItem();
            return true;
        }

        if (Children != null)
        {
            foreach (TreeItemM child in Children)
            {
                if (child.FilterTreeViewItem(searchText))
                {
                    treeItemChildMatched = true;
                }
            }
        }

        IsMatchSearchCriteria = IsSearchTextMatched(searchText);
        IsExpanded = treeItemChildMatched;
        IsVisible = IsMatchSearchCriteria | treeItemChildMatched;

        return IsMatchSearchCriteria | treeItemChildMatched;
    }

    /// <summary>
    /// Has no empty check because FilterTreeViewItem handles empty text before calling it. ItemId
    /// and Description must be non-null.
    /// </summary>
    bool IsSearchTextMatched(string searchText)
    {
        var result = false;

        if (ItemId.ToLower().Contains(searchText.ToLower()) || Description.ToLower().Contains(searchText.ToLower()))
        {
            result = true;
        }

        return result;
    }

    #endregion
    #region Properties
    public ObservableCollection<TreeItemM> Children
    {
        get { return _Children; }
        set
        {
            SetProperty(ref _Children, value);
            OnPropertyChanged();
        }
    }

    public string ItemId
    {
        get { return _ItemId; }
        set { SetProperty(ref _ItemId, value); OnPropertyChanged(); }
    }

    public string Description
    {
        get { return _Description; }
        set { SetProperty(ref _Description, value); OnPropertyChanged(); }
    }

    public int CatUnitId
    {
        get { return _CatUnitId; }
        set { SetProperty(ref _CatUnitId, value); OnPropertyChanged(); }
    }
    int _CatUnitId;


    public string ItemCategoryName
    {
        get { return _ItemCategoryName; }
        set { SetProperty(ref _ItemCategoryName, value); OnPropertyChanged(); }
    }


    /// <summary>
    /// A node counts as a leaf when its Children collection is empty.
    /// </summary>
    public bool IsLeaf
    {
        get { return !Children.Any(); }
    }
    UnitsCatalogM _UnitsCatalogM;
    public UnitsCatalogM UnitsCatalogM
    {
        get { return _UnitsCatalogM; }
        set { SetProperty(ref _UnitsCatalogM, value); OnPropertyChanged(); }
    }

    string _Unit;

    public string Unit
    {
        get { return _Unit; }
        set { SetProperty(ref _Unit, value); OnPropertyChanged(); }
    }

    int _Quantity;

    public int Quantity
    {
        get { return _Quantity; }
        set { SetProperty(ref _Quantity, value); OnPropertyChanged(); }
    }

    double _Price;

    public double Price
    {
        get { return _Price; }
        set { SetProperty(ref _Price, value); OnPropertyChanged(); }
    }

    bool isPrice;

    public bool IsPrice
    {
        get { return isPrice; }
        set { SetProperty(ref isPrice, value); OnPropertyChanged(); }
    }

    /// <summary>
    /// Simplifies to: Description is non-empty, and the item is either priced (IsPrice is set or
    /// Price is non-zero) or has an ItemCategoryName. For example, with Description "x", Price 0,
    /// IsPrice false and no category the result is false, and Price 5 makes it true.
    /// </summary>
    public bool IsCatalogElement
    {
        get
        {
            if (!((!isPrice && Price == 0) || string.IsNullOrEmpty(_Description)) || (!string.IsNullOrEmpty(ItemCategoryName) && !string.IsNullOrEmpty(_Description)))
            {
                return true;
            }

            return false;
        }
    }

    bool isExpanded;

    public bool IsExpanded
    {
        get { return isExpanded; }
        set { SetProperty(ref isExpanded, value); OnPropertyChanged(); }
    }

    bool isVisible = true;

    public bool IsVisible
    {
        get { return isVisible; }
        set { SetProperty(ref isVisible, value); OnPropertyChanged(); }
    }

    bool isNol = false;

    public bool IsNote
    {
        get { return isNol; }
        set { SetProperty(ref isNol, value); OnPropertyChanged(); }
    }

    public bool IsFound;

    bool isMatchSearchCriteria = false;

    public bool IsMatchSearchCriteria
    {
        get { return isMatchSearchCriteria; }
        set { SetProperty(ref isMatchSearchCriteria, value); OnPropertyChanged(); }
    }


    IDataItemM itemM;

    public IDataItemM Data
    {
        get { return itemM; }
        set { SetProperty(ref itemM, value); OnPropertyChanged(); }
    }

    #endregion

    #region ICommands

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    RelayCommand _TestCmd;
    public RelayCommand TestCmd
    {
        get => _TestCmd;
        private set => _TestCmd = value;
    }



    /// <summary>
    /// Runs from the constructor so that TestCmd exists before binding, and its CanExecute always
    /// returns true.
    /// </summary>
    private void registerCommand()
    {
        TestCmd = new RelayCommand(
           () => test_CmdExecute(),
           () => test_CmdCanExecute());
    }

    //Test
    private void test_CmdExecute()
    {


    }
    private bool test_CmdCanExecute()
    {
        bool result = true;

        return result;
    }

    #endregion
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    double _ActualWidth;
    public double ActualWidth
    {
        get => _ActualWidth;
        // Raises its notification only through SetProperty, with no extra OnPropertyChanged call.
        set => SetProperty(ref _ActualWidth, value);
    }

    /// <summary>
    /// MemberwiseClone copies every field shallowly. Data and a non-null UnitsCatalogM are then
    /// replaced with their own clones, and Children with a new collection of recursively cloned
    /// nodes, so the copy shares no child node with the source. Data must be non-null here because,
    /// unlike UnitsCatalogM, it is cloned without a check.
    /// </summary>
    public object Clone()
    {
        TreeItemM newNode = (TreeItemM)MemberwiseClone();

        //clone children oc
        ObservableCollection<TreeItemM> oc = new ObservableCollection<TreeItemM>();
        
        newNode.Data = (IDataItemM)Data.Clone();

        foreach (var item in Children)
        {
            oc.Add((TreeItemM)item.Clone());
        }
        if(UnitsCatalogM!=null)
        {
            newNode.UnitsCatalogM = (UnitsCatalogM)UnitsCatalogM.Clone();
        }


        // add child

        newNode.Children = oc;

        return newNode;
    }
}
