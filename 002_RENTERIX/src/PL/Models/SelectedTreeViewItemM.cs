/*
 * A node model for a tree of host elements. Each node holds a title, a numeric object id, type and
 * instance details, and a collection of child nodes. Expanding, collapsing, clearing and filtering
 * each walk recursively through Childs and set the display flags IsExpanded, IsVisible and
 * IsMatchSearchCriteria on every node. Two commands send this node's object id to the
 * IDataProvider, which shows either the element or its type.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using TCADCATCOM.PL.Models;
using RENTERIX.DL;
using RENTERIX.PL.ViewModels;

namespace RENTERIX.PL.Models;

public class SelectedTreeViewItemM : BaseM, ISelectedTreeViewItemM
{
    #region DataMembers        

    /// <summary>
    /// Backs RvtObjId, and its decimal text is also searched by IsCriteriaMatched.
    /// </summary>
    long ProID=0;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    string _Type_Uid = string.Empty;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    string _Inst_UId = string.Empty;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    string _Inst_Category_Name = string.Empty;
    //Famaliy
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    string _Type_FamilyName = string.Empty;
    //Type
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    string _Type_Name = string.Empty;
    string _Title = string.Empty;

    bool  isExpanded =false;

    bool isRvtObj= false;

    ObservableCollection<CatalogIdM> _CatalogIds = new ObservableCollection<CatalogIdM>();

    public ObservableCollection<CatalogIdM> CatalogIds
    {
        get { return _CatalogIds; }
        set
        {
            SetProperty(ref _CatalogIds, value);
            OnPropertyChanged();
        }
    }

    bool isMatchSearchCriteria;

    /// <summary>
    /// This setter and the other plain Type and Inst setters below store the value without a change
    /// notification, so bindings do not pick up later changes.
    /// </summary>
    public string Type_Uid
    {
        get => _Type_Uid;
        set => _Type_Uid = value;
    }

    public string Inst_UId
    {
        get => _Inst_UId;

        set => _Inst_UId = value;
    }

    public string Inst_Category_Name
    {
        get => _Inst_Category_Name;

        set => _Inst_Category_Name = value;
    }

    public string Type_FamilyName
    {
        get => _Type_FamilyName;

        set => _Type_FamilyName = value;
    }
    public string Type_Name
    {
        get => _Type_Name;

        set => _Type_Name = value;
    }

    public string Title
    {
        get { return _Title; }
        set { SetProperty(ref _Title, value); OnPropertyChanged(); }
    }


    public long RvtObjId
    {
        get { return ProID; }
        set { SetProperty(ref ProID, value); OnPropertyChanged(); }
    }


    public bool IsExpanded
    {
        get { return isExpanded; }
        set { SetProperty(ref isExpanded, value); OnPropertyChanged(); }
    }

    public bool IsRvtObj
    {
        get { return isRvtObj; }
        set { SetProperty(ref isRvtObj, value); OnPropertyChanged(); }
    }
    
    #endregion

    public SelectedTreeViewItemM()
    {
        registerCommands();
    }

    /// <summary>
    /// Works through the tree top-down. A type node is always collapsed, even when isExpand is
    /// true, while its children are still expanded. Every node visited has its match flag cleared
    /// and is made visible again.
    /// </summary>
    public void DoExpandAll(bool isExpand)
    {
        if (isExpand && !IsType)
            Expand();
        else
            Collapse();

        if (Childs != null)
        {
            foreach (SelectedTreeViewItemM child in Childs)
            {
                child.DoExpandAll(isExpand);
            }
        }

    }

    private void Expand()
    {
        IsExpanded = true;
        IsMatchSearchCriteria = false;
        IsVisible = true;
    }

    private void Collapse()
    {
        IsExpanded = false;
        IsMatchSearchCriteria = false;
        IsVisible = true;
    }

    /// <summary>
    /// Resets the whole subtree to collapsed, unmatched and visible, which removes any filter
    /// result.
    /// </summary>
    public void ClearFilterTreeViewItem()
    {
        Collapse();
        if (Childs != null)
        {
            foreach (SelectedTreeViewItemM child in Childs)
            {
                child.ClearFilterTreeViewItem();
            }
        }

    }

    /// <summary>
    /// Filters children first so that each node knows whether a descendant matched. A node stays
    /// visible if it or any descendant matches, and it is expanded only when a descendant matched.
    /// For example, with a parent titled "Walls" and a child titled "Door 12", the search "door"
    /// leaves the child matched and visible and the parent visible and expanded. Empty or null text
    /// clears the subtree and returns true.
    /// </summary>
    public bool FilterTreeViewItem(string searchText)
    {
        bool treeItemChildMatched = false;
        if (string.IsNullOrEmpty(searchText))
        {
            ClearFilterTreeViewItem();
            return true;
        }

        if (Childs != null)
        {
            // The loop has no break, so every child is filtered and has its flags set, even after
            // one child has matched.
            foreach (SelectedTreeViewItemM child in Childs)
            {
                if (child.FilterTreeViewItem(searchText))
                {
                    treeItemChildMatched = true;
                }
            }
        }

        IsMatchSearchCriteria = IsCriteriaMatched(searchText);
        IsExpanded = treeItemChildMatched;
        IsVisible = IsMatchSearchCriteria | treeItemChildMatched;

        return IsMatchSearchCriteria | treeItemChildMatched;

    }

    /// <summary>
    /// Compares case-insensitively against the title or the decimal id. For example, RvtObjId 12345
    /// matches the criteria "234". The criteria must not be null, which FilterTreeViewItem ensures
    /// before calling this.
    /// </summary>
    bool IsCriteriaMatched(string criteria)
    {
        bool result = false;

        if (_Title.ToLower().Contains(criteria.ToLower()) || ProID.ToString().ToLower().Contains(criteria.ToLower()))
        {
            result = true;
        }

        return result;
    }

    ObservableCollection<SelectedTreeViewItemM> childs = new ObservableCollection<SelectedTreeViewItemM>();
    public ObservableCollection<SelectedTreeViewItemM> Childs
    {
        get { return childs; }
        set
        {
            SetProperty(ref childs, value);
            OnPropertyChanged();
        }
    }


    public bool IsInstance
    {
        get { return isInstance; }
        set { SetProperty(ref isInstance, value); OnPropertyChanged(); }
    }

    public bool IsType
    {
        get { return isType; }
        set { SetProperty(ref isType, value); OnPropertyChanged(); }
    }

    public bool IsVisible
    {
        get { return isVisible; }
        set { SetProperty(ref isVisible, value); OnPropertyChanged(); }
    }

    bool isInstance = false;
    bool isType = false;
    bool isVisible = true;

    public bool IsMatchSearchCriteria
    {
        get { return isMatchSearchCriteria; }
        set { SetProperty(ref isMatchSearchCriteria, value); OnPropertyChanged(); }
    }

    #region ICommands

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    RelayCommand _ShowSelectedOnRevitCmd;
    public RelayCommand ShowSelectedOnRevitCmd
    {
        get => _ShowSelectedOnRevitCmd;
        private set => _ShowSelectedOnRevitCmd = value;
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    RelayCommand _ShowSelectedCatalogElementsOnRevitCmd;
    public RelayCommand ShowSelectedTypeOnRevitCmd
    {
        get => _ShowSelectedCatalogElementsOnRevitCmd;
        private set => _ShowSelectedCatalogElementsOnRevitCmd = value;
    }

    /// <summary>
    /// Called from the constructor, so both commands exist before any binding reads them. Both
    /// CanExecute checks always return true.
    /// </summary>
    private void registerCommands()
    {
        ShowSelectedOnRevitCmd = new RelayCommand(
            () => ShowSelectedOnRevit_CmdExecute(),
            () => ShowSelectedOnRevit_CmdCanExecute());

        ShowSelectedTypeOnRevitCmd = new RelayCommand(
            () => ShowSelectedTypeOnRevit_CmdExecute(),
            () => ShowSelectedTypeOnRevit_CmdCanExecute());
    }

    /// <summary>
    /// Wraps this node's single id in a list for the provider call.
    /// </summary>
    private void ShowSelectedOnRevit_CmdExecute()
    {
        var wObjects = new System.Collections.Generic.List<long> { RvtObjId };
        HostApp.IHstApp.GetService<IDataProvider>().OnShowSelectedOnRevit(wObjects);
    }

    private bool ShowSelectedOnRevit_CmdCanExecute()
    {
        return true;
    }


    /// <summary>
    /// Passes the same single-id list as the element command, but to the provider's type-display
    /// method.
    /// </summary>
    private void ShowSelectedTypeOnRevit_CmdExecute()
    {
        var mvModel = HostApp.IHstApp.GetService<MainVM>();
        var wObjects = new System.Collections.Generic.List<long> { RvtObjId };

        HostApp.IHstApp.GetService<IDataProvider>().OnShowSelectectedTypeOnRevit(wObjects);

    }

    private bool ShowSelectedTypeOnRevit_CmdCanExecute()
    {
        return true;
    }


    #endregion

}
