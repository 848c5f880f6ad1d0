/*
 * Backs the preset management window. It copies the manager's stored presets into PresetSettings,
 * leaving out any marked as the current setting, and offers three commands driven by that list and
 * the view's selection. Save As opens the save dialog through ShowDialogRequest, then resyncs the
 * list with the manager and, on a true result, publishes the saved preset's id. Make Shortcut
 * hands the single selected preset to a shortcut dialog. Delete asks for confirmation, removes the
 * selection from both the manager and the list, and then publishes whether the manager's selected
 * preset was among the removed ones.
 */
using CalroVik.Models;
using CalroVik.Notifications;
using CalroVik.Properties;
using CalroVik.Utils;
using CalroVik.Views;
using Prism.Interactivity.InteractionRequest;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;

namespace CalroVik.ViewModels
{
    class PresetManagementWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// プリセット状態リスト
        /// </summary>
        public ObservableCollection<PresetSetting> PresetSettings { get; private set; } = new ObservableCollection<PresetSetting>();

        /// <summary>
        /// 選択アイテムリスト
        /// </summary>
        public ObservableCollection<PresetSetting> SelectedItems { get; private set; } = new ObservableCollection<PresetSetting>();

        /// <summary>
        /// 選択プリセット
        /// </summary>
        public ReactiveProperty<PresetSetting> CurrentPresetSetting { get; private set; } = new ReactiveProperty<PresetSetting>();

        /// <summary>
        /// 名前を付けて保存コマンド
        /// </summary>
        public ReactiveCommand SaveAsCommand { get; private set; }

        /// <summary>
        /// ショートカット作成コマンド
        /// </summary>
        public ReactiveCommand MakeShortcutCommand { get; private set; }

        /// <summary>
        /// 削除コマンド
        /// </summary>
        public ReactiveCommand DeleteCommand { get; private set; }

        /// <summary>
        /// ダイアログ表示要求
        /// </summary>
        public InteractionRequest<ShowDialogNotification> ShowDialogRequest { get; private set; } = new InteractionRequest<ShowDialogNotification>();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PresetManagementWindowViewModel()
        {
            // This must run before the commands are built, because SaveAsCommand takes its initial
            // enabled state from PresetSettings.Count at construction and would otherwise see an
            // empty list.
            InitPresetSettingCollection();

            // 名前を付けて保存コマンド
            SaveAsCommand = PresetSettings.CollectionChangedAsObservable()
                                          .Select(_ => PresetSettings.Count < PresetSettingManager.PRESET_SETTINGS_MAX_LIMIT)
                                          .ToReactiveCommand(PresetSettings.Count < PresetSettingManager.PRESET_SETTINGS_MAX_LIMIT)
                                          .AddTo(Disposable);
            SaveAsCommand.Subscribe(() =>
            {
                // These are the names already in use, passed to the dialog, and entries flagged as
                // the current setting are left out of them.
                var names = new List<string>();
                foreach (PresetSetting ps in PresetSettings)
                {
                    if (!ps.IsCurrentSetting)
                    {
                        names.Add(ps.PresetName);
                    }
                }

                var notification = new ShowDialogNotification
                {
                    DialogType = typeof(PresetSaveWindow),
                    CurrentPresetSetting = CurrentPresetSetting.Value,
                    DefaultPresetName = Resources.IDS_Preset_Save_Default_Name,
                    PresetNameList = names
                };
                // The notification is read again after Raise returns, so the dialog must have
                // filled in Result and SavedPresetName by then.
                ShowDialogRequest.Raise(notification);

                // プリセット状態リストを同期
                SyncPresetCollection();

                // The resync above runs even when the dialog was cancelled, while only a Result of
                // true goes on to publish.
                if (notification.Result == true)
                {
                    // The preset is looked up by name in the manager, so if several presets share
                    // SavedPresetName the first one's id is published, and if none matches nothing
                    // is published.
                    var savedPreset = PresetSettingManager.Instance.PresetSettings.FirstOrDefault(p => p.PresetName == notification.SavedPresetName);
                    if (savedPreset != null)
                    {
                        EventAggregatorUtil.EventAggregator.GetEvent<Prism.Events.PubSubEvent<PresetSavedEventArgs>>().Publish(new PresetSavedEventArgs { PresetId = savedPreset.PresetId });
                    }
                }
            });

            // ショートカット作成コマンド
            MakeShortcutCommand = SelectedItems.CollectionChangedAsObservable()
                                               .Select(_ => SelectedItems.Count == 1)
                                               .ToReactiveCommand(false)
                                               .AddTo(Disposable);
            // This command is enabled only while exactly one item is selected, and it stays
            // disabled from construction until SelectedItems first changes.
            MakeShortcutCommand.Subscribe(() =>
            {
                ShowDialogRequest.Raise(new ShowDialogNotification
                {
                    DialogType = typeof(MakeShortcutWindow),
                    ShortcutPresetSetting = SelectedItems.FirstOrDefault()
                });
            });

            // 削除コマンド
            DeleteCommand = SelectedItems.CollectionChangedAsObservable()
                                         .Select(_ => SelectedItems.Count > 0)
                                         .ToReactiveCommand(false)
                                         .AddTo(Disposable);
            DeleteCommand.Subscribe(() =>
            {
                // Nothing is removed unless the C01 confirmation returns a positive result.
                var result = ShowMessage(MessageIds.C01);
                if (!result.IsPositiveResult) { return; }

                // 削除するプリセットに選択中プリセットは含まれているか
                    bool removeSelectedPreset = false;
                // The selection is checked against the manager's selected preset id before
                // anything is removed from the manager or the list.
                foreach (PresetSetting ps in SelectedItems)
                {
                    if (PresetSettingManager.Instance.SelectedPreset.Value.PresetId.Equals(ps.PresetId))
                    {
                        removeSelectedPreset = true;
                        break;
                    }
                }

                // PresetSettingManager からプリセットを削除
                PresetSettingManager.Instance.RemovePresetSettings(SelectedItems.ToList());

                // プリセット状態リストからプリセットを削除
                RemovePresetSettings(SelectedItems.ToList());

                // プリセットが削除されたので Publish
                EventAggregatorUtil.EventAggregator.GetEvent<Prism.Events.PubSubEvent<PresetRemovedEventArgs>>().Publish(new PresetRemovedEventArgs { IsSelectedPreset = removeSelectedPreset });

                // C02 is shown after the removal and the publish, and its result is not used.
                ShowMessage(MessageIds.C02);
            });
        }

