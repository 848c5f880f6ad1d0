/*
 * Turns a predefined message ID from an interaction request into a modal message window and
 * reports the user's answer back. Invoke picks an owner window and asks GenerateMessageWindow to
 * build the window. That method uses GenerateMessageArgument to map the ID to an icon, resource
 * text and button set. Invoke then shows the window, writes the result and checkbox state into the
 * notification, and calls the request's callback. The notification is the shared state: it carries
 * the ID, parameters and starting checkbox state in, and the result and final checkbox state out.
 */
using CalroVik.Controls;
using CalroVik.Notifications;
using CalroVik.Properties;
using CalroVik.Utils;
using Prism.Interactivity.InteractionRequest;
using System;
using System.Windows;
using System.Windows.Interactivity;
using static CalroVik.Controls.MessageWindow;

namespace CalroVik.TriggerActions
{
    /// <summary>
    /// メッセージウィンドウを表示するアクション。
    /// 定義済みのメッセージ ID より、指定のメッセージを表示する
    /// </summary>
    internal class ShowPredefinedMessageAction : TriggerAction<DependencyObject>
    {
        /// <summary>
        /// Shows the predefined message modally, then copies the pressed button and the checkbox
        /// state back into the notification before calling back.
        /// </summary>
        protected override void Invoke(object parameter)
        {
            // The parameter has to be an InteractionRequestedEventArgs whose Context is a
            // ShowPredefinedMessageNotification. Neither cast is checked for null, and ctx is
            // dereferenced in GenerateMessageArgument, so both are preconditions of this method.
            var e = parameter as InteractionRequestedEventArgs;
            var ctx = e.Context as ShowPredefinedMessageNotification;

            Window parent = null;
            // A trigger attached directly to a window uses that window as the owner, and no tree
            // search is needed.
            if (this.AssociatedObject is Window)
            {
                parent = this.AssociatedObject as Window;
            }
            else
            {
                // ビジュアルツリーより親ウィンドウオブジェクトを取得する
                parent = VisualUtil.FindVisualParent<Window>(this.AssociatedObject);
            }

            // When the element is not yet in a window's visual tree, the application's main window
            // becomes the owner instead.
            if (parent == null)
            {
                parent = Application.Current.MainWindow;
            }

            // The window is built before ShowDialog. An unknown MessageId throws from the builder,
            // and a null window skips the callback.
            var window = GenerateMessageWindow(parent, ctx);
            if (window == null)
            {
                return;
            }

            // ShowDialog blocks until the window closes, so nothing below runs while the message
            // is on screen.
            window.ShowDialog();
            // These are read after ShowDialog returns, so they reflect the user's final choice.
            ctx.Result = window.MessageWindowResult;
            // IsChecked makes a round trip. Its value on entry is passed to CreateWindow as the
            // checkbox's starting state, and here it is replaced with the state the user left it
            // in.
            ctx.IsChecked = window.IsChecked;

            // The callback runs once the window has closed, whichever button closed it, so callers
            // tell the answers apart by ctx.Result.
            e.Callback();
        }

        /// <summary>
        /// Builds the window for ctx but does not show it. Text, title, icon and buttons come from
        /// GenerateMessageArgument, while the checkbox state and content come straight from the
        /// notification. Exceptions from GenerateMessageArgument, such as an unknown ID or too few
        /// parameters, pass through to the caller.
        /// </summary>
        public static MessageWindow GenerateMessageWindow(Window ownerWindow, ShowPredefinedMessageNotification ctx)
        {
            var arg = GenerateMessageArgument(ctx);

            // The three button texts reach CreateWindow as null, because no case in
            // GenerateMessageArgument assigns them.
            return MessageWindow.CreateWindow(ownerWindow, arg.Message, arg.Title, arg.IconType, arg.ButtonType
                , arg.Button1Text, arg.Button2Text, arg.Button3Text, ctx.IsChecked, ctx.CheckBoxContent);

        }

