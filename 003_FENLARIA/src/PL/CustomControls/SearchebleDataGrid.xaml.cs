/*
 * A WPF user control that wraps an inner DataGrid. It fills the grid's columns from markup
 * content, filters rows by search text, and keeps a header master checkbox in step with each row's
 * public "IsChecked" property, which it reads and writes by reflection. Setting ItemsSource moves
 * collection-change listening to the new collection, applies the mark-disabled rule, recounts the
 * header state and reapplies the filter. Clicking the header writes its value to the rows and then
 * commits pending edits. While rows are selected, a property change on one selected row is copied
 * to the other selected rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.ComponentModel;

namespace FENLARIA.PL.CustomControls
{
	[ContentProperty(nameof(ColumnDefinitions))]
	public partial class SearchebleDataGrid : UserControl
	{
		/// <summary>
		/// Columns written as XAML content of the control land here through ContentProperty. They
		/// are copied into the inner grid only in Grid_Loaded.
		/// </summary>
		public ObservableCollection<DataGridColumn> ColumnDefinitions { get; set; } = new ObservableCollection<DataGridColumn>();

		/// <summary>
		/// Maps each selected row item to the exact delegate attached to its PropertyChanged event,
		/// so that same instance can be detached when the row leaves the selection.
		/// </summary>
		private readonly Dictionary<object, PropertyChangedEventHandler> _rowPropertyHandlers = new Dictionary<object, PropertyChangedEventHandler>();

		public SearchebleDataGrid()
		{
			InitializeComponent();
			// Column setup waits for Loaded because the content columns from the consuming markup
			// are assigned after the constructor has run.
			Loaded += Grid_Loaded;
			dataGrid.SelectionChanged += dataGrid_SelectionChanged;
		}

		public static readonly DependencyProperty IsMarkDisabledPropperty =
			DependencyProperty.Register("IsMarkDisabled", typeof(bool), typeof(SearchebleDataGrid),
				new FrameworkPropertyMetadata(false, OnIsMarkDisabledChanged));

		public bool IsMarkDisabled
		{
			get => (bool)GetValue(IsMarkDisabledPropperty);
			set => SetValue(IsMarkDisabledPropperty, value);
		}

		/// <summary>
		/// The order matters here: rows are forced to checked first, so the header recount that
		/// follows already sees the forced values.
		/// </summary>
		private static void OnIsMarkDisabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var control = (SearchebleDataGrid)d;
			control.CheckIsMarkDisabledChanged();
			control.CheakedBoxWorker();
		}

		/// <summary>
		/// DependencyProperty для колекції, що відображається в таблиці
		/// </summary>
		public static readonly DependencyProperty ItemsSourceProperty =
			DependencyProperty.Register("ItemsSource", typeof(object), typeof(SearchebleDataGrid),
				new PropertyMetadata(null, OnItemsSourceChanged));

		/// <summary>
		/// Колекція елементів для відображення в таблиці
		/// </summary>
		public object ItemsSource
		{
			get => GetValue(ItemsSourceProperty);
			set => SetValue(ItemsSourceProperty, value);
		}

		/// <summary>
		/// Listening moves to the new collection before the mark rule and the recount run on its
		/// rows. OnSearchTextChanged is called directly so the current SearchText also filters the
		/// new collection's default view.
		/// </summary>
		private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is SearchebleDataGrid control)
			{
				control.SubScription(e.OldValue as IEnumerable, e.NewValue as IEnumerable);
				control.HendlChanged();
				control.CheckIsMarkDisabledChanged();
				control.CheakedBoxWorker();
				OnSearchTextChanged(control, e);
			}
		}

		/// <summary>
		/// Only collections that implement INotifyCollectionChanged are watched. A plain list or
		/// array raises no add notifications, so the header refreshes only on the other triggers.
		/// </summary>
		private void SubScription(IEnumerable oldValue, IEnumerable newValue)
		{
			// Від'єднуємо старий
			if (oldValue is INotifyCollectionChanged oldObs)
				oldObs.CollectionChanged -= OnCollectionChanged;

			// Додаємо новий
			if (newValue is INotifyCollectionChanged newObs)
				newObs.CollectionChanged += OnCollectionChanged;
		}

		/// <summary>
		/// NewItems is null for removals and resets, so those events only recount. While
		/// IsMarkDisabled is on, each added item whose IsChecked is false is switched to true
		/// before the recount.
		/// </summary>
		private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.NewItems != null && IsMarkDisabled)
			{
				// Перебираємо всі додані елементи
				foreach (var newItem in e.NewItems)
				{
					// якщо в цьому елементі є flag IsChecked = false → скидаємо
					bool? flag = GetIsCheckedFlag(newItem);
					if (flag == false)
						SetIsCheckedFlag(newItem, isChecked: true);
				}
			}

			CheakedBoxWorker();
		}

		private void CheckIsMarkDisabledChanged()
		{
			// Turning IsMarkDisabled off returns here and leaves the rows as they are; values that
			// were forced to true are not restored.
			if (!IsMarkDisabled || dataGrid == null)
				return;

			// беремо всі елементи DataGrid
			IEnumerable items = dataGrid.ItemsSource ?? dataGrid.Items;
			var rows = items
				.Cast<object>()
				.Where(x => x != CollectionView.NewItemPlaceholder);

			foreach (var row in rows)
			{
				bool? flag = GetIsCheckedFlag(row);
				if (flag == false)
				{
					SetIsCheckedFlag(row, isChecked: true);
				}
			}
		}

		/// <summary>
		/// Returns null when the item is null, has no public instance IsChecked, or that property
		/// is neither bool nor bool?. A bool? holding null also gives null. Callers test only for
		/// false, so these rows are never forced or excluded.
		/// </summary>
		private static bool? GetIsCheckedFlag(object item)
		{
			if (item == null) return null;

			// Шукаємо публічне властивість типу bool або bool? із імям "IsChecked"
			var prop = item.GetType()
						   .GetProperty("IsChecked", BindingFlags.Public | BindingFlags.Instance);
			if (prop == null)
				return null;

			if (prop.PropertyType == typeof(bool))
				return (bool)prop.GetValue(item);
			if (prop.PropertyType == typeof(bool?))
				return (bool?)prop.GetValue(item);

			return null;
		}

		/// <summary>
		/// Callers ignore the result. It is false when the property is missing, read-only or not
		/// boolean.
		/// </summary>
		private static bool SetIsCheckedFlag(object item, bool isChecked)
		{
			return SetRowIsChecked(item, isChecked);
		}

		private void HendlChanged()
		{
		}

		/// <summary>
		/// DependencyProperty для тексту у пошуковому рядку
		/// </summary>
		public static readonly DependencyProperty SearchTextProperty =
			DependencyProperty.Register("SearchText", typeof(string), typeof(SearchebleDataGrid),
				new FrameworkPropertyMetadata(string.Empty, OnSearchTextChanged));

		public string SearchText
		{
			get => (string)GetValue(SearchTextProperty);
			set => SetValue(SearchTextProperty, value);
		}

		/// <summary>
		/// DependencyProperty для видимості CheckBox у заголовку стовпця
		/// </summary>
		public static readonly DependencyProperty MasterCheckBoxVisibilityProperty =
			DependencyProperty.Register("MasterCheckBoxVisibility", typeof(Visibility), typeof(SearchebleDataGrid),
				new FrameworkPropertyMetadata(Visibility.Visible));


		/// <summary>
		/// Видимість CheckBox у заголовку стовпця
		/// </summary>
		public Visibility MasterCheckBoxVisibility
		{
			get => (Visibility)GetValue(MasterCheckBoxVisibilityProperty);
			set => SetValue(MasterCheckBoxVisibilityProperty, value);
		}

		/// <summary>
		/// Matching is case-insensitive on item.ToString(). For example, SearchText "ab" keeps an
		/// item whose ToString() is "Tab A". An empty text shows every row. searchText is captured
		/// when the lambda is built, so the filter is rebuilt on every change.
		/// </summary>
		private static void OnSearchTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (!(d is SearchebleDataGrid control))
				return;

			var view = CollectionViewSource.GetDefaultView(control.ItemsSource);
			string searchText = control.SearchText;

			if (view != null)
			{
				view.Filter = item => string.IsNullOrEmpty(searchText) || item.ToString().ToLower().Contains(searchText.ToLower());
				view.Refresh();
			}
		}

		/// <summary>
		/// Loaded can fire again when the control is re-added to a visual tree. Clearing first
		/// stops the same column objects from being added a second time.
		/// </summary>
		private void Grid_Loaded(object sender, RoutedEventArgs e)
		{
			dataGrid.Columns.Clear();
			foreach (DataGridColumn colDef in ColumnDefinitions)
			{
				dataGrid.Columns.Add(colDef);
			}
			// Обробка зміни значення CheckBox у DataGrid через коллбек
			AddHandler(ToggleButton.CheckedEvent, new RoutedEventHandler(CheckBox_CheckedEvent), true);
			AddHandler(ToggleButton.UncheckedEvent, new RoutedEventHandler(CheckBox_CheckedEvent), true);
			AddHandler(ToggleButton.IndeterminateEvent, new RoutedEventHandler(CheckBox_CheckedEvent), true);
		}

		private void CheckBox_CheckedEvent(object sender, RoutedEventArgs e)
		{
			// Toggles of the header checkbox bubble here as well. Skipping them stops a header
			// click from recounting before the rows have been written.
			if (e.OriginalSource == masterCheckBox)
				return;
			CheakedBoxWorker();
		}

		/// <summary>
		/// Recomputes the header from the rows. For example, rows true, false, true give 3 counted
		/// and 2 checked, so the header becomes indeterminate (null). Rows with no readable boolean
		/// are not counted, and if none are counted the header shows false. With IsMarkDisabled on,
		/// rows true, false and a null bool? leave 1 counted and 1 checked, so the header is true.
		/// </summary>
		private void CheakedBoxWorker()
		{
			if (masterCheckBox == null)
				return;

			// 1) беремо всі рядки з DataGrid-а
			IEnumerable items = dataGrid.ItemsSource ?? dataGrid.Items;
			var rows = items
				.Cast<object>()
				.Where(x => x != CollectionView.NewItemPlaceholder)
				.ToList();

			// With no rows at all the header shows unchecked rather than indeterminate.
			if (rows.Count == 0)
			{
				// якщо немає жодного рядка
				masterCheckBox.IsThreeState = true;
				masterCheckBox.IsChecked = false;
				return;
			}

			// 2) якщо позначку вимкнено, відкидаємо рядки з IsChecked == false
			var flaggedRows = rows
				.Where(item => !IsMarkDisabled || GetIsCheckedFlag(item) != false)
				.ToList();

			int flaggedCount = 0, checkedCount = 0;

			foreach (var item in flaggedRows)
			{
				bool? rowCheckedVal = GetRowIsChecked(item);
				if (rowCheckedVal.HasValue)
				{
					flaggedCount++;
					if (rowCheckedVal.Value)
						checkedCount++;
				}
			}

			// 3) визначаємо стан МАСТЕР-чекбокса
			masterCheckBox.IsThreeState = true;

			if (flaggedCount == 0)
			{
				// жодного рядка з прапорцем → не відмічено
				masterCheckBox.IsChecked = false;
			}
			else if (checkedCount == 0)
			{
				// всі flagged-рядки знімі
				masterCheckBox.IsChecked = false;
			}
			else if (checkedCount == flaggedCount)
			{
				// всі flagged-рядки відмічені
				masterCheckBox.IsChecked = true;
			}
			else
			{
				// є как відмічені, так і не..
				masterCheckBox.IsChecked = null;
			}
		}

		/// <summary>
		/// Повертає поточне значення "IsChecked" рядка DataGrid.
		/// Якщо такої властивості немає, повертає null.
		/// </summary>
		private static bool? GetRowIsChecked(object item)
		{
			if (item == null) return null;

			var hideProp = item.GetType()
							   .GetProperty("IsChecked", BindingFlags.Public | BindingFlags.Instance);
			if (hideProp == null)
				return null;

			if (hideProp.PropertyType == typeof(bool))
				return (bool)hideProp.GetValue(item);

			if (hideProp.PropertyType == typeof(bool?))
				return (bool?)hideProp.GetValue(item);

			return null;
		}

		/// <summary>
		/// Set to true only while the header handler is writing to the rows.
		/// </summary>
		bool _isBulkUpdating;
		/// <summary>
		/// An indeterminate header reads as false, so it unchecks the rows. All rows are written
		/// first, then the header is recounted, and pending cell and row edits are committed so an
		/// open editor does not keep its old value.
		/// </summary>
		private void MasterChechBox_CheckedEvent(object sender, RoutedEventArgs e)
		{
			bool mastrCheckBoxChecked = ((CheckBox)sender).IsChecked ?? false;

			IEnumerable src = dataGrid.ItemsSource ?? dataGrid.Items;
			var allItems = src
							   .Cast<object>()
							   .Where(x => x != CollectionView.NewItemPlaceholder)
							   .ToList();

			_isBulkUpdating = true;
			try
			{
				foreach (var item in allItems)
				{
					if (IsMarkDisabled)
					{
						bool? flag = GetIsCheckedFlag(item);
						// While IsMarkDisabled is on, rows stay checked: rows with IsChecked == true
						// are skipped, and the others take the header's value.
						if (flag == true) continue;
					}

					SetRowIsChecked(item, mastrCheckBoxChecked);
				}
			}
			finally
			{
				_isBulkUpdating = false;
			}

			CheakedBoxWorker();

			dataGrid.CommitEdit(DataGridEditingUnit.Cell, true);
			dataGrid.CommitEdit(DataGridEditingUnit.Row, true);
		}

		/// <summary>
		/// Returns false for a null item, or when the property is missing, read-only or not
		/// boolean. A bool? property only ever receives true or false here, never null.
		/// </summary>
		private static bool SetRowIsChecked(object item, bool value)
		{
			if (item == null) return false;

			var checkProp = item.GetType()
								.GetProperty("IsChecked", BindingFlags.Public | BindingFlags.Instance);

			if (checkProp == null || !checkProp.CanWrite)
				return false;

			// CASE: bool
			if (checkProp.PropertyType == typeof(bool))
			{
				checkProp.SetValue(item, value);
				return true;
			}

			// CASE: bool?
			if (checkProp.PropertyType == typeof(bool?))
			{
				checkProp.SetValue(item, value);
				return true;
			}

			return false;
		}


		/// <summary>
		/// Рекурсивна функція для пошуку елементу типу T у візуальному дереві
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="parent"></param>
		/// <returns></returns>
		private static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
		{
			// Searches depth-first and returns the first match in pre-order, or null if the
			// subtree holds none.
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
			{
				DependencyObject child = VisualTreeHelper.GetChild(parent, i);
				if (child is T result)
					return result;

				T childOfChild = FindVisualChild<T>(child);
				if (childOfChild != null)
					return childOfChild;
			}
			return null;
		}
		/// <summary>
		/// Only selected rows that raise PropertyChanged get a handler. Deselected rows have theirs
		/// removed, so they stop copying their changes to other rows.
		/// </summary>
		private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			foreach (var removed in e.RemovedItems)
			{
				if (removed is INotifyPropertyChanged npc && _rowPropertyHandlers.ContainsKey(removed))
				{
					npc.PropertyChanged -= _rowPropertyHandlers[removed];
					_rowPropertyHandlers.Remove(removed);
				}
			}
			foreach (var added in e.AddedItems)
			{
				if (added is INotifyPropertyChanged npc && !_rowPropertyHandlers.ContainsKey(added))
				{
					PropertyChangedEventHandler handler = (s, ea) => RowItem_PropertyChanged(s, ea);
					npc.PropertyChanged += handler;
					_rowPropertyHandlers[added] = handler;
				}
			}

		}
		/// <summary>
		/// Keeps the values copied to other selected rows from firing their own handlers and
		/// copying back again.
		/// </summary>
		bool _isSyncing;
		/// <summary>
		/// Copies any changed property, not only IsChecked. For example, if rows A, B and C are
		/// selected and Name changes on A, A's Name is written to B and C wherever they have a
		/// writable Name. An empty PropertyName, or a name that the sender's type does not have,
		/// copies nothing.
		/// </summary>
		private void RowItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (_isSyncing) return;

			string prop = e.PropertyName;
			var sourceObj = sender;
			var sourceProp = string.IsNullOrEmpty(prop) ? null : sourceObj.GetType().GetProperty(prop);
			if (sourceProp == null) return;
			var sourceValue = sourceProp.GetValue(sourceObj);

			_isSyncing = true;
			try
			{
				foreach (var item in dataGrid.SelectedItems)
				{
					if (item == sourceObj) continue;
					var pi = item.GetType().GetProperty(prop);
					if (pi != null && pi.CanWrite)
					{
						pi.SetValue(item, sourceValue);
					}
				}
			}
			finally
			{
				_isSyncing = false;
			}
		}
	}
}
