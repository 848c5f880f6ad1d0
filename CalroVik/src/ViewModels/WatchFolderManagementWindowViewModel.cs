/*
 * Backs the watch-folder settings window, where watched folders are added, replaced and removed
 * through WatchFolderSettingManager and the watch and file-type options are edited. Folder-list
 * changes go to the manager as soon as each command runs. The six option values reach AppSettings
 * only when Save runs, which then asks the window to close. AppendCommand is enabled only while
 * the manager holds fewer settings than its maximum, and RemoveCommand only while SelectedItems is
 * non-empty.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using CalroVik.Models;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System.Reactive.Linq;
using Prism.Interactivity.InteractionRequest;
using Microsoft.WindowsAPICodePack.Dialogs;
using CalroVik.Notifications;
using CalroVik.Commons;

namespace CalroVik.ViewModels
{
    internal class WatchFolderManagementWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Holds the rows to remove. Nothing in this class adds to it, so its contents come from
        /// whatever binds to it.
        /// </summary>
        public ObservableCollection<WatchFolderSetting> SelectedItems { get; private set; } = new ObservableCollection<WatchFolderSetting>();

        public ReactiveCommand AppendCommand { get; private set; }

        public ReactiveCommand RemoveCommand { get; private set; }

        public ReactiveProperty<bool> IsWatchFolder { get; private set; } = new ReactiveProperty<bool>();

        public ReactiveProperty<bool> IsShowWatchFolderMessage { get; private set; } = new ReactiveProperty<bool>();

        public ReactiveProperty<bool> IsFileTypePdf { get; private set; } = new ReactiveProperty<bool>();

        public ReactiveProperty<bool> IsFileTypePdfUpperA3Only { get; private set; } = new ReactiveProperty<bool>();

        public ReactiveProperty<bool> IsFileTypeJpeg { get; private set; } = new ReactiveProperty<bool>();

        public ReactiveProperty<bool> IsFileTypeTiff { get; private set; } = new ReactiveProperty<bool>();

        public ReactiveCommand SaveCommand { get; private set; }

        public ReactiveCommand SelectFolderCommand { get; private set; }

        public WatchFolderManagementWindowViewModel()
            : base()
        {
            var mgr = WatchFolderSettingManager.Instance;

            // The initial value given to ToReactiveCommand sets the state before any collection
            // change, and every later change recomputes it. For example, with a limit of 5 and 4
            // folders the command is enabled, and adding a fifth disables it.
            AppendCommand = mgr.WatchFolderSettings.CollectionChangedAsObservable()
                .Select(_ => mgr.WatchFolderSettings.Count < WatchFolderSettingManager.WATCH_FOLDER_SETTINGS_MAX_LIMIT)
                    .ToReactiveCommand(mgr.WatchFolderSettings.Count < WatchFolderSettingManager.WATCH_FOLDER_SETTINGS_MAX_LIMIT).AddTo(Disposable);
            AppendCommand.Subscribe(() =>
                {
                    var dialog = new CommonOpenFileDialog(Properties.Resources.IDS_Auto_Start_Automate);
                    dialog.IsFolderPicker = true;
                    if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
                    {
                        // A special folder is rejected with message E08 and is never passed to the
                        // manager.
                        if(mgr.IsSpecialFolder(dialog.FileName))
                        {
                            ShowMessage(MessageIds.E08);
                            return;
                        }
                        mgr.AddWatchFolderSetting(dialog.FileName);
                    }
                });

            // Starts disabled because SelectedItems is empty at construction, and is re-evaluated
            // on every selection change.
            RemoveCommand = SelectedItems.CollectionChangedAsObservable()
                .Select(_ => SelectedItems.Count > 0)
                .ToReactiveCommand(false).AddTo(Disposable);
            RemoveCommand.Subscribe(() => 
            {
                // C17:Do you want to delete the selected watch folder?
                if(!ShowMessage(MessageIds.C17).IsPositiveResult)
                {
                    return;
                }
                // ToList passes a copy, so later changes to SelectedItems do not alter the list
                // the manager receives.
                mgr.RemoveWatchFolderSettings(SelectedItems.ToList());
            });

            SelectFolderCommand = new ReactiveCommand();
            // The command parameter is the row index. It must be a boxed int, or the casts below
            // throw. The same index seeds the dialog's starting folder and selects the setting to
            // replace.
            SelectFolderCommand.Subscribe((index) =>
            {
                Console.WriteLine(SelectedItems);
                var dialog = new CommonOpenFileDialog(Properties.Resources.IDS_Auto_Start_Automate);
                dialog.InitialDirectory = mgr.GetCurrentWatchFolder((int)index);
                dialog.IsFolderPicker = true;
                if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
                {
                    if (mgr.IsSpecialFolder(dialog.FileName))
                    {
                        ShowMessage(MessageIds.E08);
                        return;
                    }
                    mgr.UpdateWatchFolderSetting((int)index, dialog.FileName);
                }
            });

            SaveCommand = new ReactiveCommand().AddTo(Disposable);
            SaveCommand.Subscribe(_ =>
            {
                // The option edits made in the window are written to AppSettings only by this
                // handler.
                AppSettings.Current.Data.IsFileTypePdf = IsFileTypePdf.Value;
                AppSettings.Current.Data.IsFileTypePdfUpperA3Only = IsFileTypePdfUpperA3Only.Value;
                AppSettings.Current.Data.IsFileTypeJpeg = IsFileTypeJpeg.Value;
                AppSettings.Current.Data.IsFileTypeTiff = IsFileTypeTiff.Value;
                AppSettings.Current.Data.IsWatchFolder = IsWatchFolder.Value;
                AppSettings.Current.Data.IsShowWatchFolderMessage = IsShowWatchFolderMessage.Value;
                // IsWatchFolder is also handed to the manager, in addition to being stored in the
                // settings.
                WatchFolderSettingManager.Instance.UpdateIsWatchFolder(IsWatchFolder.Value);

                CloseWindowRequest.Raise(new Notification());
            });

            // Initial values are loaded from the current settings after the commands are built. No
            // subscription here reacts to these properties, so setting them saves nothing.
            IsWatchFolder.Value = AppSettings.Current.Data.IsWatchFolder;
            IsShowWatchFolderMessage.Value = AppSettings.Current.Data.IsShowWatchFolderMessage;
            IsFileTypePdf.Value = AppSettings.Current.Data.IsFileTypePdf;
            IsFileTypePdfUpperA3Only.Value = AppSettings.Current.Data.IsFileTypePdfUpperA3Only;
            IsFileTypeJpeg.Value = AppSettings.Current.Data.IsFileTypeJpeg;
            IsFileTypeTiff.Value = AppSettings.Current.Data.IsFileTypeTiff;
        }
    }
}
