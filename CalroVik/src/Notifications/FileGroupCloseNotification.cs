using Prism.Interactivity.InteractionRequest;

namespace CalroVik.Notifications
{
    /// <summary>
    /// グループのクローズ依頼通知
    /// </summary>
    class FileGroupCloseNotification : Notification
    {
        /// <summary>
        /// クローズ対象グループ名
        /// </summary>
        public string TargetGroupName { get; set; }

    }
}
