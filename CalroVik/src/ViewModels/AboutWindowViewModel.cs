/*
 * Backs the About window. Its only command raises a dialog request naming SoftwareLicensesWindow
 * as the window to open, and all other behavior comes from AboutWindowViewModelBase.
 */
using CalroVik.Notifications;
using Prism.Interactivity.InteractionRequest;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Reactive.Disposables;
using CalroVik.Views;
using Microsoft.Expression.Interactivity.Core;

namespace CalroVik.ViewModels {
	/// <summary>
	/// AboutWindowViewModelクラス
	/// </summary>
	internal class AboutWindowViewModel : AboutWindowViewModelBase {
		public InteractionRequest<Notification> ShowSoftwareLicensesRequest { get; private set; } = new InteractionRequest<Notification>();
		public ReactiveCommand ShowSoftwareLicensesCommand { get; private set; }

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public AboutWindowViewModel() {
			// AddTo ties the command's lifetime to the Disposable container, so the command is
			// released when that container is disposed.
			ShowSoftwareLicensesCommand = new ReactiveCommand().AddTo(Disposable);
			ShowSoftwareLicensesCommand.Subscribe(_ => {
				ShowSoftwareLicensesRequest.Raise(new ShowDialogNotification() { DialogType = typeof(SoftwareLicensesWindow) });
			});
		}

		/// <summary>
		/// Adds nothing to the base Loaded.
		/// </summary>
		public override void Loaded() {
			base.Loaded();
		}
	}
}
