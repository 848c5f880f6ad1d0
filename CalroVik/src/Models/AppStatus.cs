/*
 * Holds application-wide UI and printing state as one shared, lazily created instance that raises
 * change notifications, so bound views and other code observe the same values. Each settable
 * property goes through Prism's SetProperty, which updates the backing field and raises
 * PropertyChanged only when the new value differs from the stored one. IsCopiesCountEnabled has no
 * field of its own; it is derived from PrintOperationState, whose setter also raises a
 * notification for it. Most flags start false; IsPrintCancelable and IsOpenFileMessageWindowClosed
 * start true, the print state starts at StartPrint, the load status at Loading and the roll paper
 * width at 0.
 */
using Prism.Mvvm;

namespace CalroVik.Models
{
    /// <summary>
    /// アプリケーションの各状態を管理するクラス
    /// </summary>
    class AppStatus : BindableBase
    {
        /// <summary>
        /// Backing field for Current; it stays null until the first read of Current creates the
        /// instance.
        /// </summary>
        private static AppStatus current;

        /// <summary>
        /// カレントオブジェクト
        /// </summary>
        public static AppStatus Current
        {
            get
            {
                // The instance is created on first access, so every later read returns the same
                // object and all bindings share its state.
                if (current == null)
                {
                    current = new AppStatus();
                }

                return current;
            }
        }

        /// <summary>
        /// Private, so the only way to obtain an instance is through Current.
        /// </summary>
        private AppStatus()
        {
        }

        /// <summary>
        /// プリセットを編集中かどうか
        /// </summary>
        private bool isPresetEditing = false;
        public bool IsPresetEditing
        {
            get { return this.isPresetEditing; }
            // SetProperty compares against the stored value, so assigning the same value again
            // raises no PropertyChanged event.
            set { SetProperty(ref this.isPresetEditing, value); }
        }

        /// <summary>
        /// 印刷中かどうか
        /// </summary>
        private bool isPrinting = false;
        public bool IsPrinting
        {
            get { return this.isPrinting; }
            set { SetProperty(ref this.isPrinting, value); }
        }

        /// <summary>
        /// 印刷操作の状態
        /// </summary>
        private PrintOperationMode printOperationState = PrintOperationMode.StartPrint;
        public PrintOperationMode PrintOperationState
        {
            get { return this.printOperationState; }
            set
            {
                // The field is updated first so that listeners notified about IsCopiesCountEnabled
                // read the new state when they re-evaluate it.
                SetProperty(ref this.printOperationState, value);
                // Raised on every assignment, even when SetProperty found no change, because
                // IsCopiesCountEnabled is computed and has no setter to notify for itself.
                RaisePropertyChanged(nameof(IsCopiesCountEnabled));
            }
        }

        /// <summary>
        /// 設定不一致チェック中かどうか
        /// </summary>
        private bool isCheckingMismatch = false;
        public bool IsCheckingMismatch
        {
            get { return this.isCheckingMismatch; }
            set { SetProperty(ref this.isCheckingMismatch, value); }
        }

        /// <summary>
        /// 部数を入力可能かどうか
        /// </summary>
        public bool IsCopiesCountEnabled
        {
            // Example: setting PrintOperationState to any mode other than StartPrint makes this
            // false, and the extra notification in that setter makes bound controls re-read it.
            get { return this.PrintOperationState == PrintOperationMode.StartPrint; }
        }

        /// <summary>
        /// プリンタ情報を取得中かどうか
        /// </summary>
        private bool isDuringAcquirePrinterInfo = false;
        public bool IsDuringAcquirePrinterInfo
        {
            get { return this.isDuringAcquirePrinterInfo; }
            set { SetProperty(ref this.isDuringAcquirePrinterInfo, value); }
        }

        /// <summary>
        /// 印刷キャンセル可能かどうか
        /// </summary>
        private bool isPrintCancelable = true;
        public bool IsPrintCancelable
        {
            // Starts true, unlike the other flags, so cancelling is allowed until something sets
            // it to false.
            get { return this.isPrintCancelable; }
            set { SetProperty(ref this.isPrintCancelable, value); }
        }

        /// <summary>
        /// プリセットを切り替え中かどうか
        /// </summary>
        private bool isPresetChanging = false;
        public bool IsPresetChanging
        {
            get { return this.isPresetChanging; }
            set { SetProperty(ref this.isPresetChanging, value); }
        }

        /// <summary>
        /// プリセット管理画面を表示中かどうか
        /// </summary>
        private bool isShowingPresetManagement = false;
        public bool IsShowingPresetManagement
        {
            get { return this.isShowingPresetManagement; }
            set { SetProperty(ref this.isShowingPresetManagement, value); }
        }

        /// <summary>
        /// 印刷設定反映中かどうか
        /// </summary>
        private bool isDuringUpdatePrintSetting = false;
        public bool IsDuringUpdatePrintSetting
        {
            get { return this.isDuringUpdatePrintSetting; }
            set { SetProperty(ref this.isDuringUpdatePrintSetting, value); }
        }

        /// <summary>
        /// ファイル選択の表示状態
        /// </summary>
        private bool isShowFileSelected = false;
        public bool IsShowFileSelected
        {
            get { return this.isShowFileSelected; }
            set { SetProperty(ref this.isShowFileSelected, value); }
        }

