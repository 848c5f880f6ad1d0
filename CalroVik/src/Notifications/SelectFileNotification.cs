using Prism.Interactivity.InteractionRequest;

namespace CalroVik.Notifications
{
    /// <summary>
    /// 選択ファイルの取得依頼通知
    /// </summary>
    public class SelectFileNotification : Notification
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
        /// ユーザーがダイアログで指定するファイルパス
        /// </summary>
        public string SelectedFilePath { get; set; }

        /// <summary>
        /// 複数ファイル選択を許可
        /// </summary>
        public bool IsMultiSelect { get; set; }

        /// <summary>
        /// 選択ファイルパスのリスト
        /// </summary>
        public string[] SelectedFiles { get; set; }

    }
}
