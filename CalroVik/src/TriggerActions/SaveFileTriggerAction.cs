/*
 * Asks the user for a save path through the Windows Forms save dialog when a Prism interaction
 * request raises a SaveFileNotification, and writes the chosen path back into that notification.
 * The window found for the associated object only decides whether the dialog runs. With no window,
 * or with a context of another type, nothing is shown and the callback is not called.
 */
using CalroVik.Commons;
using CalroVik.Controls;
using CalroVik.Models;
using CalroVik.Notifications;
using CalroVik.Utils;
using CalroVik.ViewModels;
using CalroVik.Views;
using Prism.Interactivity.InteractionRequest;
using System.Windows;
using System.Windows.Interactivity;
using forms = System.Windows.Forms;

namespace CalroVik.TriggerActions
{
    public class SaveFileTriggerAction : TriggerAction<DependencyObject>
    {
        protected override void Invoke(object parameter)
        {
            var e = parameter as InteractionRequestedEventArgs;
            var context = e.Context as SaveFileNotification;


            Window _window = this.AssociatedObject as Window;
            if (_window == null)
            {
                _window = Window.GetWindow(this.AssociatedObject);
            }

            if (_window != null && context != null)
            {
                var common_dialog = new forms.SaveFileDialog();

                // Each dialog setting is copied only when it is non-empty, so null or empty values
                // leave the dialog's own defaults in place.
                if (!string.IsNullOrEmpty(context.Title))
                {
                    common_dialog.Title = context.Title;
                }
                if (!string.IsNullOrEmpty(context.Filter))
                {
                    common_dialog.Filter = context.Filter;
                }
                if (!string.IsNullOrEmpty(context.DefaultFileName))
                {
                    common_dialog.FileName = context.DefaultFileName;
                }
                if (!string.IsNullOrEmpty(context.InitialDirectoryPath))
                {
                    common_dialog.InitialDirectory = context.InitialDirectoryPath;
                }

                // ダイアログを表示する
                if (common_dialog.ShowDialog() != forms.DialogResult.OK)
                {
                    // Cancelling returns before the callback, so the requester is called back only
                    // when a path was actually chosen.
                    return;
                }

                // TargetFilePath has to be set before the callback so the requester can read the
                // chosen path inside it.
                context.TargetFilePath = common_dialog.FileName;

                // 呼び出し元に対して、コールバック
                e.Callback();
            }
        }
    }
}
