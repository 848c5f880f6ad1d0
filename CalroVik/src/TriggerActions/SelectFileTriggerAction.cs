/*
 * Shows an open-file dialog for an interaction request carrying a SelectFileNotification. It
 * copies the chosen path or paths back into that notification, then invokes the request's callback
 * so the requester can read them. Cancelling the dialog leaves the notification unchanged and
 * skips the callback.
 */
using CalroVik.Notifications;
using Microsoft.Win32;
using Prism.Interactivity.InteractionRequest;
using System.Windows;
using System.Windows.Interactivity;

namespace CalroVik.TriggerActions
{
    /// <summary>
    /// OPEN FILE ダイアログを表示するアクション
    /// </summary>
    public class SelectFileTriggerAction : TriggerAction<DependencyObject>
    {
        protected override void Invoke(object parameter)
        {
            var e = parameter as InteractionRequestedEventArgs;
            var ctx = e.Context as SelectFileNotification;
            var window = AssociatedObject as Window;
            if (window == null)
            {
                // When the action is attached to a child element, this falls back to that
                // element's containing window.
                window = Window.GetWindow(AssociatedObject);
            }

            // Without a window or a matching notification, the action returns without showing a
            // dialog.
            if (window == null || ctx == null)
            {
                return;
            }

            var dialog = new OpenFileDialog();
            // Empty values leave the dialog's own defaults in place.
            if (!string.IsNullOrEmpty(ctx.Title))
            {
                dialog.Title = ctx.Title;
            }

            if (!string.IsNullOrEmpty(ctx.Filter))
            {
                dialog.Filter = ctx.Filter;
            }

            if (!string.IsNullOrEmpty(ctx.InitialDirectoryPath))
            {
                dialog.InitialDirectory = ctx.InitialDirectoryPath;
            }

            dialog.Multiselect = ctx.IsMultiSelect;
            if (dialog.ShowDialog() == true)
            {
                // Only one result property is filled: SelectedFiles when multiselect is on,
                // otherwise SelectedFilePath.
                if (dialog.Multiselect)
                {
                    ctx.SelectedFiles = dialog.FileNames;
                }
                else
                {
                    ctx.SelectedFilePath = dialog.FileName;
                }

                e.Callback();
            }
        }
    }
}
