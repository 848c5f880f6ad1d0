using Prism.Interactivity.InteractionRequest;
using static CalroVik.Controls.MessageWindow;

namespace CalroVik.Notifications
{
    /// <summary>
    /// 定義済みメッセージを表示依頼通知
    /// </summary>
    internal class ShowPredefinedMessageNotification : Notification
    {
        /// <summary>
        /// 定義済みメッセージのID
        /// </summary>
        public MessageIds MessageId { get; set; }

        /// <summary>
        /// メッセージにフォーマットする引数
        /// </summary>
        public string[] MessageParameters { get; set; }

        /// <summary>
        /// チェックボックスの表示文言
        /// </summary>
        public string CheckBoxContent { get; set; } = string.Empty;

        /// <summary>
        /// チェックボックスのチェック有無
        /// </summary>
        public bool IsChecked { get; set; }

        /// <summary>
        /// メッセージ画面の結果
        /// </summary>
        public Result Result { get; set; }
    }
}
