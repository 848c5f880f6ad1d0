/*
 * Serves as the base for window view models. It owns a CompositeDisposable for subscriptions and a
 * close command wired to a close-window interaction request. It also provides the lifecycle hooks
 * Loaded, Closing and Closed, which derived classes may override. The ShowMessage overloads raise
 * a predefined-message interaction request on the UI thread and copy the button result, and
 * optionally the checkbox state, back to the caller. Derived classes add their reactive objects to
 * Disposable so that Dispose releases them together.
 */
using System;
using System.Windows;
using Reactive.Bindings.Extensions;
using System.Reactive.Disposables;
using Prism.Interactivity.InteractionRequest;
using Prism.Mvvm;
using Reactive.Bindings;
using CalroVik.Commons;
using static CalroVik.Commons.ShowMessage;
using CalroVik.Notifications;

namespace CalroVik.ViewModels
{
    abstract class ViewModelBase : BindableBase, IDisposable
    {
        # region プロパティ

        /// <summary>
        /// 破棄済みか
        /// </summary>
        private bool isDisposed;

        /// <summary>
        /// 破棄済みかを取得する
        /// </summary>
        public bool IsDisposed => this.isDisposed;

        /// <summary>
        /// Disposable を取得する
        /// </summary>
        protected CompositeDisposable Disposable
        {
            // Created with the instance and never replaced; after Dispose, anything added to it is
            // disposed immediately.
            get;
        } = new CompositeDisposable();

        /// <summary>
        /// メッセージ通知を行う<see cref="InteractionRequest{T}" />を取得する
        /// </summary>
        public InteractionRequest<ShowPredefinedMessageNotification> ShowPredefinedMessageRequest
        {
            get;
            private set;
        }
            = new InteractionRequest<ShowPredefinedMessageNotification>();

        /// <summary>
        /// ウインドウを閉じるための<see cref="InteractionRequest{T}" />を取得する
        /// </summary>
        public InteractionRequest<Notification> CloseWindowRequest
        {
            get;
            protected set;
        }
            = new InteractionRequest<Notification>();

        /// <summary>
        /// Gets or sets ウインドウを閉じるコマンド
        /// </summary>
        public ReactiveCommand CloseCommand { get; protected set; }

        # endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクター
        /// </summary>
        public ViewModelBase()
        {
            // Adding the command to Disposable ties its lifetime to Dispose of this view model.
            this.CloseCommand = new ReactiveCommand().AddTo(this.Disposable);
            this.CloseCommand.Subscribe(() =>
            {
                // Closing works through whatever handles this request, so the view model holds no
                // window reference.
                this.CloseWindowRequest.Raise(new Notification());
            });
        }

        # endregion

        # region パブリックメソッド

        /// <summary>
        /// リソースを破棄する
        /// </summary>
        public virtual void Dispose()
        {
            // Overrides should call this base, or the shared subscriptions stay alive and
            // IsDisposed stays false.
            this.Disposable.Dispose();

            // Set after disposal, so IsDisposed still reads false while the subscriptions are
            // being disposed.
            this.isDisposed = true;
        }

        /// <summary>
        /// ウインドウ読み込み時の処理
        /// </summary>
        public virtual void Loaded()
        {
            // Logs the concrete derived type name rather than ViewModelBase.
            Log.Current.Debug($"Loaded [{this.GetType().ToString()}]");
        }

        /// <summary>
        /// ウインドウクローズ時のチェック処理
        /// </summary>
        /// <remarks>
        /// クローズ処理をキャンセルする場合はtrueを返却する
        /// </remarks>
        public virtual bool Closing()
        {
            // By default closing is never cancelled.
            return false;
        }

        /// <summary>
        /// ウインドウクローズ時の処理
        /// </summary>
        public virtual void Closed()
        {
            Log.Current.Debug($"Closed [{this.GetType().ToString()}]");
        }

        protected void CloseRequest()
        {
            // Execute reaches the subscription set up in the constructor, which raises
            // CloseWindowRequest, so a programmatic close and a bound close take the same path.
            this.CloseCommand.Execute();
        }

