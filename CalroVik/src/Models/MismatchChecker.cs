/*
 * Queues page items and checks each one on a single background worker against the current preset
 * and printer state, leaving it pending with a mismatch reason or ready to print. AddFile raises
 * the global checking flag and adds to a blocking queue under a lock; Run takes items in order,
 * skips removed ones, calls CheckMismatch, and clears the flag once the queue is empty.
 * CheckMismatch applies its checks in a fixed order and stops at the first that applies. The roll
 * helpers look a width up in a millimetre roll list first, then among inch rolls. Dispose cancels
 * the worker; a continuation then disposes the queue and clears the singleton.
 */
using CalroVik.Commons;
using CalroVik.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace CalroVik.Models
{
    /// <summary>
    /// ミスマッチチェッククラス
    /// </summary>
    public class MismatchChecker
    {
        /// <summary>イメージサイズ上限(pixel)</summary>
        private static readonly int IMAGE_MAX_PIXEL_SIZE = 100000000; // 1億pixel
        #region Roll Paper Settings
        /// <summary>
        /// 現在対応しているインチサイズのミリサイズ（計算により小数になる可能性があるが四捨五入する）
        /// </summary>
        public static readonly List<int> RollPaperMMList = new List<int>()
        {
            257,
            297, // A4横サイズ
            300,
            364,
            400,
            420, // A2短辺サイズ
            500,
            508, // 20インチ (25.4 x 20)
            515,
            594, // A1横サイズ
            600,
            700,
            707,
            728, // B1短辺サイズ
            800,
            841, // A0横サイズ
            900,
            1000,
            1030,
        };
        /// <summary>
        /// 現在対応しているインチサイズのInch値
        /// </summary>
        public static readonly List<int> RollPaperInchWidthList = new List<int>()
        {
            10,
            11,
            12,
            13,
            14,
            16,
            17,
            18,
            22,
            24,
            30,
            34,
            36,
            39,
            42,
            44,
        };
        /// <summary>
        /// 現在対応しているインチサイズのミリサイズ（計算により小数になる可能性があるが四捨五入しない）
        /// </summary>
        public static readonly Dictionary<int, decimal> RollPaperInchWidthToMMList = new Dictionary<int, decimal>()
        {
            { 10, 254.0M },
            { 11, 279.4M },
            { 12, 304.8M },
            { 13, 330.2M },
            { 14, 355.6M },
            { 16, 406.4M },
            { 17, 431.8M },
            { 18, 457.2M },
            { 22, 558.8M },
            { 24, 609.6M },
            { 30, 762.0M },
            { 34, 863.6M },
            { 36, 914.4M },
            { 39, 990.6M },
            { 42, 1066.9M }, // 1066.8 vs 1067.0 = 0.2
            { 44, 1117.6M },
        };
        /// <summary>
        /// 現在対応しているインチサイズのミリサイズの四捨五入
        /// </summary>
        public static readonly Dictionary<int, decimal> RollPaperInchWidthToRoundedMMList = new Dictionary<int, decimal>()
        {
            { 10, 254.0M },
            { 11, 279.0M }, // 279.4 -> 279
            { 12, 305.0M }, // 304.8 -> 305
            { 13, 329.0M }, // 330.2 -> 329
            { 14, 356.0M }, // 355.6 -> 356
            { 16, 406.0M }, // 406.4 -> 406
            { 17, 432.0M }, // 431.8 -> 432
            { 18, 457.0M }, // 457.2 -> 457
            { 22, 559.0M }, // 558.8 -> 559
            { 24, 610.0M }, // 609.6 -> 610
            { 30, 762.0M },
            { 34, 864.0M }, // 863.6 -> 864
            { 36, 914.0M }, // 914.4 -> 914
            { 39, 991.0M }, // 990.6 -> 991
            { 42, 1067.0M }, // 1066.9 -> 1067
            { 44, 1118.0M }, // 1117.6 -> 1118
        };
        #endregion
        #region コンストラクタ(Singletoneパターン)
        /// <summary>
        /// Created on the first read of Current and set back to null by the worker's continuation
        /// once Run ends, so a later read of Current builds a new checker with a fresh queue, token
        /// source and worker.
        /// </summary>
        private static MismatchChecker current;

        /// <summary>
        /// 唯一のインスタンスを返す
        /// </summary>
        public static MismatchChecker Current
        {
            get
            {
                if (current == null)
                {
                    // Creating the instance also starts its background worker, so the first read
                    // of Current is what begins checking.
                    current = new MismatchChecker();
                }
                return current;
            }
        }
        #endregion
        /// <summary>
        /// BlockingCollection objects
        /// </summary>
        private BlockingCollection<PageItem> bc = new BlockingCollection<PageItem>();
        /// <summary>
        /// CancellationTokenSource object
        /// </summary>
        private CancellationTokenSource cts = new CancellationTokenSource();
        /// <summary>
        /// Held while the busy flag and the queue are changed together, so the flag is never
        /// cleared while a page is queued.
        /// </summary>
        private readonly object busyLock = new object();
        /// <summary>
        /// コンストラクタ(Singleton)
        /// </summary>
        private MismatchChecker()
        {
            // The worker runs Run until cancellation; the continuation runs whether Run returned
            // or threw, and releases the token source and queue only after the worker has stopped
            // using them.
            var task = Task.Run(() =>
            {
                this.Run();
            }, cts.Token).ContinueWith(_ =>
            {
                cts.Dispose();
                bc.Dispose();
                // Clearing the static field lets Current create a replacement instance after
                // Dispose.
                current = null; // Singleton
            });
        }
        /// <summary>
        /// 破棄
        /// </summary>
        public void Dispose()
        {
            // Only signals cancellation: Run leaves its blocking Take or its loop test, and the
            // continuation set up in the constructor does the disposing.
            cts.Cancel();
        }
        #region OpenFile/CloseFile
        /// <summary>
        /// ファイルを追加する。
        /// </summary>
        /// <param name="pageItems">ページアイテム一覧</param>
        public void AddFile(List<PageItem> pageItems)
        {
            // A null or empty list queues nothing and leaves the checking flag unchanged.
            if (pageItems == null || pageItems.Count <= 0)
                return;
            // Items are queued one by one in list order, each under its own lock, so the worker
            // may already be checking the first before the last is added.
            pageItems.ForEach(p => AddFile(p));
        }
        /// <summary>
        /// ファイルを追加する。
        /// </summary>
        /// <param name="pageItem">ページアイテム</param>
        public void AddFile(PageItem pageItem)
        {
            // Null items are ignored and do not raise the flag.
            if (pageItem == null)
                return;
            // The flag is raised before the add, so it is already true by the time the worker can
            // take this item.
            lock (busyLock)
            {
                AppStatus.Current.IsCheckingMismatch = true;
                bc.Add(pageItem);
            }
        }
        #endregion
        /// <summary>
        /// Consumer loop of the background worker: one page at a time, in the order added, until
        /// the token is cancelled.
        /// </summary>
        private void Run()
        {
            while (!cts.IsCancellationRequested)
            {
                try
                {
                    // Blocks while the queue is empty; cancellation ends the wait by throwing
                    // OperationCanceledException, which is caught below.
                    var item = bc.Take(cts.Token);

                    // Pages marked removed after being queued are taken off the queue without
                    // being checked or changed.
                    if (!item.IsRemoved)
                    {
                        Log.Current.Debug($"=== CheckMismatch FileName = {item.FileName.Value}, Page = {item.Page.Value}");
                        CheckMismatch(item);
                    }
                    else
                    {
                        Log.Current.Debug($"=== CheckMismatch Skip. FileName = {item.FileName.Value}, Page = {item.Page.Value}");
                    }

                    // The flag is cleared only after the page in hand is finished, so it stays
                    // true for the whole of the last check. Example: three pages queued, the flag
                    // stays true through pages one and two and is cleared after page three if
                    // nothing new arrived.
                    lock (busyLock)
                    {
                        if (bc.Count <= 0)
                        {
                            Log.Current.Debug("Mismatch Check is Completed.");
                            AppStatus.Current.IsCheckingMismatch = false;
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    // Cancellation clears the flag and ends the worker, leaving any still-queued
                    // pages unchecked.
                    AppStatus.Current.IsCheckingMismatch = false;
                    return;
                }
            }
        }
        /// <summary>
        /// Empties the queue of pages not yet checked; a page Run has already taken is still
        /// checked, and Run then clears the checking flag because it finds the queue empty.
        /// </summary>
        public void Abort()
        {
            // With nothing queued there is nothing to drop: the worker is either idle or on its
            // last page.
            if (bc.Count <= 0)
            {
                Log.Current.Debug("Mismatch Check is Completed. Do Not Aborted.");
                return;
            }

            // empty BlockingCollection
            while (bc.Count > 0)
            {
                try
                {
                    // TryTake does not block, so a consumer that empties the queue between the
                    // Count test and this call only ends the loop.
                    bc.TryTake(out _);
                }
                catch (Exception ex)
                {
                    // A failed take is logged and the loop tests Count again.
                    Log.Current.Error(ex);
                    Log.Current.Warn("Mismatch Abort : BlockingCollection.Take failed.");
                }
            }

            // Dropped pages are never checked and keep whatever status they had.
            Log.Current.Debug("Mismatch Checker Aborted.");
        }
        #region mismatchチェック
        /// <summary>
        /// ミスマッチ判定
        /// </summary>
        /// <param name="pageItem"></param>
        private void CheckMismatch(PageItem pageItem)
        {
            // The checks below run in a fixed order; the first that applies sets the page's print
            // status and mismatch state, raises the change notification and returns, so earlier
            // checks take priority over later ones.
            var instPicSetting = PicSetting.Current;
            var printerInfo = instPicSetting.PrinterInfo;
            var preset = PresetSettingManager.Instance.CurrentPreset.Value;
            #region ページアイテムが印刷済みならチェックを行わない
            // Printed pages keep their status; nothing is changed and no notification is raised.
            if (pageItem.CurrentPrintStatus.Value == PrintStatus.Completed)
            {
                return;
            }
            #endregion

            #region PrintErrorの場合、SelectCountを強制設定する
            // A print error is reset to the waiting status so the page is checked again like a new
            // one; any later check can still overwrite this status.
            if (pageItem.CurrentPrintStatus.Value == PrintStatus.PrintError)
            {
                pageItem.CurrentPrintStatus.Value = PrintStatus.SelectCount; // 枚数指定済みを印刷待機として使用
                pageItem.PrintErrorState.Value = PrintErrorStatus.NoError; // 特殊な状態なので状態表示をクリア
            }
            #endregion

            #region PSユニット未装着でPSユニットを選択した場合はミスマッチ
            // 接続規格がUSBもしくはNetworkでもPSユニットの場合は、エラーになるため
            // プリンタユニット情報は取れない。valid状態でしかPSユニット判定できないので注意
            if (preset.IsPSUnit && printerInfo.IsValid && !AppStatus.Current.IsPrinterPSOption)
            {
                // Because this is the first mismatch check, a page that would also fail later
                // checks reports W05.
                pageItem.CurrentPrintStatus.Value = PrintStatus.Pending; // 印刷待機状態にする
                pageItem.MismatchState.Value = MismatchPendingStatus.W05_PSUnitMismatch;
                Log.Current.Debug($"Mismatch Check Result : W05 Not Supported PSUnit *** printerInfo is Valid. ");
                pageItem.NotifyMismatchStateChanged();
                return;
            }
            #endregion

            #region イメージサイズ上限超過
            // The pixel limit applies only to JPEG and TIFF pages when the PS unit is not used.
            // Example: 12000 × 9000 = 108,000,000 pixels exceeds the 100,000,000 limit and pends;
            // 10000 × 10000 equals it and passes, since the test is strictly greater.
            if (!preset.IsPSUnit && (pageItem.Type.Value == FileType.Jpeg || pageItem.Type.Value == FileType.Tiff))
            {
                if (pageItem.ImageInfo.OrgSize.Width * pageItem.ImageInfo.OrgSize.Height > IMAGE_MAX_PIXEL_SIZE)
                {
                    pageItem.CurrentPrintStatus.Value = PrintStatus.Pending; // 印刷待機状態にする
                    pageItem.MismatchState.Value = MismatchPendingStatus.Image_Pixel_Over;
                    Log.Current.Debug($"Mismatch Check Result : Image Pixel Over.");
                    pageItem.NotifyMismatchStateChanged();
                    return;
                }
            }
            #endregion
            #region 用紙ソースが手差し場合はミスマッチを回避する
            // 手差し給紙の場合は常に[SelectCount(印刷待機中)]とする。
            if (printerInfo.SourceKind == PrinterInfo.SourceKindEnum.Manual)
            {
                // Manual feed is tested after the PS and pixel checks, so those can still pend a
                // manual-feed page, but the winder, borderless and size checks never apply to it.
                pageItem.CurrentPrintStatus.Value = PrintStatus.SelectCount;
                pageItem.MismatchState.Value = MismatchPendingStatus.NoMismatch;
                Log.Current.Debug("Mismatch Check Result : No Mismatch (PaperSource = Manual)");
                pageItem.NotifyMismatchStateChanged();
                return;
            }
            #endregion

            #region Roll1 Winder.
            // Applies only when the preset uses the roll paper source and printer info is valid.
            if (preset.PaperSource == PicSetting.DISPLAYABLE_SOURCE_IDS_ROLL_PAPER && printerInfo.IsValid && AppStatus.Current.IsPrinterWinder)
            {
                pageItem.CurrentPrintStatus.Value = PrintStatus.Pending; // 印刷待機状態にする
                pageItem.MismatchState.Value = MismatchPendingStatus.W06_PrinterWinderMismatch;
                Log.Current.Debug($"Mismatch Check Result : W06 Roll1 Winder *** printerInfo is Valid. ");
                pageItem.NotifyMismatchStateChanged();
                return;
            }
            #endregion

            #region 非対応ロールサイズ
            // With valid printer info, the printer's own borderless support decides.
            if (preset.IsBorderless && printerInfo.IsValid && !printerInfo.IsSupportBorderless)
            {
                pageItem.CurrentPrintStatus.Value = PrintStatus.Pending; // 印刷待機状態にする
                pageItem.MismatchState.Value = MismatchPendingStatus.W01_NotSupportedBorderless;
                Log.Current.Debug($"Mismatch Check Result : W01 Not Supported Borderless *** printerInfo is Valid. ");
                pageItem.NotifyMismatchStateChanged();
                return;
            }

            // 非対応ロールサイズのエラーの場合は、valid状態が信用できないため別途判定する。
            if (preset.IsBorderless && !printerInfo.IsValid && !instPicSetting.IsBorderlessRollSize(AppStatus.Current.CurrentRollPaperWidth))
            {
                // Without valid info, the current roll width from the app status is checked
                // against the borderless roll sizes instead.
                pageItem.CurrentPrintStatus.Value = PrintStatus.Pending; // 印刷待機状態にする
                pageItem.MismatchState.Value = MismatchPendingStatus.W01_NotSupportedBorderless;
                Log.Current.Debug($"Mismatch Check Result : W01 Not Supported Borderless *** printerInfo is NOT Valid. CurrentRollPaperWidth = {AppStatus.Current.CurrentRollPaperWidth}");
                pageItem.NotifyMismatchStateChanged();
                return;
            }
            #endregion

            #region プリンタ情報取得失敗
            // Invalid printer info on the sheet feeder leaves no paper size to compare, so the
            // page pends with W04; invalid info with any other source reaches the size checks
            // below, which then treat the paper as roll.
            if (!printerInfo.IsValid && printerInfo.SourceKind == PrinterInfo.SourceKindEnum.ASF)
            {
                pageItem.CurrentPrintStatus.Value = PrintStatus.Pending; // 印刷待機状態にする
                pageItem.MismatchState.Value = MismatchPendingStatus.W04_PrintSettingsMismatch;
                Log.Current.Debug($"Mismatch Check Result : W04 Printer Info is NOT Valid.");
                pageItem.NotifyMismatchStateChanged();
                return;
            }
            #endregion

            #region 拡大縮小ロール紙は必ずミスマッチしない。
            // Layouts that scale to the roll skip the size comparison entirely.
            if (preset.Layout == PicSetting.LayoutEnum.RollPaperShort || preset.Layout == PicSetting.LayoutEnum.RollPaperLong)
            {
                pageItem.CurrentPrintStatus.Value = PrintStatus.SelectCount;
                pageItem.MismatchState.Value = MismatchPendingStatus.NoMismatch;
                Log.Current.Debug($"Mismatch Check Result : No Mismatch (Layout = {preset.Layout.ToString()})");
                pageItem.NotifyMismatchStateChanged();
                return;
            }
            #endregion

            // Printer sizes are divided by 10 to compare with the millimetre page sizes. Without
            // valid info the roll width from the app status is used and the height is 0; that 0 is
            // harmless because the sheet-feeder branch below is reached only with valid info.
            var printerPaperWidth = (printerInfo.IsValid) ? ((decimal)printerInfo.PaperWidth / 10M) : ((decimal)AppStatus.Current.CurrentRollPaperWidth / 10M);
            var printerPaperHeight = (printerInfo.IsValid) ? ((decimal)printerInfo.PaperHeight / 10M) : 0M;
            // Min and max let the auto-rotation checks compare short side with short side and long
            // side with long side.
            var printerMinValue = Math.Min(printerPaperWidth, printerPaperHeight);
            var printerMaxValue = Math.Max(printerPaperWidth, printerPaperHeight);

            decimal pageWidth = 0.0M, pageHeight = 0.0M;
            decimal pageMinValue = 0.0M, pageMaxValue = 0.0M;

            var isNeedRotationSizeLandscape = false; // (縦,横)=(420,297),(594,420),(728,594),(841,594) 逆になる必要あり

            // A source page wider than tall, other than B1 landscape, has its standard media width
            // and height swapped below, so standard-size dimensions follow the page's own
            // orientation.
            if (pageItem.Type.Value == FileType.Pdf)
            {
                isNeedRotationSizeLandscape = (pageItem.MediaSizeMM.Value.Width > pageItem.MediaSizeMM.Value.Height) && (pageItem.MediaId.Value != MediaId.B1_Landscape);
            }
            else if (pageItem.Type.Value == FileType.Jpeg || pageItem.Type.Value == FileType.Tiff)
            {
                var size = pageItem.ImageInfo.OrgSize;
                isNeedRotationSizeLandscape = (size.Width > size.Height) && (pageItem.MediaId.Value != MediaId.B1_Landscape);
            }

            #region 印刷カウントに設定されているLayoutのサイズを取得する
            // Works out the printed page size in millimetres from the layout; a layout not handled
            // here, or a DefinedSize with no matching entry, leaves both values at 0.
            if (preset.Layout == PicSetting.LayoutEnum.OriginalSize)
            {
                // A recognised media id gives the standard size; otherwise the PDF's own page size
                // or the image size converted from inches is used, without any swap.
                if (pageItem.MediaId.Value != MediaId.Unknown)
                {
                    var size = pageItem.MediaId.Value.GetMediaSize();
                    pageWidth = (!isNeedRotationSizeLandscape) ? (decimal)size.Width : (decimal)size.Height;
                    pageHeight = (!isNeedRotationSizeLandscape) ? (decimal)size.Height : (decimal)size.Width;
                }
                else
                {
                    if (pageItem.Type.Value == FileType.Pdf)
                    {
                        pageWidth = (decimal)pageItem.MediaSizeMM.Value.Width;
                        pageHeight = (decimal)pageItem.MediaSizeMM.Value.Height;
                    }
                    else if (pageItem.Type.Value == FileType.Jpeg || pageItem.Type.Value == FileType.Tiff)
                    {
                        var size = pageItem.ImageInfo.ImageSize;
                        pageWidth = LengthConvertUtil.GetMillimeterValueFromInch((decimal)size.Width);
                        pageHeight = LengthConvertUtil.GetMillimeterValueFromInch((decimal)size.Height);
                    }
                }
            }
            else if (preset.Layout == PicSetting.LayoutEnum.DefinedSize)
            {
                // The chosen output size is looked up by value in the page size list; its width
                // and height are divided by 10 like the printer sizes.
                var outputPageSize = instPicSetting.PageSizeList.FirstOrDefault(x => x.Value == preset.LayoutOutputSize);
                if (outputPageSize != null)
                {
                    pageWidth = (!isNeedRotationSizeLandscape) ? ((decimal)outputPageSize.Width / 10M) : ((decimal)outputPageSize.Height / 10M);
                    pageHeight = (!isNeedRotationSizeLandscape) ? ((decimal)outputPageSize.Height / 10M) : ((decimal)outputPageSize.Width / 10M);
                }
            }
            else if (preset.Layout == PicSetting.LayoutEnum.UserWidth)
            {
                // Width is fixed by the preset and height follows the source aspect ratio, rounded
                // to 0.1 mm away from zero. Example: width 420 with a 210 × 297 source gives 420 ×
                // 297 / 210 = 594.0.
                pageWidth = preset.LayoutWidth;
                if (pageItem.Type.Value == FileType.Pdf)
                {
                    var pdfWidth = (pageItem.MediaId.Value != MediaId.Unknown)
                        ? (!isNeedRotationSizeLandscape) ? (decimal)pageItem.MediaId.Value.GetMediaSize().Width : (decimal)pageItem.MediaId.Value.GetMediaSize().Height
                        : (decimal)pageItem.MediaSizeMM.Value.Width;
                    var pdfHeight = (pageItem.MediaId.Value != MediaId.Unknown)
                        ? (!isNeedRotationSizeLandscape) ? (decimal)pageItem.MediaId.Value.GetMediaSize().Height : (decimal)pageItem.MediaId.Value.GetMediaSize().Width
                        : (decimal)pageItem.MediaSizeMM.Value.Height;
                    pageHeight = Math.Round(preset.LayoutWidth * (pdfHeight / pdfWidth), 1, MidpointRounding.AwayFromZero);
                }
                else if (pageItem.Type.Value == FileType.Jpeg || pageItem.Type.Value == FileType.Tiff)
                {
                    var size = pageItem.ImageInfo.ImageSize;
                    var imageWidth = (pageItem.MediaId.Value != MediaId.Unknown)
                        ? (!isNeedRotationSizeLandscape) ? (decimal)pageItem.MediaId.Value.GetMediaSize().Width : (decimal)pageItem.MediaId.Value.GetMediaSize().Height
                        : LengthConvertUtil.GetMillimeterValueFromInch((decimal)size.Width);
                    var imageHeight = (pageItem.MediaId.Value != MediaId.Unknown)
                        ? (!isNeedRotationSizeLandscape) ? (decimal)pageItem.MediaId.Value.GetMediaSize().Height : (decimal)pageItem.MediaId.Value.GetMediaSize().Width
                        : LengthConvertUtil.GetMillimeterValueFromInch((decimal)size.Height);
                    pageHeight = Math.Round(preset.LayoutWidth * (imageHeight / imageWidth), 1, MidpointRounding.AwayFromZero);
                }
            }
            else if (preset.Layout == PicSetting.LayoutEnum.UserHeight)
            {
                // Height is fixed by the preset and width follows the source aspect ratio.
                // Example: length 594 with a 210 × 297 source gives 594 × 210 / 297 = 420.0.
                pageHeight = preset.LayoutLength;
                if (pageItem.Type.Value == FileType.Pdf)
                {
                    var pdfWidth = (pageItem.MediaId.Value != MediaId.Unknown)
                        ? (!isNeedRotationSizeLandscape) ? (decimal)pageItem.MediaId.Value.GetMediaSize().Width : (decimal)pageItem.MediaId.Value.GetMediaSize().Height
                        : (decimal)pageItem.MediaSizeMM.Value.Width;
                    var pdfHeight = (pageItem.MediaId.Value != MediaId.Unknown)
                        ? (!isNeedRotationSizeLandscape) ? (decimal)pageItem.MediaId.Value.GetMediaSize().Height : (decimal)pageItem.MediaId.Value.GetMediaSize().Width
                        : (decimal)pageItem.MediaSizeMM.Value.Height;
                    pageWidth = Math.Round(preset.LayoutLength * (pdfWidth / pdfHeight), 1, MidpointRounding.AwayFromZero);
                }
                else if (pageItem.Type.Value == FileType.Jpeg || pageItem.Type.Value == FileType.Tiff)
                {
                    var size = pageItem.ImageInfo.ImageSize;
                    var imageWidth = (pageItem.MediaId.Value != MediaId.Unknown)
                        ? (!isNeedRotationSizeLandscape) ? (decimal)pageItem.MediaId.Value.GetMediaSize().Width : (decimal)pageItem.MediaId.Value.GetMediaSize().Height
                        : LengthConvertUtil.GetMillimeterValueFromInch((decimal)size.Width);
                    var imageHeight = (pageItem.MediaId.Value != MediaId.Unknown)
                        ? (!isNeedRotationSizeLandscape) ? (decimal)pageItem.MediaId.Value.GetMediaSize().Height : (decimal)pageItem.MediaId.Value.GetMediaSize().Width
                        : LengthConvertUtil.GetMillimeterValueFromInch((decimal)size.Height);
                    pageWidth = Math.Round(preset.LayoutLength * (imageWidth / imageHeight), 1, MidpointRounding.AwayFromZero);
                }
            }
            #endregion
            // Sorted sides used by the auto-rotation comparisons below.
            pageMinValue = Math.Min(pageWidth, pageHeight);
            pageMaxValue = Math.Max(pageWidth, pageHeight);

            Log.Current.Debug($"Printer Info IsValid = {printerInfo.IsValid}");
            Log.Current.Debug($"Printer Paper Width = {printerPaperWidth}");
            Log.Current.Debug($"Printer Paper Height = {printerPaperHeight}");
            Log.Current.Debug($"Page Width = {pageWidth}");
            Log.Current.Debug($"Page Height = {pageHeight}");

            #region 印刷待機中判定
            // SizeOver pends only pages larger than the paper; SizeMismatch pends any page whose
            // size differs. Any other condition, or valid printer info with a source that is
            // neither roll nor sheet feeder, skips both and the page is accepted.
            if (preset.PrintMismatch == PicSetting.PrintPendingConditionEnum.SizeOver)
            {
                // ロールで、printerInfoを取得できない or printerInfoを取得できて、用紙ソースが内部ロール紙
                if (!instPicSetting.PrinterInfo.IsValid || instPicSetting.PrinterInfo.SourceKind == PrinterInfo.SourceKindEnum.RollPaper)
                {
                    #region ロール
                    // Roll paper, or paper whose info could not be read: only the width across the
                    // roll is compared, never the length. With auto-rotation the page's shorter
                    // side is used, since the page can be turned to fit.
                    if (preset.IsAutoRotation)
                    {
                        if (IsRollOver(pageMinValue, printerPaperWidth))
                        {
                            pageItem.CurrentPrintStatus.Value = PrintStatus.Pending; // 印刷待機状態にする
                            pageItem.MismatchState.Value = MismatchPendingStatus.W02_PageSizeOutOfBounds;
                            Log.Current.Debug($"Mismatch Check Result : W02 Page Size Out Of Bounds");
                            pageItem.NotifyMismatchStateChanged();
                            return;
                        }
                    }
                    else
                    {
                        // Without auto-rotation the page width must fit as it stands.
                        if (IsRollOver(pageWidth, printerPaperWidth))
                        {
                            pageItem.CurrentPrintStatus.Value = PrintStatus.Pending; // 印刷待機状態にする
                            pageItem.MismatchState.Value = MismatchPendingStatus.W02_PageSizeOutOfBounds;
                            Log.Current.Debug($"Mismatch Check Result : W02 Page Size Out Of Bounds");
                            pageItem.NotifyMismatchStateChanged();
                            return;
                        }
                    }
                    #endregion
                }

                // 取得に成功したのかつ用紙ソースがASF
                else if (instPicSetting.PrinterInfo.SourceKind == PrinterInfo.SourceKindEnum.ASF)
                {
                    #region 枚葉
                    // Sheet feeder with auto-rotation: long side against long side and short
                    // against short. Example: a 297 × 420 page on 420 × 297 paper gives 420 vs 420
                    // and 297 vs 297, so it fits.
                    if (preset.IsAutoRotation && ((printerMaxValue < pageMaxValue) || (printerMinValue < pageMinValue)))
                    {
                        pageItem.CurrentPrintStatus.Value = PrintStatus.Pending; // 印刷待機状態にする
                        pageItem.MismatchState.Value = MismatchPendingStatus.W02_PageSizeOutOfBounds;
                        Log.Current.Debug($"Mismatch Check Result : W02 Page Size Out Of Bounds");
                        pageItem.NotifyMismatchStateChanged();
                        return;
                    }
                    // Without auto-rotation, sides are compared as they stand, so the same 297 ×
                    // 420 page pends on 420 × 297 paper because 420 > 297.
                    if (!preset.IsAutoRotation && ((printerPaperWidth < pageWidth) || (printerPaperHeight < pageHeight)))
                    {
                        pageItem.CurrentPrintStatus.Value = PrintStatus.Pending; // 印刷待機状態にする
                        pageItem.MismatchState.Value = MismatchPendingStatus.W02_PageSizeOutOfBounds;
                        Log.Current.Debug($"Mismatch Check Result : W02 Page Size Out Of Bounds");
                        pageItem.NotifyMismatchStateChanged();
                        return;
                    }
                    #endregion
                }
            }
            else if (preset.PrintMismatch == PicSetting.PrintPendingConditionEnum.SizeMismatch)
            {
                // ロールで、printerInfoを取得できない or printerInfoを取得できて、用紙ソースが内部ロール紙
                if (!instPicSetting.PrinterInfo.IsValid || instPicSetting.PrinterInfo.SourceKind == PrinterInfo.SourceKindEnum.RollPaper)
                {
                    #region ロール
                    if (preset.IsAutoRotation)
                    {
                        // With auto-rotation the page pends only if neither its width nor its
                        // height matches the roll width.
                        if (IsRollMismatched(pageWidth, printerPaperWidth) && IsRollMismatched(pageHeight, printerPaperWidth))
                        {
                            pageItem.CurrentPrintStatus.Value = PrintStatus.Pending; // 印刷待機状態にする
                            pageItem.MismatchState.Value = MismatchPendingStatus.W03_PageSizeMismatch;
                            Log.Current.Debug($"Mismatch Check Result : W03 Page Size Mismatch");
                            pageItem.NotifyMismatchStateChanged();
                            return;
                        }
                    }
                    else
                    {
                        // Without auto-rotation the page width alone must match the roll.
                        if (IsRollMismatched(pageWidth, printerPaperWidth))
                        {
                            pageItem.CurrentPrintStatus.Value = PrintStatus.Pending; // 印刷待機状態にする
                            pageItem.MismatchState.Value = MismatchPendingStatus.W03_PageSizeMismatch;
                            Log.Current.Debug($"Mismatch Check Result : W03 Page Size Mismatch");
                            pageItem.NotifyMismatchStateChanged();
                            return;
                        }
                    }
                    #endregion
                }

                // 取得に成功したのかつ用紙ソースがASF
                else if (instPicSetting.PrinterInfo.SourceKind == PrinterInfo.SourceKindEnum.ASF)
                {
                    #region 枚葉
                    // Sheet sizes must match exactly as decimals, with no tolerance, after sorting
                    // each pair into short and long side.
                    if (preset.IsAutoRotation && ((printerMaxValue != pageMaxValue) || (printerMinValue != pageMinValue)))
                    {
                        pageItem.CurrentPrintStatus.Value = PrintStatus.Pending; // 印刷待機状態にする
                        pageItem.MismatchState.Value = MismatchPendingStatus.W03_PageSizeMismatch;
                        Log.Current.Debug($"Mismatch Check Result : W03 Page Size Mismatch");
                        pageItem.NotifyMismatchStateChanged();
                        return;
                    }
                    // Without auto-rotation width must equal width and height must equal height.
                    if (!preset.IsAutoRotation && ((printerPaperWidth != pageWidth) || (printerPaperHeight != pageHeight)))
                    {
                        pageItem.CurrentPrintStatus.Value = PrintStatus.Pending; // 印刷待機状態にする
                        pageItem.MismatchState.Value = MismatchPendingStatus.W03_PageSizeMismatch;
                        Log.Current.Debug($"Mismatch Check Result : W03 Page Size Mismatch");
                        pageItem.NotifyMismatchStateChanged();
                        return;
                    }
                    #endregion
                }
            }
            #endregion

            // Reached when no check pended the page: it is marked ready and any earlier mismatch
            // state is cleared.
            pageItem.CurrentPrintStatus.Value = PrintStatus.SelectCount; // 枚数指定済みを印刷待機として使用

            pageItem.MismatchState.Value = MismatchPendingStatus.NoMismatch;
            pageItem.NotifyMismatchStateChanged();
            Log.Current.Debug($"Mismatch Check Result : No Mismatch");
        }

        /// <summary>
        /// 対象ページの用紙サイズが、ロールの範囲(最大値)よりも、大きいかを判定する
        /// true : ミスマッチ
        /// false : ミスマッチ以外
        /// </summary>
        /// <param name="pageWidth"></param>
        /// <param name="rollWidth"></param>
        /// <returns></returns>
        private bool IsRollOver(decimal pageWidth, decimal rollWidth)
        {
            var matchedWidth = 0;

            #region ミリ指定のロール紙
            // The roll width is rounded to a whole millimetre and looked up in the millimetre roll
            // list; FirstOrDefault yields 0 when nothing matches, and the list holds no zero.
            matchedWidth = RollPaperMMList.FirstOrDefault(w => w == (int)Math.Round(rollWidth, 0, MidpointRounding.AwayFromZero));
            if (matchedWidth > 0)
            {
                // Example: roll 594.0 matches 594; a 594.5 page is over, a 594 page is not.
                return ((matchedWidth < pageWidth) ? true : false);
            }
            #endregion
            #region 11/12/13/14/16/17/18/22/24/30/34/36/42/44インチ
            // Otherwise the roll is treated as an inch roll; a width found in neither list is
            // never reported as over.
            var rollWidthInch = GetRollPaperInchWidth(rollWidth);
            if (rollWidthInch < 0)
            {
                Log.Current.Debug($"Mismatch Check - IsRollOver() - Roll Width Judge Error!");
                return false;
            }
            // The larger of the exact and rounded millimetre values is the limit. Example: 18 inch
            // gives Max(457.2, 457.0) = 457.2, so a 457.2 page fits and 457.3 is over; 13 inch
            // gives Max(330.2, 329.0) = 330.2.
            var minMM = RollPaperInchWidthToMMList[rollWidthInch];
            var maxMM = RollPaperInchWidthToRoundedMMList[rollWidthInch];
            decimal width = Math.Max(minMM, maxMM);

            return (width < pageWidth) ? true : false;
            #endregion
        }
        /// <summary>
        /// 対象ページの用紙サイズが、ロールの範囲内(最大値)にあるかを判定する
        /// true : ミスマッチ
        /// false : ミスマッチ以外
        /// </summary>
        /// <param name="pageWidth"></param>
        /// <param name="rollWidth"></param>
        /// <returns></returns>
        private bool IsRollMismatched(decimal pageWidth, decimal rollWidth)
        {
            var matchedWidth = 0;

            #region ミリ指定のロール紙
            // Same lookup as in IsRollOver, but a millimetre roll needs an exact match: roll 841
            // accepts a page of exactly 841, while 840.9 is a mismatch.
            matchedWidth = RollPaperMMList.FirstOrDefault(w => w == (int)Math.Round(rollWidth, 0, MidpointRounding.AwayFromZero));
            if (matchedWidth > 0)
            {
                return ((matchedWidth != pageWidth) ? true : false);
            }
            #endregion
            #region 11/12/13/14/16/17/18/22/24/30/34/36/42/44インチ
            // An unrecognised roll width is never reported as a mismatch.
            var rollWidthInch = GetRollPaperInchWidth(rollWidth);
            if (rollWidthInch < 0)
            {
                Log.Current.Debug($"Mismatch Check - IsRollMismatched() - Roll Width Judge Error!");
                return false;
            }
            var minMM = RollPaperInchWidthToMMList[rollWidthInch];
            var maxMM = RollPaperInchWidthToRoundedMMList[rollWidthInch];

            // Inch rolls accept any page width between the exact and rounded millimetre values,
            // inclusive. Example: 24 inch accepts 609.6 to 610; 42 inch accepts 1066.9 to 1067.0;
            // 10 inch accepts only 254.0.
            return ((Math.Min(minMM, maxMM) <= pageWidth) && (pageWidth <= Math.Max(minMM, maxMM))) ? false : true;
            #endregion
        }
        /// <summary>
        /// ロール紙の四捨五入したインチ数を取得する
        /// 10inch : 254.0mm
        /// 11inch : 279.4mm -(round)-> 279mm
        /// 12inch : 304.8mm -(round)-> 305mm
        /// 13inch : 330.2mm -(round)-> 329mm
        /// 14inch : 355.6mm -(round)-> 356mm
        /// 16inch : 406.4mm -(round)-> 406mm
        /// 17inch : 431.8mm -(round)-> 432mm
        /// 18inch : 457.2mm -(round)-> 457mm
        /// 22inch : 558.8mm -(round)-> 559mm
        /// 24inch : 609.6mm -(round)-> 610mm
        /// 30inch : 762.0mm
        /// 34inch : 863.6mm -(round)-> 864mm
        /// 36inch : 914.4mm -(round)-> 914mm
        /// 39inch : 990.6mm -(round)-> 991mm
        /// 42inch : 1066.8mm -(round)-> 1067mm
        /// 44inch : 1117.6mm -(round)-> 1118mm
        /// </summary>
        /// <param name="rollWidth"></param>
        /// <returns></returns>
        public static decimal GetRoundedRollWidthValue(decimal rollWidth)
        {
            var matchedWidth = 0;

            #region ミリ指定のロール紙
            // Returns the matching millimetre roll width, else the larger of an inch roll's exact
            // and rounded values (the same limit IsRollOver uses), else -1. Example: 610.0 rounds
            // to 610, which is not in the millimetre list, is found as 24 inch and returns
            // Max(609.6, 610.0) = 610.0.
            matchedWidth = RollPaperMMList.FirstOrDefault(w => w == (int)Math.Round(rollWidth, 0, MidpointRounding.AwayFromZero));
            if (matchedWidth > 0)
            {
                return matchedWidth;
            }
            #endregion
            #region 11/12/13/14/16/17/18/22/24/30/34/36/42/44インチ
            var rollWidthInch = GetRollPaperInchWidth(rollWidth);
            if (rollWidthInch < 0)
            {
                Log.Current.Debug($"Mismatch Check - IsRollMismatched() - Roll Width Judge Error!");
                return -1;
            }
            var minMM = RollPaperInchWidthToMMList[rollWidthInch];
            var maxMM = RollPaperInchWidthToRoundedMMList[rollWidthInch];
            return Math.Max(minMM, maxMM);
            #endregion
        }
        /// <summary>
        /// ロール紙のインチ数を取得する
        /// </summary>
        /// <param name="rollWidth"></param>
        /// <returns></returns>
        public static int GetRollPaperInchWidth(decimal rollWidth)
        {
            var rollWidthInch = -1;

            // Zero or negative widths return -1 before any conversion.
            if (rollWidth <= 0.0M)
                return -1;

            var inch = LengthConvertUtil.GetInchValueFromMillimeter(rollWidth, false);

            // The inch value is rounded to the nearest inch, so a width the printer reports rounded
            // down to the millimetre (457 mm for 18 inch) still finds its inch. Only widths found in
            // the inch list are returned. Everything else returns -1.
            var target = (int)Math.Round(inch, 0, MidpointRounding.AwayFromZero);
            // 20 inch (508 mm) is not in the inch list, so this returns -1 for it; the roll
            // helpers above find 508 in the millimetre list before calling here.
            if (RollPaperInchWidthList.Contains(target))
                rollWidthInch = RollPaperInchWidthList.FirstOrDefault(i => i == target);

            return (rollWidthInch);
        }
        #endregion
    }
}
