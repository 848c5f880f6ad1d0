/*
 * Backs the message window shown when files are opened, and records the user's answer in the
 * shared AppStatus before asking the window to close. Construction marks the window as open in the
 * App and subscribes to two Prism events that let other code close it, with or without a later
 * re-open. It also resets the re-open flag. Loaded fills in the file name and thumbnail from
 * FirstPageInfo if that has been set by then, and drops the topmost state; Closed marks the window
 * as closed again.
 */
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System.Reactive.Disposables;
using System.Windows.Media.Imaging;
using CalroVik.Models;
using Prism.Interactivity.InteractionRequest;
using System.Windows;
using CalroVik.Utils;
using System;

namespace CalroVik.ViewModels {
	/// <summary>
	/// OpenFileMessageWindowViewModelクラス
	/// </summary>
	internal class OpenFileMessageWindowViewModel : ViewModelBase {
		public ReactiveProperty<PageItemFileInfo> FirstPageInfo { get; private set; } = new ReactiveProperty<PageItemFileInfo>();
		public ReactiveProperty<WriteableBitmap> ThumbnailImageSource { get; private set; } = new ReactiveProperty<WriteableBitmap>();
		public ReactiveProperty<string> DownloadFileName { get; private set; } = new ReactiveProperty<string>();
		public ReactiveProperty<bool> IsShowWatchFolderMessage { get; private set; } = new ReactiveProperty<bool>();
		public ReactiveProperty<bool> IsShowTopMost { get; private set; } = new ReactiveProperty<bool>();
		public ReactiveCommand AppendFileCommand { get; private set; }
		public ReactiveCommand CancelCommand { get; private set; }

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public OpenFileMessageWindowViewModel() {
			App app = Application.Current as App;
			app.SetAppStatusIsOpenFileMessageWindowClosed(false);

			// Both event paths set IsShowFileSelected to false and close the window; only the
			// second also sets the re-open flag.
			app.eventAggregator.GetEvent<Prism.Events.PubSubEvent<AppendFileMessageWindowCloseEventArgs>>().Subscribe(OnAppendFileMessageWindowClose);
			app.eventAggregator.GetEvent<Prism.Events.PubSubEvent<AppendFileMessageWindowCloseToReOpenEventArgs>>().Subscribe(OnAppendFileMessageWindowCloseToReOpen);

			// Topmost lasts only until Loaded, so the window first appears above other windows
			// without staying there.
			IsShowTopMost.Value = true;
			// The watch-folder message is shown only when folder watching is turned off in the
			// settings.
			IsShowWatchFolderMessage.Value = !Commons.AppSettings.Current.Data.IsWatchFolder;
			AppStatus.Current.IsOpenFileMessageWindowCloseToReOpen = false;

			AppendFileCommand = new ReactiveCommand().AddTo(Disposable);
			AppendFileCommand.Subscribe(_ => {
				//専用フォルダにファイル(ジョブ)を追加する
				AppStatus.Current.IsShowFileSelected = true;
				// When the watch-folder message was visible, both Append and Cancel set
				// IsCheckedNotFileOpenAutomatically; the plain close command leaves it unchanged.
				if (IsShowWatchFolderMessage.Value) {
					AppStatus.Current.IsCheckedNotFileOpenAutomatically = true;
				}
				CloseWindowRequest.Raise(new Prism.Interactivity.InteractionRequest.Notification());
			});

			CancelCommand = new ReactiveCommand().AddTo(Disposable);
			CancelCommand.Subscribe(_ => {
				AppStatus.Current.IsShowFileSelected = false;
				if (IsShowWatchFolderMessage.Value) {
					AppStatus.Current.IsCheckedNotFileOpenAutomatically = true;
				}
				CloseWindowRequest.Raise(new Prism.Interactivity.InteractionRequest.Notification());
			});

			CloseCommand = new ReactiveCommand().AddTo(Disposable);
			CloseCommand.Subscribe(_ => {
				AppStatus.Current.IsShowFileSelected = false;
				CloseWindowRequest.Raise(new Prism.Interactivity.InteractionRequest.Notification());
			});
		}

		public override void Loaded() {
			base.Loaded();
		
			PageItemFileInfo file = FirstPageInfo.Value;
			if (file != null) {
				// A null file name becomes an empty string, so the bound text never receives null.
				DownloadFileName.Value = file.FileName ?? "";
				ThumbnailImageSource.Value = PageItemFileInfo.CreateImageSource(file.ImageSource);
			}

			IsShowTopMost.Value = false;
		}

		public override void Closed() {
			App app = Application.Current as App;
			app.SetAppStatusIsOpenFileMessageWindowClosed(true);
		}

		/// <summary>
		/// ファイル追加メッセージウィンドウを閉じるイベントを受け取った際の処置
		/// </summary>
		/// <param name="e">イベント引数</param>
		private void OnAppendFileMessageWindowClose(AppendFileMessageWindowCloseEventArgs e) {
			AppStatus.Current.IsShowFileSelected = false;
			CloseWindowRequest.Raise(new Prism.Interactivity.InteractionRequest.Notification());
		}

		/// <summary>
		/// ファイル追加メッセージウィンドウを閉じて再表示するイベントを受け取った際の処置
		/// </summary>
		/// <param name="e">イベント引数</param>
		private void OnAppendFileMessageWindowCloseToReOpen(AppendFileMessageWindowCloseToReOpenEventArgs e) {
			// The re-open flag is set before the close request is raised, so it is already true by
			// the time the window starts closing.
			AppStatus.Current.IsOpenFileMessageWindowCloseToReOpen = true;
			AppStatus.Current.IsShowFileSelected = false;
			CloseWindowRequest.Raise(new Prism.Interactivity.InteractionRequest.Notification());
		}
	}
}
