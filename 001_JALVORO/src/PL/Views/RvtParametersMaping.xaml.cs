/*
 * Code-behind for a page that maps a Revit element's parameters onto a catalog item through a
 * formula and a grid of rule items. Key handlers filter what can be typed into the formula box.
 * When Tab or Space is released in it, they re-parse ExpressionFormula with CatalogHelper and
 * Mapper, replace RuleCalcListItemColl and run CheckValidationCmd. The grid can be reordered by
 * dragging. Mouse-down stores the source row in oldIndex and starts a synchronous DoDragDrop, and
 * the Drop handler moves the item to the row under the pointer. Hit testing walks the visual tree
 * to find rows, cells, buttons and text boxes.
 */
using System;
using System.Data.Common;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RENTERIX.PL.ViewModels;
using System.Numerics;
using System.Windows.Media;
using TCADCATCOM.DL.Models;
using TCADCATCOM.Utils;
using TCADCATCOM.PL.Models;
using System.Collections.ObjectModel;
using static System.Runtime.InteropServices.JavaScript.JSType;
using static RENTERIX.PL.Views.RvtParametersMaping;
using System.Windows.Media;
using TCADCATCOM.PL.Controls;

namespace RENTERIX.PL.Views
{
    /// <summary>
    /// Interaction logic for RvtParametersMaping.xaml
    /// </summary>
    public partial class RvtParametersMaping : BaseView
    {
        /// <summary>
        /// The grid's handlers are attached here. PreviewMouseLeftButtonDown is a tunnelling event,
        /// so it fires before the cells handle the click.
        /// </summary>
        public RvtParametersMaping()
        {
            InitializeComponent();
            productsDataGrid.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(productsDataGrid_PreviewMouseLeftButtonDown);
            productsDataGrid.Drop += new DragEventHandler(productsDataGrid_Drop);
        }
        /// <summary>
        /// DataContext must already be a RvtParametersMapingVM with RvtSelectedElmnt and CatItem
        /// set when the page loads.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as RvtParametersMapingVM;
            vm.TitleVal = $"{vm.RvtSelectedElmnt.CategoryName} - {vm.RvtSelectedElmnt.FamilyName} - {vm.RvtSelectedElmnt.TypeName}";
            vm.DescriptionWatermark = $"{vm.CatItem.ItemId} - {vm.CatItem.UnitsCatalogM.UnitValue} - {vm.CatItem.Price}";
        }
        private void key_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The box rejects a second comma. For example, with "1,5" already typed, another ","
            // is swallowed.
            var textBox = sender as TextBox;
            // Allows only digits, comma, arithmetic and comparison operators, whitespace and
            // parentheses; any other character marks the input as handled and drops it.
            Regex regex = new Regex(@"[^0-9\,\+\-\*\/\s\(\)\<\>\=\%\^]");
            if (textBox.Text.Contains(@",") && e.Text.Contains(@","))
            {
                e.Handled = true;
                return;
            }
            // Handled is set when the typed text has any disallowed character. For example, "a" is
            // rejected and "7" is accepted.
            e.Handled = regex.IsMatch(e.Text);
        }
        private void key_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marking Tab as handled keeps focus in the formula box instead of moving to the next
            // control. The formula is then rebuilt and validated.
            if (e.Key == Key.Tab)
            {
                e.Handled = true;
                var vm = DataContext as RvtParametersMapingVM;
                if (vm is null) return;
                var ruleItems = CatalogHelper.SplitFormulaToActions(vm.ExpressionFormula, vm.ParametersColl);
                var ruleItemsModels = Mapper.MapToRuleCalcItems(ruleItems, vm.ParametersColl, false);
                // The whole collection is replaced, not edited, and validation runs on the new
                // items.
                vm.RuleCalcListItemColl = new ObservableCollection<RuleCalcListItem>(ruleItemsModels);
                vm.CheckValidationCmd.Execute(null);
            }
        }
        /// <summary>
        /// Validation runs again each time a key is released.
        /// </summary>
        private void NormalTextBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            var vm = DataContext as RvtParametersMapingVM;
            if (vm is null) return;
            vm.CheckValidationCmd.Execute(null);
        }
        private void TextBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Re-parsing happens only when Space is released. Other keys leave the rule items as
            // they are.
            if (e.Key == Key.Space)
            {
                var vm = DataContext as RvtParametersMapingVM;
                if (vm is null) return;
                var ruleItems = CatalogHelper.SplitFormulaToActions(vm.ExpressionFormula, vm.ParametersColl);
                var ruleItemsModels = Mapper.MapToRuleCalcItems(ruleItems, vm.ParametersColl, false);
                vm.RuleCalcListItemColl = new ObservableCollection<RuleCalcListItem>(ruleItemsModels);
                vm.CheckValidationCmd.Execute(null);
            }
        }
        /// <summary>
        /// oldIndex comes from the mouse-down that started the drag. The target index is -1 when
        /// the pointer is outside every row or over the column 2 button or the column 1 text box.
        /// The grid's last row cannot be a target. With 5 items, index 4 is refused.
        /// </summary>
        private void productsDataGrid_Drop(object sender, DragEventArgs e)
        {
            var vm = DataContext as RvtParametersMapingVM;
            if (oldIndex < 0) return;
            var index = GetCurrentRowIndex(r => e.GetPosition(r));
            if (index < 0) return;
            if (index == oldIndex) return;
            if (index == productsDataGrid.Items.Count - 1)
            {
                MessageBox.Show(@"This row cannot be dropped! ");
                return;
            }
            var observableCollection = vm.RuleCalcListItemColl;
            var ruleCalcVal = observableCollection[oldIndex];
            // Remove the item, then insert it. For example, with A,B,C,D,E, oldIndex 1 and index
            // 3, the result is A,C,D,B,E.
            observableCollection.RemoveAt(oldIndex);
            observableCollection.Insert(index, ruleCalcVal);
            vm.CheckValidationCmd.Execute(null);
        }
        /// <summary>
        /// Returns early when the press is on the button or the text box, so those controls still
        /// work and no drag starts. DoDragDrop blocks until the drop ends, so the Drop handler runs
        /// inside this call before the selection is restored.
        /// </summary>
        private void productsDataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            oldIndex = GetCurrentRowIndex(a => e.GetPosition(a));
            if (oldIndex < 0) return;
            var row = productsDataGrid.ItemContainerGenerator.ContainerFromIndex(oldIndex) as DataGridRow;
            GetDataGridCell(productsDataGrid, row, 2);

            productsDataGrid.SelectedIndex = oldIndex;
            var task = productsDataGrid.Items[oldIndex] as RuleCalcListItem;
            if (task == null) return;
            DragDropEffects dragDropEffects = DragDropEffects.Move;
            if (DragDrop.DoDragDrop(productsDataGrid, task, dragDropEffects)
                   != DragDropEffects.None)
            {
                productsDataGrid.SelectedItem = task;
            }
        }
        /// <summary>
        /// Gets the pointer position in the control's own coordinates and tests it against the
        /// bounds of its visual descendants. Returns false when either argument is null.
        /// </summary>
        private static bool GetMousePosition(Visual targetControl, GetPosition mousePos)
        {
            if (targetControl == null || mousePos == null) return false;
            Rect bounds = VisualTreeHelper.GetDescendantBounds(targetControl);
            Point mousePosition = mousePos((IInputElement)targetControl);
            return bounds.Contains(mousePosition);
        }
        /// <summary>
        /// Returns null until the generator has built the row containers. With virtualization, rows
        /// not yet realized also give null, and hit testing treats them as misses.
        /// </summary>
        private DataGridRow GetDataGridRowFromIndex(int index)
        {
            if (productsDataGrid.ItemContainerGenerator.Status
                 != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                return null;
            }
            return productsDataGrid.ItemContainerGenerator.ContainerFromIndex(index)
                                                            as DataGridRow;
        }
        /// <summary>
        /// Returns the first row under the pointer, or -1 when no row matches or the pointer is
        /// over an interactive control in that row.
        /// </summary>
        private int GetCurrentRowIndex(GetPosition pos)
        {
            int curIndex = -1;
            for (int i = 0; i < productsDataGrid.Items.Count; i++)
            {
                DataGridRow itm = GetDataGridRowFromIndex(i);
                if (GetMousePosition(itm, pos))
                {
                    curIndex = i;
                    DataGridCell cell = GetDataGridCell(productsDataGrid, itm, 2);
                    var btn = GetVisual<Button>(cell);
                    if (GetMousePosition(btn, pos)) return -1;
                    var cell1 = GetDataGridCell(productsDataGrid, itm, 1);
                    var nodeType = GetVisual<TextBox>(cell1);
                    if (GetMousePosition(nodeType, pos)) return -1;
                    break;
                }
            }
            return curIndex;
        }
        /// <summary>
        /// If the row's cells presenter is not in the visual tree yet, the row is scrolled into
        /// view so the cells get generated, and the search is retried.
        /// </summary>
        private DataGridCell GetDataGridCell(System.Windows.Controls.DataGrid grid, DataGridRow row, int columnIndex)
        {
            if (row != null)
            {
                var presenter = GetVisual<System.Windows.Controls.Primitives.DataGridCellsPresenter>(row);
                if (presenter == null)
                {
                    grid.ScrollIntoView(row, grid.Columns[columnIndex]);
                    presenter = GetVisual<System.Windows.Controls.Primitives.DataGridCellsPresenter>(row);
                }
                return presenter.ItemContainerGenerator.ContainerFromIndex(columnIndex) as DataGridCell;
            }
            return null;
        }
        /// <summary>
        /// A depth-first search of the visual tree that returns the first descendant of type T in
        /// child order, or null if there is none.
        /// </summary>
        private T GetVisual<T>(Visual reference) where T : Visual
        {
            T result = null;
            int numVisuals = VisualTreeHelper.GetChildrenCount(reference);
            for (int index = 0; index < numVisuals; index++)
            {
                Visual d3 = (Visual)VisualTreeHelper.GetChild(reference, index);
                result = d3 as T;
                if (result == null)
                {
                    result = GetVisual<T>(d3);
                }
                if (result != null)
                {
                    break;
                }
            }
            return result;
        }
        /// <summary>
        /// Lets the same hit test use either MouseButtonEventArgs.GetPosition or
        /// DragEventArgs.GetPosition.
        /// </summary>
        public delegate Point GetPosition(IInputElement element);
        /// <summary>
        /// A value of -1 means no drag source row. It is set on every left mouse-down in the grid.
        /// </summary>
        private int oldIndex = -1;

        /// <summary>
        /// Every change of selection in the grid runs validation again.
        /// </summary>
        private void datagrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var vm = DataContext as RvtParametersMapingVM;
            if (vm is not null) vm.CheckValidationCmd.Execute(null);
        }
    }
}
