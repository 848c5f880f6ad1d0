/*
 * Base window that connects each window to its ViewModelBase data context and saves the main
 * window's placement. OnInitialized attaches triggers that call the view model's Loaded and Closed
 * methods, dispose the data context after Closed, and close the window when the view model raises
 * CloseWindowRequest. OnClosing lets the view model cancel the close. Only a MainWindow whose
 * close goes ahead stores its placement, which OnSourceInitialized restores.
 */
using CalroVik.Commons;
using CalroVik.Models;
using CalroVik.TriggerActions;
using CalroVik.ViewModels;
using Microsoft.Expression.Interactivity.Core;
using System.ComponentModel;
using System.Windows;
using System.Windows.Interactivity;

namespace CalroVik.Views {
	/// <summary>
	/// WindowBaseクラス
	/// </summary>
	public class WindowBase : Window {
		/// <summary>
		/// OnInitializedイベントハンドラ
		/// </summary>
		/// <param name="e">イベント引数</param>
		protected override void OnInitialized(System.EventArgs e) {
			Log.Current.Debug(string.Format("OnInitialized [{0}]", GetType().ToString()));

			// The DataContext must already be set when OnInitialized runs; a window without a
			// ViewModelBase gets none of these triggers.
			var viewModelBase = DataContext as ViewModelBase;
			if (viewModelBase != null) {
				//Loaded,Closedイベントハンドラの設定
				var loaded = new CallMethodAction() { MethodName = "Loaded", TargetObject = viewModelBase };
				var loadedTrigger = new System.Windows.Interactivity.EventTrigger() { EventName = "Loaded" };
				loadedTrigger.Actions.Add(loaded);
				loadedTrigger.Attach(this);

				var closedTrigger = new System.Windows.Interactivity.EventTrigger() { EventName = "Closed" };
				var closed = new CallMethodAction() { MethodName = "Closed", TargetObject = viewModelBase };
				closedTrigger.Actions.Add(closed);
				// The dispose action is added after the Closed call, so the view model runs Closed
				// before it is disposed.
				closedTrigger.Actions.Add(new DataContextDisposeAction());
				closedTrigger.Attach(this);

				//CloseWindowRequestイベントハンドラの設定
				var closeWindowRequestTrigger = new Prism.Interactivity.InteractionRequest.InteractionRequestTrigger();
				closeWindowRequestTrigger.SourceObject = viewModelBase.CloseWindowRequest;
				closeWindowRequestTrigger.Actions.Add(new CloseWindowAction());
				closeWindowRequestTrigger.Attach(this);
			}
			base.OnInitialized(e);
		}

		/// <summary>
		/// OnSourceInitializedイベントハンドラ
		/// </summary>
		/// <param name="e">イベント引数</param>
		protected override void OnSourceInitialized(System.EventArgs e) {
			base.OnSourceInitialized(e);
			if (this is MainWindow) {
				WindowPlacement.SetData(this, AppSettings.Current.Data.MainWindowPlacement);
			}
		}

		/// <summary>
		/// Closingイベントハンドラ
		/// </summary>
		/// <param name="e">イベント引数</param>
		protected override void OnClosing(CancelEventArgs e) {
			//ViewModel側の終了処理
			var viewModelBase = DataContext as ViewModelBase;
			if (viewModelBase != null) {
				e.Cancel = viewModelBase.Closing();
			}

			//ウィンドウの表示場所を保存する
			if (!e.Cancel && this is MainWindow) {
				AppSettings.Current.Data.MainWindowPlacement = WindowPlacement.GetData(this);
			}

			base.OnClosing(e);
		}
	}
}
