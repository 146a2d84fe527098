/*
 * Gives tree views a bindable, two-way SelectedItem attached property, because the built-in
 * selected item is read-only. A new value from the source schedules a search of the generated
 * containers and sets IsSelected on the matching node, or resets the property to null if nothing
 * matches. In the other direction, a user's selection change is copied into the property and
 * pushed to the bound source. One static flag stops each direction from re-entering the other.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace FENLARIA.PL.ControlsBehavior
{
    public static class TreeViewHelper
    {
        /// <summary>
        /// The flag is static, so one flag serves every tree view; it is raised around each
        /// programmatic update so that the echoed event or callback returns early.
        /// </summary>
        private static bool _isUpdatingSelection;

        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.RegisterAttached("SelectedItem", typeof(object), typeof(TreeViewHelper),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedItemChanged));

        public static object GetSelectedItem(DependencyObject obj) => obj.GetValue(SelectedItemProperty);
        public static void SetSelectedItem(DependencyObject obj, object value) => obj.SetValue(SelectedItemProperty, value);

        static TreeViewHelper()
        {
            // Registered once for the TreeView class, so selection changes are caught even before
            // the attached property's callback has run; trees without a binding on the property
            // are ignored.
            EventManager.RegisterClassHandler(typeof(TreeView), TreeView.SelectedItemChangedEvent,
                new RoutedPropertyChangedEventHandler<object>((s, e) =>
                {
                    if (s is TreeView tv && BindingOperations.IsDataBound(tv, SelectedItemProperty))
                        OnTreeViewSelectedItemChanged(s, e);
                }));
        }

        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (_isUpdatingSelection) return;
            var treeView = d as TreeView;
            if (treeView != null)
            {
                // Removing before adding keeps a single instance handler however many times the
                // value changes.
                treeView.SelectedItemChanged -= OnTreeViewSelectedItemChanged;
                treeView.SelectedItemChanged += OnTreeViewSelectedItemChanged;
                if (e.NewValue != null)
                {
                    // Deferred to Loaded priority so pending layout runs first and the containers
                    // the search needs exist; a null value schedules nothing and leaves the tree's
                    // current selection in place.
                    treeView.Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            _isUpdatingSelection = true;
                            // A value that matches no reachable container is reset to null, and
                            // the raised flag keeps that reset from scheduling another search.
                            if (!SelectItemRecursive(treeView, e.NewValue)) 
                                SetSelectedItem(treeView, null);
                            _isUpdatingSelection = false;
                        }),
                        System.Windows.Threading.DispatcherPriority.Loaded);
                }
            }
        }
        private static void OnTreeViewSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (_isUpdatingSelection) return;
            if (sender is TreeView treeView)
            {
                _isUpdatingSelection = true;
                SetSelectedItem(treeView, e.NewValue);
                var expr = BindingOperations.GetBindingExpression(treeView, SelectedItemProperty);
                expr?.UpdateSource();
                _isUpdatingSelection = false;
            }
        }
        private static bool SelectItemRecursive(ItemsControl parent, object itemToSelect)
        {
            if (parent == null) return false;
            foreach (var item in parent.Items)
            {
                var treeViewItem = parent.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                if (treeViewItem != null)
                {
                    if (item == itemToSelect)
                    {
                        treeViewItem.IsSelected = true;
                        treeViewItem.BringIntoView();
                        return true;
                    }
                    // A collapsed node that has children is expanded and laid out so its child
                    // containers exist before recursing. If the subtree holds no match, the
                    // earlier expansion state is restored, so only the path to the selected item
                    // stays open.
                    bool wasExpanded = treeViewItem.IsExpanded;
                    if (!wasExpanded && treeViewItem.Items.Count > 0)
                    {
                        treeViewItem.IsExpanded = true;
                        treeViewItem.UpdateLayout();
                    }
                    if (SelectItemRecursive(treeViewItem, itemToSelect))
                    {
                        treeViewItem.IsExpanded = true;
                        return true;
                    }
                    treeViewItem.IsExpanded = wasExpanded;
                }
            }
            return false;
        }
    }
}
