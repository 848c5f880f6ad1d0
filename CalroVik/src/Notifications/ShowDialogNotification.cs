using CalroVik.Models;
using Prism.Interactivity.InteractionRequest;
using System;
using System.Collections.Generic;

namespace CalroVik.Notifications
{
    /// <summary>
    /// ダイアログ表示依頼通知
    /// </summary>
    class ShowDialogNotification : Notification
    {
        /// <summary>
        /// 表示ダイアログの型
        /// </summary>
        public Type DialogType { get; set; }

        /// <summary>
        /// ダイアログを閉じた際の処理結果
        /// </summary>
        public bool? Result { get; set; }

        /// <summary>
        /// 対象のページ
        /// </summary>
        public PageItem TargetPageItem { get; set; }

        /// <summary>
        /// 現在の印刷設定
        /// </summary>
        public PresetSetting CurrentPresetSetting { get; set; }

        /// <summary>
        /// デフォルトのプリセット名
        /// </summary>
        public string DefaultPresetName { get; set; }

        /// <summary>
        /// プリセット名一覧
        /// </summary>
        public List<string> PresetNameList { get; set; }

        /// <summary>
        /// ショートカット作成に使用するプリセット設定
        /// </summary>
        public PresetSetting ShortcutPresetSetting { get; set; }

        /// <summary>
        /// データの先頭
        /// </summary>
        public PageItemFileInfo FirstPageInfo { get; set; }

        /// <summary>
        /// インポートが正常終了したかを返す
        /// </summary>
        public bool IsSucceedImport { get; set; }

        /// <summary>
        /// 保存が完了したプリセット名
        /// </summary>
        public string SavedPresetName { get; set; }
    }
}
