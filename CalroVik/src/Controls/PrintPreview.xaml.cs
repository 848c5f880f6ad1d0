/*
 * Shows a roll-paper print preview of the selected page as a rotated, scaled thumbnail, with
 * markers for fit, margin and overhang. Page selection events from the event aggregator are pushed
 * onto a LIFO BlockingCollection. A background task takes the newest item, discards any older
 * ones, and sets PageItem on the UI thread. The PageItem change callback then runs
 * DrawPageThumbnail, and print-setting updates redraw the current PageItem directly.
 * DrawPageThumbnail picks a rotation and a placement (margin, fit, or over width/height) from the
 * preset layout and the roll width. From those it gets a decode length, a thumbnail size and an
 * area size, then updates the canvas elements and this control's dependency properties. A
 * lock-guarded flag in AppStatus keeps a second draw from starting while one is still awaiting.
 * The worker starts on Loaded and is cancelled and awaited when the window closes.
 */
using CalroVik.Commons;
using CalroVik.Models;
using CalroVik.Utils;
using Prism.Events;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace CalroVik.Controls
{
    /// <summary>
    /// PrintPreview.xaml の相互作用ロジック
    /// </summary>
    public partial class PrintPreview : UserControl
    {
        #region 依存関係プロパティ
        /// <summary>
        /// PageItem is the only property here with a change callback. Setting it is what triggers a
        /// redraw, both from the background worker and from the null-selection path.
        /// </summary>
        public static readonly DependencyProperty PageItemProperty = DependencyProperty.Register(nameof(PageItem), typeof(PageItem),
                           typeof(PrintPreview), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnPageItemPropertyChanged)));
        /// <summary>
        /// Setting a value equal to the current one does not raise the change callback, so
        /// reassigning the same page gives no redraw through this path.
        /// </summary>
        internal PageItem PageItem
        {
            get => (PageItem)GetValue(PageItemProperty);
            set => SetValue(PageItemProperty, value);
        }

        /// <summary>
        /// True only while the placement is Over_Width or Over_Height. ClearPreview resets it to
        /// false before each draw.
        /// </summary>
        public static readonly DependencyProperty IsOverhangCanvasVisibledProperty = DependencyProperty.Register(nameof(IsOverhangCanvasVisibled), typeof(bool),
                           typeof(PrintPreview), new FrameworkPropertyMetadata(false, null));
        /// <summary>
        /// DrawPageThumbnail is the only shown code that writes this. ClearPreview resets it.
        /// </summary>
        internal bool IsOverhangCanvasVisibled
        {
            get => (bool)GetValue(IsOverhangCanvasVisibledProperty);
            set => SetValue(IsOverhangCanvasVisibledProperty, value);
        }

        /// <summary>
        /// Defaults to true. DrawPageThumbnail sets it false only for the Border type, so LeftRight
        /// counts as borderless here.
        /// </summary>
        public static readonly DependencyProperty IsBorderlessProperty = DependencyProperty.Register(nameof(IsBorderless), typeof(bool),
                                    typeof(PrintPreview), new PropertyMetadata(true));
        /// <summary>
        /// ClearPreview resets this to true at the start of every draw.
        /// </summary>
        internal bool IsBorderless
        {
            get => (bool)GetValue(IsBorderlessProperty);
            set => SetValue(IsBorderlessProperty, value);
        }

        /// <summary>
        /// Set from GetMaxThumbnailArea's area width on each successful draw.
        /// </summary>
        public static readonly DependencyProperty ThumbnailAreaWidthProperty = DependencyProperty.Register(nameof(ThumbnailAreaWidth), typeof(double),
                           typeof(PrintPreview), new FrameworkPropertyMetadata((double)PAGEWIDTH_FIT_BORDER_OFF, null));
        /// <summary>
        /// Together with ThumbnailAreaHeight, this holds the size of the frame the thumbnail is
        /// judged against. SetSizeOverBrush and StartFitAnimation read these values.
        /// </summary>
        internal double ThumbnailAreaWidth
        {
            get => (double)GetValue(ThumbnailAreaWidthProperty);
            set => SetValue(ThumbnailAreaWidthProperty, value);
        }

        /// <summary>
        /// Set from GetMaxThumbnailArea's area height. StartFitAnimation reads it to place the fit
        /// arrows vertically.
        /// </summary>
        public static readonly DependencyProperty ThumbnailAreaHeightProperty = DependencyProperty.Register(nameof(ThumbnailAreaHeight), typeof(double),
                           typeof(PrintPreview), new FrameworkPropertyMetadata((double)PAGEHEIGHT_OVERHEIGHT_4BORDER_OFF, null));
        internal double ThumbnailAreaHeight
        {
            get => (double)GetValue(ThumbnailAreaHeightProperty);
            set => SetValue(ThumbnailAreaHeightProperty, value);
        }

        /// <summary>
        /// Right offset of the thumbnail area. It is 28 for Borderless and LeftRight, and 34 for
        /// Border, as chosen in GetMaxThumbnailArea.
        /// </summary>
        public static readonly DependencyProperty ThumbnailAreaRightProperty = DependencyProperty.Register(nameof(ThumbnailAreaRight), typeof(double),
                           typeof(PrintPreview), new FrameworkPropertyMetadata((double)0, null));
        internal double ThumbnailAreaRight
        {
            get => (double)GetValue(ThumbnailAreaRightProperty);
            set => SetValue(ThumbnailAreaRightProperty, value);
        }

        /// <summary>
        /// Bottom offset of the thumbnail area. It is 4 for Borderless, 20 for LeftRight and 10 for
        /// Border.
        /// </summary>
        public static readonly DependencyProperty ThumbnailAreaBottomProperty = DependencyProperty.Register(nameof(ThumbnailAreaBottom), typeof(double),
                           typeof(PrintPreview), new FrameworkPropertyMetadata((double)0, null));
        internal double ThumbnailAreaBottom
        {
            get => (double)GetValue(ThumbnailAreaBottomProperty);
            set => SetValue(ThumbnailAreaBottomProperty, value);
        }

        /// <summary>
        /// Each draw overwrites this with the thumbnail viewbox height, which is the height before
        /// rotation.
        /// </summary>
        public static readonly DependencyProperty OverhangAreaHeightProperty = DependencyProperty.Register(nameof(OverhangAreaHeight), typeof(double),
                           typeof(PrintPreview), new FrameworkPropertyMetadata((double)PAGEHEIGHT_OVERHEIGHT_4BORDER_OFF, null));
        internal double OverhangAreaHeight
        {
            get => (double)GetValue(OverhangAreaHeightProperty);
            set => SetValue(OverhangAreaHeightProperty, value);
        }

        /// <summary>
        /// The shown drawing code never writes this, so it keeps its registered default.
        /// </summary>
        public static readonly DependencyProperty OverhangAreaRightProperty = DependencyProperty.Register(nameof(OverhangAreaRight), typeof(double),
                           typeof(PrintPreview), new FrameworkPropertyMetadata((double)143, null));
        internal double OverhangAreaRight
        {
            get => (double)GetValue(OverhangAreaRightProperty);
            set => SetValue(OverhangAreaRightProperty, value);
        }

        /// <summary>
        /// UniformToFill when the layout asks the image to fill the output area (isInnerFit), and
        /// Uniform otherwise.
        /// </summary>
        public static readonly DependencyProperty ViewboxStretchProperty = DependencyProperty.Register(nameof(ViewboxStretch), typeof(Stretch),
                           typeof(PrintPreview), new FrameworkPropertyMetadata(Stretch.Uniform, null));
        internal Stretch ViewboxStretch
        {
            get => (Stretch)GetValue(ViewboxStretchProperty);
            set => SetValue(ViewboxStretchProperty, value);
        }

        /// <summary>
        /// False after ClearPreview, and set true once a thumbnail has been sized for display.
        /// </summary>
        public static readonly DependencyProperty IsThumbnailBorderProperty = DependencyProperty.Register(nameof(IsThumbnailBorder), typeof(bool),
                                    typeof(PrintPreview), new PropertyMetadata(false));
        internal bool IsThumbnailBorder
        {
            get => (bool)GetValue(IsThumbnailBorderProperty);
            set => SetValue(IsThumbnailBorderProperty, value);
        }

        /// <summary>
        /// Defaults to true. Nothing in the shown code changes it.
        /// </summary>
        public static readonly DependencyProperty ThumbnailAreaClipToBoundsProperty = DependencyProperty.Register(nameof(ThumbnailAreaClipToBounds), typeof(bool),
                                    typeof(PrintPreview), new FrameworkPropertyMetadata(true));
        internal bool ThumbnailAreaClipToBounds
        {
            get => (bool)GetValue(ThumbnailAreaClipToBoundsProperty);
            set => SetValue(ThumbnailAreaClipToBoundsProperty, value);
        }
        #endregion 依存関係プロパティ

        #region イベントハンドラ
        /// <summary>
        /// Runs on the thread that set PageItem and always draws without the fit-arrow animation.
        /// </summary>
        private static void OnPageItemPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is PrintPreview printPreview)
            {
                // DrawPageThumbnail is async void, so this lock is released as soon as the call
                // reaches its first await. The AppStatus drawing flag, not this lock, keeps the
                // rest of a draw from overlapping another.
                lock (printPreview.previewLock)
                {
                    // A null new value still goes through DrawPageThumbnail, which clears the
                    // preview and then returns early.
                    printPreview.DrawPageThumbnail(e.NewValue as PageItem, false);
                }
            }
        }
        #endregion イベントハンドラ

        #region メンバ変数
        //パネルの表示定義
        private static readonly int PAGEWIDTH_MARGIN_BORDER_ON      = 76;
        /// <summary>
        /// Layout sizes used when the preset has a border (the Border type). Each width is picked
        /// by placement: margin, fit or oversize.
        /// </summary>
        private static readonly int PAGEWIDTH_FIT_BORDER_ON         = 102;
        private static readonly int PAGEWIDTH_OVERSIZE_BORDER_ON    = 186;
        private static readonly int PAGEHEIGHT_OVERHEIGHT_BORDER_ON = 158;
        private static readonly int PAGE_HORIZONTAL_OFFSET_BORDER_ON = 34;
        private static readonly int PAGE_VERTICAL_OFFSET_BORDER_ON = 10;

        /// <summary>
        /// Layout sizes used for the Borderless and LeftRight types. Names with 4BORDER apply to
        /// Borderless and names with 2BORDER apply to LeftRight.
        /// </summary>
        private static readonly int PAGEWIDTH_MARGIN_BORDER_OFF = 76;
        private static readonly int PAGEWIDTH_FIT_BORDER_OFF = 114;
        private static readonly int PAGEWIDTH_OVERSIZE_BORDER_OFF = 192;
        private static readonly int PAGEHEIGHT_OVERHEIGHT_2BORDER_OFF = 148;
        private static readonly int PAGEHEIGHT_OVERHEIGHT_4BORDER_OFF = 164;
        private static readonly int PAGE_HORIZONTAL_OFFSET_BORDER_OFF = 28;
        private static readonly int PAGE_VERTICAL_OFFSET_2BORDER_OFF = 20;
        private static readonly int PAGE_VERTICAL_OFFSET_4BORDER_OFF = 4;

        /// <summary>
        /// Fixed thumbnail heights for the Over_Width placement, one per border type.
        /// GetThumbnailDecodeLength also uses them as the base length.
        /// </summary>
        private static readonly int PAGEHEIGHT_OVERWIDTH_BORDER_ON = 130;
        private static readonly int PAGEHEIGHT_OVERWIDTH_2BORDER_OFF = 118;
        private static readonly int PAGEHEIGHT_OVERWIDTH_4BORDER_OFF = 134;
        /// <summary>
        /// Geometry of the fit arrows. 32 is both the icon size and the left arrow's animation
        /// start. The right-arrow values are where the arrow comes to rest, one for Border and one
        /// for the other types.
        /// </summary>
        private static readonly int FIT_ICON_SIZE = 32;
        private static readonly int FIT_LEFT_ICON_START_POS_LEFT = 32;
        private static readonly int FIT_RIGHT_ICON_START_POS_RIGHT_BORDER_ON = 71;
        private static readonly int FIT_RIGHT_ICON_START_POS_RIGHT_BORDER_OFF = 83;

        //サムネイルの回転
        private enum ThumbnailRotationType
        {
            /// <summary>
            /// The numeric values are degrees. They are added to 180 when the viewbox
            /// LayoutTransform is built, giving 180° for None and 270° for Right.
            /// </summary>
            None = 0,
            Right = 90
        }

        //サムネイルの配置位置
        private enum ThumbnailLocationType
        {
            /// <summary>
            /// Unknown means no layout branch matched. GetThumbnailDecodeLength then returns 0,
            /// which ends the draw.
            /// </summary>
            Unknown = 0,
            Margin, //配置位置調整（余白）
            Fit,    //配置位置調整（枠内）
            Over_Height,    //配置位置調整（枠内収まらず：高さオーバー）
            Over_Width,     //配置位置調整（枠内収まらず：幅オーバー）
        }

        //台紙
        private enum ThumbnailBorderType
        {
            /// <summary>
            /// GetBorderType always returns one of the three named types.
            /// </summary>
            Unknown = 0,
            Borderless,
            LeftRight,
            Border
        }

        /// <summary>
        /// Held around each DrawPageThumbnail call that starts from the change callback or from a
        /// print-setting update.
        /// </summary>
        private readonly object previewLock = new object();
        /// <summary>
        /// Makes the worker's take-and-drain step atomic with respect to the Add in
        /// OnPageItemSelectionChanged.
        /// </summary>
        private readonly object previewStackLock = new object();
        /// <summary>
        /// Guards only the read and write of AppStatus.Current.IsPreviewThumbnailDrawing.
        /// </summary>
        private readonly object isPreviewThumbnailDrawingLock = new object();
        /// <summary>
        /// Created in InitializePreviewTask on a ConcurrentStack, so TryTake returns the most
        /// recent selection first. It is null before Loaded and after FinalizePreviewTask.
        /// </summary>
        private BlockingCollection<PageItem> previewStack;
        /// <summary>
        /// The running PreviewTask loop. FinalizePreviewTask waits on it before disposing.
        /// </summary>
        private Task previewTask = null;
        /// <summary>
        /// Cancelled and disposed in FinalizePreviewTask. The worker loop, its TryTake and its
        /// Dispatcher.Invoke all watch this source.
        /// </summary>
        private CancellationTokenSource cancellationToken = null;
        /// <summary>
        /// StartFitAnimation replaces this storyboard on every animated call, after stopping the
        /// old one on both arrows.
        /// </summary>
        private Storyboard storyboard = new Storyboard();
        #endregion メンバ変数

        #region メンバ関数１（パブリック）
        /// <summary>
        /// プレビュー描画中フラグ取得
        /// </summary>
        public bool GetAppStatusIsPreviewThumbnailDrawing()
        {
            //ロック中は、ロック解除待ち
            bool isDrawing;
            // Both accessors lock the same object, so a read never sees a write halfway through.
            lock (isPreviewThumbnailDrawingLock)
            {
                isDrawing = AppStatus.Current.IsPreviewThumbnailDrawing;
            }
            return isDrawing;
        }

        /// <summary>
        /// プレビュー描画中フラグ設定
        /// </summary>
        public void SetAppStatusIsPreviewThumbnailDrawing(bool isDrawing)
        {
            //ロック中は、ロック解除待ち
            lock (isPreviewThumbnailDrawingLock)
            {
                // DrawPageThumbnail sets this true before it starts and false in its finally
                // block. Other draws poll it while it is true.
                AppStatus.Current.IsPreviewThumbnailDrawing = isDrawing;
            }
        }
        #endregion メンバ関数１（パブリック）

        #region メンバ関数２（プライベート）
        /// <summary>
        /// Wires up event subscriptions and defers starting the worker until the control is loaded,
        /// because the worker needs the stack and cancellation source that InitializePreviewTask
        /// creates.
        /// </summary>
        public PrintPreview()
        {
            InitializeComponent();

            // With Prism's default options these handlers run on whichever thread publishes the
            // event.
            EventAggregatorUtil.EventAggregator.GetEvent<PubSubEvent<PageItemSelectionChangedEventArgs>>().Subscribe(OnPageItemSelectionChanged);
            EventAggregatorUtil.EventAggregator.GetEvent<PubSubEvent<UpdatedPrintSettingEventArgs>>().Subscribe(OnUpdatedPrintSettingChanged);
            // Clears any drawing flag left over in the shared AppStatus, so the first draw here
            // does not wait on it.
            SetAppStatusIsPreviewThumbnailDrawing(false);

            // Loaded can fire more than once. InitializePreviewTask stops any earlier worker
            // first, so only one runs at a time.
            Loaded += (s, e) =>
            {
                InitializePreviewTask();
                // Stops the worker when the host window starts closing, so the background loop
                // ends before the window goes away.
                Window.GetWindow(this).Closing += (s1, e1) =>
                {
                    FinalizePreviewTask();
                };
            };
        }

        #region イベントハンドラ
        /// <summary>
        /// Non-null selections go through the worker queue rather than being drawn here. The worker
        /// then keeps only the latest of a rapid series.
        /// </summary>
        private void OnPageItemSelectionChanged(PageItemSelectionChangedEventArgs args)
        {
            try
            {
                lock (previewStackLock)
                {
                    // Clearing the selection skips the queue and sets PageItem directly. The
                    // change callback then clears the preview at once.
                    if (args.PageItem == null)
                    {
                        PageItem = null;
                    }
                    else
                    {
                        // Items are only queued here. The worker takes them and assigns PageItem
                        // on the UI thread.
                        previewStack.Add(args.PageItem);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from queuing is logged and does not reach the event publisher.
                Log.Current.Error(ex.Message);
            }
        }

        /// <summary>
        /// Redraws the page already shown so that setting changes are reflected. The event decides
        /// whether the fit arrows animate.
        /// </summary>
        private void OnUpdatedPrintSettingChanged(UpdatedPrintSettingEventArgs args)
        {
            // Skips updates that arrive before the control is loaded or after it is unloaded.
            if (!IsLoaded) return;
            lock (previewLock)
            {
                DrawPageThumbnail(PageItem, args.IsAnimate);
            }
        }
        #endregion イベントハンドラ

        #region 画面表示制御
        /// <summary>
        /// Takes the field by ref so the caller's field itself ends up null, and a second call does
        /// nothing.
        /// </summary>
        private void SafeDispose<T>(ref T obj) where T : class, IDisposable
        {
            if (obj != null)
            {
                obj.Dispose();
                obj = null;
            }
        }

        /// <summary>
        /// Must run before any selection is queued, because OnPageItemSelectionChanged adds to
        /// previewStack.
        /// </summary>
        private void InitializePreviewTask()
        {
            // Stops and disposes any earlier worker, stack and token source before new ones are
            // created.
            FinalizePreviewTask();
            cancellationToken = new CancellationTokenSource();
            // The stack-backed collection makes TryTake return the newest item. 100 is the
            // collection's bound.
            previewStack = new BlockingCollection<PageItem>(new ConcurrentStack<PageItem>(), 100);

            // Started only after the token source and stack exist, because the task reads both
            // fields right away.
            previewTask = PreviewTask();
        }

        /// <summary>
        /// Cancels, waits for and disposes the worker, then disposes the stack and the token
        /// source. The order matters because the worker uses both until it exits.
        /// </summary>
        private void FinalizePreviewTask()
        {
            if (cancellationToken != null)
            {
                cancellationToken.Cancel();
                // Blocks the calling thread until the worker loop returns. On window Closing that
                // is the UI thread.
                previewTask.Wait();
                previewTask.Dispose();
                previewTask = null;
            }
            // Disposed only after the worker has stopped, since the worker reads previewStack
            // until it exits.
            SafeDispose(ref previewStack);
            SafeDispose(ref cancellationToken);
        }

        /// <summary>
        /// ページサムネイルの描画
        /// </summary>
        /// <param name="pageItem">描画するページ</param>
        /// <param name="isAnimate">Fit矢印をアニメーションさせるかどうか</param>
        private async void DrawPageThumbnail(PageItem pageItem, bool isAnimate)
        {
            //読み込んだ画像ファイルのサイズ情報より貼り付け位置の情報を決める
            //1.貼り付け前にキャンバス上のImageおよびオーバーハングを示すRectangleを“画面上”から削除
            //2.貼り付けた後にキャンバス上のImage(img1)をViewboxで囲んでViewbox領域分のサイズ(w1)を得る
            //3.さらにRotateTransformを使用し90度起こす。このときRotateによって起こした側のサイズ(h90)を“Viewboxの”Margin右下から切り出して貼り付ける
            if (!IsLoaded)
            {
                return;
            }
            // Draws the preview for one page: it clears the canvas, returns early on any unusable
            // input, works out rotation and placement, and then applies sizes, image, overlays and
            // arrows. If a draw is still in progress, this waits in 100 ms steps, letting the UI
            // thread run meanwhile.
            while (GetAppStatusIsPreviewThumbnailDrawing())
            {
                await Task.Delay(100);
            }
            // The finally block below resets the flag on every exit path, including each early
            // return.
            SetAppStatusIsPreviewThumbnailDrawing(true);
            try
            {
                // Clearing first means that every early return below leaves an empty preview
                // rather than the previous page.
                ClearPreview();
                // Nothing is drawn for a page with no file path or one that is no longer selected.
                if (pageItem == null || string.IsNullOrEmpty(pageItem.FilePath.Value) || !pageItem.IsSelected.Value)
                {
                    return;
                }

                //印刷設定
                PicSetting picSettings = PicSetting.Current;

                PrinterInfo printerInfo = picSettings.PrinterInfo;
                PresetSetting preset = PresetSettingManager.Instance.CurrentPreset.Value;

                // Only roll-paper sources have a preview; for any other active source the preview
                // stays empty.
                if (picSettings.ActiveSourceKind != PrinterInfo.SourceKindEnum.RollPaper)
                {
                    Log.Current.Debug("Print Preview : ActiveSourceKind is NOT Roll Paper.");
                    return;
                }

                //ロール用紙のイメージでプレビュー表示
                Size printerPaperSize = GetPrinterPaperSizeInfo(printerInfo);
                // Holds the page's own proportions. The layout cases compare its orientation and
                // Ratio against the output size.
                var preauditPageAreaInfo = new PreviewAreaInfo(pageItem.PageWidth, pageItem.PageHeight);
                PreviewAreaInfo previewAreaInfo = null;
                ThumbnailRotationType rotationType = ThumbnailRotationType.None;
                ThumbnailLocationType locationType = ThumbnailLocationType.Unknown;

                bool isInnerFit = true;
                // A width of zero or less becomes 0, and the check below then ends the draw.
                decimal recognizePaperWidth = printerPaperSize.Width > 0 ? (decimal)printerPaperSize.Width : 0;

                if (recognizePaperWidth <= 0)
                    return;

                // Each layout fills previewAreaInfo with the output size and chooses rotation and
                // placement by comparing that size with the roll width. An unknown layout ends the
                // draw.
                switch (preset.Layout)
                {
                    case PicSetting.LayoutEnum.RollPaperShort:   //短辺ロールに合わせる
                        // The width is pinned to the roll width and the height follows the page
                        // ratio. For example, a roll width of 2100 with Ratio 0.7 gives 2100 / 0.7
                        // = 3000.0. Rotation is None when the page's width is already its short
                        // side.
                        previewAreaInfo = new PreviewAreaInfo(recognizePaperWidth, Math.Round(recognizePaperWidth / preauditPageAreaInfo.Ratio, 1, MidpointRounding.AwayFromZero));
                        rotationType = preauditPageAreaInfo.WidthIsShortLength ? ThumbnailRotationType.None : ThumbnailRotationType.Right;
                        locationType = ThumbnailLocationType.Fit;
                        break;
                    case PicSetting.LayoutEnum.RollPaperLong:    //長辺ロールに合わせる
                        // The height is pinned to the roll width and the width follows the page
                        // ratio. For example, 2100 × 1.5 gives a 3150.0 × 2100 output. Rotation is
                        // None when the page's width is already its long side.
                        previewAreaInfo = new PreviewAreaInfo(Math.Round(recognizePaperWidth * preauditPageAreaInfo.Ratio, 1, MidpointRounding.AwayFromZero), recognizePaperWidth);
                        rotationType = preauditPageAreaInfo.WidthIsLongLength ? ThumbnailRotationType.None : ThumbnailRotationType.Right;
                        locationType = ThumbnailLocationType.Fit;
                        break;
                    case PicSetting.LayoutEnum.DefinedSize:  //寸法指定
                        isInnerFit = false;     //指定サイズ固定のためトリミングする必要があるためfalse
                        // If no listed page size matches the preset's output size, previewAreaInfo
                        // stays null and locationType stays Unknown. GetThumbnailDecodeLength then
                        // returns 0, which ends the draw.
                        var chosenSize = picSettings.PageSizeList.FirstOrDefault(x => x.Value == preset.LayoutOutputSize);

                        if (chosenSize != null)
                        {
                            var chosenSizeInfo = new PreviewAreaInfo((decimal)chosenSize.Width, (decimal)chosenSize.Height);
                            // The chosen size is turned to match the page's orientation.
                            // Comparisons with the roll width use that turned size.
                            bool isPortraitSync = preauditPageAreaInfo.IsPortrait == chosenSizeInfo.IsPortrait;
                            previewAreaInfo = new PreviewAreaInfo((decimal)(isPortraitSync ? chosenSize.Width : chosenSize.Height), (decimal)(isPortraitSync ? chosenSize.Height : chosenSize.Width));

                            // Width equal to the roll means Fit without rotation. A narrower width
                            // leaves a margin unless auto rotation can bring the long side to the
                            // roll. A wider width overhangs unless turning the page fits it.
                            if (previewAreaInfo.IsWidthEqual(recognizePaperWidth))
                            {
                                //指定サイズ幅とロール幅が等しい場合
                                rotationType = ThumbnailRotationType.None;
                                locationType = ThumbnailLocationType.Fit;
                            }
                            else if (previewAreaInfo.IsWidthLower(recognizePaperWidth))
                            {
                                //指定サイズ幅がロール幅より小さい場合
                                if (!preset.IsAutoRotation)
                                {
                                    rotationType = ThumbnailRotationType.None;
                                    locationType = ThumbnailLocationType.Margin;
                                }
                                else if (preauditPageAreaInfo.IsPortrait)
                                {
                                    //印刷物縦の場合
                                    if (previewAreaInfo.IsLongLengthEqual(recognizePaperWidth))
                                    {
                                        //指定サイズ長辺とロール幅が等しい場合は、回転して枠内ピタリ
                                        rotationType = ThumbnailRotationType.Right;
                                        locationType = ThumbnailLocationType.Fit;
                                    }
                                    else if (previewAreaInfo.IsLongLengthLower(recognizePaperWidth))
                                    {
                                        //指定サイズ長辺とロール幅より小さい場合は、回転させて余白を減らす
                                        rotationType = ThumbnailRotationType.Right;
                                        locationType = ThumbnailLocationType.Margin;
                                    }
                                    else if (previewAreaInfo.IsLongLengthUpper(recognizePaperWidth))
                                    {
                                        rotationType = ThumbnailRotationType.None;
                                        locationType = ThumbnailLocationType.Margin;
                                    }
                                }
                                else
                                {
                                    //印刷物横の場合は、回転の必要なしで余白を調整する
                                    rotationType = ThumbnailRotationType.None;
                                    locationType = ThumbnailLocationType.Margin;
                                }
                            }
                            else if (previewAreaInfo.IsWidthUpper(recognizePaperWidth))
                            {
                                //指定サイズ幅がロール幅より大きい場合
                                if (!preset.IsAutoRotation)
                                {
                                    if (preauditPageAreaInfo.IsPortrait)
                                    {
                                        rotationType = ThumbnailRotationType.None;
                                        locationType = ThumbnailLocationType.Over_Height;
                                    }
                                    else
                                    {
                                        rotationType = ThumbnailRotationType.None;
                                        locationType = ThumbnailLocationType.Over_Width;
                                    }
                                }
                                else if (preauditPageAreaInfo.IsPortrait)
                                {
                                    //印刷物縦の場合
                                    rotationType = ThumbnailRotationType.None;
                                    locationType = ThumbnailLocationType.Over_Height;
                                }
                                else if (previewAreaInfo.IsLongLengthEqual(recognizePaperWidth))
                                {
                                    //長辺がロール幅と合っている場合は、回転して枠内ピタリ
                                    rotationType = ThumbnailRotationType.Right;
                                    locationType = ThumbnailLocationType.Fit;
                                }
                                else if (previewAreaInfo.IsLongLengthLower(recognizePaperWidth))
                                {
                                    //長辺がロール幅より小さい場合は、回転させて余白を減らす
                                    rotationType = ThumbnailRotationType.Right;
                                    locationType = ThumbnailLocationType.Margin;
                                }
                                else if (previewAreaInfo.IsLongLengthUpper(recognizePaperWidth))
                                {
                                    if (previewAreaInfo.IsShortLengthLower(recognizePaperWidth))
                                    {
                                        rotationType = ThumbnailRotationType.Right;
                                        locationType = ThumbnailLocationType.Margin;
                                    }
                                    else if (previewAreaInfo.IsShortLengthEqual(recognizePaperWidth))
                                    {
                                        rotationType = ThumbnailRotationType.Right;
                                        locationType = ThumbnailLocationType.Fit;
                                    }
                                    else
                                    {
                                        rotationType = ThumbnailRotationType.None;
                                        locationType = ThumbnailLocationType.Over_Width;
                                    }
                                }
                            }
                        }
                        break;
                    case PicSetting.LayoutEnum.UserWidth:    //幅指定
                        isInnerFit = true;
                        // The preset's width is multiplied by 10 to match the scale of the roll
                        // width. For example, a LayoutWidth of 210 becomes 2100.
                        decimal outputWidth = preset.LayoutWidth * 10;
                        decimal outputHeight;
                        MediaId mediaId = pageItem.MediaId.Value;
                        Size mediaSize = MediaId.Unknown == mediaId ? new Size(0, 0) : mediaId.GetMediaSize();
                        // When the media is known, its sides set the ratio, oriented by the page:
                        // width/height for portrait and height/width for landscape. Otherwise the
                        // page's own Ratio is used.
                        decimal outputRatio = MediaId.Unknown == mediaId ? preauditPageAreaInfo.Ratio :
                                            (preauditPageAreaInfo.IsPortrait ? (decimal)mediaSize.Width / (decimal)mediaSize.Height : (decimal)mediaSize.Height / (decimal)mediaSize.Width);
                        // The height is rounded to a whole number. For example, 2100 / 0.7 gives
                        // 3000, and 2100 / 0.75 gives 2800.
                        outputHeight = Math.Round(outputWidth / outputRatio, 0, MidpointRounding.AwayFromZero);
                        previewAreaInfo = new PreviewAreaInfo(outputWidth, outputHeight);

                        if (previewAreaInfo.IsWidthEqual(recognizePaperWidth))
                        {
                            //指定サイズ幅とロール幅が等しい場合
                            rotationType = ThumbnailRotationType.None;
                            locationType = ThumbnailLocationType.Fit;
                        }

                        if (previewAreaInfo.IsWidthLower(recognizePaperWidth))
                        {
                            //指定サイズ幅がロール幅より小さい場合
                            if (!preset.IsAutoRotation)
                            {
                                rotationType = ThumbnailRotationType.None;
                                locationType = ThumbnailLocationType.Margin;
                            }
                            else if (preauditPageAreaInfo.IsPortrait)
                            {
                                //印刷物縦の場合で指定サイズ高さとロール幅が等しい場合は、回転して枠内ピタリ
                                if (previewAreaInfo.IsHeightEqual(recognizePaperWidth))
                                {
                                    rotationType = ThumbnailRotationType.Right;
                                    locationType = ThumbnailLocationType.Fit;
                                }
                                else if (previewAreaInfo.IsHeightLower(recognizePaperWidth))
                                {
                                    //指定サイズ高さとロール幅より小さい場合は、回転して余白を調整
                                    rotationType = ThumbnailRotationType.Right;
                                    locationType = ThumbnailLocationType.Margin;
                                }
                                else if (previewAreaInfo.IsHeightUpper(recognizePaperWidth))
                                {
                                    rotationType = ThumbnailRotationType.None;
                                    locationType = ThumbnailLocationType.Margin;
                                }
                            }
                            else
                            {
                                //印刷物横の場合は、回転の必要なしで余白を調整する
                                rotationType = ThumbnailRotationType.None;
                                locationType = ThumbnailLocationType.Margin;

                            }
                        }
                        else if (previewAreaInfo.IsWidthUpper(recognizePaperWidth))
                        {
                            //指定サイズ幅がロール幅より大きい場合
                            if (!preset.IsAutoRotation)
                            {
                                if (preauditPageAreaInfo.IsPortrait)
                                {
                                    rotationType = ThumbnailRotationType.None;
                                    locationType = ThumbnailLocationType.Over_Height;
                                }
                                else
                                {
                                    rotationType = ThumbnailRotationType.None;
                                    locationType = ThumbnailLocationType.Over_Width;
                                }
                            }
                            else if (preauditPageAreaInfo.IsPortrait)
                            {
                                //印刷物縦の場合
                                rotationType = ThumbnailRotationType.None;
                                locationType = ThumbnailLocationType.Over_Height;
                            }
                            else if (previewAreaInfo.IsHeightEqual(recognizePaperWidth))
                            {
                                //高さがロール幅と等しい場合は、回転して枠内ピタリ
                                rotationType = ThumbnailRotationType.Right;
                                locationType = ThumbnailLocationType.Fit;
                            }
                            else if (previewAreaInfo.IsHeightLower(recognizePaperWidth))
                            {
                                //指定サイズ高さとロール幅より小さい場合は、回転して余白を調整
                                rotationType = ThumbnailRotationType.Right;
                                locationType = ThumbnailLocationType.Margin;
                            }
                            else if (previewAreaInfo.IsHeightUpper(recognizePaperWidth))
                            {
                                rotationType = ThumbnailRotationType.None;
                                locationType = ThumbnailLocationType.Over_Width;
                            }
                        }
                        break;
                    case PicSetting.LayoutEnum.UserHeight:   //長さ指定
                        isInnerFit = true;
                        // The preset's length is scaled by 10 in the same way, and the width is
                        // derived from it below.
                        decimal outputLength = preset.LayoutLength * 10;
                        decimal ouputWidth;
                        MediaId mediaId2 = pageItem.MediaId.Value;
                        Size mediaSize2 = MediaId.Unknown == mediaId2 ? new Size(0, 0) : mediaId2.GetMediaSize();
                        decimal outputRatio2 = MediaId.Unknown == mediaId2 ? preauditPageAreaInfo.Ratio :
                                            (preauditPageAreaInfo.IsPortrait ? (decimal)mediaSize2.Width / (decimal)mediaSize2.Height : (decimal)mediaSize2.Height / (decimal)mediaSize2.Width);
                        // For example, a LayoutLength of 300 becomes 3000, and with a ratio of 0.7
                        // the width is 3000 × 0.7 = 2100.
                        ouputWidth = Math.Round(outputLength * outputRatio2, 0, MidpointRounding.AwayFromZero);
                        previewAreaInfo = new PreviewAreaInfo(ouputWidth, outputLength);

                        if (previewAreaInfo.IsWidthEqual(recognizePaperWidth))
                        {
                            //指定サイズ幅とロール幅が等しい場合
                            rotationType = ThumbnailRotationType.None;
                            locationType = ThumbnailLocationType.Fit;
                        }
                        else if (previewAreaInfo.IsWidthLower(recognizePaperWidth))
                        {
                            //指定サイズ幅がロール幅より小さい場合
                            if (!preset.IsAutoRotation)
                            {
                                rotationType = ThumbnailRotationType.None;
                                locationType = ThumbnailLocationType.Margin;
                            }
                            else if (preauditPageAreaInfo.IsPortrait)
                            {
                                //印刷物縦の場合で指定サイズ高さとロール幅が等しい場合は、回転して枠内ピタリ
                                if (previewAreaInfo.IsHeightEqual(recognizePaperWidth))
                                {
                                    rotationType = ThumbnailRotationType.Right;
                                    locationType = ThumbnailLocationType.Fit;
                                }
                                else if (previewAreaInfo.IsHeightLower(recognizePaperWidth))
                                {
                                    //指定サイズ高さとロール幅より小さい場合は、回転して余白を調整
                                    rotationType = ThumbnailRotationType.Right;
                                    locationType = ThumbnailLocationType.Margin;
                                }
                                else if (previewAreaInfo.IsHeightUpper(recognizePaperWidth))
                                {
                                    rotationType = ThumbnailRotationType.None;
                                    locationType = ThumbnailLocationType.Margin;
                                }
                            }
                            else
                            {
                                //印刷物横の場合は、回転の必要なしで余白を調整する
                                rotationType = ThumbnailRotationType.None;
                                locationType = ThumbnailLocationType.Margin;
                            }
                        }
                        else if (previewAreaInfo.IsWidthUpper(recognizePaperWidth))
                        {
                            //指定サイズ幅がロール幅より大きい場合
                            if (!preset.IsAutoRotation)
                            {
                                if (preauditPageAreaInfo.IsPortrait)
                                {
                                    rotationType = ThumbnailRotationType.None;
                                    locationType = ThumbnailLocationType.Over_Height;
                                }
                                else
                                {
                                    rotationType = ThumbnailRotationType.None;
                                    locationType = ThumbnailLocationType.Over_Width;
                                }
                            }
                            else if (preauditPageAreaInfo.IsPortrait)
                            {
                                //印刷物縦の場合
                                rotationType = ThumbnailRotationType.None;
                                locationType = ThumbnailLocationType.Over_Height;
                            }
                            else if (previewAreaInfo.IsHeightEqual(recognizePaperWidth))
                            {
                                //高さがロール幅と等しい場合は、回転して枠内ピタリ
                                rotationType = ThumbnailRotationType.Right;
                                locationType = ThumbnailLocationType.Fit;
                            }
                            else if (previewAreaInfo.IsHeightLower(recognizePaperWidth))
                            {
                                //指定サイズ高さとロール幅より小さい場合は、回転して余白を調整
                                rotationType = ThumbnailRotationType.Right;
                                locationType = ThumbnailLocationType.Margin;
                            }
                            else if (previewAreaInfo.IsHeightUpper(recognizePaperWidth))
                            {
                                rotationType = ThumbnailRotationType.None;
                                locationType = ThumbnailLocationType.Over_Width;
                            }
                        }
                        break;
                    case PicSetting.LayoutEnum.OriginalSize: //原寸
                        isInnerFit = true;
                        // A known media size wins over the file's own size. Its shorter side
                        // becomes the width for portrait pages and the height for landscape pages,
                        // each scaled by 10.
                        if (pageItem.MediaId.Value != MediaId.Unknown)
                        {
                            var originalMediaSize = pageItem.MediaId.Value.GetMediaSize();
                            previewAreaInfo = new PreviewAreaInfo(
                                preauditPageAreaInfo.IsPortrait ? (decimal)Math.Min(originalMediaSize.Height, originalMediaSize.Width) * 10 : (decimal)Math.Max(originalMediaSize.Height, originalMediaSize.Width) * 10,
                                preauditPageAreaInfo.IsPortrait ? (decimal)Math.Max(originalMediaSize.Height, originalMediaSize.Width) * 10 : (decimal)Math.Min(originalMediaSize.Height, originalMediaSize.Width) * 10);
                        }
                        else if (pageItem.Type.Value == FileType.Pdf)
                        {
                            // PDF pages use their recorded size in millimetres, scaled by 10.
                            previewAreaInfo = new PreviewAreaInfo((decimal)pageItem.MediaSizeMM.Value.Width * 10, (decimal)pageItem.MediaSizeMM.Value.Height * 10);
                        }
                        else if (pageItem.Type.Value == FileType.Jpeg || pageItem.Type.Value == FileType.Tiff)
                        {
                            var imageSizeInch = pageItem.ImageInfo.ImageSize;
                            // JPEG and TIFF sizes are in inches. They are scaled by 10 and then
                            // converted to millimetres.
                            previewAreaInfo = new PreviewAreaInfo(LengthConvertUtil.GetMillimeterValueFromInch((decimal)imageSizeInch.Width * 10), LengthConvertUtil.GetMillimeterValueFromInch((decimal)imageSizeInch.Height * 10));
                        }

                        // Same comparison ladder as the fixed-width layouts, applied to the file's
                        // or the media's natural size.
                        if (previewAreaInfo.IsWidthEqual(recognizePaperWidth))
                        {
                            //指定サイズ幅とロール幅が等しい場合
                            rotationType = ThumbnailRotationType.None;
                            locationType = ThumbnailLocationType.Fit;
                        }
                        else if (previewAreaInfo.IsWidthLower(recognizePaperWidth))
                        {
                            //指定サイズ幅がロール幅より小さい場合
                            if (!preset.IsAutoRotation)
                            {
                                rotationType = ThumbnailRotationType.None;
                                locationType = ThumbnailLocationType.Margin;
                            }
                            else if (preauditPageAreaInfo.IsPortrait)
                            {
                                //印刷物縦の場合
                                if (previewAreaInfo.IsHeightEqual(recognizePaperWidth))
                                {
                                    //指定サイズor印刷物の高さとロール幅が等しい場合は、回転して枠内ピタリ
                                    rotationType = ThumbnailRotationType.Right;
                                    locationType = ThumbnailLocationType.Fit;
                                }
                                else if (previewAreaInfo.IsHeightLower(recognizePaperWidth))
                                {
                                    //指定サイズor印刷物の高さとロール幅より小さい場合は、回転させて余白を減らす
                                    rotationType = ThumbnailRotationType.Right;
                                    locationType = ThumbnailLocationType.Margin;
                                }
                                else if (previewAreaInfo.IsHeightUpper(recognizePaperWidth))
                                {
                                    rotationType = ThumbnailRotationType.None;
                                    locationType = ThumbnailLocationType.Margin;
                                }
                            }
                            else
                            {
                                //印刷物横の場合は、回転の必要なしで余白を調整する
                                rotationType = ThumbnailRotationType.None;
                                locationType = ThumbnailLocationType.Margin;
                            }
                        }
                        else if (previewAreaInfo.IsWidthUpper(recognizePaperWidth))
                        {
                            //指定サイズor画像サイズ幅がロール幅より大きい場合
                            if (!preset.IsAutoRotation)
                            {
                                if (preauditPageAreaInfo.IsPortrait)
                                {
                                    rotationType = ThumbnailRotationType.None;
                                    locationType = ThumbnailLocationType.Over_Height;
                                }
                                else
                                {
                                    rotationType = ThumbnailRotationType.None;
                                    locationType = ThumbnailLocationType.Over_Width;
                                }
                            }
                            else if (preauditPageAreaInfo.IsPortrait)
                            {
                                rotationType = ThumbnailRotationType.None;
                                locationType = ThumbnailLocationType.Over_Height;
                            }
                            else if (previewAreaInfo.IsHeightEqual(recognizePaperWidth))
                            {
                                //指定サイズor印刷物の高さとロール幅が等しい場合は、回転して枠内ピタリ
                                rotationType = ThumbnailRotationType.Right;
                                locationType = ThumbnailLocationType.Fit;
                            }
                            else if (previewAreaInfo.IsHeightLower(recognizePaperWidth))
                            {
                                //指定サイズor印刷物の高さとロール幅より小さい場合は、回転させて余白を減らす
                                rotationType = ThumbnailRotationType.Right;
                                locationType = ThumbnailLocationType.Margin;
                            }
                            else if (previewAreaInfo.IsHeightUpper(recognizePaperWidth))
                            {
                                rotationType = ThumbnailRotationType.None;
                                locationType = ThumbnailLocationType.Over_Width;
                            }
                        }
                        break;
                    default:
                        return;
                }

                // AutoCut only matters for borderless presets, where it can narrow the result to
                // the LeftRight type.
                ThumbnailBorderType borderType = GetBorderType(preset.IsBorderless, preset.AutoCut);
                if (borderType == ThumbnailBorderType.Unknown)
                    return;

                // Returns 0 for an Unknown placement before previewAreaInfo is read, so a null
                // previewAreaInfo from an unmatched layout ends the draw here.
                int decodeLength = GetThumbnailDecodeLength(rotationType, locationType, borderType, previewAreaInfo);
                if (decodeLength <= 0)
                    return;

                // The decode length also serves as the thumbnail's unrotated width.
                var thumbnailSizeInfo = GetThumbnailSizeInfo(rotationType, locationType, borderType, decodeLength, previewAreaInfo.Ratio);
                try
                {
                    // Waits until the page image has at least started; only a Completed image
                    // continues. Any exception while waiting ends the draw silently.
                    if (!await IsThumbnailCreated(pageItem))
                        return;
                }
                catch
                {
                    return;
                }

                if (!File.Exists(pageItem.ImageSource.Value))
                {
                    Log.Current.Debug($"*** ImageSource = {pageItem.ImageSource.Value}, Not Exist.");
                    return;
                }

                // Monochrome makes GetThumbnailBitmapImage read the full-size image. Black keeps
                // the normal thumbnail and converts it to 8-bit gray below.
                PrintTargetColorEnum PrintColor = PrintTargetValueConvertUtil.ConvertToPrintTargetColorValue(preset.SelectTarget);
                bool IsMonochrome = PrintColor == PrintTargetColorEnum.Monochrome;
                // Decoding happens on the UI thread.
                BitmapImage bitmapImage = GetThumbnailBitmapImage(IsMonochrome, pageItem, rotationType, decodeLength);

                bool IsGrayscale = PrintColor == PrintTargetColorEnum.Black;
                FormatConvertedBitmap grayscaleBitmap = null;
                // The converted bitmap is frozen so WPF can share it without thread affinity. It
                // is used only when the target is Black.
                if (IsGrayscale) 
                {
                    grayscaleBitmap = new FormatConvertedBitmap();
                    grayscaleBitmap.BeginInit();
                    grayscaleBitmap.Source = bitmapImage;
                    grayscaleBitmap.DestinationFormat = PixelFormats.Gray8;
                    grayscaleBitmap.EndInit();
                    grayscaleBitmap.Freeze();
                }

                //OneSizeThumbnailAreaの横座標（右端からの長さ）及び縦座標（底辺からの長さ）
                if (!GetMaxThumbnailArea(locationType, borderType, out Point rightBottomPoint, out Size areaSize))
                    return;

                // These four properties are set before the viewbox and rectangle sizes, so
                // StartFitAnimation later reads this draw's area height.
                ThumbnailAreaRight = rightBottomPoint.X;
                ThumbnailAreaBottom = rightBottomPoint.Y;
                ThumbnailAreaWidth = areaSize.Width;
                ThumbnailAreaHeight = areaSize.Height;

                // The viewbox gets the unrotated size. The LayoutTransform below turns its
                // laid-out footprint.
                thumbnailViewbox.Width = thumbnailSizeInfo.Width;
                thumbnailViewbox.Height = thumbnailSizeInfo.Height;

                //サムネイル倍率に応じた枠線サイズ
                var rotateThumbnailSize = new Size(rotationType == ThumbnailRotationType.None ? thumbnailSizeInfo.Width : thumbnailSizeInfo.Height, rotationType != ThumbnailRotationType.None ? thumbnailSizeInfo.Width : thumbnailSizeInfo.Height);
                IsThumbnailBorder = true;
                thumbnailRect.Width = rotateThumbnailSize.Width;
                thumbnailRect.Height = rotateThumbnailSize.Height;

                //パネルの表示定義
                IsBorderless = borderType != ThumbnailBorderType.Border;
                // The overhang rectangle and warning icon are shown only when the output does not
                // fit the roll in either direction.
                IsOverhangCanvasVisibled = (locationType == ThumbnailLocationType.Over_Width || locationType == ThumbnailLocationType.Over_Height);
                OverhangAreaHeight = thumbnailViewbox.Height;
                // Filling the area crops the image to the output shape. Uniform keeps the whole
                // image inside it.
                ViewboxStretch = isInnerFit ? Stretch.UniformToFill : Stretch.Uniform;
                // Monochrome always shows the decoded full image. Otherwise a Black target shows
                // the gray copy and any other target shows the colour thumbnail.
                thumbnailImage.Source = !IsMonochrome ? (IsGrayscale ? grayscaleBitmap : bitmapImage) : bitmapImage;
                // The image keeps its pixel size. The viewbox scales it into thumbnailViewbox's
                // width and height.
                thumbnailImage.Width = bitmapImage.PixelWidth;
                thumbnailImage.Height = bitmapImage.PixelHeight;

                //サムネイル画像を回転
                thumbnailViewbox.RenderTransformOrigin = new Point(0.5, 0.5);
                // A LayoutTransform changes the measured bounds, so the right/bottom canvas
                // anchors below apply to the turned footprint. None gives 180° and Right gives
                // 270°.
                thumbnailViewbox.LayoutTransform = new RotateTransform((int)rotationType + 180);
                // The viewbox and the frame rectangle are both anchored to the canvas's
                // bottom-right corner, so they overlap exactly.
                Canvas.SetRight(thumbnailViewbox, 0);
                Canvas.SetBottom(thumbnailViewbox, 0);

                Canvas.SetRight(thumbnailRect, 0);
                Canvas.SetBottom(thumbnailRect, 0);

                Canvas.SetRight(overhangRect, 109);
                Canvas.SetBottom(overhangRect, 0);

                //三角記号をキャンバス上にセットする
                Canvas.SetRight(overhangWarnIcon, 109);
                Canvas.SetBottom(overhangWarnIcon, 0);

                //枠はみ出しサイズを表示する
                SetSizeOverBrush(rotateThumbnailSize, areaSize, locationType, borderType);

                //幅にぴったり合わせる設定、しかも指定サイズも満たしている場合を描画する
                //矢印を動かすアニメーションと、アニメーションを行わずに固定矢印を表示するケースでわける
                //左側の矢印は左端を始点にして右に矢印が伸びるアニメーションにする
                if (locationType == ThumbnailLocationType.Fit)
                    StartFitAnimation(isAnimate, rotationType == ThumbnailRotationType.None ? (int)thumbnailSizeInfo.Height : (int)thumbnailSizeInfo.Width, borderType);
                else
                    HideFitArrow();
            }
            finally
            {
                // Always releases the drawing flag, including after early returns and exceptions,
                // so later draws waiting in the loop above can go ahead.
                SetAppStatusIsPreviewThumbnailDrawing(false);
            }
        }

        /// <summary>
        /// Puts the preview into its empty state: no image, no frame, borderless, and no overhang,
        /// size-over or fit markers. DrawPageThumbnail calls it before every draw.
        /// </summary>
        private void ClearPreview()
        {
            //プレビュー表示 前に呼んでください
            thumbnailImage.Source = null;
            IsThumbnailBorder = false;
            IsBorderless = true;
            IsOverhangCanvasVisibled = false;
            HideSizeOverBrush();
            HideFitArrow();
        }

        /// <summary>
        /// ビットマップを作成
        /// </summary>
        private BitmapImage GetThumbnailBitmapImage(bool isMonochrome,
            PageItem pageItem, ThumbnailRotationType rotationType, int decodeLength)
        {
            // Returns a frozen bitmap decoded from either the full-size image (for monochrome) or
            // the regular thumbnail. The decode width is set so that only that many pixels are
            // decoded.
            BitmapImage bitmap = new BitmapImage();
            var filePath = string.Empty;
            var bitmapWidth = 0;

            //モノクロ印刷
            if (isMonochrome)
            {
                // The full image decodes at the page's pixel width, or its height when the preview
                // is turned.
                bitmapWidth = rotationType == ThumbnailRotationType.None ? pageItem.PageWidth : pageItem.PageHeight;
                // The full-size image is made on demand the first time it is needed. Its path is
                // then read from ImageSourceFull.
                if (string.IsNullOrEmpty(pageItem.ImageSourceFull.Value))
                {
                    PageThumbnailMaker.MakeThumbnailFull(AppTemp.Current.ThumbnailDir, pageItem, bitmapWidth);
                }
                filePath = pageItem.ImageSourceFull.Value;
            }
            else
            {
                filePath = pageItem.ImageSource.Value;
                bitmapWidth = decodeLength;
            }

            bitmap.BeginInit();
            // With CacheOption OnLoad, EndInit reads all the data before the stream closes at the
            // end of the using block, so the file is not left open.
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                bitmap.DecodePixelWidth = bitmapWidth;
                // Only DecodePixelWidth is set, so WPF keeps the source aspect ratio when it works
                // out the decoded height.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = stream;
                bitmap.EndInit();
                bitmap.Freeze();
            }
            return bitmap;
        }
        #endregion 画面表示制御

        /// <summary>
        /// プリンタ個別設定情報からプリンタの用紙情報を取得が空欄であった場合は、画面上のロール幅に依存する
        /// </summary>
        /// <returns>プリンタ個別設定情報から抜き出したプリンタの用紙サイズ情報</returns>
        private static Size GetPrinterPaperSizeInfo(PrinterInfo printerInfo)
        {
            // Gives the printer's reported paper size when the printer info is valid and its
            // source kind is neither Unknown nor Manual. Otherwise it uses the roll width chosen
            // in the current preset.
            Size printerPaperSize = new Size();
            if(printerInfo.IsValid && printerInfo.SourceKind != PrinterInfo.SourceKindEnum.Unknown && printerInfo.SourceKind != PrinterInfo.SourceKindEnum.Manual)
            {
                printerPaperSize.Width = (double)printerInfo.PaperWidth;
                printerPaperSize.Height = (double)printerInfo.PaperHeight;
            }
            else
            {
                // On this path AppStatus.Current.CurrentRollPaperWidth is also updated, as a side
                // effect of reading the size.
                var rollWidthId = PresetSettingManager.Instance.CurrentPreset.Value.RollWidthId; //ロール幅
                AppStatus.Current.CurrentRollPaperWidth = PicSetting.Current.GetRollWidth(rollWidthId); //ロール紙幅
                printerPaperSize.Width = (double)AppStatus.Current.CurrentRollPaperWidth;
                printerPaperSize.Height = 0;//表示用なので必須ではない
            }
            // Logged on every draw, including both the printer-reported width and the preset
            // fallback.
            Log.Current.Info($"****** PrintPreview GetPrinterPaperSizeInfo Width = {printerPaperSize.Width}");
            return printerPaperSize;
        }

        /// <summary>
        /// Maps the preset's borderless flag and AutoCut value to a frame type. A preset with a
        /// border is always Border, whatever AutoCut says.
        /// </summary>
        private static ThumbnailBorderType GetBorderType(bool isBorderless, int autoCut)
        {
            var borderType = ThumbnailBorderType.Unknown;
            // Among borderless presets, an AutoCut value of 6 alone gives LeftRight. Any other
            // value gives Borderless.
            if (isBorderless)
            {
                //ふちなし
                if (autoCut == 6)
                {
                    //子ども写真DS 3.5ﾌﾞﾛﾏｲﾄﾞ
                    borderType = ThumbnailBorderType.LeftRight;
                }
                else
                {
                    //通常のふちなし
                    borderType = ThumbnailBorderType.Borderless;
                }
            }
            else
            {
                //フチあり
                borderType = ThumbnailBorderType.Border;
            }
            return borderType;
        }

        /// <summary>
        /// サムネイル画像書き出しのサイズを取得する
        /// </summary>
        /// <param name="rotationType">回転設定</param>
        /// <param name="locationType">枠内の配置方法</param>
        /// <param name="borderType">枠線・余白範囲</param>
        /// <param name="areaInfo">印刷に使用される印刷物情報</param>
        /// <returns>サムネイル画像の書き出しサイズ情報</returns>
        private static int GetThumbnailDecodeLength(ThumbnailRotationType rotationType, ThumbnailLocationType locationType, ThumbnailBorderType borderType, PreviewAreaInfo areaInfo)
        {
            // Picks a base length from placement and border type and scales it by the output
            // ratio. The result is both the decode width and the thumbnail's unrotated width. An
            // unknown placement or border type returns 0.
            int decodeLength = 0;
            decimal areaWidth = default(decimal);
            string logText = string.Empty;

            // Margin, Fit and Over_Height use area widths. Over_Width uses the fixed Over_Width
            // heights as its base, since those thumbnails have a fixed height.
            switch (locationType)
            {
                case ThumbnailLocationType.Margin://余白
                    logText = "Margin";
                    switch (borderType)
                    {
                        case ThumbnailBorderType.Borderless:
                        case ThumbnailBorderType.LeftRight:
                            areaWidth = PAGEWIDTH_MARGIN_BORDER_OFF;
                            break;
                        case ThumbnailBorderType.Border:
                            areaWidth = PAGEWIDTH_MARGIN_BORDER_ON;
                            break;
                        default:
                            return 0;
                    }
                    break;
                case ThumbnailLocationType.Fit://枠内
                    logText = "Fit";
                    switch (borderType)
                    {
                        case ThumbnailBorderType.Borderless:
                        case ThumbnailBorderType.LeftRight:
                            areaWidth = PAGEWIDTH_FIT_BORDER_OFF;
                            break;
                        case ThumbnailBorderType.Border:
                            areaWidth = PAGEWIDTH_FIT_BORDER_ON;
                            break;
                        default:
                            return 0;
                    }
                    break;
                case ThumbnailLocationType.Over_Width:
                    logText = "Over(Width)";
                    switch (borderType)
                    {
                        case ThumbnailBorderType.Borderless:
                            areaWidth = PAGEHEIGHT_OVERWIDTH_4BORDER_OFF;
                            break;
                        case ThumbnailBorderType.LeftRight:
                            areaWidth = PAGEHEIGHT_OVERWIDTH_2BORDER_OFF;
                            break;
                        case ThumbnailBorderType.Border:
                            areaWidth = PAGEHEIGHT_OVERWIDTH_BORDER_ON;
                            break;
                        default:
                            return 0;
                    }
                    break;
                case ThumbnailLocationType.Over_Height:
                    logText = "Over(Height)";
                    switch (borderType)
                    {
                        case ThumbnailBorderType.Borderless:
                        case ThumbnailBorderType.LeftRight:
                            areaWidth = PAGEWIDTH_OVERSIZE_BORDER_OFF;
                            break;
                        case ThumbnailBorderType.Border:
                            areaWidth = PAGEWIDTH_OVERSIZE_BORDER_ON;
                            break;
                        default:
                            return 0;
                    }
                    break;
                default:
                    return 0;
            }
            // For Over_Width, an unrotated output is scaled by Ratio when Ratio is above 1 and
            // divided by it otherwise. For example, a base of 134 with Ratio 1.5 gives 201, and
            // with Ratio 0.5 gives 268. A rotated output keeps 134.
            if(locationType == ThumbnailLocationType.Over_Width)
            {
                decodeLength = (int)Math.Floor(Math.Round(areaInfo.Ratio > 1 ? areaWidth * (rotationType == ThumbnailRotationType.None ? areaInfo.Ratio : 1) : areaWidth / (rotationType == ThumbnailRotationType.None ? areaInfo.Ratio : 1), 1, MidpointRounding.AwayFromZero));
            }
            else
            {
                // Other placements scale only when rotated. For example, Fit Borderless with a
                // base of 114 gives 114 unrotated, or 171 when rotated with Ratio 1.5. Rounding to
                // one decimal and then flooring drops any fraction.
                decodeLength = (int)Math.Floor(Math.Round((areaWidth * (rotationType == ThumbnailRotationType.None ? 1 : areaInfo.Ratio)), 1, MidpointRounding.AwayFromZero));
            }

            Console.WriteLine(logText + "： ThumbnailDecodeLength=" + decodeLength);   //※これプレビュー画像の長辺

            return decodeLength;
        }

        /// <summary>
        /// サムネイル画像ファイルの回転配置の計算を行う
        /// </summary>
        /// <param name="rotationType">画像回転方法</param>
        /// <param name="locationType">画像配置方法</param>
        /// <param name="borderType">サムネイル表示余白名</param>
        /// <param name="areaLength">出力物の長辺（プレビュー画像の長辺と同じ）</param>
        /// <param name="areaRatio">出力物の幅対長さの割合</param>
        /// <returns>計算に使用するサイズ情報</returns>
        private static Size GetThumbnailSizeInfo(ThumbnailRotationType rotationType, ThumbnailLocationType locationType, ThumbnailBorderType borderType, decimal areaLength, decimal areaRatio)
        {
            // Returns the unrotated thumbnail size: areaLength wide, and either a fixed Over_Width
            // height or areaLength / areaRatio. Rotated Fit thumbnails get a minimum height.
            Size thumbnailSize;

            // Over_Width thumbnails keep a height fixed per border type whatever the ratio, and
            // the width carries the overhang.
            if (locationType == ThumbnailLocationType.Over_Width)
            {
                switch (borderType)
                {
                    case ThumbnailBorderType.Borderless:
                        thumbnailSize = new Size((double)areaLength, PAGEHEIGHT_OVERWIDTH_4BORDER_OFF);
                        break;
                    case ThumbnailBorderType.LeftRight:
                        thumbnailSize = new Size((double)areaLength, PAGEHEIGHT_OVERWIDTH_2BORDER_OFF);
                        break;
                    case ThumbnailBorderType.Border:
                        thumbnailSize = new Size((double)areaLength, PAGEHEIGHT_OVERWIDTH_BORDER_ON);
                        break;
                    default:
                        thumbnailSize = new Size(0, 0);
                        break;
                }
            }
            else
            {
                // For example, a length of 114 with ratio 0.75 gives a height of 152.
                thumbnailSize = new Size((double)areaLength, (double)Math.Floor(Math.Round(areaLength / areaRatio, 1, MidpointRounding.AwayFromZero)));
            }

            // A rotated Fit thumbnail shows its height across the frame. The height is raised to
            // the fit width so that it spans the whole frame.
            if(rotationType != ThumbnailRotationType.None && locationType == ThumbnailLocationType.Fit)
            {
                if(borderType == ThumbnailBorderType.Borderless)
                {
                    if(thumbnailSize.Height < PAGEWIDTH_FIT_BORDER_OFF)
                    {
                        thumbnailSize.Height = PAGEWIDTH_FIT_BORDER_OFF;
                    }
                }
                else
                {
                    // Any non-Borderless type, LeftRight included, uses the 102 minimum here.
                    if(thumbnailSize.Height < PAGEWIDTH_FIT_BORDER_ON)
                    {
                        thumbnailSize.Height = PAGEWIDTH_FIT_BORDER_ON;
                    }
                }
            }

            Console.WriteLine($"ThumbnailSize=[{thumbnailSize.Width}, {thumbnailSize.Height}]");

            return thumbnailSize;
        }

        /// <summary>
        /// サムネイル表示エリアのサイズを取得する
        /// </summary>
        /// <param name="locationType">枠内の配置方法</param>
        /// <param name="borderType">サムネイル表示余白種別</param>
        /// <param name="rightBottomPoint">サムネイル表示エリアの右下の点</param>
        /// <param name="areaSize">サムネイル表示エリアのサイズ</param>
        /// <returns>取得できたかどうか</returns>
        private bool GetMaxThumbnailArea(ThumbnailLocationType locationType, ThumbnailBorderType borderType, out Point rightBottomPoint, out Size areaSize)
        {
            // Fills areaSize from the placement (width) and the border type (height), and
            // rightBottomPoint from the border type alone. It returns false only for an unknown
            // border type.
            areaSize = new Size(0, 0);
            rightBottomPoint = new Point(0, 0);

            // Margin and any other unlisted placement share the margin widths.
            switch (locationType)
            {
                //横方向はみ出し
                case ThumbnailLocationType.Over_Width:
                    switch (borderType)
                    {
                        case ThumbnailBorderType.Borderless:
                            areaSize.Width = PAGEWIDTH_OVERSIZE_BORDER_OFF;
                            areaSize.Height = PAGEHEIGHT_OVERHEIGHT_4BORDER_OFF;
                            break;
                        case ThumbnailBorderType.LeftRight:
                            areaSize.Width = PAGEWIDTH_OVERSIZE_BORDER_OFF;
                            areaSize.Height = PAGEHEIGHT_OVERHEIGHT_2BORDER_OFF;
                            break;
                        case ThumbnailBorderType.Border:
                            areaSize.Width = PAGEWIDTH_OVERSIZE_BORDER_ON;
                            areaSize.Height = PAGEHEIGHT_OVERHEIGHT_BORDER_ON;
                            break;
                        default:
                            return false;
                    }
                    break;
                case ThumbnailLocationType.Over_Height:
                    switch (borderType)
                    {
                        case ThumbnailBorderType.Borderless:
                            areaSize.Width = PAGEWIDTH_OVERSIZE_BORDER_OFF;
                            areaSize.Height = PAGEHEIGHT_OVERHEIGHT_4BORDER_OFF;
                            break;
                        case ThumbnailBorderType.LeftRight:
                            areaSize.Width = PAGEWIDTH_OVERSIZE_BORDER_OFF;
                            areaSize.Height = PAGEHEIGHT_OVERHEIGHT_2BORDER_OFF;
                            break;
                        case ThumbnailBorderType.Border:
                            areaSize.Width = PAGEWIDTH_OVERSIZE_BORDER_ON;
                            areaSize.Height = PAGEHEIGHT_OVERHEIGHT_BORDER_ON;
                            break;
                        default:
                            return false;
                    }
                    break;
                case ThumbnailLocationType.Fit:
                    switch (borderType)
                    {
                        case ThumbnailBorderType.Borderless:
                            areaSize.Width = PAGEWIDTH_FIT_BORDER_OFF;
                            areaSize.Height = PAGEHEIGHT_OVERHEIGHT_4BORDER_OFF;
                            break;
                        case ThumbnailBorderType.LeftRight:
                            areaSize.Width = PAGEWIDTH_FIT_BORDER_OFF;
                            areaSize.Height = PAGEHEIGHT_OVERHEIGHT_2BORDER_OFF;
                            break;
                        case ThumbnailBorderType.Border:
                            areaSize.Width = PAGEWIDTH_FIT_BORDER_ON;
                            areaSize.Height = PAGEHEIGHT_OVERHEIGHT_BORDER_ON;
                            break;
                        default:
                            return false;
                    }
                    break;
                case ThumbnailLocationType.Margin:
                default:
                    switch (borderType)
                    {
                        case ThumbnailBorderType.Borderless:
                            areaSize.Width = PAGEWIDTH_MARGIN_BORDER_OFF;
                            areaSize.Height = PAGEHEIGHT_OVERHEIGHT_4BORDER_OFF;
                            break;
                        case ThumbnailBorderType.LeftRight:
                            areaSize.Width = PAGEWIDTH_MARGIN_BORDER_OFF;
                            areaSize.Height = PAGEHEIGHT_OVERHEIGHT_2BORDER_OFF;
                            break;
                        case ThumbnailBorderType.Border:
                            areaSize.Width = PAGEWIDTH_MARGIN_BORDER_ON;
                            areaSize.Height = PAGEHEIGHT_OVERHEIGHT_BORDER_ON;
                            break;
                        default:
                            return false;
                    }
                    break;
            }

            // The offsets are (28, 4) for Borderless, (28, 20) for LeftRight and (34, 10) for
            // Border.
            switch (borderType)
            {
                case ThumbnailBorderType.Borderless:
                    rightBottomPoint.X = PAGE_HORIZONTAL_OFFSET_BORDER_OFF;
                    rightBottomPoint.Y = PAGE_VERTICAL_OFFSET_4BORDER_OFF;
                    break;
                case ThumbnailBorderType.LeftRight:
                    rightBottomPoint.X = PAGE_HORIZONTAL_OFFSET_BORDER_OFF;
                    rightBottomPoint.Y = PAGE_VERTICAL_OFFSET_2BORDER_OFF;
                    break;
                case ThumbnailBorderType.Border:
                    rightBottomPoint.X = PAGE_HORIZONTAL_OFFSET_BORDER_ON;
                    rightBottomPoint.Y = PAGE_VERTICAL_OFFSET_BORDER_ON;
                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// サムネイルの枠内幅よりも大きい場合に対象物から枠をはみださせて表示する
        /// </summary>
        /// <param name="rotateThumbnailSize">回転後のサムネイルサイズ</param>
        /// <param name="maxThumbnailAreaSize">サムネイル表示領域</param>
        /// <param name="locationType">サムネイルの枠内配置方法</param>
        /// <param name="borderType">サムネイル表示余白種別</param>
        private void SetSizeOverBrush(Size rotateThumbnailSize, Size maxThumbnailAreaSize, ThumbnailLocationType locationType, ThumbnailBorderType borderType)
        {
            // Shows a size-over band when the turned thumbnail is taller or wider than the area.
            // The horizontal band appears only for the overhang placements.
            bool isHeightOver = false;
            bool isWidthOver = false;

            // For example, a turned thumbnail 171 wide in a Fit Borderless area 114 wide is wider.
            // The horizontal band still stays hidden for Fit, because of the condition below.
            if (rotateThumbnailSize.Width > maxThumbnailAreaSize.Width)
            {
                isWidthOver = true;
            }

            if (rotateThumbnailSize.Height > maxThumbnailAreaSize.Height)
            {
                isHeightOver = true;
            }

            if (isHeightOver)
            {
                verticalSizeOverBorder.Width = rotateThumbnailSize.Width;
                // For overhang placements the band is shifted to line up with the thumbnail's left
                // edge. For example, an area 192 wide and a thumbnail 150 wide give 42. A
                // thumbnail wider than the area gives a negative offset.
                Canvas.SetLeft(verticalSizeOverBorder, locationType == ThumbnailLocationType.Over_Width || locationType == ThumbnailLocationType.Over_Height ? maxThumbnailAreaSize.Width - rotateThumbnailSize.Width : 0);
                Canvas.SetTop(verticalSizeOverBorder, 0);
                verticalSizeOverBorder.Visibility = Visibility.Visible;
            }
            else
            {
                verticalSizeOverBorder.Visibility = Visibility.Hidden;
            }

            // Fit and Margin never show the horizontal band, even when the thumbnail is wider than
            // the area.
            if (isWidthOver && locationType != ThumbnailLocationType.Fit && locationType != ThumbnailLocationType.Margin)
            {
                horizontalSizeOverBorder.Height = rotateThumbnailSize.Height;
                Canvas.SetLeft(horizontalSizeOverBorder, 0);
                // The band's top is a fixed 28 rather than being taken from the area.
                Canvas.SetTop(horizontalSizeOverBorder, 28);
                horizontalSizeOverBorder.Visibility = Visibility.Visible;
            }
            else
            {
                horizontalSizeOverBorder.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// ビットマップソースを取ることが出来るかどうかを返す
        /// </summary>
        /// <returns>ビットマップソースを取ることが出来るかどうか</returns>
        private async Task<bool> IsThumbnailCreated(PageItem pageItem)
        {
            // Polls every 100 ms until the page's image status moves off its default value, so a
            // job not yet queued is also waited for. It returns true only when the final status is
            // Completed.
            bool isImageSourceCreated = false;
            // There is no timeout. A status that stays at the default or null keeps this loop
            // waiting, with the UI thread free between polls.
            while (!isImageSourceCreated)
            {
                //念のためnullチェック
                if (pageItem.ImageStatus != null)
                {
                    //PDFならQueueに乗ってないかもしれないので、未生成開始もひっくるめて。
                    isImageSourceCreated = (pageItem.ImageStatus.Value != default(PageItem.ImageState));
                }
                if (isImageSourceCreated)
                    break;
                await Task.Delay(100);
            }
            // A failed or still-running image returns false, and the caller then leaves the
            // preview empty.
            return pageItem.ImageStatus.Value == PageItem.ImageState.Completed;
        }

        /// <summary>
        /// サイズ超過表示を隠す
        /// </summary>
        private void HideSizeOverBrush()
        {
            // Hidden rather than collapsed, so the bands keep their layout space.
            verticalSizeOverBorder.Visibility = Visibility.Hidden;
            horizontalSizeOverBorder.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// FitのArrowの表示指示を行う
        /// </summary>
        private void StartFitAnimation(bool isAnimate, int thumbnailHeight, ThumbnailBorderType borderType)
        {
            //Fit矢印動かし始めようとする前にちゃんと止める
            storyboard.Stop(leftArrow);
            // Stops the previous storyboard on both arrows before any new positions are set, so an
            // old animation does not override them.
            storyboard.Stop(rightArrow);

            // With animation, both arrows slide outward over 600 ms. Without it, they sit at the
            // positions where the animation ends.
            if (isAnimate)
            {
                // A new storyboard is made each time, and the field is updated so the next call
                // can stop it.
                storyboard = new Storyboard();

                //左側の矢印は左端を始点にして右に矢印が伸びるアニメーションにする
                var leftArrowAnimation = new DoubleAnimation();
                Storyboard.SetTarget(leftArrowAnimation, leftArrow);
                Storyboard.SetTargetProperty(leftArrowAnimation, new PropertyPath("(Canvas.Left)"));

                //前には枠内余白なしで仮表示していることがあるので位置を調整
                int leftPos = FIT_LEFT_ICON_START_POS_LEFT;
                // The left arrow moves from 32 to 1 on Canvas.Left.
                leftArrowAnimation.From = leftPos;
                leftArrowAnimation.To = 1;
                leftArrowAnimation.Duration = TimeSpan.FromMilliseconds(600);

                //右側の矢印はフチの太さが違えば矢印の表示位置も左右する
                var rightArrowAnimation = new DoubleAnimation();
                Storyboard.SetTarget(rightArrowAnimation, rightArrow);
                Storyboard.SetTargetProperty(rightArrowAnimation, new PropertyPath("(Canvas.Left)"));

                // The right arrow ends at 71 (Border) or 83 (other types) and starts 32 to the
                // left. For example, a Border frame animates it from 39 to 71.
                int rightPos = borderType == ThumbnailBorderType.Border ? FIT_RIGHT_ICON_START_POS_RIGHT_BORDER_ON : FIT_RIGHT_ICON_START_POS_RIGHT_BORDER_OFF;
                rightPos -= FIT_ICON_SIZE;
                rightArrowAnimation.From = rightPos;
                rightArrowAnimation.To = rightPos + FIT_ICON_SIZE;
                rightArrowAnimation.Duration = TimeSpan.FromMilliseconds(600);

                storyboard.Children.Add(leftArrowAnimation);
                storyboard.Children.Add(rightArrowAnimation);
                // Each 1000 ms cycle is 600 ms of motion followed by a pause, and
                // RepeatBehavior(2) plays two cycles.
                storyboard.Duration = TimeSpan.FromMilliseconds(1000);
                storyboard.RepeatBehavior = new RepeatBehavior(2);

                // Centres the arrows on the thumbnail, which sits at the bottom of the area. For
                // example, an area of 164 and a thumbnail of 152 give 76 − 16 + 12 = 72.
                double topPos = (double)thumbnailHeight / 2 - (double)FIT_ICON_SIZE / 2 + (ThumbnailAreaHeight - thumbnailHeight);
                // When the thumbnail is taller than the area, the arrows are centred on the area
                // instead. For example, an area of 164 gives 82 − 16 = 66.
                if(ThumbnailAreaHeight < thumbnailHeight)
                {
                    topPos = ThumbnailAreaHeight / 2 - (double)FIT_ICON_SIZE / 2;
                }

                Canvas.SetLeft(leftArrow, leftPos);
                Canvas.SetTop(leftArrow, topPos);
                Canvas.SetLeft(rightArrow, rightPos);
                Canvas.SetTop(rightArrow, topPos);
                leftArrow.Visibility = Visibility.Visible;
                rightArrow.Visibility = Visibility.Visible;

                // The second argument makes the storyboard controllable, which the Stop calls at
                // the top of the next invocation need.
                storyboard.Begin(leftArrow, true);
                storyboard.Begin(rightArrow, true);
            }
            else
            {
                // Same vertical placement as the animated branch, with the arrows fixed where that
                // animation ends.
                int leftPos = 1;
                int rightPos = borderType == ThumbnailBorderType.Border ? FIT_RIGHT_ICON_START_POS_RIGHT_BORDER_ON : FIT_RIGHT_ICON_START_POS_RIGHT_BORDER_OFF;

                double topPos = (double)thumbnailHeight / 2 - (double)FIT_ICON_SIZE / 2 + (ThumbnailAreaHeight - thumbnailHeight);
                if(ThumbnailAreaHeight < thumbnailHeight)
                {
                    topPos = ThumbnailAreaHeight / 2 - (double)FIT_ICON_SIZE / 2;
                }

                Canvas.SetLeft(leftArrow, leftPos);
                Canvas.SetTop(leftArrow, topPos);
                Canvas.SetLeft(rightArrow, rightPos);
                Canvas.SetTop(rightArrow, topPos);
                leftArrow.Visibility = Visibility.Visible;
                rightArrow.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// FitのArrowを非表示にする
        /// </summary>
        private void HideFitArrow()
        {
            // Called when the placement is not Fit, and from ClearPreview.
            leftArrow.Visibility = Visibility.Hidden;
            rightArrow.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Returns the running worker, which keeps only the latest queued selection and hands it to
        /// the UI thread as the new PageItem. The loop ends on cancellation or on any other error.
        /// </summary>
        private Task PreviewTask()
        {
            // Task.Run is given the same token, so a task cancelled before it starts never runs
            // the loop.
            return Task.Run(async () =>
            {
                // Cancellation is checked at the top of every loop and again after each wait.
                while (!cancellationToken.IsCancellationRequested)
                {
                    try
                    {
                        //stackに溜まっているページを取得
                        PageItem pageItem = null;
                        try
                        {
                            // A zero timeout keeps TryTake from blocking while previewStackLock is
                            // held, so producers are never held up for long. An empty stack is
                            // polled again every 100 ms.
                            bool isTryTake = false;
                            while (!isTryTake)
                            {
                                lock (previewStackLock)
                                {
                                    // With a cancelled token, TryTake throws
                                    // OperationCanceledException, which the catch below treats as
                                    // a normal stop.
                                    isTryTake = previewStack.TryTake(out pageItem, 0, cancellationToken.Token);
                                    // Everything still in the stack is older than the taken item,
                                    // because the stack is LIFO. Those items are dropped so only
                                    // the latest selection is drawn.
                                    if (isTryTake)
                                    {
                                        while (previewStack.TryTake(out _, 0)) ;
                                        break;
                                    }
                                }
                                // This delay runs outside the lock, so selection events can queue
                                // new items between polls.
                                await Task.Delay(100);
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            // Cancellation during the take ends the worker normally. Any other
                            // failure is logged and also ends it, so selections are no longer
                            // previewed after that.
                            break;
                        }
                        catch
                        {
                            Log.Current.Error("preaviewStack error.");
                            break;
                        }

                        // Checked again after the take, so a selection taken just as the window
                        // closes is not drawn.
                        if (cancellationToken.IsCancellationRequested)
                            break;

                        // Waits for the settings panel, because drawing reads the current preset
                        // and settings. Both waits end on cancellation, because the UI thread that
                        // cancels then waits for this task.
                        while (!cancellationToken.IsCancellationRequested && !AppStatus.Current.IsSettingsPanelInitialized)
                            await Task.Delay(100);

                        (Application.Current as App).Dispatcher.Invoke(() =>
                        {
                            // If the page has been removed from the collection since it was
                            // queued, the preview is cleared instead of drawn. The PageItem change
                            // callback then does the drawing on the UI thread.
                            PageItem = PageItemManager.Instance.PageItemCollection.Contains(pageItem) ? pageItem : null;
                        }, System.Windows.Threading.DispatcherPriority.Normal, cancellationToken.Token);
                        System.Console.WriteLine("previewStack loop!!!");
                    }
                    catch (OperationCanceledException)
                    {
                        // The token passed to Dispatcher.Invoke lets the call give up when
                        // cancelled. Its OperationCanceledException lands here and stops the loop,
                        // rather than waiting on a UI thread that is blocked in
                        // FinalizePreviewTask.
                        break;
                    }
                    catch
                    {
                        Log.Current.Error("previewStack error.");
                        break;
                    }
                }
            }, cancellationToken.Token);
        }
        #endregion メンバ関数２（プライベート）
    }
}
