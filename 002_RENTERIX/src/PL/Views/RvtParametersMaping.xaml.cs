/*
 * Code-behind for a parameter mapping view whose data grid lists RuleCalcListItem rows that the
 * user can reorder by dragging. A left press records the row under the pointer and starts a move
 * drag. The drop handler finds the target row the same way and moves the item inside the view
 * model's RuleCalcListItemColl. Row hit-testing goes through a GetPosition delegate, so both mouse
 * and drag event arguments can feed it. Key and selection handlers either rebuild the rule items
 * from the formula text or rerun CheckValidationCmd after each change.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

using TCADCATCOM.DL.Models;
using TCADCATCOM.PL.Models;
using TCADCATCOM.Utils;

using RENTERIX.PL.ViewModels;

namespace RENTERIX.PL.Views
{
    /// <summary>
    /// Logique d'interaction pour RvtParametersMaping.xaml
    /// </summary>
    public partial class RvtParametersMaping : BaseView
    {
        /// <summary>
        /// Matches the GetPosition method of both mouse and drag event arguments, letting one
        /// hit-test routine serve both the press and the drop.
        /// </summary>
        public delegate Point GetPosition(IInputElement element);

        /// <summary>
        /// Index of the row under the last left press; -1 means the press did not land on a
        /// draggable row.
        /// </summary>
        private int draggedItemIndex = -1;

        public RvtParametersMaping()
        {
            InitializeComponent();
            productsDataGrid.PreviewMouseLeftButtonDown += ProductsDataGrid_PreviewMouseLeftButtonDown;
            productsDataGrid.Drop += ProductsDataGrid_Drop;
        }

        /// <summary>
        /// Builds the title as category/family/type of the selected Revit element and the
        /// description watermark as item id/unit value/price of the catalog item.
        /// </summary>
        private void Run_Loaded(object s, RoutedEventArgs e)
        {
            var VM = this.DataContext as RvtParametersMapingVM;
            VM.TitleVal = $"{VM.RvtSelectedElmnt.CategoryName}/{VM.RvtSelectedElmnt.FamilyName}/{VM.RvtSelectedElmnt.TypeName}";
            VM.DescriptionWatermark = $"{VM.CatItem.ItemId}/{VM.CatItem.UnitsCatalogM.UnitValue}/{VM.CatItem.Price}";
        }

        /// <summary>
        /// Rejects a second decimal point (typing "." into "1.5" is blocked) and any input that
        /// contains +, ~, | or ^. All other text passes.
        /// </summary>
        private void NumericValidationTextBox(object s, TextCompositionEventArgs e)
        {
            var tb = s as TextBox;
            var re = new System.Text.RegularExpressions.Regex("(\\+|~|\\||\\^)");
            if (tb.Text.Contains(".") && e.Text.Contains(".")) e.Handled = true;
            else e.Handled = re.IsMatch(e.Text);
        }

        /// <summary>
        /// Counts the occurrences of one character; for example, '.' in "1.2.3" gives 2.
        /// </summary>
        public int CountChars(string source, char toFind)
        {
            int count = 0;
            foreach (char element in source.AsSpan())
            {
                if (element == toFind)
                    count++;
            }
            return count;
        }

        private void productsDataGrid_KeyUp(object s, KeyEventArgs e)
        {
            var vm = this.DataContext as RvtParametersMapingVM;
            if (vm == null) return;
            vm.CheckValidationCmd.Execute(null);
        }

        /// <summary>
        /// Tab is swallowed so focus stays put. The formula is then split into actions against the
        /// parameter list and mapped to rule items, the grid collection is replaced, and the result
        /// is revalidated.
        /// </summary>
        private void key_KeyDown(object s, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                e.Handled = true;
                var vm = this.DataContext as RvtParametersMapingVM;
                if (vm == null) return;
                var actList = CatalogHelper.SplitFormulaToActions(vm.ExpressionFormula, vm.ParametersColl);
                var list = Mapper.MapToRuleCalcItems(actList, vm.ParametersColl, false);
                vm.RuleCalcListItemColl = new ObservableCollection<RuleCalcListItem>(list);
                vm.CheckValidationCmd.Execute(null);
            }
        }

        /// <summary>
        /// Does the same rebuild on Space, but on key up and without handling the key, so the space
        /// itself is not blocked.
        /// </summary>
        private void key_KeyUp(object s, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                var vm = this.DataContext as RvtParametersMapingVM;
                if (vm == null) return;
                var actList = CatalogHelper.SplitFormulaToActions(vm.ExpressionFormula, vm.ParametersColl);
                var list = Mapper.MapToRuleCalcItems(actList, vm.ParametersColl, false);
                vm.RuleCalcListItemColl = new ObservableCollection<RuleCalcListItem>(list);
                vm.CheckValidationCmd.Execute(null);
            }
        }

        private void ProductsDataGrid_Drop(object s, DragEventArgs e)
        {
            var vm = this.DataContext as RvtParametersMapingVM;
            // Nothing moves if the press was not on a draggable row, the drop point is not over a
            // row or is over an excluded control, or the row is dropped on itself.
            if (draggedItemIndex < 0) return;
            var index = GetDataGridRowIndex(p => e.GetPosition(p));
            if (index < 0) return;
            if (index == draggedItemIndex) return;
            // The last grid row cannot be a drop target; the user is told so and the order stays
            // unchanged.
            if (index == productsDataGrid.Items.Count - 1)
            {
                MessageBox.Show("Нельзя изменить порядок последней строки!");
                return;
            }


            var coll = vm.RuleCalcListItemColl;
            var draggedItem = coll[draggedItemIndex];

            // Removes the item and then inserts it at the target index. With five rows, dragging
            // row 1 onto row 3 leaves it at index 3 and shifts former rows 2 and 3 up to 1 and 2.
            coll.RemoveAt(draggedItemIndex);
            coll.Insert(index, draggedItem);
            vm.CheckValidationCmd.Execute(null);
        }

        private void ProductsDataGrid_PreviewMouseLeftButtonDown(object s, MouseButtonEventArgs e)
        {
            // No drag starts if the press misses every row or hits the column 2 button or the
            // column 1 text box.
            draggedItemIndex = GetDataGridRowIndex(p => e.GetPosition(p));
            if (draggedItemIndex < 0) return;
            var row = productsDataGrid.ItemContainerGenerator.ContainerFromIndex(draggedItemIndex) as DataGridRow;
            var cell = GetDataGridCell(productsDataGrid, row, 2);
            productsDataGrid.SelectedIndex = draggedItemIndex;
            var item = productsDataGrid.Items[draggedItemIndex] as RuleCalcListItem;
            if (item == null) return;


            var dragDropEffect = DragDropEffects.Move;
            // DoDragDrop blocks until the drop ends, so the Drop handler has already moved the
            // item. Reselecting it by reference follows it to its new position.
            if (DragDrop.DoDragDrop(productsDataGrid, item, dragDropEffect) != DragDropEffects.None)
            {
                productsDataGrid.SelectedItem = item;
            }
        }

        /// <summary>
        /// Compares the pointer, measured in the target's own coordinates, with the bounds of the
        /// target and its descendants. A null target, such as an unrealized row or a missing child
        /// control, counts as not hit.
        /// </summary>
        private bool IsMouseOverTarget(Visual target, GetPosition getPosition)
        {
            if (target == null || getPosition == null)
            {
                return false;
            }
            Rect bounds = VisualTreeHelper.GetDescendantBounds(target);
            Point mousePos = getPosition((IInputElement)target);
            var r = bounds.Contains(mousePos);
            return r;
        }

        private DataGridRow GetDataGridRowItem(int index)
        {
            // Returns null while the grid's row containers are still being generated.
            if (productsDataGrid.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated) return null;
            else return productsDataGrid.ItemContainerGenerator.ContainerFromIndex(index) as DataGridRow;
        }

        /// <summary>
        /// Returns the first row that contains the pointer. It returns -1 when no row does, or when
        /// the pointer is over the button in column 2 or the text box in column 1, so presses on
        /// those controls start no drag.
        /// </summary>
        private int GetDataGridRowIndex(GetPosition position)
        {
            int index = -1;
            for (int i = 0; i < productsDataGrid.Items.Count; i++)
            {
                DataGridRow itm = GetDataGridRowItem(i);
                if (IsMouseOverTarget(itm, position))
                {
                    index = i;
                    DataGridCell cell = GetDataGridCell(productsDataGrid, itm, 2);
                    var cb = GetVisualChild<System.Windows.Controls.Button>(cell);
                    if (IsMouseOverTarget(cb, position))
                    {
                        return -1;
                    }
                    DataGridCell cell2 = GetDataGridCell(productsDataGrid, itm, 1);
                    var tb = GetVisualChild<System.Windows.Controls.TextBox>(cell2);
                    if (IsMouseOverTarget(tb, position))
                    {
                        return -1;
                    }

                    break;
                }
            }
            return index;
        }

        private DataGridCell GetDataGridCell(DataGrid dataGrid, DataGridRow rowContainer, int column)
        {
            if (rowContainer != null)
            {
                // When the row has no cells presenter yet, the row is scrolled into view at the
                // requested column and the lookup is retried.
                DataGridCellsPresenter presenter = GetVisualChild<DataGridCellsPresenter>(rowContainer);
                if (presenter == null)
                {
                    dataGrid.ScrollIntoView(rowContainer, dataGrid.Columns[column]);
                    presenter = GetVisualChild<DataGridCellsPresenter>(rowContainer);
                }
                DataGridCell cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
                return cell;
            }
            else return null;
        }

        /// <summary>
        /// Depth-first search for the first descendant of type T. Each child is checked before its
        /// own subtree, and that subtree before the next sibling; the result is null when none
        /// exists.
        /// </summary>
        private T GetVisualChild<T>(Visual parent) where T : Visual
        {
            T child = default(T);
            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numVisuals; i++)
            {
                Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                {
                    child = GetVisualChild<T>(v);
                }
                if (child != null)
                {
                    break;
                }
            }
            return child;
        }

        private void ItemGridSelectionChangedEventHandler(object sender, SelectionChangedEventArgs e)
        {
            var vm = this.DataContext as RvtParametersMapingVM;
            // Revalidates whenever the grid selection changes, provided a view model is present.
            if (vm != null)
            {
                vm.CheckValidationCmd.Execute(null);
            }
        }
    }
}
