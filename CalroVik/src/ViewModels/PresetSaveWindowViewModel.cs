/*
 * Backs the preset save dialog. The Save command is enabled while the entered name is non-empty
 * and asks for confirmation when the manager already has that name. It then stores
 * CurrentPresetSetting under the name, sets IsSucceed and closes the window.
 */
using CalroVik.Models;
using CalroVik.Notifications;
using CalroVik.Properties;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Linq;
using System.Reactive.Linq;

namespace CalroVik.ViewModels
{
    class PresetSaveWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// 設定保存に成功したか
        /// </summary>
        public bool IsSucceed = false;

        /// <summary>
        /// 選択プリセット
        /// </summary>
        public ReactiveProperty<PresetSetting> CurrentPresetSetting { get; private set; } = new ReactiveProperty<PresetSetting>();

        /// <summary>
        /// 保存プリセット名入力値
        /// </summary>
        public ReactiveProperty<string> PresetSaveName { get; private set; } = new ReactiveProperty<string>(string.Empty);

        /// <summary>
        /// 登録済みプリセット名リスト
        /// </summary>
        public ReactiveCollection<string> PresetNameList { get; private set; } = new ReactiveCollection<string>();

        /// <summary>
        /// 保存コマンド
        /// </summary>
        public ReactiveCommand SaveCommand { get; private set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PresetSaveWindowViewModel()
        {
            // 保存コマンド

            // プリセット名入力値が空ならボタンを無効にする
            SaveCommand = PresetSaveName.Select(n => !String.IsNullOrEmpty(n))
                                        .ToReactiveCommand()
                                        .AddTo(Disposable);

            // A name made only of spaces still counts as non-empty, so it enables this command.
            SaveCommand.Subscribe(() =>
            {
                // 登録済みプリセット名と被る場合は確認メッセージ表示
                if (PresetSettingManager.Instance.Exists(PresetSaveName.Value))
                {
                    // Declining C05 returns with IsSucceed still false and the window left open.
                    if (!ShowMessage(MessageIds.C05).IsPositiveResult)
                    {
                        return;
                    }
                }

                // PresetSettingManager にプリセットを設定保存する
                PresetSettingManager.Instance.AddPresetSetting(CurrentPresetSetting.Value, PresetSaveName.Value);

                // IsSucceed is set only after AddPresetSetting returns and before CloseRequest, so
                // a window closed with IsSucceed false was not saved by this command.
                IsSucceed = true;
                CloseRequest();
            });
        }
    }
}
