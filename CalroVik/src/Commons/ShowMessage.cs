/*
 * Builds a predefined message window through ShowPredefinedMessageAction, shows it modally and
 * packs the pressed button and the check state into a ShowMessageResult.
 */
using CalroVik.Controls;
using CalroVik.Notifications;
using CalroVik.TriggerActions;
using System.Windows;

namespace CalroVik.Commons
{
    internal sealed class ShowMessage
    {
        public class ShowMessageResult
        {
            public MessageWindow.Result Result { get; set; }
            /// <summary>
            /// True only for OK or Yes; any other result counts as negative.
            /// </summary>
            public bool IsPositiveResult { get { return Result == MessageWindow.Result.OK || Result == MessageWindow.Result.Yes; } }
            public bool IsChecked { get; set; }
        }

        public static ShowMessageResult Show(Window owner, MessageIds messageId)
        {
            return Show(owner, messageId, null);
        }

        public static ShowMessageResult Show(Window owner, MessageIds messageId, string[] messageParameters)
        {
            var messageWindow = ShowPredefinedMessageAction.GenerateMessageWindow(owner, new ShowPredefinedMessageNotification()
            {
                MessageId = messageId,
                MessageParameters = messageParameters,
            });

            // ShowDialog blocks until the window closes, so the result and check state read below
            // are final.
            messageWindow.ShowDialog();

            return new ShowMessageResult()
            {
                Result = messageWindow.MessageWindowResult,
                IsChecked = messageWindow.IsChecked,
            };
        }
    }
}
