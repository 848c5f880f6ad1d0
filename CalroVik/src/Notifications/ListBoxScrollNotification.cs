using Prism.Interactivity.InteractionRequest;

namespace CalroVik.Notifications
{
    /// <summary>
    /// ListBox スクロール 依頼通知
    /// 指定ページへのスクロールのために ListBox ビューの ScrollIntoView を
    /// 呼ぶ必要があるため、View で Subscribe して都度 ScrollIntoView を実行する
    /// </summary>
    class ListBoxScrollNotification : Notification
    {
        /// <summary>
        /// The numeric values are explicit, so reordering the members does not change what stored
        /// or compared values mean.
        /// </summary>
        public enum Scroll
        {
            ToBottom = 0,
            ToTop = 1,
            ToItem = 2,
        }

        /// <summary>
        /// ListBoxのスクロール先
        /// </summary>
        public Scroll ScrollTo { get; set; }

        /// <summary>
        /// スクロール先のアイテム
        /// ScrollTo に ToItemを指定した場合に使用する
        /// </summary>
        public object Item { get; set; }
    }
}
