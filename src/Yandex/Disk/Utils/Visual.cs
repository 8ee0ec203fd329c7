/*
 * Finds descendants of a given type in a visual tree, and uses that search to switch the visual
 * states of the item controls inside a LongList. FindVisualChild stops at the first match.
 * GetItemsRecursive gathers every match into a list. SelectState and ResetStates build that list
 * of UserControls and then move each one to the "Selected" or "Normal" state, depending on whether
 * its DataContext is the item that was added or removed.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Collections.Generic;

namespace Yandex.Disk.Utils
{
    public class Visual
    {
        /// <summary>
        /// The search is depth-first. Each child is tested, then its whole subtree is searched
        /// before the next sibling is looked at. So a match deep under child 0 wins over child 1,
        /// even if child 1 is itself a match. The method returns null when nothing matches or obj
        /// has no children.
        /// </summary>
        public static TChildItem FindVisualChild<TChildItem>(DependencyObject obj) where TChildItem : DependencyObject
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);

                if (child != null && child is TChildItem)
                    return (TChildItem)child;

                TChildItem childOfChild = FindVisualChild<TChildItem>(child);

                if (childOfChild != null)
                    return childOfChild;
            }
            return null;
        }

        /// <summary>
        /// Matches are appended to the caller's existing list, with a parent placed before its own
        /// descendants. The starting node itself is never tested.
        /// </summary>
        public static void GetItemsRecursive<T>(DependencyObject parents, ref List<T> objectList) where T : DependencyObject
        {
            int childrenCount = VisualTreeHelper.GetChildrenCount(parents);

            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parents, i);
                if (child is T)
                {
                    objectList.Add(child as T);
                }

                // The recursion also runs below a child that matched, so a T nested inside another
                // T is collected as well.
                GetItemsRecursive<T>(child, ref objectList);
            }
        }

        /// <summary>
        /// Only the first added item and the first removed item are looked at. Every UserControl
        /// whose DataContext equals one of them has its state switched. For example, if the
        /// selection moves from A to B, the controls bound to B become Selected and those bound to
        /// A become Normal.
        /// </summary>
        public static void SelectState(LongList list, SelectionChangedEventArgs e)
        {
            List<UserControl> al = new List<UserControl>();
            Visual.GetItemsRecursive<UserControl>(list, ref al);

            if (e.AddedItems.Count > 0 )
            {
                if (e.AddedItems[0] != null)
                {
                    foreach (UserControl l in al)
                    {
                        var item = l;
                        if (e.AddedItems[0].Equals(item.DataContext))
                        {
                            VisualStateManager.GoToState(item as Control, "Selected", true);
                        }
                    }
                }
            }
            // Removals are applied after additions, so an item that appears in both lists ends in
            // the Normal state.
            if (e.RemovedItems.Count > 0)
            {
                if (e.RemovedItems[0] != null)
                {
                    foreach (UserControl l in al)
                    {
                        var item = l;
                        if (e.RemovedItems[0].Equals(item.DataContext))
                        {
                            VisualStateManager.GoToState(item as Control, "Normal", true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves every UserControl under the list to Normal, whatever data it is bound to.
        /// </summary>
        public static void ResetStates(LongList list)
        {
            List<UserControl> al = new List<UserControl>();
            Visual.GetItemsRecursive<UserControl>(list, ref al);

            foreach (UserControl l in al)
            {
                var item = l;
                VisualStateManager.GoToState(item as Control, "Normal", true);
            }
        }
    }
}
