/*
 * Scrolls a ListBox when a Prism interaction request raises a ListBoxScrollNotification: to the
 * top, to the bottom, or far enough to bring one item into view. Invoke resolves the ListBox,
 * either the associated object or one found below it, and then the ScrollViewer inside that
 * ListBox. Both are required for every direction, ToItem included, even though ToItem scrolls
 * through the ListBox itself. No callback is invoked.
 */
using CalroVik.Commons;
using CalroVik.Notifications;
using CalroVik.Utils;
using Prism.Interactivity.InteractionRequest;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using static CalroVik.Notifications.ListBoxScrollNotification;

namespace CalroVik.TriggerActions
{
    class ListBoxScrollAction : TriggerAction<DependencyObject>
    {
        protected override void Invoke(object parameter)
        {
            var e = parameter as InteractionRequestedEventArgs;
            var context = e.Context as ListBoxScrollNotification;

            ListBox targetListBox = null;
            if (this.AssociatedObject is ListBox)
            {
                targetListBox = (ListBox)this.AssociatedObject;
            }
            else
            {
                targetListBox = VisualUtil.FindVisualChild<ListBox>(this.AssociatedObject);
            }
            if (targetListBox == null) throw new Exception("ListBox not find.");

            var scrollViewer = VisualUtil.FindVisualChild<ScrollViewer>(targetListBox);
            if (scrollViewer == null) throw new Exception("ScrollViewer not find.");

            switch (context.ScrollTo)
            {
                case Scroll.ToBottom:
                    scrollViewer.ScrollToBottom();
                    break;
                case Scroll.ToTop:
                    scrollViewer.ScrollToTop();
                    break;
                case Scroll.ToItem:
                    ListBoxItem lbItem = null;
                    // context.Item may be the ListBoxItem itself or any element inside one; in the
                    // second case the nearest ListBoxItem above it is used.
                    if (context.Item is ListBoxItem)
                    {
                        lbItem = context.Item as ListBoxItem;
                    }
                    else
                    {
                        lbItem = VisualUtil.FindVisualParent<ListBoxItem>(context.Item as DependencyObject);
                    }

                    if (lbItem != null)
                    {
                        // ScrollIntoView expects the data item, not its container, so the
                        // ListBoxItem's DataContext is passed.
                        targetListBox.ScrollIntoView(lbItem.DataContext);
                    }
                    else
                    {
                        // When no ListBoxItem is found, the case is only logged and the list does
                        // not move.
                        Log.Current.Warn("ListBoxScrollAction - ListBoxItem not find!");
                    }
                    break;
                // Any other Scroll value leaves the list where it is.
                default:
                    break;
            }
        }

    }
}
