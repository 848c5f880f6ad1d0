/*
 * Opens a modal window whose type is given by a ShowDialogNotification, and passes values between
 * the notification and that window's view model. Invoke picks an owner and creates the window with
 * Activator. For the known window types it fills the view model before showing. It then blocks in
 * ShowDialog, copies DialogResult and type-specific results into the notification, and calls the
 * request's callback whether or not the dialog was accepted.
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
    class ShowDialogAction : TriggerAction<DependencyObject>
    {
        protected override void Invoke(object parameter)
        {
            InteractionRequestedEventArgs e = parameter as InteractionRequestedEventArgs;
            ShowDialogNotification context = e.Context as ShowDialogNotification;

            // The owner is chosen in three steps: the associated Window, then the nearest Window
            // above it, then the application's main window.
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

            // DialogType needs a public parameterless constructor and must derive from Window.
            // Otherwise Activator throws, or dialog comes back null and setting Owner throws.
            var dialog = Activator.CreateInstance(context.DialogType) as Window;
            dialog.Owner = owner;

            // Each branch assumes the window's construction has already set its DataContext to the
            // matching view model; if it has not, the as-cast yields null and the assignment
            // throws.
            if (context.DialogType == typeof(PresetManagementWindow))
            {
                (dialog.DataContext as PresetManagementWindowViewModel).CurrentPresetSetting.Value = context.CurrentPresetSetting;
            }
            else if (context.DialogType == typeof(PresetSaveWindow))
            {
                PresetSaveWindowViewModel vm = dialog.DataContext as PresetSaveWindowViewModel;
                vm.CurrentPresetSetting.Value = context.CurrentPresetSetting;
                vm.PresetSaveName.Value = context.DefaultPresetName;
                // Names are appended to the view model's existing list rather than replacing it.
                foreach (var item in context.PresetNameList)
                {
                    vm.PresetNameList.Add(item);
                }
            }
            else if (context.DialogType == typeof(ZoomThumbnailWindow))
            {
                (dialog.DataContext as ZoomThumbnailWindowViewModel).TargetPageItem.Value = context.TargetPageItem;
            }
            else if (context.DialogType == typeof(MakeShortcutWindow))
            {
                (dialog.DataContext as MakeShortcutWindowViewModel).ShortcutPresetSetting.Value = context.ShortcutPresetSetting;
            }
            else if (context.DialogType == typeof(OpenFileMessageWindow))
            {
                (dialog.DataContext as OpenFileMessageWindowViewModel).FirstPageInfo.Value = context.FirstPageInfo;
            }

            dialog.ShowDialog();

            // DialogResult is read after ShowDialog returns. For PresetSaveWindow this value is
            // overwritten just below.
            context.Result = dialog.DialogResult;

            if (context.DialogType == typeof(PreferencesWindow))
            {
                PreferencesWindowViewModel vm = dialog.DataContext as PreferencesWindowViewModel;
                context.IsSucceedImport = vm.IsSucceedImport;
            }
            else if (context.DialogType == typeof(PresetSaveWindow))
            {
                PresetSaveWindowViewModel vm = dialog.DataContext as PresetSaveWindowViewModel;
                // For PresetSaveWindow the reported result is the view model's IsSucceed, not the
                // window's DialogResult.
                context.Result = vm.IsSucceed;
                context.SavedPresetName = vm.PresetSaveName.Value;
            }

            // The callback runs after every close, whether the dialog was accepted or cancelled.
            e.Callback();
        }
    }
}
