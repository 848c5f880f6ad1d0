/*
 * Shows a modal LoadingDialog built around the notification's Action when a Prism interaction
 * request raises a ShowLoadingDialogNotification. The owner is the associated Window, else the
 * nearest Window above it, else the application's main window. Invoke returns only after the
 * dialog closes, and no callback is invoked.
 */
using CalroVik.Commons;
using CalroVik.Controls;
using CalroVik.Models;
using CalroVik.Notifications;
using CalroVik.Utils;
using CalroVik.ViewModels;
using CalroVik.Views;
using Prism.Interactivity.InteractionRequest;
using System;
using System.Windows;
using System.Windows.Interactivity;
using forms = System.Windows.Forms;

namespace CalroVik.TriggerActions
{
    class ShowLoadingDialogAction : TriggerAction<DependencyObject>
    {
        protected override void Invoke(object parameter)
        {
            InteractionRequestedEventArgs e = parameter as InteractionRequestedEventArgs;
            ShowLoadingDialogNotification context = e.Context as ShowLoadingDialogNotification;

            Window owner = null;
            if (this.AssociatedObject is Window)
            {
                owner = this.AssociatedObject as Window;
            }
            else
            {
                owner = VisualUtil.FindVisualParent<Window>(this.AssociatedObject);
            }

            if (owner == null)
            {
                owner = Application.Current.MainWindow;
            }
            new LoadingDialog(context.Action)
            {
                Owner = owner
            }.ShowDialog();
        }
    }
}