        /// <summary>
        /// ファイルを開くメッセージウィンドウを閉じた後に再度開くかどうか
        /// </summary>
        private bool isOpenFileMessageWindowCloseToReOpen = false;
        /// <summary>
        /// Read together with IsOpenFileMessageWindowClosed; the class only stores both values and
        /// does not tie them together.
        /// </summary>
        public bool IsOpenFileMessageWindowCloseToReOpen
        {
            get { return this.isOpenFileMessageWindowCloseToReOpen; }
            set { SetProperty(ref this.isOpenFileMessageWindowCloseToReOpen, value); }
        }

        /// <summary>
        /// ファイルを自動で開かない設定のチェック状態
        /// </summary>
        private bool isCheckedNotFileOpenAutomatically = false;
        public bool IsCheckedNotFileOpenAutomatically
        {
            get { return this.isCheckedNotFileOpenAutomatically; }
            set { SetProperty(ref this.isCheckedNotFileOpenAutomatically, value); }
        }

        /// <summary>
        /// タスクトレイの通知がクローズされている途中かどうか
        /// </summary>
        private bool isTaskTrayNotificationClosing = false;
        public bool IsTaskTrayNotificationClosing
        {
            get { return this.isTaskTrayNotificationClosing; }
            set { SetProperty(ref this.isTaskTrayNotificationClosing, value); }
        }

        /// <summary>
        /// ファイルを開くメッセージウィンドウが閉じているかどうか
        /// </summary>
        private bool isOpenFileMessageWindowClosed = true;
        public bool IsOpenFileMessageWindowClosed
        {
            // Starts true, meaning the window counts as closed before it has ever been shown.
            get { return this.isOpenFileMessageWindowClosed; }
            set { SetProperty(ref this.isOpenFileMessageWindowClosed, value); }
        }

        /// <summary>
        /// プレビューのサムネイルを描画を行っているかどうか
        /// </summary>
        private bool isPreviewThumbnailDrawing = false;
        public bool IsPreviewThumbnailDrawing
        {
            get { return this.isPreviewThumbnailDrawing; }
            set { SetProperty(ref this.isPreviewThumbnailDrawing, value); }
        }

        /// <summary>
        /// メインウィンドウの LoadイベントからViewのロード、リサイズなどのイベントを管理するためのステータス
        /// </summary>
        private MainWindowLoadStatus currentWindowLoadStatus = MainWindowLoadStatus.Loading;
        /// <summary>
        /// Starts as Loading. Later stages are set from outside as the main window's loading
        /// and resizing progress.
        /// </summary>
        public MainWindowLoadStatus CurrentMainWindowLoadStatus
        {
            // Holds the current stage of the main window's load sequence; changing it raises
            // PropertyChanged so listeners can react to each stage.
            get { return this.currentWindowLoadStatus; }
            set { SetProperty(ref this.currentWindowLoadStatus, value); }
        }

        /// <summary>
        /// プリセット名が変更されたかどうか
        /// </summary>
        private bool isPresetRenamed = false;
        public bool IsPresetRenamed
        {
            get { return this.isPresetRenamed; }
            set { SetProperty(ref this.isPresetRenamed, value); }
        }

        /// <summary>
        /// プリセットのインポート処理中か
        /// </summary>
        private bool isDuringImportPreset = false;
        public bool IsDuringImportPreset
        {
            get { return this.isDuringImportPreset; }
            set { SetProperty(ref this.isDuringImportPreset, value); }
        }

        /// <summary>
        /// 現在のロール紙の幅
        /// </summary>
        private int currentRollPaperWidth = 0;
        public int CurrentRollPaperWidth
        {
            // Starts at 0 before any width is assigned; the setter accepts any int without
            // checking the range.
            get { return this.currentRollPaperWidth; }
            set { SetProperty(ref this.currentRollPaperWidth, value); }
        }

        /// <summary>
        /// ロール紙の幅変更を許可するかどうか
        /// </summary>
        private bool isEditableRollPaperWidth = false;
        public bool IsEditableRollPaperWidth
        {
            // Starts false, so the width is not editable until something enables it.
            get { return this.isEditableRollPaperWidth; }
            set { SetProperty(ref this.isEditableRollPaperWidth, value); }
        }

        /// <summary>
        /// 設定パネルが初期化済みかどうか
        /// </summary>
        private bool isSettingsPanelInitialized = false;
        public bool IsSettingsPanelInitialized
        {
            get { return this.isSettingsPanelInitialized; }
            set { SetProperty(ref this.isSettingsPanelInitialized, value); }
        }

        /// <summary>
        /// 印刷設定の反映が完了しているかどうか
        /// </summary>
        private bool isApplyPrintSettingCompleted = false;
        public bool IsApplyPrintSettingCompleted
        {
            // Starts false and is not reset by this class; callers decide when it goes back to
            // false.
            get { return this.isApplyPrintSettingCompleted; }
            set { SetProperty(ref this.isApplyPrintSettingCompleted, value); }
        }

        /// <summary>
        /// 検出したプリンタがPSオプションを持つプリンタかどうか
        /// </summary>
        private bool isPrinterPSOption = false;
        public bool IsPrinterPSOption
        {
            // Both printer capability flags start false and change only when assigned from
            // outside, independently of each other.
            get { return this.isPrinterPSOption; }
            set { SetProperty(ref this.isPrinterPSOption, value); }
        }

        /// <summary>
        /// 検出したプリンタがWINDER出力をもつプリンタかどうか
        /// </summary>
        private bool isPrinterWinder = false;
        public bool IsPrinterWinder
        {
            get { return this.isPrinterWinder; }
            set { SetProperty(ref this.isPrinterWinder, value); }
        }
    }
}
