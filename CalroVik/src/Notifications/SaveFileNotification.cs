using Prism.Interactivity.InteractionRequest;

namespace CalroVik.Notifications
{
    /// <summary>
    /// 保存ファイルの取得依頼通知
    /// </summary>
    public class SaveFileNotification : Notification
    {
        /// <summary>
        /// フィルター文字列
        /// </summary>
        public string Filter { get; set; }

        /// <summary>
        /// ダイアログの初期表示フォルダへのパス
        /// </summary>
        public string InitialDirectoryPath { get; set; }

        /// <summary>
        /// ファイルのデフォルト名
        /// </summary>
        public string DefaultFileName { get; set; }

        /// <summary>
        /// ユーザーがダイアログで指定するファイルパス
        /// </summary>
        public string TargetFilePath { get; set; }

    }
}
