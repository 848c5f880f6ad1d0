using Prism.Interactivity.InteractionRequest;
using System;

namespace CalroVik.Notifications
{
    /// <summary>
    /// ローディング画面表示依頼通知
    /// </summary>
    class ShowLoadingDialogNotification : Notification
    {
        /// <summary>
        /// アクション本体
        /// </summary>
        public Action Action { get; set; }
    }
}
