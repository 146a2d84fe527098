/*
 * Remembers whether each group in a grouped DataGrid is expanded, using an
 * IGroupExpansionStateProvider that is the grid's DataContext. The Enable attached property, set
 * on a GroupItem, hooks its Loaded and Unloaded events. On Loaded, the group's Expander is found,
 * its Expanded and Collapsed events are subscribed, and its IsExpanded is set from the provider.
 * Each later toggle writes the new state back. Groups are keyed by a table name read from the
 * DataContext plus the group's Name, so one group name can hold different states under different
 * table names.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Reflection;
using FENLARIA.PL.Helpers;

namespace FENLARIA.PL.ControlsBehavior
{
    public static class GroupExpansionStateBehavior
    {
        public static readonly DependencyProperty EnableProperty =
            DependencyProperty.RegisterAttached("Enable", typeof(bool), typeof(GroupExpansionStateBehavior),
                new PropertyMetadata(false, OnEnableChanged));

        public static void SetEnable(DependencyObject element, bool value) => element.SetValue(EnableProperty, value);
        public static bool GetEnable(DependencyObject element) => (bool)element.GetValue(EnableProperty);

        private static void OnEnableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not GroupItem gi) return;

            // The new value is read as a nullable bool, so any value other than true, including
            // null, takes the unsubscribe path.
            var newVal = e.NewValue as bool?;
            if (newVal == true)
            {
                gi.Loaded += GroupItem_Loaded;
                gi.Unloaded += GroupItem_Unloaded;
            }
            else
            {
                gi.Loaded -= GroupItem_Loaded;
                gi.Unloaded -= GroupItem_Unloaded;
            }
        }

        private static void GroupItem_Unloaded(object sender, RoutedEventArgs e)
        {
            if (sender is not GroupItem gi) return;

            // Only the first Expander in the GroupItem's visual tree is handled, the same one
            // Loaded subscribed.
            Expander expander = FindVisualChild<Expander>(gi);
            if (expander is not null)
            {
                expander.Expanded -= Expander_ExpandedOrCollapsed;
                expander.Collapsed -= Expander_ExpandedOrCollapsed;
            }
        }

        private static void GroupItem_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is not GroupItem gi) return;

            // encontra o Expander dentro do GroupItem
            Expander expander = FindVisualChild<Expander>(gi);
            if (expander is null) return;

            // Remove handlers só para garantir
            expander.Expanded -= Expander_ExpandedOrCollapsed;
            expander.Collapsed -= Expander_ExpandedOrCollapsed;

            expander.Expanded += Expander_ExpandedOrCollapsed;
            expander.Collapsed += Expander_ExpandedOrCollapsed;

            // Provider and group are looked up after subscribing, so an Expander still gets its
            // handlers when no provider is present; those handlers then return without effect.
            DataGrid grid = FindAncestor<DataGrid>(gi);
            IGroupExpansionStateProvider provider = grid?.DataContext as IGroupExpansionStateProvider;
            CollectionViewGroup group = gi.DataContext as CollectionViewGroup;

            if (provider is null || group is null) return;

            string tableName = GetTableNameFromDataContext(grid?.DataContext);

            bool expanded = provider.GetGroupExpanded(tableName, group.Name);
            // Because the handlers are already attached, a change here raises Expanded or
            // Collapsed, which writes the same value back to the provider.
            expander.IsExpanded = expanded;
        }

        private static void Expander_ExpandedOrCollapsed(object sender, RoutedEventArgs e)
        {
            if (sender is not Expander expander) return;

            // Both ancestors are found by walking up the visual tree from the Expander, since the
            // event carries neither the group nor the grid.
            GroupItem gi = FindAncestor<GroupItem>(expander);
            DataGrid grid = FindAncestor<DataGrid>(expander);

            IGroupExpansionStateProvider provider = grid?.DataContext as IGroupExpansionStateProvider;
            CollectionViewGroup group = gi?.DataContext as CollectionViewGroup;

            if (provider is null || group is null) return;

            string tableName = GetTableNameFromDataContext(grid?.DataContext);

            // group.Name is passed to the provider as it is, without being converted to a string.
            provider.SetGroupExpanded(tableName, group.Name, expander.IsExpanded);
        }

        /// <summary>
        /// Reads a public property named SelectedSpecToCompareRow by reflection and uses its text
        /// as the table key; a null DataContext, a missing property, a null value or blank text all
        /// give "GlobalGroup", which all such cases then share.
        /// </summary>
        private static string GetTableNameFromDataContext(object dataContext)
        {
            // Tenta obter propriedade do DataContext como "SelectedSpecToCompareRow"
            PropertyInfo prop = dataContext?.GetType().GetProperty("SelectedSpecToCompareRow");
            string name = prop?.GetValue(dataContext)?.ToString();
            if (string.IsNullOrWhiteSpace(name)) return "GlobalGroup";
            return name;
        }

        private static T FindAncestor<T>(DependencyObject d) where T : DependencyObject
        {
            var current = d;
            while (current is not null)
            {
                if (current is T t) return t;
                current = VisualTreeHelper.GetParent(current);
            }
            return null;
        }

        /// <summary>
        /// Depth-first search returning the first descendant of type T, or null when there is none.
        /// </summary>
        private static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent is null) return null;
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T t) return t;
                T descendant = FindVisualChild<T>(child);
                if (descendant != null) return descendant;
            }
            return null;
        }
    }
}
