/*
 * Extends the tree view so that a bound object can select its node. A change to MySelectedElement
 * searches the generated item containers depth-first by data context. It marks the first match
 * through IsSelectedCustom, expands the parents on the path and scrolls the match into view.
 * Pressing Escape walks the same containers and clears IsSelectedCustom on each one. Both walks
 * see only containers the generator has already created, so nodes in branches whose children were
 * never generated are neither found nor cleared.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FENLARIA.PL.ControlsBehavior
{
    /// <summary>
    /// TreeView с расширенными возможностями
    /// </summary>
    public class MyTreeView : TreeView
    {
        public IList MySelectedElements
        {
            get => (IList)GetValue(MySelectedElementsProperty);
            set => SetValue(MySelectedElementsProperty, value);
        }
        public static readonly DependencyProperty MySelectedElementsProperty =
             DependencyProperty.Register(nameof(MySelectedElements), typeof(IList),
                 typeof(MyTreeView), new PropertyMetadata(null, OnSomethingChanged));
        /// <summary>
        /// Bindable single target of the selection; only a changed value reaches
        /// OnMyDependencyPropertyChanged, so assigning the object already stored does not repeat
        /// the search.
        /// </summary>
        public object MySelectedElement
        {
            get => GetValue(MySelectedElementProperty);
            set => SetValue(MySelectedElementProperty, value);
        }
        public static readonly DependencyProperty MySelectedElementProperty =
             DependencyProperty.Register(nameof(MySelectedElement), typeof(object),
                 typeof(MyTreeView), new PropertyMetadata(null, OnMyDependencyPropertyChanged));

        public MyTreeView()
        {

            // KeyDown bubbles up from the focused element, so Escape clears the selection only
            // while the tree or one of its items has keyboard focus.
            IsKeyboardFocusWithinChanged += MyTreeView_IsKeyboardFocusWithinChanged;
            KeyDown += MyTreeView_KeyDown;

        }
        private void MyTreeView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                ClearSelection(this);
            }
        }
        private void MyTreeView_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }
        /// <summary>
        /// Makes each top-level item get a SelectableTreeViewItem container; the search and
        /// clearing methods cast with as and skip any container of another type.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new SelectableTreeViewItem();
        }
        /// <summary>
        /// The callback is static, so it recovers the instance from d and hands the new value to
        /// the search.
        /// </summary>
        private static void OnMyDependencyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is MyTreeView tree)
                tree.SelectTreeViewItemByDataContext(e.NewValue);
        }
        private static void OnSomethingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        /// <summary>
        /// Выделим элемент
        /// </summary>
        /// <param name="targetDataContext"></param>
        public void SelectTreeViewItemByDataContext(object targetDataContext)
        {
            // Top-level items are tried in order, and the loop stops at the first subtree that
            // reports a match, so one call marks at most one node.
            foreach (var item in this.Items)
            {
                var treeViewItem = this.ItemContainerGenerator.ContainerFromItem(item) as SelectableTreeViewItem;
                if (treeViewItem != null && FindAndSelectItemRecursive(treeViewItem, targetDataContext))
                {
                    break;
                }
            }
        }
        /// <summary>
        /// Рекурсивный поиск элемента
        /// </summary>
        /// <param name="treeViewItem">Дерево</param>
        /// <param name="targetDataContext">Данные элемента</param>
        /// <returns></returns>
        private bool FindAndSelectItemRecursive(SelectableTreeViewItem treeViewItem, object targetDataContext)
        {
            // The match is by reference because both operands are typed object, so an equal but
            // distinct instance is not found; a node is checked before its children, so a matching
            // parent wins.
            if (treeViewItem.DataContext == targetDataContext)
            {
                treeViewItem.IsSelectedCustom = true;
                treeViewItem.BringIntoView(); // Прокрутка, если нужно
                return true;
            }

            // Рекурсивно ищем во всех вложенных элементах
            foreach (var subItem in treeViewItem.Items)
            {
                // A child container exists only once the generator has created it, for example
                // after the node was expanded; a null here skips that whole branch.
                var subTreeViewItem = treeViewItem.ItemContainerGenerator.ContainerFromItem(subItem) as SelectableTreeViewItem;
                if (subTreeViewItem != null && FindAndSelectItemRecursive(subTreeViewItem, targetDataContext))
                {
                    // This is set on the way back out of the recursion, so every ancestor of the
                    // match ends expanded: for a match at R, then A, then B, A is expanded first,
                    // then R.
                    treeViewItem.IsExpanded = true; // Разворачиваем родителя, если нужно
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Дроп выделения
        /// </summary>
        /// <param name="parent"></param>
        private void ClearSelection(ItemsControl parent)
        {
            // Walks containers by index and recurses into each one, resetting IsSelectedCustom on
            // every generated descendant; the built-in IsSelected property is not touched.
            for (int i = 0; i < parent.Items.Count; i++)
            {
                var item = parent.ItemContainerGenerator.ContainerFromIndex(i) as SelectableTreeViewItem;
                if (item != null)
                {
                    item.IsSelectedCustom = false;
                    ClearSelection(item);
                }
            }
        }
    }
}
