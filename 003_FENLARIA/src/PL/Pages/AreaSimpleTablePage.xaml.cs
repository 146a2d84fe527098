// Ignore Spelling: PM ToCareaBTN PFT Scrollviewer Grouping ToStringB Duplicator VM ByUser nameof vw Ctrl Deserialized infos OperatorIF DocPane

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using Autodesk.Revit.DB;

using FENLARIA.PL.Helpers;
using FENLARIA.PL.Models;
using FENLARIA.PL.Models.Enums;
using FENLARIA.SL;
using FENLARIA.PL.DocPaneViewModels;

namespace FENLARIA.PL.Pages;

public partial class AreaSimpleTablePage : BasePageView
{
    /// <summary>
    /// The settings service receives every font-size change made on this page, alongside the view
    /// model's own copy of the settings.
    /// </summary>
    private readonly IApplicationSettingsService _settingsService;

    /// <summary>
    /// Поле для хранения последнего нажатого чек-бокса.
    /// </summary>
    private CheckBox? _lastClickedCheckBox;

    /// <summary>
    /// The view model and settings service are resolved before InitializeComponent, so the XAML
    /// bindings find their DataContext already set when they are created.
    /// </summary>
    public AreaSimpleTablePage()
    {
        DataContext = HostApp.GetSrv<AreaTableViewModel>();

        _settingsService = HostApp.GetSrv<IApplicationSettingsService>();

        InitializeComponent();

        // The search box swaps its active and inactive icons as it gains and loses keyboard focus.
        SearchBox.GotKeyboardFocus += SetActiveIcon;
        SearchBox.LostKeyboardFocus += SetInactiveIcon;
    }

    private void dGrid_Loaded(object sender, RoutedEventArgs e)
    {
        var grid = (DataGrid)sender;

        // The work is posted at Loaded priority so it runs after the grid has generated its rows
        // and columns. An empty grid, with no items or no columns, is left untouched.
        grid.Dispatcher.InvokeAsync(() =>
        {
            if (grid.Items.Count == 0 || grid.Columns.Count == 0)
            {
                return;
            }

            // Jumping to the last column and then back to the first leaves the view on the first
            // row at the leftmost column.
            grid.ScrollIntoView(grid.Items[0], grid.Columns[^1]);

            grid.ScrollIntoView(grid.Items[0], grid.Columns[0]);

            // Убеждаемся, что прокрутка в горизонтальном направлении действительно выполнена
            // установкой HorizontalOffset на 0
            if (VisualTreeHelper.GetChild(grid, 0) is ScrollViewer scrollViewer)
            {
                scrollViewer.ScrollToHorizontalOffset(0);
            }
        }, DispatcherPriority.Loaded);
    }

    private void dGrid_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
    {
        // Ctrl plus the mouse wheel changes the font size by exactly one point per event, whatever
        // the size of Delta. Marking the event handled keeps the grid from scrolling as well.
        if (Keyboard.Modifiers == ModifierKeys.Control)
        {
            e.Handled = true;

            var model = (DataContext as AreaTableViewModel)!.ApplicationSettings;
            var delta = e.Delta > 0 ? 1 : -1;
            // The size stays within 8 to 56. For example, at 56 a wheel-up gives 57, which is
            // above 56, so nothing changes.
            if (model.UserInterfaceSettings.TreeViewFontSize + delta > 56
                || model.UserInterfaceSettings.TreeViewFontSize + delta < 8)
            {
                return;
            }

            model.UserInterfaceSettings.TreeViewFontSize += delta;
            // The new size is also written to the service's settings, so both copies hold the same
            // value.
            _settingsService.ApplicationSettings.UserInterfaceSettings.TreeViewFontSize =
                model.UserInterfaceSettings.TreeViewFontSize;
        }
    }

