/*
 * Collapses one group of a grouped ListBox once its print items are finished, in response to a
 * Prism interaction request that carries a FileGroupCloseNotification. Invoke first resolves the
 * ListBox, which is either the associated object itself or one found below it. It then looks
 * through the Expanders inside that ListBox for the one whose CollectionViewGroup name equals
 * TargetGroupName. That Expander's IsExpanded is set to false only when no item in the group still
 * needs printing, and the request's callback is not invoked.
 */
using CalroVik.Commons;
using CalroVik.Controls;
using CalroVik.Models;
using CalroVik.Notifications;
using CalroVik.Utils;
using CalroVik.ViewModels;
using Microsoft.Win32;
using Prism.Interactivity.InteractionRequest;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interactivity;
using forms = System.Windows.Forms;

namespace CalroVik.TriggerActions
{
    class FileGroupCloseAction : TriggerAction<DependencyObject>
    {
        protected override void Invoke(object parameter)
        {
            InteractionRequestedEventArgs e = parameter as InteractionRequestedEventArgs;
            FileGroupCloseNotification context = e.Context as FileGroupCloseNotification;

            ListBox targetListBox = null;
            if (this.AssociatedObject is ListBox)
            {
                targetListBox = (ListBox)this.AssociatedObject;
            }
            else
            {
                targetListBox = VisualUtil.FindVisualChild<ListBox>(this.AssociatedObject);
            }
            // A missing ListBox is treated as a setup error, so this throws rather than silently
            // doing nothing.
            if (targetListBox == null) throw new Exception("ListBox not found.");

            var expanders = VisualUtil.FindVisualChilds<Expander>(targetListBox);
            if (expanders == null || expanders.Count < 0)
            {
                Log.Current.Debug("Expander not found.");
                return;
            }

            // Each Expander's DataContext is cast to CollectionViewGroup, so an Expander in this
            // ListBox that is bound to anything else throws InvalidCastException. If no group name
            // matches, the groups are left as they are.
            var targetExpander = expanders.FirstOrDefault(expd => context.TargetGroupName.Equals(((CollectionViewGroup)expd.DataContext).Name));
            if (targetExpander == null) return;

            var allCompleted = true;
            foreach (var item in (((CollectionViewGroup)targetExpander.DataContext).Items))
            {
                // Items are cast to PageItem. An item blocks collapsing only if it is not
                // Completed and its Count is above zero. For example, a group of Completed,
                // not-completed with Count 0, and Completed still collapses.
                if (((PageItem)item).CurrentPrintStatus.Value != PrintStatus.Completed && ((PageItem)item).Count.Value > 0)
                {
                    allCompleted = false;
                    break;
                }
            }

            // 対象グループの印刷アイテムがすべて完了している場合は折りたたむ
            if (allCompleted)
            {
                targetExpander.IsExpanded = false;
            }
        }
    }
}
