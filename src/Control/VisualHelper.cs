/*
 * Static helpers that walk the WPF visual tree. One collects every descendant of a type, and the
 * other climbs parents until it reaches a given type.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace NorvaLix.Control
{
    internal class VisualHelper
    {
        /// <summary>
        /// Recursive and depth-first: a matching child is listed before its own descendants, and
        /// obj itself is never included.
        /// </summary>
        public static List<T> FindVisualChildren<T>(DependencyObject obj) where T : DependencyObject
        {
            var list = new List<T>();

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                var child = VisualTreeHelper.GetChild(obj, i);
                if (child != null)
                {
                    if (child is T) list.Add((T)child);
                    list.AddRange(FindVisualChildren<T>(child));
                }
            }
            return list;
        }

        /// <summary>
        /// Get the control of the "Type" required by searching up the visual tree
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="initial"></param>
        /// <returns></returns>
        public static T FindUpVisualTree<T>(DependencyObject initial) where T : DependencyObject
        {
            DependencyObject current = initial;

            // Matches the exact type only, so a subclass of T is passed over. It returns initial
            // itself if it is a T, and null once the root is passed.
            while (current != null && current.GetType() != typeof(T))
            {
                current = VisualTreeHelper.GetParent(current);
            }
            return current as T;
        }
    }
}