    /// <summary>
    /// Resets the view in this order: sort arrows on the headers, the collection view's sort
    /// descriptions, grouping, the filter column and its selections, and finally the search text.
    /// </summary>
    private void ReloadGridBtn_Click(object sender, RoutedEventArgs e)
    {
        foreach (var column in dGrid.Columns)
        {
            column.SortDirection = null;
        }

        var collectionView = CollectionViewSource.GetDefaultView(dGrid.ItemsSource);
        if (collectionView is not null && collectionView.CanSort)
        {
            collectionView.SortDescriptions.Clear();
        }

        var viewModel = (DataContext as AreaTableViewModel)!;
        viewModel.RemoveGroupCommand.Execute(null);
        viewModel.SelectedFiltering = ColumnName.None;
        viewModel.SelectedFilterColumns.Clear();
        viewModel.SelectedFilterColumnColl.Clear();
        viewModel.SearchQuery = null;
    }

    private void Row_ContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
        // A right-click on a row that is not selected makes it the only selected row. A
        // right-click on a selected row keeps the current multi-selection, so the menu acts on all
        // of it.
        if (sender is not DataGridRow row || row.IsSelected)
        {
            return;
        }

        dGrid.SelectedItems.Clear();
        row.IsSelected = true;
    }

    private void Row_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // Navigation happens only if the row's data is a BaseAreaPM and double-click navigation is
        // enabled in its settings. The command is used when it can run; otherwise ShowItem is
        // called directly.
        if (sender is not DataGridRow { DataContext: BaseAreaPM { ApplicationSettingsService.ApplicationSettings.BehavioursSettings.EnableTableViewDoubleClickNavigation: true } area })
        {
            return;
        }

        if (area.ShowItemCommand is not null && area.ShowItemCommand.CanExecute(this))
        {
            area.ShowItemCommand.Execute(this);
        }
        else
        {
            area.ShowItem(this);
        }
    }

    private void RowMenuButton_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not Button button)
        {
            return;
        }

        // A menu button inside a row opens that row's own context menu just below the button.
        // Buttons outside a row, or rows without a menu, are ignored.
        if (ControlsHelper.FindParent<DataGridRow>(button)?.ContextMenu is not ContextMenu contextMenu)
        {
            return;
        }

        contextMenu.PlacementTarget = (Button)sender;
        contextMenu.Placement = PlacementMode.Bottom;
        contextMenu.IsOpen = true;
    }

    /// <summary>
    /// The remembered checkbox lets the Unchecked handlers tell an uncheck the user clicked apart
    /// from one raised in any other way.
    /// </summary>
    private void CheckBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // Запоминаем последний кликнутый чек-бокс
        _lastClickedCheckBox = sender as CheckBox;
    }

    private void CheckBoxGrouping_Unchecked(object sender, RoutedEventArgs e)
    {
        // The grouping is cleared only for the checkbox that was clicked, and only while its
        // dropdown is open. The reference is reset afterwards so a later uncheck cannot match it.
        if (sender as CheckBox == _lastClickedCheckBox && ddGrouping.IsExpanded is true)
        {
            (DataContext as AreaTableViewModel)!.SelectedGrouping = ColumnName.None;
        }
        _lastClickedCheckBox = null;
    }

    private void CheckBoxFiltering_Unchecked(object sender, RoutedEventArgs e)
    {
        if (sender as CheckBox == _lastClickedCheckBox && ddFiltering.IsExpanded is true)
        {
            (DataContext as AreaTableViewModel)!.SelectedFiltering = ColumnName.None;
        }
        _lastClickedCheckBox = null;
    }

    private void applyGroupBtn_Click(object sender, RoutedEventArgs e)
    {
        // Closing the dropdown is all that applying does here.
        ddGrouping.IsExpanded = false;
    }

    private void applyFilterBtn_Click(object sender, RoutedEventArgs e)
    {
        ddFiltering.IsExpanded = false;
    }

    private void dGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
    }
    private void SetActiveIcon(object sender, RoutedEventArgs e)
    {
        ImgActive.Visibility = Visibility.Visible;
        ImgInactive.Visibility = Visibility.Collapsed;
    }

    private void SetInactiveIcon(object sender, RoutedEventArgs e)
    {
        ImgActive.Visibility = Visibility.Collapsed;
        ImgInactive.Visibility = Visibility.Visible;
    }

    private void dGrid_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
    {
    }
}
