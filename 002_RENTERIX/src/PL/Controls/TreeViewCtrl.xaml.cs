/*
 * Exposes the tree control's items, search text and id flag as WPF dependency properties, so they
 * can be bound or set from code through CLR wrappers over GetValue and SetValue.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using RENTERIX.PL.Models;


namespace RENTERIX.PL.Controls;

/// <summary>
/// Логика взаимодействия для TreeViewCtrl.xaml
/// </summary>
public partial class TreeViewCtrl
{
	/// <summary>
	/// The empty default collection is created once, when the property is registered.
	/// </summary>
	public static readonly DependencyProperty TreeItemsProperty =
			DependencyProperty.Register(nameof(TreeItems),
				typeof(ObservableCollection<TreeItemM>), typeof(TreeViewCtrl),
				new PropertyMetadata(new ObservableCollection<TreeItemM>()));

	/// <summary>
	/// Defaults to an empty string rather than null, although the wrapper property is typed as
	/// nullable.
	/// </summary>
	public static readonly DependencyProperty SearchCriteriaProperty =
	DependencyProperty.Register(nameof(SearchCriteria),
		typeof(string), typeof(TreeViewCtrl),
		new PropertyMetadata(string.Empty));

	public static readonly DependencyProperty IsShowIdProperty =
		DependencyProperty.Register(nameof(IsShowId),
			typeof(bool), typeof(TreeViewCtrl),
			new PropertyMetadata(false));

	public ObservableCollection<TreeItemM>? TreeItems
	{
		get => (ObservableCollection<TreeItemM>)GetValue(TreeItemsProperty);
		set => SetValue(TreeItemsProperty, value);
	}

	public string? SearchCriteria
	{
		get => (string)GetValue(SearchCriteriaProperty);
		set => SetValue(SearchCriteriaProperty, value);
	}

	public bool IsShowId
	{
		get => (bool)GetValue(IsShowIdProperty);
		set => SetValue(IsShowIdProperty, value);
	}

	public TreeViewCtrl()
	{
		InitializeComponent();
	}


	void TreeView_SelectedItemChanged(object sender,
		RoutedPropertyChangedEventArgs<object> e)
	{
		// Ends the handler for any selection that is not a TreeItemM, including null when the
		// selection is cleared.
		if (e.NewValue is not TreeItemM item)
		{
			return;
		}
	}
}