        /// <summary>
        /// プリセット状態リストを初期化
        /// </summary>
        private void InitPresetSettingCollection()
        {
            // Entries flagged IsCurrentSetting are kept out, and the manager's own objects are
            // added to the list rather than copies of them.
            foreach (PresetSetting ps in PresetSettingManager.Instance.PresetSettings)
            {
                if (!ps.IsCurrentSetting) { PresetSettings.Add(ps); }
            }
        }

        /// <summary>
        /// プリセット状態リストを同期
        /// </summary>
        private void SyncPresetCollection()
        {
            // This only adds missing presets by id and never removes entries. An overwritten
            // preset keeps its id but is a new object in the manager, so its entry is swapped for
            // that object; a rename or delete here then reaches the stored preset.
            foreach (PresetSetting ps in PresetSettingManager.Instance.PresetSettings)
            {
                // Matching is by PresetId and not by reference, so a manager entry whose object
                // differs from the listed one is found here and handled by the else branch.
                var listed = PresetSettings.FirstOrDefault(p => p.PresetId.Equals(ps.PresetId));
                if (!ps.IsCurrentSetting && listed == null)
                {
                    PresetSettings.Add(ps);
                }
                else if (listed != null && listed != ps)
                {
                    // Assigning by index raises a Replace change on the collection, which also
                    // re-evaluates SaveAsCommand.
                    PresetSettings[PresetSettings.IndexOf(listed)] = ps;
                }
            }
        }

        /// <summary>
        /// プリセット状態リストからプリセットを削除
        /// </summary>
        /// <param name="presetSettings">削除するプリセット</param>
        private void RemovePresetSettings(List<PresetSetting> presetSettings)
        {
            // Each preset is removed by object, so a preset that is not in the list is skipped,
            // and entries flagged IsCurrentSetting are never removed here.
            foreach (PresetSetting ps in presetSettings)
            {
                if (!ps.IsCurrentSetting) { PresetSettings.Remove(ps); }
            }
        }
    }
}