        # endregion

        # region プロテクトメソッド

        /// <summary>
        /// ウインドウを表示する
        /// </summary>
        /// <returns>OKボタンが押された場合は<see cref="MessageBoxResult.OK"/>、キャンセルした場合は<see cref="MessageBoxResult.Cancel"/></returns>
        protected ShowMessageResult ShowMessage(MessageIds messageId)
        {
            Log.Current.Debug($"ShowMessage [{messageId.ToString()}]");
            // A null parameter array means the detail text has no placeholders to fill.
            return this.ShowMessage(messageId, null);
        }

        /// <summary>
        /// ウインドウを表示する
        /// </summary>
        /// <param name="messageParameters">詳細文にセットするパラメータ。詳細文に変数が含まれない場合は null を指定する</param>
        /// <returns>OKボタンが押された場合は<see cref="MessageBoxResult.OK"/>、キャンセルした場合は<see cref="MessageBoxResult.Cancel"/></returns>
        protected ShowMessageResult ShowMessage(MessageIds messageId, string[] messageParameters)
        {
            // Dispatcher.Invoke runs the lambda on the UI thread and blocks the calling thread
            // until it returns, so this can be called from background work; when called from the
            // UI thread it runs directly.
            return System.Windows.Application.Current.Dispatcher.Invoke(
                () =>
                {
                    // A fresh result object is returned even if the callback never fires, and in
                    // that case Result keeps its default value.
                    ShowMessageResult showMessageResult = new ShowMessageResult();

                    this.ShowPredefinedMessageRequest.Raise(
                            new ShowPredefinedMessageNotification
                            {
                                MessageId = messageId,
                                MessageParameters = messageParameters
                            },
                            n => {
                                // The callback copies the notification's Result, so the returned
                                // object reflects what the handler set before Raise returned.
                                showMessageResult.Result = n.Result;
                            }
                        );
                    return showMessageResult;
                }
            );

        }

        /// <summary>
        /// ウインドウを表示する
        /// </summary>
        /// <param name="isChecked">チェックボックスのチェック状態</param>
        /// <param name="checkboxContent">チェックボックスのコンテンツ</param>
        /// <returns>OKボタンが押された場合は<see cref="MessageBoxResult.OK"/>、キャンセルした場合は<see cref="MessageBoxResult.Cancel"/></returns>
        protected ShowMessageResult ShowMessage(MessageIds messageId, bool isChecked, string checkboxContent)
        {
            Log.Current.Debug($"ShowMessage [{messageId.ToString()}]");
            // Null is passed because this form has no placeholder parameters.
            return this.ShowMessage(messageId, null, isChecked, checkboxContent);
        }

        /// <summary>
        /// ウインドウを表示する
        /// </summary>
        /// <param name="messageParameters">詳細文にセットするパラメータ。詳細文に変数が含まれない場合は null を指定する</param>
        /// <param name="isChecked">チェックボックスのチェック状態</param>
        /// <param name="checkBoxContent">チェックボックスのコンテンツ</param>
        /// <returns>OKボタンが押された場合は<see cref="MessageBoxResult.OK"/>、キャンセルした場合は<see cref="MessageBoxResult.Cancel"/></returns>
        protected ShowMessageResult ShowMessage(MessageIds messageId, string[] messageParameters, bool isChecked, string checkBoxContent)
        {
            return System.Windows.Application.Current.Dispatcher.Invoke(
                () =>
                {
                    ShowMessageResult result = new ShowMessageResult();

                    // Follows the same flow as the two-argument form, but the notification also
                    // carries the checkbox's initial state and label.
                    this.ShowPredefinedMessageRequest.Raise(
                            new ShowPredefinedMessageNotification
                            {
                                MessageId = messageId,
                                MessageParameters = messageParameters,
                                IsChecked = isChecked,
                                CheckBoxContent = checkBoxContent
                            },
                            n => {
                                result.Result = n.Result;
                                // The checkbox state the user left is returned together with the
                                // button result.
                                result.IsChecked = n.IsChecked;
                            }
                        );
                    return result;

                });
        }

        # endregion
    }
}
