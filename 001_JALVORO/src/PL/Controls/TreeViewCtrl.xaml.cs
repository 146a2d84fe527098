/*
 * Exposes a tree's item collection, its search text and an IsShowId flag as dependency properties
 * so they can be bound from XAML. The defaults are an empty collection, an empty string and false.
 */
using System.Collections.ObjectModel;
using System.Windows;
using RENTERIX.PL.Models;

namespace RENTERIX.PL.Controls;

public partial class TreeViewCtrl
{
    public static readonly DependencyProperty TreeItemsProperty = DependencyProperty.Register(StringTable.Get(20216), typeof(ObservableCollection<TreeItemM>), typeof(TreeViewCtrl), new PropertyMetadata(new ObservableCollection<TreeItemM>()));
    /// <summary>
    /// The default is an empty string rather than null, so the getter returns text unless a caller
    /// sets null explicitly.
    /// </summary>
    public static readonly DependencyProperty SearchCriteriaProperty = DependencyProperty.Register(StringTable.Get(12482), typeof(string), typeof(TreeViewCtrl), new PropertyMetadata(string.Empty));
    /// <summary>
    /// The flag starts false and changes only when the owner sets or binds it.
    /// </summary>
    public static readonly DependencyProperty IsShowIdProperty = DependencyProperty.Register(StringTable.Get(12350), typeof(bool), typeof(TreeViewCtrl), new PropertyMetadata(false));

    public ObservableCollection<TreeItemM> TreeItems
    {
        get => (ObservableCollection<TreeItemM>)GetValue(TreeItemsProperty);
        set => SetValue(TreeItemsProperty, value);
    }

    public string SearchCriteria
    {
        get => (string)GetValue(SearchCriteriaProperty);
        set => SetValue(SearchCriteriaProperty, value);
    }

    public bool IsShowId
    {
        get => (bool)GetValue(IsShowIdProperty);
        set => SetValue(IsShowIdProperty, value);
    }

    public TreeViewCtrl() => InitializeComponent();
}