        /// <summary>
        /// Maps a MessageId to its icon, text and buttons. The title is always the app title, and
        /// the custom button texts are never set here. Every new MessageIds value needs a case,
        /// otherwise an ArgumentException is thrown.
        /// </summary>
        private static MessageArgument GenerateMessageArgument(ShowPredefinedMessageNotification ctx)
        {
            // 定義済みメッセージのID からメッセージに関するパラメーターをセットして返す
            MessageArgument arg = new MessageArgument();
            // Set before the switch, so every case shares the same title and no case has to repeat
            // it.
            arg.Title = Resources.IDS_AppTitle;

            switch (ctx.MessageId)
            {
                // E-series IDs use the Error icon and a single OK button, and only E07 takes a
                // parameter.
                case MessageIds.E01:
                    arg.IconType = IconTypes.Error;
                    arg.Message = Resources.IDS_MSG_E01;
                    arg.ButtonType = ButtonType.OK;
                    break;
                case MessageIds.E02:
                    arg.IconType = IconTypes.Error;
                    arg.Message = Resources.IDS_MSG_E02;
                    arg.ButtonType = ButtonType.OK;
                    break;
                case MessageIds.E04:
                    arg.IconType = IconTypes.Error;
                    arg.Message = Resources.IDS_MSG_E04;
                    arg.ButtonType = ButtonType.OK;
                    break;
                case MessageIds.E05:
                    arg.IconType = IconTypes.Error;
                    arg.Message = Resources.IDS_MSG_E05;
                    arg.ButtonType = ButtonType.OK;
                    break;
                case MessageIds.E06:
                    arg.IconType = IconTypes.Error;
                    arg.Message = Resources.IDS_MSG_E06;
                    arg.ButtonType = ButtonType.OK;
                    break;
                case MessageIds.E07:
                    arg.IconType = IconTypes.Error;
                    // E07 needs at least one MessageParameters entry. A null or empty array throws
                    // here.
                    arg.Message = string.Format(Resources.IDS_MSG_E07, ctx.MessageParameters[0]);
                    arg.ButtonType = ButtonType.OK;
                    break;
                case MessageIds.E08:
                    arg.IconType = IconTypes.Error;
                    arg.Message = Resources.IDS_MSG_E08;
                    arg.ButtonType = ButtonType.OK;
                    break;
                // A-series IDs use the Alert icon with OK, and only A02 builds extra text from
                // parameters.
                case MessageIds.A01:
                    arg.IconType = IconTypes.Alert;
                    arg.Message = Resources.IDS_MSG_A01;
                    arg.ButtonType = ButtonType.OK;
                    break;
                case MessageIds.A02:
                    arg.IconType = IconTypes.Alert;
                    // Counts the names already appended and drives the cut-off in the loop below.
                    var listedCount = 0;
                    // The list starts with a newline, so once it is joined after the formatted
                    // sentence a blank line separates the two. For example, parameters "a" and "b"
                    // give the formatted text followed by "\n\n- a\n- b".
                    var fileListText = "\n";
                    // A02 accepts null parameters and treats them as zero files. The count shown
                    // is the full array length, even when the list below is cut short.
                    var fileCount = ctx.MessageParameters != null ? ctx.MessageParameters.Length : 0;
                    // The ?? fallback makes the loop run zero times on null instead of throwing,
                    // which matches the zero count computed above.
                    foreach (var fileName in ctx.MessageParameters ?? new string[0])
                    {
                        // At most 10 names are listed, then one "..." line is added. For example,
                        // 12 files give 10 names plus "...", while exactly 10 files give no "...".
                        if (listedCount < 10)
                        {
                            fileListText += $"\n- {fileName}";
                        }
                        else
                        {
                            fileListText += $"\n...";
                            // break ends the loop, so the marker is appended once and the
                            // remaining names are never visited.
                            break;
                        }

                        // Incremented only after a name is appended, so the eleventh name is the
                        // first to reach the else branch.
                        listedCount += 1;
                    }

                    // The list is appended after string.Format runs, so braces inside file names
                    // are not read as format items. Only the count is a format argument.
                    arg.Message = string.Format(Resources.IDS_MSG_A02, fileCount.ToString()) + fileListText;
                    arg.ButtonType = ButtonType.OK;
                    break;
                case MessageIds.A03:
                    arg.IconType = IconTypes.Alert;
                    arg.Message = Resources.IDS_MSG_A03;
                    arg.ButtonType = ButtonType.OK;
                    break;
                case MessageIds.A04:
                    arg.IconType = IconTypes.Alert;
                    arg.Message = Resources.IDS_MSG_A04;
                    arg.ButtonType = ButtonType.OK;
                    break;
                case MessageIds.A05:
                    arg.IconType = IconTypes.Alert;
                    arg.Message = Resources.IDS_MSG_A05;
                    arg.ButtonType = ButtonType.OK;
                    break;
                case MessageIds.A06:
                    arg.IconType = IconTypes.Alert;
                    arg.Message = Resources.IDS_MSG_A06;
                    arg.ButtonType = ButtonType.OK;
                    break;
                case MessageIds.A07:
                    arg.IconType = IconTypes.Alert;
                    arg.Message = Resources.IDS_MSG_A07;
                    arg.ButtonType = ButtonType.OK;
                    break;
                case MessageIds.A08:
                    arg.IconType = IconTypes.Alert;
                    arg.Message = Resources.IDS_MSG_A08;
                    arg.ButtonType = ButtonType.OK;
                    break;
                case MessageIds.A09:
                    arg.IconType = IconTypes.Alert;
                    arg.Message = Resources.IDS_MSG_A09;
                    arg.ButtonType = ButtonType.OK;
                    break;
                // C-series IDs show no icon. The YesNo ones expect the caller to branch on
                // ctx.Result, while the OK ones only inform.
                case MessageIds.C01:
                    arg.Message = Resources.IDS_MSG_C01;
                    arg.ButtonType = ButtonType.YesNo;
                    arg.IconType = IconTypes.None;
                    break;
                case MessageIds.C02:
                    arg.Message = Resources.IDS_MSG_C02;
                    arg.ButtonType = ButtonType.OK;
                    arg.IconType = IconTypes.None;
                    break;
                case MessageIds.C03:
                    arg.IconType = IconTypes.None;
                    arg.Message = Resources.IDS_MSG_C03;
                    arg.ButtonType = ButtonType.YesNo;
                    break;
                case MessageIds.C04:
                    arg.Message = Resources.IDS_MSG_C04;
                    arg.ButtonType = ButtonType.OK;
                    arg.IconType = IconTypes.None;
                    break;
                case MessageIds.C05:
                    arg.Message = Resources.IDS_MSG_C05;
                    arg.ButtonType = ButtonType.YesNo;
                    arg.IconType = IconTypes.None;
                    break;
                case MessageIds.C06:
                    arg.IconType = IconTypes.None;
                    arg.Message = Resources.IDS_MSG_C06;
                    arg.ButtonType = ButtonType.YesNo;
                    break;
                case MessageIds.C07:
                    arg.Message = Resources.IDS_MSG_C07;
                    arg.ButtonType = ButtonType.YesNo;
                    arg.IconType = IconTypes.None;
                    break;
                case MessageIds.C08:
                    arg.Message = Resources.IDS_MSG_C08;
                    arg.ButtonType = ButtonType.OK;
                    arg.IconType = IconTypes.None;
                    break;
                case MessageIds.C09:
                    arg.Message = Resources.IDS_MSG_C09;
                    arg.ButtonType = ButtonType.OK;
                    arg.IconType = IconTypes.None;
                    break;
                case MessageIds.C10:
                    arg.Message = Resources.IDS_MSG_C10;
                    arg.ButtonType = ButtonType.OK;
                    arg.IconType = IconTypes.None;
                    break;
                case MessageIds.C11:
                    arg.Message = Resources.IDS_MSG_C11;
                    arg.ButtonType = ButtonType.YesNo;
                    arg.IconType = IconTypes.None;
                    break;
                case MessageIds.C12:
                    arg.Message = Resources.IDS_MSG_C12;
                    arg.ButtonType = ButtonType.OK;
                    arg.IconType = IconTypes.None;
                    break;
                case MessageIds.C13:
                    arg.Message = Resources.IDS_MSG_C13;
                    arg.ButtonType = ButtonType.YesNo;
                    arg.IconType = IconTypes.None;
                    break;
                case MessageIds.C14:
                    arg.Message = Resources.IDS_MSG_C14;
                    arg.ButtonType = ButtonType.YesNo;
                    arg.IconType = IconTypes.None;
                    break;
                case MessageIds.C17:
                    arg.Message = Resources.IDS_MSG_C17;
                    arg.ButtonType = ButtonType.YesNo;
                    arg.IconType = IconTypes.None;
                    break;
                case MessageIds.DBG01:
                    arg.IconType = IconTypes.None;
                    // DBG01 shows the first parameter as raw text, so it needs at least one entry.
                    arg.Message = $"{ctx.MessageParameters[0]}";
                    arg.ButtonType = ButtonType.OK;
                    break;
                default:
                    // The exception text carries the enum value, so the unhandled ID is named in
                    // the error. It escapes through GenerateMessageWindow and Invoke before any
                    // window is created.
                    throw new ArgumentException("Undefined MessageId : " + ctx.MessageId);
            }

            return arg;
        }

        /// <summary>
        /// A value bag filled by GenerateMessageArgument and read once by GenerateMessageWindow. It
        /// is private, so it never leaves this class.
        /// </summary>
        private class MessageArgument
        {
            public string MessageId { get; set; }

            public IconTypes IconType { get; set; }

            public string Message { get; set; }

            public string Title { get; set; }

            public ButtonType ButtonType { get; set; }

            public string Button1Text { get; set; }

            public string Button2Text { get; set; }

            public string Button3Text { get; set; }

        }
    }
}
