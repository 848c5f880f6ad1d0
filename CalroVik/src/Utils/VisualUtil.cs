/*
 * Searches the WPF visual tree upward for the nearest ancestor of a given type, and downward for
 * the first or every descendant of a type, in each case with an optional match on Name. The upward
 * walk uses VisualTreeHelper.GetParent and, when that throws, the logical Parent of framework
 * elements. The downward searches recurse depth-first over VisualTreeHelper children, so a match
 * is returned or listed in pre-order. The list searches return null rather than an empty list when
 * nothing matches, so callers must null-check the result, as FileGroupCloseAction does.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace CalroVik.Utils
{
    /// <summary>
    /// Searches the WPF visual tree. Failures return null or a partial result instead of throwing.
    /// </summary>
    public static class VisualUtil
    {
        /// <summary>
        /// Returns the nearest ancestor that is a T, never d itself, and each level of the tree
        /// adds one recursive call. A null d, or reaching the root, gives null.
        /// </summary>
        public static T FindVisualParent<T>(this DependencyObject d) where T : DependencyObject
        {
            T result = default(T);
            if (d == null)
            {
                return result;
            }
            try
            {
                // GetParent throws for non-visual elements such as content elements. The catch
                // below then walks the logical Parent instead.
                var parent = VisualTreeHelper.GetParent(d);
                if (parent != null && parent is T)
                {
                    result = parent as T;
                }
                else
                {
                    // At the root GetParent returns null, and the recursive call then returns null
                    // at once, so the search ends there without a match.
                    T tParent = FindVisualParent<T>(parent);
                    if (tParent != null)
                    {
                        result = tParent;
                    }
                    else
                    {
                        result = default(T);
                    }

                }
            }
            catch
            {
                // Only framework elements and framework content elements have a logical Parent to
                // fall back on. Any other object whose visual parent cannot be read ends the
                // search with null.
                if (d is FrameworkElement)
                {
                    var element = (FrameworkElement)d;
                    if (element.Parent is T)
                    {
                        result = element.Parent as T;
                    }
                    else
                    {
                        // The logical parent goes back through the same method, so the walk
                        // returns to the visual tree as soon as GetParent works again for that
                        // parent.
                        result = FindVisualParent<T>(element.Parent);
                    }
                }
                else if (d is FrameworkContentElement)
                {
                    var element = (FrameworkContentElement)d;
                    if (element.Parent is T)
                    {
                        result = element.Parent as T;
                    }
                    else
                    {
                        result = FindVisualParent<T>(element.Parent);
                    }
                }
                else
                {
                    result = default(T);
                }
            }
            return result;
        }

        /// <summary>
        /// Walks up through ancestors of type T until one's Name matches. It stops with null at the
        /// first T that has no Name property.
        /// </summary>
        public static T FindVisualParent<T>(DependencyObject d, string name) where T : DependencyObject
        {
            DependencyObject parent = d;
            while (true)
            {
                DependencyObject dependencyObject = FindVisualParent<T>(parent);
                if (dependencyObject == null)
                {
                    return default(T);
                }
                if (dependencyObject is FrameworkElement)
                {
                    if (((FrameworkElement)dependencyObject).Name == name)
                    {
                        return dependencyObject as T;
                    }
                }
                else if (dependencyObject is FrameworkContentElement)
                {
                    if (((FrameworkContentElement)dependencyObject).Name == name)
                    {
                        return dependencyObject as T;
                    }
                }
                else return default(T);
                // The next search starts from the rejected ancestor, so each pass moves at least
                // one level up and the loop ends at the root. Example: for a Grid named "a" inside
                // a Grid named "b", a search for "b" first finds "a" and then continues from "a"
                // to find "b".
                parent = dependencyObject;
            }
        }

        /// <summary>
        /// Depth-first search: each child's whole subtree is searched before its next sibling, and
        /// the first match is returned.
        /// </summary>
        public static T FindVisualChild<T>(this DependencyObject d) where T : DependencyObject
        {
            if (d == null)
            {
                return default(T);
            }
            try
            {
                // The child count is read again on every pass. A childless element gives 0 - 1 =
                // -1, so the loop body never runs and null is returned.
                for (int i = 0; i <= VisualTreeHelper.GetChildrenCount(d) - 1; i++)
                {
                    var child = VisualTreeHelper.GetChild(d, i);
                    if (child != null && child is T)
                    {
                        return child as T;
                    }
                    else
                    {
                        var childItem = FindVisualChild<T>(child);
                        if (childItem != null)
                        {
                            return childItem;
                        }
                    }
                }
                return default(T);
            }
            catch
            {
                return default(T);
            }
        }

        /// <summary>
        /// Uses the same depth-first order as the unnamed search, but a T is returned only when its
        /// Name equals name, compared case-sensitively. A T with any other name is still searched
        /// into, so a matching descendant inside it can be returned.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject d, string name) where T : DependencyObject
        {
            if (d == null)
            {
                return default(T);
            }
            try
            {
                for (int i = 0; i <= VisualTreeHelper.GetChildrenCount(d) - 1; i++)
                {
                    var child = VisualTreeHelper.GetChild(d, i);
                    if (child != null && child is T)
                    {
                        if (child is FrameworkElement)
                        {
                            if (((FrameworkElement)child).Name == name)
                            {
                                return child as T;
                            }
                        }
                        else if (child is FrameworkContentElement)
                        {
                            if (((FrameworkContentElement)child).Name == name)
                            {
                                return child as T;
                            }
                        }
                        else
                        {
                            // A T that has no Name property ends the whole search with null, even
                            // if later siblings would match.
                            return default(T);
                        }
                    }
                    var childItem = FindVisualChild<T>(child, name);
                    if (childItem != null)
                    {
                        return childItem;
                    }
                }
                return default(T);
            }
            catch
            {
                return default(T);
            }
        }

        /// <summary>
        /// Returns null, not an empty list, when nothing matches. A match is still searched into,
        /// so nested matches are included too.
        /// </summary>
        public static List<T> FindVisualChilds<T>(DependencyObject d, string name) where T : DependencyObject
        {
            if (d == null)
            {
                return null;
            }
            // The list is created only on the first match, so a null return is the only way this
            // method reports no matches.
            List<T> name_list = null;
            try
            {
                for (int i = 0; i <= VisualTreeHelper.GetChildrenCount(d) - 1; i++)
                {
                    var child = VisualTreeHelper.GetChild(d, i);
                    if (child != null && child is T)
                    {
                        if (child is FrameworkElement)
                        {
                            var fe = (FrameworkElement)child;
                            if (fe.Name == name && child is T)
                            {
                                if (name_list == null)
                                {
                                    name_list = new List<T>();
                                }
                                name_list.Add(child as T);
                            }
                        }
                        else if (child is FrameworkContentElement)
                        {
                            var fe = (FrameworkContentElement)child;
                            if (fe.Name == name && child is T)
                            {
                                if (name_list == null)
                                {
                                    name_list = new List<T>();
                                }
                                name_list.Add(child as T);
                            }
                        }
                        else
                        {
                            // As in the single-item search, a T that has no Name property ends the
                            // walk with whatever has been found so far.
                            return name_list;
                        }
                    }
                    // Nested matches are appended after the child itself, so the list is in
                    // pre-order: an outer match comes before the matches inside it, and siblings
                    // follow child index order.
                    var childList = FindVisualChilds<T>(child, name);
                    if (childList != null)
                    {
                        if (name_list == null)
                        {
                            name_list = new List<T>();
                        }
                        name_list.AddRange(childList);
                    }
                }
                return name_list;
            }
            catch
            {
                // An exception stops the walk at this level. Matches gathered before it are
                // returned and the remaining siblings are not visited.
                return name_list;
            }
        }

        /// <summary>
        /// Collects every descendant that is a T, including a T nested inside another T, in the
        /// same pre-order as the named list search. FileGroupCloseAction uses it to gather every
        /// Expander under its ListBox.
        /// </summary>
        public static List<T> FindVisualChilds<T>(this DependencyObject d) where T : DependencyObject
        {
            if (d == null)
            {
                return null;
            }
            List<T> name_list = null;
            try
            {
                for (int i = 0; i <= VisualTreeHelper.GetChildrenCount(d) - 1; i++)
                {
                    var child = VisualTreeHelper.GetChild(d, i);
                    if (child != null && child is T)
                    {
                        if (child is FrameworkElement)
                        {
                            if (child is T)
                            {
                                if (name_list == null)
                                {
                                    name_list = new List<T>();
                                }
                                name_list.Add(child as T);
                            }
                        }
                        else if (child is FrameworkContentElement)
                        {
                            if (child is T)
                            {
                                if (name_list == null)
                                {
                                    name_list = new List<T>();
                                }
                                name_list.Add(child as T);
                            }
                        }
                        else
                        {
                            // A T that is neither a FrameworkElement nor a FrameworkContentElement
                            // ends the walk at this level. Later siblings are not visited, and
                            // only what has been found so far is returned.
                            return name_list;
                        }
                    }
                    var childList = FindVisualChilds<T>(child);
                    if (childList != null)
                    {
                        if (name_list == null)
                        {
                            name_list = new List<T>();
                        }
                        // Each recursive call builds its own list, and its items are copied into
                        // this level's list. An element nested k levels deep is therefore copied
                        // up to k times before reaching the caller.
                        name_list.AddRange(childList);
                    }
                }
                return name_list;
            }
            catch
            {
                return name_list;
            }
        }

    }
}
