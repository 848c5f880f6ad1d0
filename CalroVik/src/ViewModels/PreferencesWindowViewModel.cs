/*
 * Backs the preferences window: the constructor loads the unit and print-as-image values from
 * AppSettings into reactive properties and wires four commands. Import and export raise
 * file-selection and file-save interaction requests, and the file work runs in the callbacks
 * handed to Raise. Edits to Unit and IsPrintAsImage reach AppSettings.Current.Data only when
 * Closed calls SaveSettings, while restoring defaults writes them at once. Import and restore
 * publish SelectedPresetSettingChangedEventArgs on the shared event aggregator. Each command is
 * added to this.Disposable and is disposed with the view model.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Prism.Events;
using Prism.Interactivity.InteractionRequest;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using CalroVik.Commons;
using CalroVik.Models;
using CalroVik.Notifications;
using CalroVik.Properties;
using CalroVik.Utils;

namespace CalroVik.ViewModels
{
    /// <summary> 設定画面のViewModelクラスです。 </summary>
    class PreferencesWindowViewModel : ViewModelBase
    {
        /// <summary> 単位一覧を取得します。 </summary>
        public ObservableCollection<KeyValuePair<UnitType, string>> UnitList { get; private set; }

        /// <summary> プリセット設定をインポートするコマンドを取得または設定します。 </summary>
        public ReactiveCommand ImportCommand { get; private set; }

        /// <summary> プリセット設定をエクスポートするコマンドを取得または設定します。 </summary>
        public ReactiveCommand ExportCommand { get; private set; }

        /// <summary> ワッチフォルダ設定管理画面を表示するコマンドを取得または設定します。 </summary>
        public ReactiveCommand ShowWatchFolderManagementCommand { get; private set; }

        /// <summary> 初期設定に戻すコマンドを取得または設定します。 </summary>
        public ReactiveCommand RestoreDefaultSettingCommand { get; private set; }

        /// <summary> 表示単位を取得または設定します。 </summary>
        public ReactiveProperty<UnitType> Unit { get; private set; } = new ReactiveProperty<UnitType>();

        /// <summary> プリント時に画像として出力するかを取得または設定します。 </summary>
        public ReactiveProperty<bool> IsPrintAsImage { get; private set; } = new ReactiveProperty<bool>();

        /// <summary> 画像として出力する機能がサポートされているかを取得または設定します。 </summary>
        public ReactiveProperty<bool> IsPrintAsImageSupported { get; private set; } = new ReactiveProperty<bool>();

        /// <summary> インポートが成功したか取得または設定します。 </summary>
        public bool IsSucceedImport { get; private set; } = false;

        /// <summary> ファイル選択表示のイベントオブジェクトを取得または設定します。 </summary>
        public InteractionRequest<SelectFileNotification> ShowSelectFileRequest { get; private set; } = new InteractionRequest<SelectFileNotification>();

        /// <summary> ファイル保存表示のイベントオブジェクトを取得します。 </summary>
        public InteractionRequest<SaveFileNotification> ShowSaveFileRequest { get; private set; } = new InteractionRequest<SaveFileNotification>();

        /// <summary> ダイアログ表示のイベントオブジェクトを取得します。 </summary>
        public InteractionRequest<ShowDialogNotification> ShowDialogRequest { get; private set; } = new InteractionRequest<ShowDialogNotification>();


        /// <summary> コンストラクタ </summary>
        public PreferencesWindowViewModel()
        {
            // 単位一覧を設定
            this.UnitList = new ObservableCollection<KeyValuePair<UnitType, string>>();
            // Holds pairs of UnitType and a string from GetKeyValuePairs, so the unit choices come
            // from the enum extension rather than from this class.
            this.UnitList.AddRange(UnitTypeEnumExtention.GetKeyValuePairs());

            // 初期値の設定
            this.Unit.Value = AppSettings.Current.Data.Unit;
            // The view starts from the stored values, so an untouched window writes the same
            // values back on close.
            this.IsPrintAsImage.Value = AppSettings.Current.Data.IsPrintAsImage;
            // Read from AppSettings.Current, not from Data, and SaveSettings never writes it back.
            this.IsPrintAsImageSupported.Value = AppSettings.Current.IsPrintAsImageSupported;

            // コマンド：プリセット設定をインポート
            // コマンド：プリセット設定をエクスポート
            // コマンド：ワッチフォルダ設定管理画面を表示
            // コマンド：初期設定に戻す
            this.ImportCommand = new ReactiveCommand().AddTo(this.Disposable);
            // The import callback first sets IsDuringImportPreset around SelectCurrentSetting, and
            // only when no current setting is selected, then clears the flag before reading the
            // file. An exception from ReadPresetSettingsFile shows A01 and a false result shows
            // A03. Both return early, so IsSucceedImport stays false and no change event is
            // published. On success the dummy presets are refreshed and
            // SelectedPresetSettingChangedEventArgs is published.
            this.ImportCommand.Subscribe(_ => { ShowSelectFileRequest.Raise(new SelectFileNotification() { Filter = Resources.IDS_File_Filter_PresetFile_Extension + "|*.json" }, n => { AppStatus.Current.IsDuringImportPreset = true; if (!PresetSettingManager.Instance.IsCurrentSettingSelected) { PresetSettingManager.Instance.SelectCurrentSetting(); } AppStatus.Current.IsDuringImportPreset = false; bool result = false; try { result = PresetSettingManager.Instance.ReadPresetSettingsFile(n.SelectedFilePath); } catch (Exception) { this.ShowMessage(MessageIds.A01); return; } if (result == false) { this.ShowMessage(MessageIds.A03); return; } this.IsSucceedImport = true; PresetSettingManager.Instance.RefreshDummyPresetSettingsWhenClosePresetManagement(); EventAggregatorUtil.EventAggregator.GetEvent<PubSubEvent<SelectedPresetSettingChangedEventArgs>>().Publish(new SelectedPresetSettingChangedEventArgs()); }); });
            this.ExportCommand = new ReactiveCommand().AddTo(this.Disposable);
            // The save callback passes TargetFilePath straight to WritePresetSettingsFile; a file
            // that can't be written shows E07, as other unexpected errors do.
            this.ExportCommand.Subscribe(_ => { ShowSaveFileRequest.Raise(new SaveFileNotification() { Filter = Resources.IDS_File_Filter_PresetFile_Extension + "|*.json" }, n => { try { PresetSettingManager.Instance.WritePresetSettingsFile(n.TargetFilePath); } catch (Exception) { this.ShowMessage(MessageIds.E07, new[] { (-1).ToString() }); } }); });
            // Restoring defaults also resets preset and watch folder settings, so it is guarded by
            // a confirmation.
            this.RestoreDefaultSettingCommand = new ReactiveCommand().AddTo(this.Disposable);
            // C13 is shown first, and RestoreDefaultSetting runs only when its result is positive.
            // Any other answer leaves every setting unchanged.
            this.RestoreDefaultSettingCommand.Subscribe(_ => { var ret = this.ShowMessage(MessageIds.C13); if (ret.IsPositiveResult) { this.RestoreDefaultSetting(); } });
            this.ShowWatchFolderManagementCommand = new ReactiveCommand().AddTo(this.Disposable);
            // The subscription only forwards to ShowWatchFolderManagement, which raises
            // ShowDialogRequest.
            this.ShowWatchFolderManagementCommand.Subscribe(_ => { this.ShowWatchFolderManagement(); });
        }

        /// <summary> ワッチフォルダ設定管理画面を表示します。 </summary>
        private void ShowWatchFolderManagement()
        {
            // The notification names the dialog only by its view type,
            // WatchFolderManagementWindow, and carries no other data.
            this.ShowDialogRequest.Raise(new ShowDialogNotification() { DialogType = typeof(CalroVik.Views.WatchFolderManagementWindow) });
        }

        /// <summary> 設定画面が閉じられた時の処理 </summary>
        public override void Closed()
        {
            // 設定の保存
            this.SaveSettings();

            // 基底の処理呼び出し
            base.Closed();
        }

        /// <summary> 設定を保存します。 </summary>
        private void SaveSettings()
        {
            // Runs from Closed before base.Closed, so the window's last Unit and IsPrintAsImage
            // values are the ones written.
            Log.Current.Debug("PreferencesWindow - Save Settings.");

            // 単位を保存
            AppSettings.Current.Data.Unit = this.Unit.Value;

            // プリント時に画像として出力するかを保存
            AppSettings.Current.Data.IsPrintAsImage = this.IsPrintAsImage.Value;
        }

        /// <summary> 初期設定に戻す </summary>
        private void RestoreDefaultSetting()
        {
            // 単位を初期値に戻し保存する
            this.Unit.Value = AppSettings.Current.UnitDefaultValue;
            // The unit is written to Data here, not left for Closed, so the default takes effect
            // as soon as it is restored. Closed later writes the same value again unless the user
            // changes it.
            AppSettings.Current.Data.Unit = this.Unit.Value;

            // プリント時に画像として出力するかを初期値に戻し保存する
            this.IsPrintAsImage.Value = AppSettings.Current.IsPrintAsImageDefaultValue;
            // Written to Data at once, like the unit, before the preset and watch folder defaults
            // are restored.
            AppSettings.Current.Data.IsPrintAsImage = this.IsPrintAsImage.Value;

            // プリセット設定を初期値に戻す
            PresetSettingManager.Instance.RestoreDefaultPresetSettings();
            // The restored current setting is selected, as after deleting the selected preset, so
            // the current preset, the driver and the settings panel take it.
            PresetSettingManager.Instance.SelectCurrentSetting();

            // ワッチフォルダ設定を初期値に戻す
            WatchFolderSettingManager.Instance.RestoreDefaultWatchFolderSettings();

            // プリセット設定変更通知
            EventAggregatorUtil.EventAggregator.GetEvent<PubSubEvent<SelectedPresetSettingChangedEventArgs>>().Publish(new SelectedPresetSettingChangedEventArgs());
        }
    }
}
