using System.Windows;
using System.Windows.Media;

namespace FENLARIA.PL.Helpers
{
    /// <summary>
    /// Walks the visual tree up or down from a control to the first element of the type asked for.
    /// </summary>
    public static class ControlsHelper
    {
        /// <summary>
        /// The nearest ancestor of type T, or null; the start element itself is not checked.
        /// </summary>
        public static T FindParent<T>(this DependencyObject child) where T : DependencyObject
        {
            if (child is null) return null;
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);
            if (parentObject == null) return null;
            if (parentObject is T parent) return parent;
            return FindParent<T>(parentObject);
        }

        /// <summary>
        /// Depth-first search that checks each child before its descendants and returns the first
        /// match.
        /// </summary>
        public static T FindChild<T>(this DependencyObject parent) where T : DependencyObject
        {
            if (parent is null) return null;
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T t) return t;
                var found = FindChild<T>(child);
                if (found != null) return found;
            }
            return null;
        }
    }
}
