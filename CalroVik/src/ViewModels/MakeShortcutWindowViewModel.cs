/*
 * Backs the shortcut-creation window, where the user picks one of the icons shared by
 * ShortcutManager. The command then requests a save-file dialog with a .lnk filter, the desktop as
 * the starting folder and the current preset name as the default file name. When the dialog
 * returns a path, the shortcut is created from that path, the preset name and the icon's source
 * path, and the window is asked to close.
 */
using Prism.Interactivity.InteractionRequest;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using CalroVik.Models;
using CalroVik.Notifications;
using CalroVik.Properties;

namespace CalroVik.ViewModels {
	/// <summary>
	/// MakeShortcutWindowViewModelクラス
	/// </summary>
	internal class MakeShortcutWindowViewModel : ViewModelBase {
		public ReactiveProperty<ShortcutIcon> SelectedShortcutIcon { get; set; } = new ReactiveProperty<ShortcutIcon>();
		public ReactiveProperty<PresetSetting> ShortcutPresetSetting { get; set; } = new ReactiveProperty<PresetSetting>();
		public InteractionRequest<SaveFileNotification> MakeShortcutRequest { get; private set; } = new InteractionRequest<SaveFileNotification>();
		public ObservableCollection<ShortcutIcon> ShortcutIcons { get; private set; }
		public ReactiveCommand MakeShortcutCommand { get; private set; }

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public MakeShortcutWindowViewModel() {
			ShortcutIcons = ShortcutManager.Instance.ShortcutIcons;

			// The command can run only while an icon is selected, so the callback can read
			// SelectedShortcutIcon.Value without a null check.
			MakeShortcutCommand = SelectedShortcutIcon.Select(x => x != null).ToReactiveCommand().AddTo(Disposable);
			MakeShortcutCommand.Subscribe(_ => {
				//ショートカットファイルを作成する
				MakeShortcutRequest.Raise(
					new SaveFileNotification() {
						Filter = Resources.IDS_File_Filter_Shortcut_Extension + "|*.lnk",
						InitialDirectoryPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
						DefaultFileName = ShortcutPresetSetting.Value.PresetName
					},
					n => {
						ShortcutManager.Instance.CreateShortcut(n.TargetFilePath, ShortcutPresetSetting.Value.PresetName, SelectedShortcutIcon.Value.IconSourcePath);
						CloseRequest();
					});
			});
		}
	}
}
