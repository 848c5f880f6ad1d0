using Prism.Events;

namespace CalroVik.Utils
{
    /// <summary>
    /// 各画面間イベント管理クラス
    /// </summary>
    class EventAggregatorUtil
    {
        /// <summary>
        /// EventAggregator インスタンス
        /// </summary>
        static EventAggregator instance;

        /// <summary>
        /// EventAggregator を取得及び設定する
        /// </summary>
        public static EventAggregator EventAggregator
        {
            get
            {
                if (instance == null)
                    instance = new EventAggregator();
                return instance;
            }
            set
            {
                // Setting null makes the next get create a fresh instance, and earlier subscribers
                // are left on the old one.
                instance = value;
            }
        }
    }

    /// <summary>
    /// Common Module Setting Windows Of SelectedPresetSetting Changed EventAggregator Event Argument Class
    /// </summary>
    class SelectedPresetSettingChangedEventArgs
    {
    }

    /// <summary>
    /// Manual Print Windows Of Current Preset Updated EventAggregator Event Argument Class
    /// </summary>
    class CurrentPresetUpdatedEventArgs
    {
        /// <summary> Printer情報の更新が必要か </summary>
        public bool RequireUpdatePrinterInfo
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Manual Print Window Of Print Settings Edit Event Argument Class
    /// </summary>
    class PrintSettingEditEventArgs
    {
        /// <summary>
        /// 編集したプロパティ名
        /// </summary>
        public string EditPropertyName { get; set; }
    }

    /// <summary>
    /// Main Window Of Open Print Execution View Event Argument Class
    /// </summary>
    public class PrintCountChangedEventArgs
    {
        public int PrintCount { get; set; }
    }

    /// <summary>
    /// 表示単位の切替
    /// </summary>
    public class PSUnitChangedEventArgs
    {
    }

    /// <summary>
    /// 印刷可の状態の変更
    /// </summary>
    public class PrintableStateChangedEventArgs
    {
        public bool IsPrintable { get; set; }
    }

    /// <summary>
    /// Main Window Of OpenAppendFileMessageWindow View Event Argument Class
    /// </summary>
    class AppendFileMessageWindowOpenEventArgs
    {
        /// <summary> 保存対象ファイル情報 </summary>
        public Models.PageItemFileInfo FileInfo;
    }

    /// <summary>
    /// Append File Message Window Open Event Argument Class
    /// </summary>
    class AppendFileMessageWindowCloseToReOpenEventArgs
    {
    }

    /// <summary>
    /// Append File Message Window Close Event Argument Class
    /// </summary>
    class AppendFileMessageWindowCloseEventArgs
    {
    }

    /// <summary>
    /// Task Tray Icon Status Change Event Argument Class
    /// </summary>
    class TaskTrayIconStatusChangeEventArgs
    {
        /// <summary> タスクトレイアイコンを表示状態への切替を行うか </summary>
        public bool IsShowIcon;
    }

    /// <summary>
    /// Main Window Open Event Argument Class
    /// </summary>
    class MainWindowOpenEventArgs
    {
        public Models.StartupParam StartupParam
        {
            get;
            set;
        }

        public bool IsShowSplashWindow
        {
            get;
            set;
        }

        public bool IsMultipleStartup
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Main Window Close Event Argument Class
    /// </summary>
    class MainWindowCloseEventArgs
    {
    }

    public class PageItemSelectionChangedEventArgs
    {
        public Models.PageItem PageItem
        {
            get;
            set;
        }
    }

    public class PrinterInfoUpdatedEventArgs
    {
        // NOP
    }

    public class CurrentPrintSettingUpdatedEventArgs
    {
        // NOP
    }

    public class RollWidthSettingUpdatedEventArgs
    {
        // NOP
    }

    public class ApplyPrintSettingCompletedEventArgs
    {
        // NOP
    }

    public class ApplyStartupParamsCompletedEventArgs
    {
        // NOP
    }

    public class UpdatedPrintSettingEventArgs
    {
        public bool IsAnimate
        {
            get;
            set;
        }
    }

    public class StartupParamsChangedEventArgs
    {
        // NOP
    }

    public class RollWidthChangedWhenSelectPresetAndGetPrinterRollWidthEventArgs
    {
        // NOP
    }

    public class NotifySelectNewPresetWorkAroundEventArgs
    {
        /// <summary>
        /// 選択されたプリセット情報
        /// </summary>
        internal Models.PresetSetting NewPresetSetting
        {
            get;
            set;
        }
    }

    public class PresetSavedEventArgs
    {
        /// <summary> Preset Identifier </summary>
        public System.Guid PresetId { get; set; }
    }

    public class PresetRemovedEventArgs
    {
        /// <summary> 指定されたプリセットが標準選択されているプリセットか </summary>
        public bool IsSelectedPreset { get; set; }
    }

    public class PrintedPageClickEventArgs
    {
        public Models.PageItem PageItem
        {
            get;
            set;
        }
    }

    public class DropFilesMainWindowEventArgs
    {
    }
}
