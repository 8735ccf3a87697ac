using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Evvidor.Editors
{
    /// <summary>
    /// Walks of the visual tree.
    /// </summary>
    public static class VisualTreeHelperEx
    {
        /// <summary>
        /// The nearest visual ancestor of type T, or null.
        /// </summary>
        public static T FindAncestor<T>(this DependencyObject element) where T : DependencyObject
        {
            for (var parent = element == null ? null : VisualTreeHelper.GetParent(element); parent != null; parent = VisualTreeHelper.GetParent(parent))
            {
                if (parent is T) return (T)parent;
            }
            return null;
        }

        /// <summary>
        /// The first visual descendant of type T, in document order, or null.
        /// </summary>
        public static T FindChild<T>(this DependencyObject element) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);
                var found = child as T ?? FindChild<T>(child);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>
        /// Every visual descendant of type T, in document order.
        /// </summary>
        public static List<T> GetAllChilds<T>(this DependencyObject element) where T : DependencyObject
        {
            var result = new List<T>();
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);
                if (child is T) result.Add((T)child);
                result.AddRange(GetAllChilds<T>(child));
            }
            return result;
        }
    }
}
