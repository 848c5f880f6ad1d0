/*
 * Holds the print settings for one supported large-format printer and pushes each change into the
 * CPICLib driver library through its DrvSpecIF, DrvSettingIF and PrnStatusIF interfaces, while
 * exposing observable lists and properties for data binding. Construction enumerates installed
 * printers and keeps those whose device ID is in a fixed list. Setting ActivePrinter initializes
 * the library for that printer and then rebuilds sources, page sizes, roll sizes, layouts, media
 * and auto-cut choices in a fixed order. Most setters write their value to _drvSetting, recompute
 * dependent enabled flags and raise PropertyChanged, so one change can cascade through several
 * others. SetInputSizeToPIC turns the active layout and a document's size into a driver page size,
 * orientation and scale, and UpdatePrinterInfoAsync reads printer status into PrinterInfo and the
 * shared AppStatus.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Printing;
using System.Threading.Tasks;
using System.Windows;
using CalroVik.Commons;
using CalroVik.Properties;
using CalroVik.Utils;
using PICLibV40;
using Prism.Mvvm;

namespace CalroVik.Models
{
    /// <summary>
    /// Settings live in two places: the private fields below, which bindings read, and _drvSetting,
    /// which GetDevMode and printing read later. The setters keep the two in step, so code that
    /// assigns a field directly must also push the value to the driver. BindableBase supplies
    /// SetProperty and OnPropertyChanged, and Dispose releases the library handle.
    /// </summary>
    internal class PicSetting : BindableBase, IDisposable
    {
        #region メンバ変数

        /// <summary>
        /// Backing field for Current. It stays null until Current is read for the first time.
        /// </summary>
        private static PicSetting current;
        /// <summary>
        /// Every library call below returns an int error code. Zero means success, and each check
        /// compares against this value.
        /// </summary>
        private const int PICERROR_NOERROR = 0;
        /// <summary>
        /// UpdateSourceList shows only sources whose id is in this array. ConvertSourceKind maps
        /// the same four ids to kinds: 530 and 532 become RollPaper, 7 becomes ASF and 4 becomes
        /// Manual. The array can list the constants declared after it because they are compile-time
        /// constants.
        /// </summary>
        private readonly int[] _displayableSourceIds = { DISPLAYABLE_SOURCE_IDS_ROLL_PAPER, DISPLAYABLE_SOURCE_IDS_ROLL_PAPER_SECOND, DISPLAYABLE_SOURCE_IDS_AUTO_SHEET_FEEDER, DISPLAYABLE_SOURCE_IDS_AUTO_SHEET };
        public const int DISPLAYABLE_SOURCE_IDS_ROLL_PAPER = 530;
        public const int DISPLAYABLE_SOURCE_IDS_ROLL_PAPER_SECOND = 532;
        public const int DISPLAYABLE_SOURCE_IDS_AUTO_SHEET_FEEDER = 7;
        public const int DISPLAYABLE_SOURCE_IDS_AUTO_SHEET = 4;
        /// <summary>
        /// Bit flags tested against Source.Attr, which comes from ToSourceID. SetActiveLayout uses
        /// (Attr &amp; PICEX_BPROP_LONGPAPER) to find a long-paper source when a roll layout is
        /// chosen.
        /// </summary>
        private const int PICEX_BPROP_ASF = 0x00000001;
        private const int PICEX_BPROP_MANUAL = 0x00000002;
        private const int PICEX_BPROP_LONGPAPER = 0x00000004;
        private const int PICEX_BPROP_ROLLPAPER = 0x00000008;
        private const int PICEX_BPROP_BANNERMODE = 0x00000010;
        private const int PICEX_BPROP_SHEETINROLL = 0x00000020;
        private const int PICEX_BPROP_TRIM4SIDE = 0x00000040;
        private const int PICEX_BPROP_TRIMBANNER = 0x00000080;
        private const int PICEX_BPROP_CDDVD = 0x00000100;
        private const int PICEX_BPROP_MANUAL2 = 0x00000200;
        /// <summary>
        /// Modes passed as the first argument of SetReduceEnlarge. DISABLE is paired with id 0.
        /// FITTOPAGE is paired with a page size id. FITTOROLLS and FITTOROLLL are paired with a
        /// roll width id and are picked for RollPaperShort and RollPaperLong respectively.
        /// </summary>
        private const int PICEX_REDUCE_ENLARGE_DISABLE = 0;
        private const int PICEX_REDUCE_ENLARGE_FITTOPAGE = 1;
        private const int PICEX_REDUCE_ENLARGE_FITTOROLLS = 3;
        private const int PICEX_REDUCE_ENLARGE_FITTOROLLL = 4;
        /// <summary>
        /// Page size id of a user-defined size. GetPageSizeLists leaves it out of every listed size
        /// set. SetInputSizeToPIC uses it as the fit target whenever it sets an explicit width and
        /// height. UpdatePrinterInfo treats an ASF size with this id as custom and reads its
        /// dimensions from printer status.
        /// </summary>
        private const int PIC_PAGE_USERDEFINED_TEMP = 256;
        /// <summary>
        /// Auto-cut ids. ONE and TWO are offered only while borderless is on (see
        /// _onlyBorderlessAutoCutIds). UpdateAutoCutList switches between TWO and NORMAL when
        /// borderless is toggled.
        /// </summary>
        public const int PIC_ROLLAUTOCUT_OFF = 1;
        public const int PIC_ROLLAUTOCUT_ONE = 2;
        public const int PIC_ROLLAUTOCUT_TWO = 3;
        public const int PIC_ROLLAUTOCUT_NORMAL = 6;
        /// <summary>
        /// Ink settings written to _drvSetting.Color by SetActivePrintTarget.
        /// </summary>
        private const int PIC_INK_COLOR = 1;
        private const int PIC_INK_BLACK = 2;
        private const int PIC_INK_BLACK_BI = 5;
        /// <summary>
        /// Values written to _drvSetting.ColorManagementEx. SetActivePrintTarget checks each
        /// candidate against _drvSpec.ColorManagementExList and falls back to DCM_DEFAULT or
        /// DCM_AUTO when the driver does not list it.
        /// </summary>
        private const int PIC_COLORMANAGEMENTEX_DCM_DEFAULT = 1;
        private const int PIC_COLORMANAGEMENTEX_DCM_AUTO = 5;
        private const int PIC_COLORMANAGEMENTEX_EPSTD_LUT = 11;
        private const int PIC_COLORMANAGEMENTEX_GRPH_LUT = 12;
        private const int PIC_COLORMANAGEMENTEX_GIS = 13;
        private const int PIC_COLORMANAGEMENTEX_CAD = 14;
        /// <summary>
        /// Orientation values written to _drvSetting.Orientation. In roll layouts, LANDSCAPE is
        /// also used to turn the page by 90 degrees.
        /// </summary>
        private const int PIC_ORIENTATION_PORTRAIT = 1;
        private const int PIC_ORIENTATION_LANDSCAPE = 2;
        private const int PIC_TRIMMODE_AUTOEXPAND = 1;
        /// <summary>
        /// UpdateMediaList leaves these media ids out, so they never appear in MediaList. They are
        /// the same five ids as the values of lineDrawType in SetActivePrintTarget, which can still
        /// write them to _drvSetting.MediaID directly.
        /// </summary>
        private readonly int[] _exclusionMediaIds = { 332, 392, 424, 334, 423 };
        /// <summary>
        /// Library handle and its three interfaces. All four are set in the constructors and
        /// fetched once. Dispose releases only _picLib and sets it to null.
        /// </summary>
        private CPICLib _picLib;
        private CDrvSpecIF _drvSpec;
        private CDrvSettingIF _drvSetting;
        private CPrnStatusIF _prnStatus;

        /// <summary>
        /// Lists bound by the UI. The Update methods clear and refill them in place so bindings
        /// keep the same instance. CopyTo is the one place that replaces them with new collections.
        /// </summary>
        private ObservableCollection<PrinterType> _printerList = new ObservableCollection<PrinterType>();
        private ObservableCollection<RollSizeType> _rollSizeList = new ObservableCollection<RollSizeType>();
        private ObservableCollection<LayoutType> _layoutList = new ObservableCollection<LayoutType>();
        private ObservableCollection<PageSizeType> _pageSizeList = new ObservableCollection<PageSizeType>();
        /// <summary>
        /// Cache of page sizes keyed by source id, built by GetPageSizeLists. SetActivePrinter
        /// resets it to null so sizes from the previous printer are dropped. SetActiveDefinedSize
        /// enumerates it, so it must be filled before that method runs.
        /// </summary>
        private Dictionary<int, List<PageSizeType>> _pageSizeListAll = null;
        private ObservableCollection<PrintPendingConditionType> _printPendingConditionList = new ObservableCollection<PrintPendingConditionType>();
        private ObservableCollection<Source> _sourceList = new ObservableCollection<Source>();
        private ObservableCollection<MediaType> _mediaList = new ObservableCollection<MediaType>();
        private ObservableCollection<QualityType> _qualityList = new ObservableCollection<QualityType>();
        private ObservableCollection<PrintTargetType> _printTargetList = new ObservableCollection<PrintTargetType>();
        private ObservableCollection<AutoCutType> _autoCutList = new ObservableCollection<AutoCutType>();

        /// <summary>
        /// Name of the chosen printer, or null until ActivePrinter is set. SetActivePrinter
        /// compares against this value to decide whether to reinitialize.
        /// </summary>
        private string _activePrinter = null;
        private LayoutEnum _activeLayout = LayoutEnum.Unknown;
        /// <summary>
        /// Page size id used by the DefinedSize layout. 0 means none, as set by
        /// ClearActiveDefinedSize.
        /// </summary>
        private int _activeDefinedSize = 0;

        /// <summary>
        /// User sizes and their limits are decimal millimetre-style values. Driver sizes are
        /// integers ten times larger: SetInputSizeToPIC multiplies UserWidth by 10, and
        /// UpdateUserDefinedPaperSizeRange divides the driver range by 10.
        /// </summary>
        private decimal _userWidth = 0;
        private decimal _userHeight = 0;
        private decimal _minUserWidth = 0;
        private decimal _minUserHeight = 0;
        private decimal _maxUserWidth = 0;
        private decimal _maxUserHeight = 0;

        /// <summary>
        /// _isBorderless is the user's choice. _isBorderlessEnabled depends on printer support and
        /// layout (UpdateBorderlessEnabled). _isSupportBorderlessPrinter depends on the device id.
        /// Turning either of the last two off forces the first off.
        /// </summary>
        private bool _isBorderless = false;
        private bool _isBorderlessEnabled = false;
        private bool _isSupportBorderlessPrinter = false;

        private bool _isAutoRotate = false;
        private bool _isAutoRotateEnabled = false;

        private PrintPendingConditionEnum _activePrintPendingCondition = PrintPendingConditionEnum.Off;

        private bool _isPrintPreview = false;
        private bool _isPrintPreviewEnabled = false;

        /// <summary>
        /// _isPSUnit is the user's choice and is forced false unless _isSupportPSUnit is true.
        /// _isDefaultSupportPSUnit is only reported; nothing here reads it.
        /// </summary>
        private bool _isPSUnit = false;
        private bool _isSupportPSUnit = false;
        private bool _isDefaultSupportPSUnit = false;

        /// <summary>
        /// Driver source id. 0 means no source, and UpdatePageSizeList builds nothing in that case.
        /// _activeSourceKind and _activeSourceName are derived from it in SetActiveSource.
        /// </summary>
        private int _activeSource = 0;
        private PrinterInfo.SourceKindEnum _activeSourceKind = PrinterInfo.SourceKindEnum.Unknown;
        private string _activeSourceName = string.Empty;
        private bool _isSourceEnabled = false;

        private int _activeMediaType = 0;
        private string _activeMediaTypeName = string.Empty;

        private PrintTargetEnum _activePrintTarget = PrintTargetEnum.Standard;

        private bool _isHighQuality = false;
        private bool _isHighQualityEnabled = false;

        /// <summary>
        /// Driver auto-cut id. It is 0 until a list default or the user sets it.
        /// </summary>
        private int _activeAutoCut = 0;
        /// <summary>
        /// Auto-cut ids that UpdateAutoCutList offers only while _isBorderless is true.
        /// </summary>
        private readonly int[] _onlyBorderlessAutoCutIds = { PIC_ROLLAUTOCUT_ONE, PIC_ROLLAUTOCUT_TWO };

        private bool _isPrintPageLine = false;
        /// <summary>
        /// Capability flags that SetActivePrinter derives from the device id. When any of these
        /// four is true, setting the same printer again still reinitializes the library.
        /// </summary>
        private bool _isEpicBorderless = false;
        private bool _isOperaRoll = false;

        /// <summary>
        /// Set in SetActivePrinter. When true, UpdatePrinterRollWidthId clears both roll ids before
        /// matching, so only widths reported by the printer can set them.
        /// </summary>
        private bool _isForcePrinterRollWidth = false;
        private bool _isMultiRoll = false;
        /// <summary>
        /// 0 (unknown), FIRST_ROLL or SECOND_ROLL. It decides which of _rollWidthId1 and
        /// _rollWidthId2 RollWidthId returns, and which media id UpdatePrinterInfo reads.
        /// </summary>
        private int _activeRoll = 0;
        public const int FIRST_ROLL = 1;
        public const int SECOND_ROLL = 2;
        /// <summary>
        /// The enlarge value that ToSourceID returned for the source SetActivePrinter picked. It is
        /// exposed read-only through ReduceEnlargeType.
        /// </summary>
        private int _reduceEnlargeType = 0;

        /// <summary>
        /// Added to a driver roll width wherever it is compared with, or reported as, a printer
        /// paper width. A roll the driver lists as 4000 is compared as 4060.
        /// </summary>
        private const int ROLLWIDTH_MARGIN = 60;
        private int _rollWidthId1 = 0;
        private int _rollWidthId2 = 0;

        /// <summary>
        /// Filled by UpdatePrinterRollWidthId from the driver's name and width for RollWidthId.
        /// </summary>
        private string _rollSizeName = string.Empty;
        private int _rollWidth = 0;

        /// <summary>
        /// Values returned by GetDefaultRollWidthId.
        /// </summary>
        public static readonly int PIC_DEFAULT_ROLL_WIDTH_ID = 1;
        public static readonly int PIC_DEFAULT_ROLL_WIDTH_ID_HIROSHIGE = 5;
        /// <summary>
        /// Set in SetActivePrinter. It makes SetActivePrintTarget's Standard and
        /// PrinterSettings_Color targets move media forward through lineDrawType instead of back.
        /// </summary>
        private bool _isLineDrawDefault = false;
        /// <summary>
        /// Set in SetActivePrinter. It makes IsSupportPaperBorderless return false in roll layouts.
        /// </summary>
        private bool _isForceUserPaperID = false;
        /// <summary>
        /// CreatePrinterList keeps an installed printer only if GetDeviceID returns one of these
        /// strings. StringCollection.Contains is an exact, case-sensitive comparison, unlike the
        /// ignore-case checks in SetActivePrinter.
        /// </summary>
        private static readonly StringCollection _supportedDriverNames = new StringCollection
        {        
            "EPSON SC-T3100 Series",
            "EPSON SC-T5100 Series",
            "EPSON SC-T3400 Series",
            "EPSON SC-T5400 Series",
            "EPSON SC-T5400M Series",
            "EPSON SC-T3405 Series",
            "EPSON SC-T5405 Series",
            "EPSON SC-T3100X Series",
            "EPSON SC-T3100D Series",
            "EPSON SC-T2100 Series",
            "EPSON SC-T5405D Series",
            "EPSON SC-T5405DM Series",
            "EPSON SC-T3200 Series",
            "EPSON SC-T5200 Series",
            "EPSON SC-T7200 Series",
            "EPSON SC-T5200D Series",
            "EPSON SC-T7200D Series",
            "EPSON SC-T3100M Series",
            "EPSON SC-T5100M Series",
            "EPSON SC-T7700D Series",
            "EPSON SC-P8500D Series",
            "EPSON SC-T5700D Series",
            "EPSON SC-T3700D Series",
            "EPSON SC-T3700 Series",
            "EPSON SC-P6500D Series",
            "EPSON SC-P6500 Series",
            "EPSON SC-T7700DL Series",
            "EPSON SC-P8500DL Series",
            "EPSON SC-T5700DM Series",
            "EPSON SC-T7700DM Series",
            "EPSON SC-P8500DM Series"
        };

        #endregion

        #region シングルトンインスタンス

        /// <summary>
        /// Lazily created shared instance. The first read runs the constructor, which initializes
        /// the library and enumerates printers on the calling thread. Later reads return the same
        /// object.
        /// </summary>
        public static PicSetting Current
        {
            get
            {
                PicSetting instance = current ?? new PicSetting();

                current = instance;

                return instance;
            }
        }

        /// <summary>
        /// One PrinterInfo for the object's lifetime. UpdatePrinterInfo clears and refills it, and
        /// SetInputSizeToPIC reads its PaperWidth.
        /// </summary>
        public PrinterInfo PrinterInfo { get; } = new PrinterInfo();
        #endregion




        #region ライフサイクル

        /// <summary>
        /// InitializeLibrary must run before the interface properties are read. No printer is
        /// active after construction, so the driver lists stay unfilled until ActivePrinter is set.
        /// </summary>
        public PicSetting()
        {
            this._picLib = new CPICLib();
            this._picLib.InitializeLibrary();
            this._drvSpec = this._picLib.DrvSpecIF;
            this._drvSetting = this._picLib.DrvSettingIF;
            this._prnStatus = this._picLib.PrnStatusIF;
            this.CreatePrinterList();
        }

        /// <summary>
        /// Builds a second, independent library session and copies settings from src without
        /// enumerating printers. CopyTo replays the values through the setters so this session's
        /// driver state matches src.
        /// </summary>
        public PicSetting(PicSetting src)
        {
            this._picLib = new CPICLib();
            this._picLib.InitializeLibrary();
            this._drvSpec = this._picLib.DrvSpecIF;
            this._drvSetting = this._picLib.DrvSettingIF;
            this._prnStatus = this._picLib.PrnStatusIF;
            src.CopyTo(this);
        }

        /// <summary>
        /// The lists are copied into new collections, but their items are the same objects as in
        /// src, so a change such as Source.IsSelectable is seen by both. SetActivePrinter runs
        /// first and, because dst has no printer yet, clears and rebuilds the lists copied here.
        /// The later setters then apply src's values in order. Defined size and user sizes are
        /// assigned directly, which skips the clamping the setters do.
        /// </summary>
        public void CopyTo(PicSetting dst)
        {
            var src = this;
            dst._printerList = new ObservableCollection<PrinterType>(src._printerList);
            dst._sourceList = new ObservableCollection<Source>(src._sourceList);
            dst._autoCutList = new ObservableCollection<AutoCutType>(src._autoCutList);
            dst._layoutList = new ObservableCollection<LayoutType>(src._layoutList);
            dst._mediaList = new ObservableCollection<MediaType>(src._mediaList);
            dst._pageSizeList = new ObservableCollection<PageSizeType>(src._pageSizeList);
            dst._printPendingConditionList = new ObservableCollection<PrintPendingConditionType>(src._printPendingConditionList);
            dst._rollSizeList = new ObservableCollection<RollSizeType>(src._rollSizeList);
            dst.SetActivePrinter(src._activePrinter);
            dst.SetActiveLayout(src._activeLayout);
            dst._activeDefinedSize = src._activeDefinedSize;
            dst._userWidth = src._userWidth;
            dst._userHeight = src._userHeight;
            dst.SetActiveSource(src._activeSource);
            dst.SetActiveMediaType(src._activeMediaType);
            dst.SetActivePrintTarget(src._activePrintTarget);
            dst.SetAutoRotate(src._isAutoRotate);
            dst.SetBorderless(src._isBorderless);
            dst.SetActiveAutoCut(src._activeAutoCut);
            dst.SetHighQuality(src._isHighQuality);
            dst.SetPrintPageLine(src._isPrintPageLine);
            dst.SetPrintPreview(src._isPrintPreview);
            dst.SetPSUnit(src._isPSUnit);
            dst.SetActivePrintPendingCondition(src._activePrintPendingCondition);
            // The roll fields are copied last, after the setters above have run. Any setter called
            // during the copy sees the zeros SetActivePrinter left in them.
            dst._activeRoll = src._activeRoll;
            dst._rollWidthId1 = src._rollWidthId1;
            dst._rollWidthId2 = src._rollWidthId2;
        }
        #endregion

        #region 公開メソッド

        /// <summary>
        /// A second call does nothing because _picLib is set to null after the first call. The
        /// interface fields keep their references.
        /// </summary>
        public void Dispose()
        {
            if (this._picLib != null)
            {
                this._picLib.Dispose();
                this._picLib = null;
            }
        }

        /// <summary>
        /// Asks the library to apply the user's default DEVMODE and returns the library's result.
        /// </summary>
        public bool ApplyUserDefault()
        {
            return this._picLib.ApplyUserDefaultDevMode();
        }

        /// <summary>
        /// Requires both the printer name and the driver name to match exactly, using
        /// case-sensitive Equals. Returns null when nothing matches.
        /// </summary>
        public PrinterType GetPrinterType(string printerName, string driverName)
        {
            if (this.PrinterList == null)
            {
                return null;
            }

            return this.PrinterList.FirstOrDefault(x => x.Name.Equals(printerName) && x.DriverName.Equals(driverName));
        }

        public bool IsPrinterExists(string printerName, string driverName)
        {
            return this.GetPrinterType(printerName, driverName) != null;
        }

        /// <summary>
        /// Prefers the first printer whose driver equals driverName and falls back to the first
        /// listed printer. For example, with [A/T3100, B/T5100] and driverName "T5100", it returns
        /// B; with an unknown driver it returns A. It returns null for an empty list.
        /// </summary>
        public PrinterType GetDefaultPrinter(string driverName = null)
        {
            if (this.PrinterList == null)
            {
                return null;
            }

            PrinterType printerType = null;

            if (!string.IsNullOrEmpty(driverName))
            {
                printerType = this.PrinterList.FirstOrDefault(x => x.DriverName.Equals(driverName));
            }

            if (printerType == null)
            {
                printerType = this.PrinterList.ElementAtOrDefault(0);
            }

            return printerType;
        }

        /// <summary>
        /// インストール済プリンタ一覧からサポートしている機種のみ列挙
        /// </summary>
        private void CreatePrinterList()
        {
            // The catch is outside the loop, so an exception from GetDeviceID stops the scan and
            // keeps only the printers added before it.
            try
            {
                Log.Current.Info("Target Printers:");

                foreach (string printerName in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
                {
                    // The library's device id, not the Windows driver name, is what gets matched
                    // and stored as DriverName.
                    var deviceId = this._picLib.GetDeviceID(printerName);
                    if (_supportedDriverNames.Contains(deviceId))
                    {
                        this._printerList.Add(new PrinterType()
                        {
                            Name = printerName,
                            DriverName = deviceId,
                        });
                        Log.Current.Info($" Name[{printerName}], Driver[{deviceId}]");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Current.Error(ex);
            }
        }

        /// <summary>
        /// The returned bytes reflect whatever was last written to _drvSetting. Settings must be
        /// pushed (SetToPIC, SetInputSizeToPIC) before this is read for printing.
        /// </summary>
        public byte[] GetDevMode()
        {
            return this._picLib.GetDevMode();
        }

        /// <summary>
        /// The active printer's queue, with a job ticket made from the driver's current DEVMODE,
        /// so that a document written to it prints with the settings the driver holds.
        /// </summary>
        public PrintQueue GetPrintQueue()
        {
            // Opens the queue on the local print server by the active printer's name, so
            // ActivePrinter must be set.
            var queue = new LocalPrintServer().GetPrintQueue(this.ActivePrinter);
            using (var converter = new System.Printing.Interop.PrintTicketConverter(queue.FullName, queue.ClientPrintSchemaVersion))
            {
                queue.CurrentJobSettings.CurrentPrintTicket = converter.ConvertDevModeToPrintTicket(this.GetDevMode());
            }

            return queue;
        }

        /// <summary>
        /// Replays the stored values into the driver, layout first because SetActiveLayout can
        /// change the active source. Printer, PS unit and print-pending condition are not replayed.
        /// The method always returns true.
        /// </summary>
        public bool SetToPIC()
        {
            this.SetActiveLayout(this._activeLayout);
            this.SetActiveSource(this._activeSource);
            this.SetActiveMediaType(this._activeMediaType);
            this.SetActivePrintTarget(this._activePrintTarget);
            this.SetAutoRotate(this._isAutoRotate);
            this.SetBorderless(this._isBorderless);
            this.SetActiveAutoCut(this._activeAutoCut);
            this.SetHighQuality(this._isHighQuality);
            this.SetPrintPageLine(this._isPrintPageLine);
            this.SetPrintPreview(this._isPrintPreview);
            return true;
        }

        /// <summary>
        /// Chooses a driver page size, fit mode and orientation from the active layout and source
        /// kind, and writes the resulting Width, Height and Scale (and, when clamped, BoundsWidth,
        /// BoundsHeight and ToCenter) onto sizeInfo. It returns false at the first driver error,
        /// leaving any driver settings made before that point in place. Sizes are in the driver's
        /// integer units, and SetPageSize takes height before width.
        /// </summary>
        public bool SetInputSizeToPIC(ref PrintingPageSize printingPageSize)
        {
            int err = PICERROR_NOERROR;
            // Fit target for every branch that sets an explicit width and height instead of a
            // catalogue size id.
            int DefaultOutputID = PIC_PAGE_USERDEFINED_TEMP; // 0x00000100

            PrintingPageSize sizeInfo = printingPageSize;
            int inputPageSizeId = sizeInfo.PageSizeId;

            Log.Current.Debug($"SetInputSizeToPIC.S Id={sizeInfo.PageSizeId},WH=({sizeInfo.Width},{sizeInfo.Height}),OrgWH=({sizeInfo.OrgWidth},{sizeInfo.OrgHeight}),Name={sizeInfo.Name})");
            // Roll layouts fit the page to the roll width.
            if (this._activeLayout == LayoutEnum.RollPaperShort ||
                this._activeLayout == LayoutEnum.RollPaperLong)
            {
                // Borderless is switched off while the size is set and switched back on at the end
                // of this branch, where the auto-cut is also reapplied. An error return in between
                // leaves borderless off in the driver.
                if (this.IsBorderless == true)
                {
                    Log.Current.Debug($"- SetNoMargin ON->OFF");
                    err = this._drvSetting.SetNoMargin(false, 0);
                    if (err != PICERROR_NOERROR)
                    {
                        Log.Current.Error($"- SetNoMargin(err={err}) [false]");
                        return false;
                    }
                }

                // A known input size without a PS unit lets the driver fit that size to the roll
                // by roll width id. Otherwise the page is fitted to the user-defined id and the
                // size is computed below.
                if (inputPageSizeId != 0 && this.IsPSUnit == false)//構成決定
                {
                    this._drvSetting.PageSizeID = inputPageSizeId;
                    // RollPaperShort picks FITTOROLLS and RollPaperLong picks FITTOROLLL.
                    int fitType = (this._activeLayout == LayoutEnum.RollPaperShort) ? PICEX_REDUCE_ENLARGE_FITTOROLLS : PICEX_REDUCE_ENLARGE_FITTOROLLL;
                    err = this._drvSetting.SetReduceEnlarge(fitType, RollWidthId);
                    if (err != PICERROR_NOERROR)
                    {
                        Log.Current.Error($"- SetReduceEnlarge(err={err}) fitType={fitType},RollWidthId={RollWidthId}");
                        return false;
                    }
                }
                else
                {
                    int fitType = PICEX_REDUCE_ENLARGE_FITTOPAGE;
                    err = this._drvSetting.SetReduceEnlarge(fitType, DefaultOutputID);
                    if (err != PICERROR_NOERROR)
                    {
                        Log.Current.Error($"- SetReduceEnlarge(err={err}) fitType={fitType},SizeId={DefaultOutputID}");
                        return false;
                    }
                }

                // The same condition as above. With a catalogue size, only the page size id and
                // orientation are set; sizeInfo keeps its values.
                if (inputPageSizeId != 0 && this.IsPSUnit == false)
                {
                    this._drvSetting.PageSizeID = inputPageSizeId;
                    this._drvSetting.Orientation = sizeInfo.IsOrgLand ? PIC_ORIENTATION_LANDSCAPE : PIC_ORIENTATION_PORTRAIT;
                }
                else
                {
                    // The source is put into a single frame: a landscape input swaps OrgWidth and
                    // OrgHeight. For example, Org 4000x3000 landscape gives orgw 3000 and orgh
                    // 4000.
                    int orgw = sizeInfo.IsOrgLand ? sizeInfo.OrgHeight : sizeInfo.OrgWidth;
                    int orgh = sizeInfo.IsOrgLand ? sizeInfo.OrgWidth : sizeInfo.OrgHeight;
                    // Roll width with margin, for example _rollWidth 5940 gives 6000.
                    int rollWidth = this.RollWidthNoMargin;
                    int w = 0;
                    int h = 0;
                    decimal ratio = default;
                    // Short scales orgw to the roll: 6000 / 3000 gives ratio 2, w 6000 and h 8000.
                    // Long scales orgh to the roll: 6000 / 4000 gives ratio 1.5, w 6000 and h
                    // 4500, and the orientation is inverted.
                    if (this._activeLayout == LayoutEnum.RollPaperShort)
                    {
                        ratio = (decimal)rollWidth / orgw;
                        w = rollWidth;
                        h = (int)(orgh * ratio);
                        this._drvSetting.Orientation = sizeInfo.IsOrgLand ? PIC_ORIENTATION_LANDSCAPE : PIC_ORIENTATION_PORTRAIT;
                    }
                    else
                    {
                        ratio = (decimal)rollWidth / orgh;
                        w = rollWidth;
                        h = (int)(orgw * ratio);
                        this._drvSetting.Orientation = sizeInfo.IsOrgLand ? PIC_ORIENTATION_PORTRAIT : PIC_ORIENTATION_LANDSCAPE;
                    }

                    Log.Current.Debug($"- Orientation[{this._drvSetting.Orientation}]");

                    // With a PS unit the roll-aligned w and h are kept. Otherwise they are swapped
                    // back for a landscape input, so the first example stores 8000x6000.
                    if (this.IsPSUnit)
                    {
                        sizeInfo.Width = w;
                        sizeInfo.Height = h;
                    }
                    else
                    {
                        sizeInfo.Width = (sizeInfo.IsOrgLand) ? h : w;
                        sizeInfo.Height = (sizeInfo.IsOrgLand) ? w : h;
                    }

                    // Scale is a percentage: ratio 2 gives 200.
                    sizeInfo.Scale = ratio * 100;

                    err = this._drvSetting.SetPageSize(h, w);
                    if (err != PICERROR_NOERROR)
                    {
                        return false;
                    }
                }

                // Borderless is restored and the auto-cut reapplied because SetNoMargin was turned
                // off at the start of the branch.
                if (this.IsBorderless)
                {
                    Log.Current.Debug($"- SetNoMargin OFF->ON");
                    err = this._drvSetting.SetNoMargin(true, 1);
                    if (err != PICERROR_NOERROR)
                    {
                        return false;
                    }

                    this._drvSetting.AutoCut = this._activeAutoCut;
                }
            }
            else if (this._activeLayout == LayoutEnum.UserWidth ||
                     this._activeLayout == LayoutEnum.UserHeight)
            {
                bool autoRotate = this.IsAutoRotate;
                // Auto-rotate is forced off for roll paper because this branch sets the
                // orientation itself from the roll width.
                this._drvSetting.AutoRotate = (this._activeSourceKind == PrinterInfo.SourceKindEnum.RollPaper) ? false : autoRotate;//ユーザー幅OFFでLong/Short設定の結果がオブジェクトとズレることを防ぐ

                // UserWidth（幅指定）は拡大縮小方式をfitで固定する
                if (this._activeSourceKind == PrinterInfo.SourceKindEnum.RollPaper)
                {
                    int fitType = PICEX_REDUCE_ENLARGE_FITTOPAGE;
                    err = this._drvSetting.SetReduceEnlarge(fitType, DefaultOutputID);
                    if (err != PICERROR_NOERROR)
                    {
                        return false;
                    }

                    //指定幅でfitした場合のoutputWHを求める。
                    int srcWidth = sizeInfo.OrgWidth;
                    int srcHeight = sizeInfo.OrgHeight;
                    decimal ratio = 0;
                    int outWidth = 0;
                    int outHeight = 0;
                    if (this._activeLayout == LayoutEnum.UserWidth)
                    {
                        // UserWidth is multiplied by 10 into driver units and truncated. For
                        // example, 420.0 gives 4200; with source 2100x2970 the ratio is 2 and
                        // outHeight is round(5940) = 5940.
                        outWidth = (int)(this.UserWidth * 10);
                        ratio = (decimal)outWidth / srcWidth;
                        outHeight = (int)Math.Round(srcHeight * ratio);
                    }
                    else
                    {
                        outHeight = (int)(this.UserHeight * 10);
                        ratio = (decimal)outHeight / srcHeight;
                        outWidth = (int)Math.Round(srcWidth * ratio);
                    }

                    int long_length = (outWidth > outHeight) ? outWidth : outHeight;
                    int short_length = (outWidth > outHeight) ? outHeight : outWidth;
                    // The printer's reported paper width goes through MismatchChecker's rounding
                    // in tenths and back, so the comparison uses the rounded width.
                    int rollWidth = (int)(MismatchChecker.GetRoundedRollWidthValue(PrinterInfo.PaperWidth / 10m) * 10);//ロール幅
                    bool isRotated = false;

                    // This reads the shared Current instance, not this object, so an instance made
                    // with the copy constructor follows Current's auto-rotate setting.
                    if (PicSetting.Current.IsAutoRotate)
                    {
                        // A portrait input turns when the roll is at least as wide as its long
                        // side. For example, roll 6100 with a 4200x5940 page turns. A landscape
                        // input turns when the roll is narrower than its long side but at least as
                        // wide as its short side. Anything else stays portrait.
                        if (!sizeInfo.IsOrgLand && rollWidth >= long_length)
                        {
                            isRotated = true;
                            this._drvSetting.Orientation = PIC_ORIENTATION_LANDSCAPE;//90度回転
                        }
                        else if (sizeInfo.IsOrgLand && rollWidth < long_length && rollWidth >= short_length)
                        {
                            isRotated = true;
                            this._drvSetting.Orientation = PIC_ORIENTATION_LANDSCAPE;//90度回転
                        }
                        else
                        {
                            this._drvSetting.Orientation = PIC_ORIENTATION_PORTRAIT;
                        }
                    }
                    else
                    {
                        this._drvSetting.Orientation = PIC_ORIENTATION_PORTRAIT;
                    }

                    Log.Current.Debug($"- Orientation[{this._drvSetting.Orientation}]");

                    Log.Current.Debug($"- Layout[{this._activeLayout}] OutputWH[{outWidth},{outHeight}]");
                    bool isInvalidSize = false;
                    int minUserW = 0;
                    int minUserH = 0;
                    int maxUserW = 0;
                    int maxUserH = 0;
                    // The driver returns the user-defined size range with heights before widths.
                    err = this._drvSpec.GetUserDefinedPaperSizeRange(ref minUserH, ref minUserW, ref maxUserH, ref maxUserW);
                    if (err != PICERROR_NOERROR)
                    {
                        return false;
                    }

                    // The rotated output swaps width and height before it is clamped.
                    int outputWidth = isRotated ? outHeight : outWidth;
                    int outputHeight = isRotated ? outWidth : outHeight;

                    // These user-size branches raise a too-small side to the driver minimum but do
                    // not apply the maximum. The OriginalSize branches apply both.
                    if (outputWidth < minUserW)
                    {
                        Log.Current.Debug($"- srcWidth[{outputWidth}]->[{minUserW}](correct min-limit)");
                        outputWidth = minUserW;
                    }

                    if (outputHeight < minUserH)
                    {
                        Log.Current.Debug($"- srcHeight[{outputHeight}]->[{minUserH}](correct min-limit)");
                        outputHeight = minUserH;
                    }

                    // When clamping changed a side, the output bounds are recorded and centring is
                    // turned off, so the content keeps its computed size inside a larger page.
                    if (outWidth != outputWidth || outHeight != outputHeight)
                    {
                        sizeInfo.BoundsWidth = outputWidth;
                        sizeInfo.BoundsHeight = outputHeight;
                        sizeInfo.ToCenter = false;
                        Log.Current.Debug($"- BoundsWH[{sizeInfo.BoundsWidth},{sizeInfo.BoundsHeight}],ToCenter=[{sizeInfo.ToCenter}]");
                    }

                    err = this._drvSetting.SetPageSize(outputHeight, outputWidth);
                    if (err != PICERROR_NOERROR)
                    {
                        return false;
                    }

                    // isInvalidSize is never changed above, so this block always runs. With a PS
                    // unit and rotation the stored width and height are swapped; the scale is the
                    // same either way.
                    if (!isInvalidSize)
                    {
                        if (this.IsPSUnit && isRotated)//回転したら寸法を入れ替える。
                        {
                            sizeInfo.Width = outHeight;
                            sizeInfo.Height = outWidth;
                            sizeInfo.Scale = ratio * 100;
                        }
                        else
                        {
                            sizeInfo.Width = outWidth;
                            sizeInfo.Height = outHeight;
                            sizeInfo.Scale = ratio * 100;
                        }
                    }
                }
                else
                {
                    int fitType = PICEX_REDUCE_ENLARGE_FITTOPAGE;
                    err = this._drvSetting.SetReduceEnlarge(fitType, DefaultOutputID);
                    if (err != PICERROR_NOERROR)
                    {
                        return false;
                    }

                    //指定幅/高でfitした場合のoutputWHを求める。
                    int srcWidth = sizeInfo.OrgWidth;
                    int srcHeight = sizeInfo.OrgHeight;
                    decimal ratio = 0;
                    int outWidth = 0;
                    int outHeight = 0;
                    // A landscape source is put into portrait form before scaling. The given width
                    // then applies to the source's shorter side, and the orientation restores
                    // landscape below.
                    if (sizeInfo.IsOrgLand)
                    {
                        int tmp = srcWidth;
                        srcWidth = srcHeight;
                        srcHeight = tmp;
                    }
                    if (this._activeLayout == LayoutEnum.UserWidth)
                    {
                        outWidth = (int)(this.UserWidth * 10);
                        ratio = (decimal)outWidth / srcWidth;
                        outHeight = (int)Math.Round(srcHeight * ratio);
                    }
                    else
                    {
                        outHeight = (int)(this.UserHeight * 10);
                        ratio = (decimal)outHeight / srcHeight;
                        outWidth = (int)Math.Round(srcWidth * ratio);
                    }

                    Log.Current.Debug($"- Layout[{this._activeLayout}] OutputWH[{outWidth},{outHeight}]");

                    int minUserW = 0;
                    int minUserH = 0;
                    int maxUserW = 0;
                    int maxUserH = 0;
                    err = this._drvSpec.GetUserDefinedPaperSizeRange(ref minUserH, ref minUserW, ref maxUserH, ref maxUserW);
                    if (err != PICERROR_NOERROR)
                    {
                        return false;
                    }

                    int outputWidth = outWidth;
                    int outputHeight = outHeight;

                    if (outputWidth < minUserW)
                    {
                        Log.Current.Debug($"- srcWidth[{outputWidth}]->[{minUserW}](correct min-limit)");
                        outputWidth = minUserW;
                    }

                    if (outputHeight < minUserH)
                    {
                        Log.Current.Debug($"- srcHeight[{outputHeight}]->[{minUserH}](correct min-limit)");
                        outputHeight = minUserH;
                    }

                    if (outWidth != outputWidth || outHeight != outputHeight)
                    {
                        sizeInfo.BoundsWidth = outputWidth;
                        sizeInfo.BoundsHeight = outputHeight;
                        sizeInfo.ToCenter = false;
                        Log.Current.Debug($"- BoundsWH[{sizeInfo.BoundsWidth},{sizeInfo.BoundsHeight}],ToCenter=[{sizeInfo.ToCenter}]");
                    }

                    err = this._drvSetting.SetPageSize(outputHeight, outputWidth);
                    if (err != PICERROR_NOERROR)
                    {
                        return false;
                    }

                    this._drvSetting.Orientation = sizeInfo.IsOrgLand ? PIC_ORIENTATION_LANDSCAPE : PIC_ORIENTATION_PORTRAIT;

                    // When the driver accepts the input's own page size id (reading it back gives
                    // the same id), sizeInfo keeps its values. Otherwise the computed output size
                    // is stored.
                    bool isCopiedToPageSize = false;
                    if (inputPageSizeId != 0)
                    {
                        this._drvSetting.PageSizeID = inputPageSizeId;
                        if (this._drvSetting.PageSizeID == inputPageSizeId)
                        {
                            isCopiedToPageSize = true;
                        }
                    }

                    if (!isCopiedToPageSize)
                    {
                        sizeInfo.Width = outWidth;
                        sizeInfo.Height = outHeight;
                        sizeInfo.Scale = ratio * 100;
                    }
                }
            }
            else if (this._activeLayout == LayoutEnum.DefinedSize)
            {
                bool autoRotate = this.IsAutoRotate;
                this._drvSetting.AutoRotate = (this._activeSourceKind == PrinterInfo.SourceKindEnum.RollPaper) ? false : autoRotate;//ユーザー幅OFFでLong/Short設定の結果がオブジェクトとズレることを防ぐ

                // On roll paper the catalogue size is sent as an explicit width and height, so the
                // page can be turned to suit the roll.
                if (this._activeSourceKind == PrinterInfo.SourceKindEnum.RollPaper)//デフォルトで縮小・拡大を失くしてロール紙に突っ込む
                {
                    if (this.IsBorderless == true)
                    {
                        Log.Current.Debug($"- SetNoMargin ON->OFF");
                        err = this._drvSetting.SetNoMargin(false, 0);
                        if (err != PICERROR_NOERROR)
                        {
                            Log.Current.Error($"- SetNoMargin(err={err}) [false]");
                            return false;
                        }
                    }

                    // The catalogue size's height and width are used only for the rotation test.
                    // They are read again into targetWidth and targetHeight below.
                    this._drvSpec.ToPageSizeName(this._activeDefinedSize, out var outHeight, out var outWidth);
                    int long_length = (outWidth > outHeight) ? outWidth : outHeight;
                    int short_length = (outWidth > outHeight) ? outHeight : outWidth;
                    int rollWidth = (int)(MismatchChecker.GetRoundedRollWidthValue(PrinterInfo.PaperWidth / 10m) * 10);//ロール幅
                    bool isRotated = false;

                    if (PicSetting.Current.IsAutoRotate)
                    {
                        if (!sizeInfo.IsOrgLand && rollWidth >= long_length)
                        {
                            isRotated = true;
                            this._drvSetting.Orientation = PIC_ORIENTATION_LANDSCAPE;//90度回転
                        }
                        else if (sizeInfo.IsOrgLand && rollWidth < long_length && rollWidth >= short_length)
                        {
                            isRotated = true;
                            this._drvSetting.Orientation = PIC_ORIENTATION_LANDSCAPE;//90度回転
                        }
                        else
                        {
                            this._drvSetting.Orientation = PIC_ORIENTATION_PORTRAIT;
                        }
                    }
                    else
                    {
                        this._drvSetting.Orientation = PIC_ORIENTATION_PORTRAIT;
                    }

                    Log.Current.Debug($"- Orientation[{this._drvSetting.Orientation}]");

                    int outputId = PIC_PAGE_USERDEFINED_TEMP;
                    Log.Current.Debug($"- OutputId[{outputId}]");

                    int fitType = PICEX_REDUCE_ENLARGE_FITTOPAGE;
                    err = this._drvSetting.SetReduceEnlarge(fitType, outputId);
                    if (err != PICERROR_NOERROR)
                    {
                        return false;
                    }

                    {
                        int srcWidth = sizeInfo.OrgWidth;
                        int srcHeight = sizeInfo.OrgHeight;
                        Log.Current.Debug($"- Layout[{this._activeLayout}] OutputWH[{srcWidth},{srcHeight}]");
                        int targetWidth = 0;
                        int targetHeight = 0;
                        this._drvSpec.ToPageSizeName(this._activeDefinedSize, out targetHeight, out targetWidth);

                        if (sizeInfo.IsOrgLand)//入力画像が横ならスワップ
                        {
                            int tmp = targetWidth;
                            targetWidth = targetHeight;
                            targetHeight = tmp;
                        }

                        decimal ratioW = (decimal)targetWidth / srcWidth;
                        decimal ratioH = (decimal)targetHeight / srcHeight;
                        decimal ratio = 1;
                        if (ratioW < ratioH)
                        {
                            ratio = ratioW;
                        }
                        else
                        {
                            ratio = ratioH;
                        }

                        // When rotated, height and width are passed in swapped order, which gives
                        // the driver a turned page.
                        if (isRotated)
                        {
                            err = this._drvSetting.SetPageSize(targetWidth, targetHeight);
                        }
                        else
                        {
                            err = this._drvSetting.SetPageSize(targetHeight, targetWidth);
                        }
                        if (err != PICERROR_NOERROR)
                        {
                            return false;
                        }

                        // The stored size is swapped only with a PS unit, matching the other
                        // rotated roll branches.
                        if (this.IsPSUnit && isRotated)
                        {
                            sizeInfo.Width = targetHeight;
                            sizeInfo.Height = targetWidth;
                        }
                        else
                        {
                            sizeInfo.Width = targetWidth;
                            sizeInfo.Height = targetHeight;
                        }

                        sizeInfo.Scale = ratio * 100;
                    }

                    if (this.IsBorderless)
                    {
                        Log.Current.Debug($"- SetNoMargin OFF->ON");
                        err = this._drvSetting.SetNoMargin(true, 1);
                        if (err != PICERROR_NOERROR)
                        {
                            return false;
                        }

                        this._drvSetting.AutoCut = this._activeAutoCut;
                    }
                }
                else
                {
                    if (this.IsBorderless == true)
                    {
                        Log.Current.Debug($"- SetNoMargin ON->OFF");
                        err = this._drvSetting.SetNoMargin(false, 0);
                        if (err != PICERROR_NOERROR)
                        {
                            Log.Current.Error($"- SetNoMargin(err={err}) [false]");
                            return false;
                        }
                    }

                    int outputId = this._activeDefinedSize;
                    Log.Current.Debug($"- OutputId[{outputId}]");

                    int fitType = PICEX_REDUCE_ENLARGE_FITTOPAGE;
                    err = this._drvSetting.SetReduceEnlarge(fitType, outputId);
                    if (err != PICERROR_NOERROR)
                    {
                        return false;
                    }

                    this._drvSetting.Orientation = (sizeInfo.IsOrgLand ? PIC_ORIENTATION_LANDSCAPE : PIC_ORIENTATION_PORTRAIT);
                    Log.Current.Debug($"- Orientation[{this._drvSetting.Orientation}]");

                    // As in the UserWidth branch, an accepted input size id leaves sizeInfo
                    // untouched.
                    bool isCopiedToPageSize = false;
                    if (inputPageSizeId != 0)
                    {
                        Log.Current.Debug($"- Layout[{this._activeLayout}] InputPageSizeId[{inputPageSizeId}]");
                        this._drvSetting.PageSizeID = inputPageSizeId;
                        if (this._drvSetting.PageSizeID == inputPageSizeId)
                        {
                            isCopiedToPageSize = true;
                        }
                    }

                    if (!isCopiedToPageSize)
                    {
                        // Here the source, not the target, is turned to portrait form. The
                        // catalogue id is then set again as the page size, overriding the input id
                        // that the driver refused.
                        int srcWidth = (sizeInfo.IsOrgLand ? sizeInfo.OrgHeight : sizeInfo.OrgWidth);
                        int srcHeight = (sizeInfo.IsOrgLand ? sizeInfo.OrgWidth : sizeInfo.OrgHeight);
                        Log.Current.Debug($"- Layout[{this._activeLayout}] OutputWH[{srcWidth},{srcHeight}]");
                        int targetWidth = 0;
                        int targetHeight = 0;
                        this._drvSpec.ToPageSizeName(this._activeDefinedSize, out targetHeight, out targetWidth);
                        decimal ratioW = (decimal)targetWidth / srcWidth;
                        decimal ratioH = (decimal)targetHeight / srcHeight;
                        decimal ratio = 1;
                        if (ratioW < ratioH)
                        {
                            ratio = ratioW;
                        }
                        else
                        {
                            ratio = ratioH;
                        }

                        this._drvSetting.PageSizeID = this._activeDefinedSize;
                        sizeInfo.Width = targetWidth;
                        sizeInfo.Height = targetHeight;
                        sizeInfo.Scale = ratio * 100;
                    }

                    if (this.IsBorderless)
                    {
                        Log.Current.Debug($"- SetNoMargin OFF->ON");
                        err = this._drvSetting.SetNoMargin(true, 1);
                        if (err != PICERROR_NOERROR)
                        {
                            return false;
                        }

                        this._drvSetting.AutoCut = this._activeAutoCut;
                    }
                }
            }
            else if (this._activeLayout == LayoutEnum.OriginalSize)
            {
                bool autoRotate = this.IsAutoRotate;
                this._drvSetting.AutoRotate = (this._activeSourceKind == PrinterInfo.SourceKindEnum.RollPaper) ? false : autoRotate;//ユーザー幅OFFでLong/Short設定の結果がオブジェクトとズレることを防ぐ

                if (this._activeSourceKind == PrinterInfo.SourceKindEnum.RollPaper)
                {
                    // The first fit uses the input's own size id when it has one. It is replaced
                    // by the user-defined id further down, after the orientation has been decided.
                    int outputId = (inputPageSizeId != 0) ? inputPageSizeId : DefaultOutputID;
                    Log.Current.Debug($"- OutputId[{outputId}]");
                    int fitType = PICEX_REDUCE_ENLARGE_FITTOPAGE;
                    err = this._drvSetting.SetReduceEnlarge(fitType, outputId);
                    if (err != PICERROR_NOERROR)
                    {
                        return false;
                    }

                    int pageWidth = 0;
                    int pageHeight = 0;
                    Size size;

                    // The page size in tenths is taken from the media id, then from the PDF media
                    // size, then from the JPEG or TIFF image size in inches. For any other file
                    // type both values stay 0, so long_length is 0 and, with auto-rotate on, a
                    // portrait input takes the first rotation case.
                    if (sizeInfo.MediaId != MediaId.Unknown)
                    {
                        //mediaidから取得
                        size = sizeInfo.MediaId.GetMediaSize();
                        // The cast truncates the millimetre value before it is multiplied, so
                        // 210.7 becomes 2100.
                        pageWidth = ((int)size.Width) * 10;
                        pageHeight = ((int)size.Height) * 10;
                    }
                    else if (sizeInfo.FileType == FileType.Pdf)
                    {
                        size = sizeInfo.MediaSizeMM;
                        pageWidth = ((int)size.Width) * 10;
                        pageHeight = ((int)size.Height) * 10;
                    }
                    else if (sizeInfo.FileType == FileType.Jpeg
                             || sizeInfo.FileType == FileType.Tiff)
                    {
                        size = sizeInfo.ImageInfo.ImageSize;
                        // The cast again applies before the multiply, so a converted value of
                        // 215.9 becomes 2150.
                        pageWidth = (int)LengthConvertUtil.GetMillimeterValueFromInch((decimal)size.Width) * 10;
                        pageHeight = (int)LengthConvertUtil.GetMillimeterValueFromInch((decimal)size.Height) * 10;
                    }

                    int long_length = (pageWidth > pageHeight) ? pageWidth : pageHeight;
                    int short_length = (pageWidth > pageHeight) ? pageHeight : pageWidth;
                    int rollWidth = (int)(MismatchChecker.GetRoundedRollWidthValue(this.PrinterInfo.PaperWidth / 10m) * 10);//ロール幅
                    bool isRotated = false;
                    if (PicSetting.Current.IsAutoRotate)
                    {
                        if (!sizeInfo.IsOrgLand && rollWidth >= long_length)
                        {
                            isRotated = true;
                            this._drvSetting.Orientation = PIC_ORIENTATION_LANDSCAPE;
                        }
                        else if (sizeInfo.IsOrgLand && rollWidth < long_length && rollWidth >= short_length)
                        {
                            isRotated = true;
                            this._drvSetting.Orientation = PIC_ORIENTATION_LANDSCAPE;
                        }
                        else
                        {
                            this._drvSetting.Orientation = PIC_ORIENTATION_PORTRAIT;
                        }
                    }
                    else
                    {
                        this._drvSetting.Orientation = PIC_ORIENTATION_PORTRAIT;
                    }

                    Log.Current.Debug($"- Orientation[{this._drvSetting.Orientation}]");

                    outputId = DefaultOutputID;
                    err = this._drvSetting.SetReduceEnlarge(fitType, outputId);
                    if (err != PICERROR_NOERROR)
                    {
                        return false;
                    }

                    int srcWidth = sizeInfo.OrgWidth;
                    int srcHeight = sizeInfo.OrgHeight;
                    Log.Current.Debug($"- Layout[{this._activeLayout}] OutputWH[{srcWidth},{srcHeight}]");
                    int minUserW = 0;
                    int minUserH = 0;
                    int maxUserW = 0;
                    int maxUserH = 0;
                    err = this._drvSpec.GetUserDefinedPaperSizeRange(ref minUserH, ref minUserW, ref maxUserH, ref maxUserW);
                    if (err != PICERROR_NOERROR)
                    {
                        return false;
                    }

                    // The source is swapped when rotated, then clamped on both sides. For example,
                    // with a maximum width of 6000, a 7000-wide source becomes 6000 and
                    // BoundsWidth records it.
                    int outputWidth = isRotated ? srcHeight : srcWidth;
                    int outputHeight = isRotated ? srcWidth : srcHeight;
                    if (outputWidth < minUserW)
                    {
                        Log.Current.Debug($"- srcWidth[{outputWidth}]->[{minUserW}](correct min-limit)");
                        outputWidth = minUserW;
                    }

                    if (outputWidth > maxUserW)
                    {
                        Log.Current.Debug($"- srcWidth[{outputWidth}]->[{maxUserW}](correct max-limit)");
                        outputWidth = maxUserW;
                    }

                    if (outputHeight < minUserH)
                    {
                        Log.Current.Debug($"- srcHeight[{outputHeight}]->[{minUserH}](correct min-limit)");
                        outputHeight = minUserH;
                    }

                    if (outputHeight > maxUserH)
                    {
                        Log.Current.Debug($"- srcHeight[{outputHeight}]->[{maxUserH}](correct max-limit)");
                        outputHeight = maxUserH;
                    }

                    if (srcWidth != outputWidth || srcHeight != outputHeight)
                    {
                        sizeInfo.BoundsWidth = outputWidth;
                        sizeInfo.BoundsHeight = outputHeight;
                        sizeInfo.ToCenter = false;
                        Log.Current.Debug($"- BoundsWH[{sizeInfo.BoundsWidth},{sizeInfo.BoundsHeight}],ToCenter=[{sizeInfo.ToCenter}]");
                    }

                    err = this._drvSetting.SetPageSize(outputHeight, outputWidth);
                    if (err != PICERROR_NOERROR)
                    {
                        return false;
                    }

                    // The scale is fixed at 100. Only the PS-unit rotated case stores swapped
                    // dimensions.
                    if (this.IsPSUnit && isRotated)
                    {
                        sizeInfo.Width = srcHeight;
                        sizeInfo.Height = srcWidth;
                        sizeInfo.Scale = 100;
                    }
                    else
                    {
                        sizeInfo.Width = srcWidth;
                        sizeInfo.Height = srcHeight;
                        sizeInfo.Scale = 100;
                    }
                }
                else
                {
                    int outputId = (inputPageSizeId != 0) ? inputPageSizeId : DefaultOutputID;
                    Log.Current.Debug($"- OutputId[{outputId}]");
                    int fitType = PICEX_REDUCE_ENLARGE_FITTOPAGE;
                    err = this._drvSetting.SetReduceEnlarge(fitType, outputId);
                    if (err != PICERROR_NOERROR)
                    {
                        return false;
                    }

                    this._drvSetting.Orientation = (sizeInfo.IsOrgLand ? PIC_ORIENTATION_LANDSCAPE : PIC_ORIENTATION_PORTRAIT);
                    Log.Current.Debug($"- Orientation[{this._drvSetting.Orientation}]");

                    bool isCopiedToPageSize = false;
                    if (inputPageSizeId != 0)
                    {
                        Log.Current.Debug($"- Layout[{this._activeLayout}] InputPageSizeId[{inputPageSizeId}]");
                        this._drvSetting.PageSizeID = inputPageSizeId;
                        if (this._drvSetting.PageSizeID == inputPageSizeId)
                        {
                            isCopiedToPageSize = true;
                        }
                    }

                    if (!isCopiedToPageSize)
                    {
                        outputId = DefaultOutputID;
                        err = this._drvSetting.SetReduceEnlarge(fitType, outputId);
                        if (err != PICERROR_NOERROR)
                        {
                            return false;
                        }

                        int srcWidth = (sizeInfo.IsOrgLand ? sizeInfo.OrgHeight : sizeInfo.OrgWidth);
                        int srcHeight = (sizeInfo.IsOrgLand ? sizeInfo.OrgWidth : sizeInfo.OrgHeight);
                        Log.Current.Debug($"- Layout[{this._activeLayout}] OutputWH[{srcWidth},{srcHeight}]");
                        int minUserW = 0;
                        int minUserH = 0;
                        int maxUserW = 0;
                        int maxUserH = 0;
                        err = this._drvSpec.GetUserDefinedPaperSizeRange(ref minUserH, ref minUserW, ref maxUserH, ref maxUserW);
                        if (err != PICERROR_NOERROR)
                        {
                            return false;
                        }

                        int outputWidth = srcWidth;
                        int outputHeight = srcHeight;
                        if (outputWidth < minUserW)
                        {
                            Log.Current.Debug($"- srcWidth[{outputWidth}]->[{minUserW}](correct min-limit)");
                            outputWidth = minUserW;
                        }

                        if (outputWidth > maxUserW)
                        {
                            Log.Current.Debug($"- srcWidth[{outputWidth}]->[{maxUserW}](correct max-limit)");
                            outputWidth = maxUserW;
                        }

                        if (outputHeight < minUserH)
                        {
                            Log.Current.Debug($"- srcHeight[{outputHeight}]->[{minUserH}](correct min-limit)");
                            outputHeight = minUserH;
                        }

                        if (outputHeight > maxUserH)
                        {
                            Log.Current.Debug($"- srcHeight[{outputHeight}]->[{maxUserH}](correct max-limit)");
                            outputHeight = maxUserH;
                        }

                        if (srcWidth != outputWidth || srcHeight != outputHeight)
                        {
                            sizeInfo.BoundsWidth = outputWidth;
                            sizeInfo.BoundsHeight = outputHeight;
                            sizeInfo.ToCenter = false;
                            Log.Current.Debug($"- BoundsWH[{sizeInfo.BoundsWidth},{sizeInfo.BoundsHeight}],ToCenter=[{sizeInfo.ToCenter}]");
                        }

                        err = this._drvSetting.SetPageSize(outputHeight, outputWidth);
                        if (err != PICERROR_NOERROR)
                        {
                            return false;
                        }

                        sizeInfo.Width = srcWidth;
                        sizeInfo.Height = srcHeight;
                        sizeInfo.Scale = 100;
                    }
                }
            }
            else
            {
                Log.Current.Error($"- Unknown Layout[{this._activeLayout}]");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Finds a catalogue size for the current source that matches within 10 units on each side,
        /// after putting the input in portrait form. For example, 2975x2105 becomes 2105x2975 and
        /// matches a 2100x2970 entry. The first match in list order wins, and null is returned when
        /// none is close enough. Only _pageSizeList, the active source's sizes, is searched.
        /// </summary>
        public PageSizeType GetPaperSizeId(int width, int height)
        {
            bool isOrgLand = (width > height);

            int w = (width > height) ? height : width;
            int h = (isOrgLand) ? width : height;

            var margin = 10;
            foreach (var pageSize in this._pageSizeList)
            {
                int diffW = Math.Abs(pageSize.Width - w);
                int diffH = Math.Abs(pageSize.Height - h);
                if (diffW <= margin && diffH <= margin)
                {
                    return pageSize;
                }
            }

            return null;
        }
        #endregion

        #region メソッド

        /// <summary>
        /// Runs the whole rebuild when the printer changes, or when it is the same printer and any
        /// of four capability flags is set. Init must come first because the driver lists depend on
        /// the initialized printer. The steps after it are ordered: sources, then page sizes (which
        /// read the source list), then roll sizes, support flags, layouts, source reselection,
        /// media, page sizes again and auto-cut.
        /// </summary>
        private void SetActivePrinter(string value)
        {
            Log.Current.Debug($"SetActivePrinter({value})");

            if (this._activePrinter != value || this._isEpicBorderless || this._isOperaRoll || this._isMultiRoll || this._isLineDrawDefault)
            {
                this._activePrinter = value;

                //プリンター選択後のPicInitでしか設定が使えないため
                bool isInitialized = this._picLib.Init(this._activePrinter);
                Log.Current.Info($"Pic.Init: Printer=[{this._activePrinter}],init=[{isInitialized}]");
                // All flags are cleared before the device-id checks, so a failed Init leaves every
                // capability off while the lists below are still rebuilt.
                this._isForcePrinterRollWidth = false;
                this._isEpicBorderless = false;
                this._isOperaRoll = false;
                this._isMultiRoll = false;
                this._isLineDrawDefault = false;
                this._isForceUserPaperID = false;
                if (isInitialized)
                {
                    var deviceId = this._picLib.GetDeviceID(this._activePrinter);
                    // Device ids are compared case-insensitively. Each group sets its own
                    // combination of roll-width, borderless, roll-count, line-drawing and
                    // user-paper flags, and an id outside every group keeps all flags false.
                    if (deviceId.Equals("Epson SC-T5100 Series", StringComparison.OrdinalIgnoreCase)
                        || deviceId.Equals("Epson SC-T3100 Series", StringComparison.OrdinalIgnoreCase)
                        || deviceId.Equals("Epson SC-T3100X Series", StringComparison.OrdinalIgnoreCase)
                        || deviceId.Equals("Epson SC-T3100D Series", StringComparison.OrdinalIgnoreCase)
                        || deviceId.Equals("Epson SC-T2100 Series", StringComparison.OrdinalIgnoreCase))
                    {
                        this._isForcePrinterRollWidth = true;
                    }
                    else if (deviceId.Equals("Epson SC-T3100M Series", StringComparison.OrdinalIgnoreCase)
                             || deviceId.Equals("Epson SC-T5100M Series", StringComparison.OrdinalIgnoreCase))
                    {
                        this._isForcePrinterRollWidth = true;
                        this._isLineDrawDefault = true;
                    }
                    else if (deviceId.Equals("Epson SC-T5400 Series", StringComparison.OrdinalIgnoreCase)
                             || deviceId.Equals("Epson SC-T3400 Series", StringComparison.OrdinalIgnoreCase)
                             || deviceId.Equals("Epson SC-T5400M Series", StringComparison.OrdinalIgnoreCase)
                             || deviceId.Equals("Epson SC-T3405 Series", StringComparison.OrdinalIgnoreCase)
                             || deviceId.Equals("Epson SC-T5405 Series", StringComparison.OrdinalIgnoreCase)
                             || deviceId.Equals("Epson SC-T5405D Series", StringComparison.OrdinalIgnoreCase)
                             || deviceId.Equals("Epson SC-T5405DM Series", StringComparison.OrdinalIgnoreCase))
                    {
                        this._isForcePrinterRollWidth = true;
                        this._isEpicBorderless = true;
                    }
                    else if (deviceId.Equals("Epson SC-T3200 Series", StringComparison.OrdinalIgnoreCase)
                             || deviceId.Equals("Epson SC-T5200 Series", StringComparison.OrdinalIgnoreCase)
                             || deviceId.Equals("Epson SC-T7200 Series", StringComparison.OrdinalIgnoreCase))
                    {
                        this._isForcePrinterRollWidth = true;
                        this._isOperaRoll = true;
                    }
                    else if (deviceId.Equals("Epson SC-T5200D Series", StringComparison.OrdinalIgnoreCase)
                             || deviceId.Equals("Epson SC-T7200D Series", StringComparison.OrdinalIgnoreCase))
                    {
                        this._isForcePrinterRollWidth = true;
                        this._isOperaRoll = true;
                        this._isMultiRoll = true;
                    }
                    else if (deviceId.Equals("Epson SC-T7700D Series", StringComparison.OrdinalIgnoreCase)
                             || deviceId.Equals("Epson SC-P8500D Series", StringComparison.OrdinalIgnoreCase)
                             || deviceId.Equals("Epson SC-T5700D Series", StringComparison.OrdinalIgnoreCase)
                             || deviceId.Equals("Epson SC-T3700D Series", StringComparison.OrdinalIgnoreCase)
                             || deviceId.Equals("Epson SC-P6500D Series", StringComparison.OrdinalIgnoreCase)
                             || deviceId.Equals("Epson SC-T7700DL Series", StringComparison.OrdinalIgnoreCase)
                             || deviceId.Equals("Epson SC-P8500DL Series", StringComparison.OrdinalIgnoreCase)
                             || deviceId.Equals("Epson SC-T5700DM Series", StringComparison.OrdinalIgnoreCase)
                             || deviceId.Equals("Epson SC-T7700DM Series", StringComparison.OrdinalIgnoreCase)
                             || deviceId.Equals("Epson SC-P8500DM Series", StringComparison.OrdinalIgnoreCase))
                    {
                        this._isForcePrinterRollWidth = true;
                        this._isEpicBorderless = true;
                        this._isMultiRoll = true;
                        this._isForceUserPaperID = true;
                    }
                    else if (deviceId.Equals("Epson SC-T3700 Series", StringComparison.OrdinalIgnoreCase)
                             || deviceId.Equals("Epson SC-P6500 Series", StringComparison.OrdinalIgnoreCase))
                    {
                        this._isForcePrinterRollWidth = true;
                        this._isEpicBorderless = true;
                        this._isForceUserPaperID = true;
                    }
                }

                // Stops at the first source whose first out value equals
                // PIC_COLORMANAGEMENTEX_GRPH_LUT, makes it the driver's source and keeps its
                // enlarge value. If no source matches, neither value is changed.
                foreach (var srcId in this._drvSpec.SourceList)
                {
                    int id = 0;
                    int enlarge = 0;
                    var src = this._drvSpec.ToSourceID(srcId, out id, out enlarge);

                    //PIC_COLORMANAGEMENTEX_EPB_LUT(標準設定)を使うと印刷時のメディア設定でPSが出力できない
                    //標準設定時に使われるPIC_COLORMANAGEMENTEX_GRPH_LUTに固定する
                    if (id == PIC_COLORMANAGEMENTEX_GRPH_LUT)
                    {
                        this._drvSetting.SourceID = src;
                        this._reduceEnlargeType = enlarge;
                        break;
                    }
                }

                // Roll state from the previous printer is discarded; UpdatePrinterInfo fills it
                // again from status.
                this._activeRoll = 0;
                this._rollWidthId1 = 0;
                this._rollWidthId2 = 0;

                this.UpdateSourceList();

                // The page-size cache belongs to the previous printer, so it is dropped before
                // UpdatePageSizeList rebuilds it.
                this._pageSizeListAll = null;
                this._pageSizeList.Clear();

                this.UpdatePageSizeList();
                this.UpdateRollSizeList();
                this.UpdateSupportBorderlessPrinter();

                this.UpdateSupportPSUnit();
                this.UpdateDefaultSupportPSUnit();
                this.UpdateLayoutList();
                // Reapplying the stored layout against the new layout list also rebuilds sources
                // for that layout.
                this.SetActiveLayout(this._activeLayout);
                this.UpdateUserDefinedPaperSizeRange();

                this.UpdatePrintPendingConditionList();
                this.SetActivePrintPendingCondition(this._activePrintPendingCondition);

                // Passing 0 first makes SetActiveSource fall back to the list default, because 0
                // is never a listed source, before the saved id is applied again. Both calls write
                // to the driver.
                if (this._sourceList.Any(x => x.Value == this._activeSource))
                {
                    // 選択されているソースが存在しているならソースを再選択
                    int activeSource = this._activeSource;
                    this.SetActiveSource(0);
                    this.SetActiveSource(activeSource);
                }
                else if (this._sourceList.Count > 0)
                {
                    this.SetActiveSource(this._sourceList[0].Value);
                }

                this.UpdateMediaList();
                this.SetActiveMediaType(this._activeMediaType);

                // Page sizes are rebuilt again because the source may have changed above, and the
                // defined size is then checked against the new list.
                this.UpdatePageSizeList();
                if (this._activeLayout == LayoutEnum.DefinedSize)
                {
                    this.SetActiveDefinedSize(this._activeDefinedSize);
                }

                this.SetActivePrintTarget(this._activePrintTarget);
                this.UpdateAutoCutList(false);
                this.SetActiveAutoCut(this._activeAutoCut);

                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.ActivePrinter)));
            }
        }

        /// <summary>
        /// A layout missing from LayoutList is replaced by the list default, which is the first
        /// entry. Before UpdateLayoutList has run the list is empty, so the value is kept as given.
        /// Each layout then sets its driver fit mode and clears the size fields it does not use.
        /// Source list, source and enabled flags are recomputed after that, because they depend on
        /// the layout.
        /// </summary>
        private void SetActiveLayout(LayoutEnum value)
        {
            Log.Current.Debug($"SetActiveLayout({value})");
            bool isLayoutChanged = (this._activeLayout != value);
            this._activeLayout = value;

            if (!this._layoutList.Any(x => x.Value == this._activeLayout))
            {
                var def = this._layoutList.FirstOrDefault(x => x.IsDefault);
                if (def != null)
                {
                    this._activeLayout = def.Value;
                }
            }

            // Roll layouts force a roll source, fit to the roll width id, turn auto-rotate on and
            // clear the defined and user sizes.
            if (this._activeLayout == LayoutEnum.RollPaperShort ||
                this._activeLayout == LayoutEnum.RollPaperLong)
            {
                if (this.ConvertSourceKind(this._activeSource) != PrinterInfo.SourceKindEnum.RollPaper)
                {
                    // The first long-paper source is chosen when the active source is not a roll.
                    var src = this._sourceList.FirstOrDefault(x => (x.Attr & PICEX_BPROP_LONGPAPER) == PICEX_BPROP_LONGPAPER);

                    //BUG_3949
                    //マニュアルフィードが表示されるのは2000mmロール以上
                    //値がnullでも継続すると使用可能な最長ロールがセットされていないと判断してロール選択が非アクティブになるため現行ロジックに
                    if (src != null)
                    {
                        this.SetActiveSource(src.Value);
                    }
                }

                // The roll width id comes from RollWidthId, so it is 0 until UpdatePrinterInfo has
                // matched a roll.
                var zoom = (this._activeLayout == LayoutEnum.RollPaperShort) ? PICEX_REDUCE_ENLARGE_FITTOROLLS : PICEX_REDUCE_ENLARGE_FITTOROLLL;
                this._drvSetting.SetReduceEnlarge(zoom, this.RollWidthId);
                // Auto-rotate is set on here, while UpdateAutoRotateEnabled below disables its
                // control for roll layouts.
                this.SetAutoRotate(true);

                this.ClearActiveDefinedSize();
                this.ClearUserWidthAndHeight();
            }
            else if (this._activeLayout == LayoutEnum.DefinedSize)
            {
                this.SetActiveDefinedSize(this._activeDefinedSize);
                this.ClearUserWidthAndHeight();
            }
            else if (this._activeLayout == LayoutEnum.UserWidth)
            {
                // The user width is seeded only when the layout actually changes, from the default
                // page size. For example, width 2100 gives 210.0.
                if (isLayoutChanged)
                {
                    var pageSize = this._pageSizeList.FirstOrDefault(x => x.IsDefault);
                    if (pageSize != null)
                    {
                        this.SetUserWidth(pageSize.Width / 10m);//デフォルト値セット
                    }
                }

                this.ClearActiveDefinedSize();
                this.ClearUserHeight();
            }
            else if (this._activeLayout == LayoutEnum.UserHeight)
            {
                if (isLayoutChanged)
                {
                    var pageSize = this._pageSizeList.FirstOrDefault(x => x.IsDefault);
                    if (pageSize != null)
                    {
                        this.SetUserHeight(pageSize.Height / 10m);  //デフォルト値セット
                    }
                }

                this.ClearActiveDefinedSize();
                this.ClearUserWidth();
            }
            else
            {
                // OriginalSize and any other layout turn reduce and enlarge off in the driver.
                int zoom = PICEX_REDUCE_ENLARGE_DISABLE;
                this._drvSetting.SetReduceEnlarge(zoom, 0);
                this.ClearActiveDefinedSize();
                this.ClearUserWidthAndHeight();
            }

            this.UpdateAutoRotateEnabled();
            this.UpdateSourceList();
            this.SetActiveSource(this._activeSource);
            this.UpdateSourceEnabled();
            this.UpdateBorderlessEnabled();

            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.ActiveLayout)));
        }

        /// <summary>
        /// Falls back to the default page size when the id is not offered for the active source. In
        /// the DefinedSize layout it also tells the driver to fit to that size. Each source is then
        /// marked selectable only if it offers the size and the size is enabled there. If the
        /// active source became unselectable, the first selectable one is picked.
        /// </summary>
        private void SetActiveDefinedSize(int value)
        {
            this._activeDefinedSize = value;
            if (this._pageSizeList.Any(x => x.Value == this._activeDefinedSize))
            {
                Log.Current.Debug($"SetActiveDefinedSize({value})");
            }
            else
            {
                var def = this._pageSizeList.FirstOrDefault(x => x.IsDefault);
                if (def != null)
                {
                    this._activeDefinedSize = def.Value;
                }

                Log.Current.Debug($"SetActiveDefinedSize({value}->{this._activeDefinedSize})");
            }

            // 横方向でもかまわずPICに突っ込む。固定枚葉紙を影響させない
            if (this._activeLayout == LayoutEnum.DefinedSize)
            {
                int zoom = PICEX_REDUCE_ENLARGE_FITTOPAGE;
                this._drvSetting.SetReduceEnlarge(zoom, this._activeDefinedSize);
            }

            // Needs _pageSizeListAll to be built; UpdatePageSizeList builds it whenever a source
            // is active.
            foreach (var pair in this._pageSizeListAll)
            {
                var sourceId = pair.Key;
                var pageSizes = pair.Value;
                var src = this._sourceList.FirstOrDefault(x => x.Value == sourceId);
                if (src != null)
                {
                    var pageSize = pageSizes.FirstOrDefault(x => x.Value == this._activeDefinedSize);
                    if (pageSize != null && pageSize.IsEnabled)
                    {
                        src.IsSelectable = true;
                    }
                    else
                    {
                        src.IsSelectable = false;
                    }
                }
            }

            {
                var src = this._sourceList.FirstOrDefault(x => (!x.IsSelectable) && x.Value == this._activeSource);
                if (src != null)
                {
                    var defSource = this._sourceList.FirstOrDefault(x => x.IsSelectable);
                    if (defSource != null)
                    {
                        this.SetActiveSource(defSource.Value);
                    }
                }
            }

            this.UpdateBorderlessEnabled();

            // The change notification is queued to the application dispatcher, so it arrives after
            // the current call returns. Application.Current must exist.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.ActiveDefinedSize)));
            }));
        }

        private void ClearActiveDefinedSize()
        {
            this._activeDefinedSize = 0;
            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.ActiveDefinedSize)));
        }

        /// <summary>
        /// The value is stored only in the UserWidth layout and is clamped to the range from
        /// UpdateUserDefinedPaperSizeRange; in any other layout it is ignored, but PropertyChanged
        /// is still raised. Before that range is loaded both bounds are 0, so any positive value
        /// becomes 0. With min 89.0, setting 50 gives 89.0.
        /// </summary>
        private void SetUserWidth(decimal value)
        {
            Log.Current.Debug($"SetUserWidth({value})");
            if (this._activeLayout == LayoutEnum.UserWidth)
            {
                this._userWidth = value;
                if (this._userWidth < this._minUserWidth)
                {
                    Log.Current.Debug($"SetUserHeight(Correct {this._userWidth:#.0} -> {this._minUserWidth:#.0})");
                    this._userWidth = this._minUserWidth;
                }
                else if (this._userWidth > this._maxUserWidth)
                {
                    Log.Current.Debug($"SetUserHeight(Correct {this._userWidth:#.0} -> {this._maxUserWidth:#.0})");
                    this._userWidth = this._maxUserWidth;
                }
            }

            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.UserWidth)));
        }

        /// <summary>
        /// Same as SetUserWidth, for height and the UserHeight layout.
        /// </summary>
        private void SetUserHeight(decimal value)
        {
            Log.Current.Debug($"SetUserHeight({value})");
            if (this._activeLayout == LayoutEnum.UserHeight)
            {
                this._userHeight = value;
                if (this._userHeight < this._minUserHeight)
                {
                    Log.Current.Debug($"SetUserHeight(Correct {this._userHeight:#.0} -> {this._minUserHeight:#.0})");
                    this._userHeight = this._minUserHeight;
                }
                else if (this._userHeight > this._maxUserHeight)
                {
                    Log.Current.Debug($"SetUserHeight(Correct {this._userHeight:#.0} -> {this._maxUserHeight:#.0})");
                    this._userHeight = this._maxUserHeight;
                }
            }

            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.UserHeight)));
        }

        private void ClearUserWidth()
        {
            this._userWidth = 0;
            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.UserWidth)));
        }

        private void ClearUserHeight()
        {
            this._userHeight = 0;
            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.UserHeight)));
        }

        private void ClearUserWidthAndHeight()
        {
            this.ClearUserWidth();
            this.ClearUserHeight();
        }

        /// <summary>
        /// Nothing checks IsBorderlessEnabled here; the value goes straight to SetNoMargin. The
        /// auto-cut list is rebuilt with a flag saying whether the value changed, so the active cut
        /// can move between borderless and normal ids.
        /// </summary>
        private void SetBorderless(bool value)
        {
            Log.Current.Debug($"SetBorderless({value})");
            bool isBorderlessChanged = (value != this._isBorderless);
            this._isBorderless = value;
            this._drvSetting.SetNoMargin(this._isBorderless, 1);
            this.UpdateAutoCutList(isBorderlessChanged);
            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.IsBorderless)));
        }

        /// <summary>
        /// Disabling borderless also turns it off. The notification is raised even when the value
        /// did not change.
        /// </summary>
        private void SetBorderlessEnabled(bool value)
        {
            Log.Current.Debug($"SetBorderlessEnabled({value})");
            if (this._isBorderlessEnabled != value)
            {
                this._isBorderlessEnabled = value;
                if (this._isBorderlessEnabled == false && this._isBorderless == true)
                {
                    this.SetBorderless(false);
                }
            }

            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.IsBorderlessEnabled)));
        }

        /// <summary>
        /// For printers flagged with _isForceUserPaperID, roll layouts never report borderless
        /// support. In every other case the driver's answer for the page size id is used.
        /// </summary>
        public bool IsSupportPaperBorderless(int pageSizeId)
        {

            if (_isForceUserPaperID)
            {
                if (_activeLayout == LayoutEnum.RollPaperShort || _activeLayout == LayoutEnum.RollPaperLong)
                {
                    return false;
                }
            }
            return this._drvSpec.IsSupportPaperBorderless(pageSizeId);
        }

        /// <summary>
        /// Losing printer support disables borderless, which in turn turns it off.
        /// </summary>
        private void SetSupportBorderlessPrinter(bool value)
        {
            Log.Current.Debug($"SetSupportBorderlessPrinter({value})");
            this._isSupportBorderlessPrinter = value;
            if (this._isSupportBorderlessPrinter == false)
            {
                this.SetBorderlessEnabled(false);
            }

            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.IsSupportBorderlessPrinter)));
        }

        /// <summary>
        /// The value is written to the driver at once. SetInputSizeToPIC overrides the driver value
        /// for roll paper.
        /// </summary>
        private void SetAutoRotate(bool value)
        {
            Log.Current.Debug($"SetAutoRotate({value})");
            this._isAutoRotate = value;
            this._drvSetting.AutoRotate = this._isAutoRotate;
            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.IsAutoRotate)));
        }

        private void SetAutoRotateEnabled(bool value)
        {
            this._isAutoRotateEnabled = value;
            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.IsAutoRotateEnabled)));
        }

        /// <summary>
        /// Only stored and reported; nothing here writes it to the driver.
        /// </summary>
        private void SetActivePrintPendingCondition(PrintPendingConditionEnum value)
        {
            Log.Current.Debug($"SetPrintPendingCondition({value})");
            this._activePrintPendingCondition = value;

            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.ActivePrintPendingCondition)));
        }

        private void SetPrintPreview(bool value)
        {
            Log.Current.Debug($"SetPrintPreview({value})");
            this._isPrintPreview = value;
            this._drvSetting.Preview = this._isPrintPreview;
            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.IsPrintPreview)));
        }

        private void SetPrintPreviewEnabled(bool value)
        {
            Log.Current.Debug($"SetPrintPreviewEnabled({value})");
            this._isPrintPreviewEnabled = value;
            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.IsPrintPreviewEnabled)));
        }

        /// <summary>
        /// Reads the driver's preview flag back into the field without writing it, so the UI
        /// follows a change made inside the driver.
        /// </summary>
        public void ApplyPrinterPreviewFromPIC()
        {
            this._isPrintPreview = this._drvSetting.Preview;
            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.IsPrintPreview)));
        }

        /// <summary>
        /// Turning the PS unit on disables and clears high quality and preview, and reduces the
        /// media list to the single 0 entry; SetActiveMediaType(0) then sends the printer's media
        /// id. Turning it off re-enables both controls but does not restore their earlier values,
        /// and reapplies the stored media id.
        /// </summary>
        private void SetPSUnit(bool value)
        {
            //機種ではない場合は強制 FALSE
            if (!this.IsSupportPSUnit)
            {
                this._isPSUnit = false;
            }
            else
            {
                this._isPSUnit = value;
            }

            Log.Current.Debug($"SetPSUnit({this._isPSUnit})");

            //PSユニット切り替え
            if (this.IsPSUnit)
            {
                this.SetHighQualityEnabled(false);
                this.SetHighQuality(false);
                this.SetPrintPreviewEnabled(false);
                this.SetPrintPreview(false);

                // メディア設定はプリンター設定固定でRIP出力
                this.UpdateMediaList();
                this.SetActiveMediaType(0);
            }
            else
            {
                this.SetHighQualityEnabled(true);
                this.SetPrintPreviewEnabled(true);
                this.UpdateMediaList();
                this.SetActiveMediaType(this._activeMediaType);
            }

            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.IsPSUnit)));
        }

        /// <summary>
        /// Losing support forces the PS unit off, with the media and quality changes described in
        /// SetPSUnit.
        /// </summary>
        private void SetSupportPSUnit(bool value)
        {
            Log.Current.Debug($"SetSupportPSUnit({value})");
            this._isSupportPSUnit = value;
            if (this._isSupportPSUnit == false)
            {
                this.SetPSUnit(false);
            }

            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.IsSupportPSUnit)));
        }

        private void SetDefaultSupportPSUnit(bool value)
        {
            Log.Current.Debug($"SetDefaultSupportPSUnit({value})");
            this._isDefaultSupportPSUnit = value;
            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.IsDefaultSupportPSUnit)));
        }

        /// <summary>
        /// In a roll layout, a non-roll id is replaced by the first roll source. For example, 7 in
        /// RollPaperLong becomes the first listed roll id. An id not in SourceList falls back to
        /// the list default. The driver then gets the source and the current roll width id, and
        /// media and page sizes are rebuilt because both depend on the source.
        /// </summary>
        private void SetActiveSource(int value)
        {
            //ロール同士を分断しないようにロールに関してはセットさせる
            if (this.ConvertSourceKind(value) != PrinterInfo.SourceKindEnum.RollPaper
                && (this._activeLayout == LayoutEnum.RollPaperShort
                    || this._activeLayout == LayoutEnum.RollPaperLong))
            {
                var s = this._sourceList.FirstOrDefault(x => x.SourceKind == PrinterInfo.SourceKindEnum.RollPaper);
                this._activeSource = s.Value;
                Log.Current.Debug($"SetActiveSource(followed layout {value}->{this._activeSource})");
            }
            else
            {
                this._activeSource = value;
            }

            if (this._sourceList.Any(x => x.Value == this._activeSource))
            {
                Log.Current.Debug($"SetActiveSource({value})");
            }
            else
            {
                var def = this._sourceList.FirstOrDefault(x => x.IsDefault);
                if (def != null)
                {
                    this._activeSource = def.Value;
                }

                Log.Current.Debug($"SetActiveSource({value}->{this._activeSource})");
            }

            this._activeSourceKind = this.ConvertSourceKind(this._activeSource);
            this._activeSourceName = this._drvSpec.ToSourceName(this._activeSource);

            this._drvSetting.SourceID = this._activeSource;
            this._drvSetting.RollSizeID = this.RollWidthId;
            this.UpdateMediaList();
            this.SetActiveMediaType(this._activeMediaType);

            this.UpdatePageSizeList();
            if (this._activeLayout == LayoutEnum.DefinedSize)
            {
                this.SetActiveDefinedSize(this._activeDefinedSize);
            }

            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.ActiveSourceKind)));
            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.IsRollPaper)));
            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.ActiveSource)));
            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.ActiveSourceName)));
        }

        private void SetSourceEnabled(bool value)
        {
            this._isSourceEnabled = value;
            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.IsSourceEnabled)));
        }

        /// <summary>
        /// The name changes only when the id is in MediaList; otherwise the previous name is kept.
        /// The driver media id is chosen in order: with a PS unit, the printer's media; then any
        /// non-zero id; then, for a Manual source with id 0, the list default, which is stored in
        /// the fields but not written to the driver; otherwise the printer's media. The quality
        /// list depends on the media, so it is rebuilt last.
        /// </summary>
        private void SetActiveMediaType(int value)
        {
            Log.Current.Debug($"SetActiveMediaType({value})");
            this._activeMediaType = value;

            var mt = this._mediaList.FirstOrDefault(x => x.Value == this._activeMediaType);
            if (mt != null)
            {
                this._activeMediaTypeName = mt.Name;
            }

            if (this.IsPSUnit)
            {
                this._drvSetting.MediaID = this.PrinterInfo.MediaId;
            }
            else if (this._activeMediaType != 0)
            {
                this._drvSetting.MediaID = this._activeMediaType;
            }
            else if (this.ActiveSourceKind == PrinterInfo.SourceKindEnum.Manual)
            {
                var defaultMedia = this._mediaList.FirstOrDefault(x => x.IsDefault);
                if (defaultMedia != null)
                {
                    this._activeMediaType = defaultMedia.Value;
                    this._activeMediaTypeName = defaultMedia.Name;
                }
            }
            else
            {
                this._drvSetting.MediaID = this.PrinterInfo.MediaId;
            }
            Log.Current.Debug($"SetActiveMediaType(PIC={this._drvSetting.MediaID})");

            this.UpdateQualityList();

            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.ActiveMediaType)));
            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.ActiveMediaTypeName)));
        }

        /// <summary>
        /// Writes only the driver media id; _activeMediaType and its name stay unchanged, so
        /// ActiveMediaType can differ from the driver afterwards.
        /// </summary>
        private void SetActiveMediaTypeForPrintTarget(int value)
        {
            Log.Current.Debug($"SetActiveMediaTypeForPrintTarget({value})");
            this._drvSetting.MediaID = value;
            this.UpdateQualityList();
        }

        /// <summary>
        /// For each target, sets the ink and a color-management mode and may swap the driver's
        /// media within a lineDrawType pair. Key-to-value moves happen for the CAD and black
        /// targets and for Standard when _isLineDrawDefault is set; value-to-key moves happen for
        /// GIS and poster targets and otherwise for Standard. A mode the driver does not list falls
        /// back to DCM_DEFAULT or DCM_AUTO, depending on the target.
        /// </summary>
        private void SetActivePrintTarget(PrintTargetEnum value)
        {
            Log.Current.Debug($"SetActivePrintTarget({value})");
            this._activePrintTarget = value;

            Dictionary<int, int> lineDrawType = new Dictionary<int, int>
            {
                { 1,   332 },
                { 391, 392 },
                { 393, 424 },
                { 330, 334 },
                { 422, 423 }
            };

            int[] epsonBondTypes = { 306, 274, 318, 422, 327 };

            int[] CADpapers = { 332, 392, 424, 334, 423, 333, 394, 425, 436 };

            int color = 0;
            int colorManageType = 0;
            // The target acts on the media currently in the driver, which SetActivePrintTarget may
            // itself change through SetActiveMediaTypeForPrintTarget.
            int curMediaId = this._drvSetting.MediaID;

            switch (this._activePrintTarget)
            {
                case PrintTargetEnum.Standard:
                case PrintTargetEnum.PrinterSettings_Color:
                    {
                        color = PIC_INK_COLOR;
                        this._drvSetting.Color = color;

                        // For example, media 1 moves to 332 and gets the CAD mode; if the driver
                        // does not list CAD, the mode becomes DCM_AUTO. A media id in the bond
                        // list and not in CADpapers keeps mode 0 and also ends on DCM_AUTO.
                        if (this._isLineDrawDefault) //モノクロ時でユーザー設定がカラー細線確認の場合はモノクロになる。
                        {
                            if (lineDrawType.ContainsKey(curMediaId))
                            {
                                //メディア再選択
                                int newMediaId = lineDrawType[curMediaId];
                                this.SetActiveMediaTypeForPrintTarget(newMediaId);
                                curMediaId = this._drvSetting.MediaID;
                                colorManageType = PIC_COLORMANAGEMENTEX_CAD;
                            }
                            else if (CADpapers.Contains(curMediaId))
                            {
                                colorManageType = PIC_COLORMANAGEMENTEX_CAD;
                            }
                            else if (!epsonBondTypes.Contains(curMediaId))
                            {
                                colorManageType = PIC_COLORMANAGEMENTEX_DCM_DEFAULT;
                            }

                            if (colorManageType == 0
                                || !this._drvSpec.ColorManagementExList.Contains(colorManageType))
                            {
                                colorManageType = PIC_COLORMANAGEMENTEX_DCM_AUTO;
                            }

                            this._drvSetting.ColorManagementEx = colorManageType;
                        }
                        else
                        {
                            // Without that flag a line-drawing media is moved back to its regular
                            // id. Media in epsonBondTypes keep mode 0 and end on DCM auto.
                            if (lineDrawType.ContainsValue(curMediaId))
                            {
                                //メディア再選択
                                int newMediaId = lineDrawType.First(x => x.Value == curMediaId).Key;
                                this.SetActiveMediaTypeForPrintTarget(newMediaId);
                                curMediaId = this._drvSetting.MediaID;

                                // Printers flagged _isOperaRoll use the EPSTD LUT mode where other
                                // printers use DCM default.
                                if (this._isOperaRoll)
                                {
                                    colorManageType = PIC_COLORMANAGEMENTEX_EPSTD_LUT;
                                }
                                else
                                {
                                    colorManageType = PIC_COLORMANAGEMENTEX_DCM_DEFAULT;
                                }
                            }
                            else if (!epsonBondTypes.Contains(curMediaId))
                            {
                                if (this._isOperaRoll)
                                {
                                    colorManageType = PIC_COLORMANAGEMENTEX_EPSTD_LUT;
                                }
                                else
                                {
                                    colorManageType = PIC_COLORMANAGEMENTEX_DCM_DEFAULT;
                                }
                            }

                            if (colorManageType == 0
                                || !this._drvSpec.ColorManagementExList.Contains(colorManageType))
                            {
                                colorManageType = PIC_COLORMANAGEMENTEX_DCM_AUTO;
                            }

                            this._drvSetting.ColorManagementEx = colorManageType;
                        }

                        break;
                    }
                // Black targets fall back to DCM_DEFAULT, not DCM_AUTO. For example, media 306 is
                // neither a key nor a CAD paper, so the mode stays 0 and becomes DCM_DEFAULT.
                case PrintTargetEnum.CAD_Black:
                case PrintTargetEnum.PrinterSettings_Black:
                    {
                        color = PIC_INK_BLACK;
                        this._drvSetting.Color = color;

                        if (lineDrawType.ContainsKey(curMediaId))
                        {
                            //メディア再選択
                            int newMediaId = lineDrawType[curMediaId];
                            this.SetActiveMediaTypeForPrintTarget(newMediaId);
                            curMediaId = this._drvSetting.MediaID;

                            colorManageType = PIC_COLORMANAGEMENTEX_CAD;
                        }
                        else if (CADpapers.Contains(curMediaId))
                        {
                            colorManageType = PIC_COLORMANAGEMENTEX_CAD;
                        }

                        if (colorManageType == 0
                            || !this._drvSpec.ColorManagementExList.Contains(colorManageType))
                        {
                            colorManageType = PIC_COLORMANAGEMENTEX_DCM_DEFAULT;
                        }

                        this._drvSetting.ColorManagementEx = colorManageType;
                        break;
                    }
                // Same media handling as CAD_Black, but any media outside the bond list gets
                // DCM_DEFAULT first and the final fallback is DCM_AUTO.
                case PrintTargetEnum.CAD_Color:
                    {
                        color = PIC_INK_COLOR;
                        this._drvSetting.Color = color;

                        if (lineDrawType.ContainsKey(curMediaId))
                        {
                            //メディア再選択
                            int newMediaId = lineDrawType[curMediaId];
                            this.SetActiveMediaTypeForPrintTarget(newMediaId);
                            curMediaId = this._drvSetting.MediaID;

                            colorManageType = PIC_COLORMANAGEMENTEX_CAD;
                        }
                        else if (CADpapers.Contains(curMediaId))
                        {
                            colorManageType = PIC_COLORMANAGEMENTEX_CAD;
                        }
                        else if (!epsonBondTypes.Contains(curMediaId))
                        {
                            colorManageType = PIC_COLORMANAGEMENTEX_DCM_DEFAULT;
                        }

                        if (colorManageType == 0
                            || !this._drvSpec.ColorManagementExList.Contains(colorManageType))
                        {
                            colorManageType = PIC_COLORMANAGEMENTEX_DCM_AUTO;
                        }

                        this._drvSetting.ColorManagementEx = colorManageType;
                        break;
                    }
                // Two-level black ink with the CAD_Black media and fallback rules.
                case PrintTargetEnum.CAD_Bi:
                    {
                        color = PIC_INK_BLACK_BI;
                        this._drvSetting.Color = color;

                        if (lineDrawType.ContainsKey(curMediaId))
                        {
                            //メディア再選択
                            int newMediaId = lineDrawType[curMediaId];
                            this.SetActiveMediaTypeForPrintTarget(newMediaId);
                            curMediaId = this._drvSetting.MediaID;

                            colorManageType = PIC_COLORMANAGEMENTEX_CAD;

                        }
                        else if (CADpapers.Contains(curMediaId))
                        {
                            colorManageType = PIC_COLORMANAGEMENTEX_CAD;
                        }

                        if (colorManageType == 0
                            || !this._drvSpec.ColorManagementExList.Contains(colorManageType))
                        {
                            colorManageType = PIC_COLORMANAGEMENTEX_DCM_DEFAULT;
                        }

                        this._drvSetting.ColorManagementEx = colorManageType;
                        break;
                    }
                // Moves a paired media back to its key, always asks for the GIS mode and uses
                // DCM_DEFAULT if the driver lacks it.
                case PrintTargetEnum.GIS_Black:
                    {
                        color = PIC_INK_BLACK;
                        this._drvSetting.Color = color;

                        if (lineDrawType.ContainsValue(curMediaId))
                        {
                            //メディア再選択
                            int newMediaId = lineDrawType.First(x => x.Value == curMediaId).Key;
                            this.SetActiveMediaTypeForPrintTarget(newMediaId);
                            curMediaId = this._drvSetting.MediaID;

                            colorManageType = PIC_COLORMANAGEMENTEX_GIS;
                        }
                        else
                        {
                            colorManageType = PIC_COLORMANAGEMENTEX_GIS;
                        }

                        if (!this._drvSpec.ColorManagementExList.Contains(colorManageType))
                        {
                            colorManageType = PIC_COLORMANAGEMENTEX_DCM_DEFAULT;
                        }

                        this._drvSetting.ColorManagementEx = colorManageType;
                        break;
                    }
                // Opera-roll printers ask for EPSTD LUT, others for GIS, whether or not the media
                // was moved back.
                case PrintTargetEnum.GIS_Color:
                    {
                        color = PIC_INK_COLOR;
                        this._drvSetting.Color = color;

                        if (lineDrawType.ContainsValue(curMediaId))
                        {
                            //メディア再選択
                            int newMediaId = lineDrawType.First(x => x.Value == curMediaId).Key;
                            this.SetActiveMediaTypeForPrintTarget(newMediaId);
                            curMediaId = this._drvSetting.MediaID;

                            if (this._isOperaRoll)
                            {
                                colorManageType = PIC_COLORMANAGEMENTEX_EPSTD_LUT;
                            }
                            else
                            {
                                colorManageType = PIC_COLORMANAGEMENTEX_GIS;
                            }
                        }
                        else
                        {
                            if (this._isOperaRoll)
                            {
                                colorManageType = PIC_COLORMANAGEMENTEX_EPSTD_LUT;
                            }
                            else
                            {
                                colorManageType = PIC_COLORMANAGEMENTEX_GIS;
                            }
                        }

                        // This is two steps. An unsupported mode falls to DCM default unless the
                        // media is in epsonBondTypes, and anything still unsupported then falls to
                        // DCM auto.
                        if (!this._drvSpec.ColorManagementExList.Contains(colorManageType)
                            && !epsonBondTypes.Contains(curMediaId))
                        {
                            colorManageType = PIC_COLORMANAGEMENTEX_DCM_DEFAULT;
                        }

                        if (!this._drvSpec.ColorManagementExList.Contains(colorManageType))
                        {
                            colorManageType = PIC_COLORMANAGEMENTEX_DCM_AUTO;
                        }

                        this._drvSetting.ColorManagementEx = colorManageType;
                        break;
                    }
                // Asks for the GRPH LUT mode, then tries DCM_DEFAULT, then DCM_AUTO, each only if
                // the previous one is not listed by the driver.
                case PrintTargetEnum.Poster_Color:
                    {
                        color = PIC_INK_COLOR;
                        this._drvSetting.Color = color;

                        if (lineDrawType.ContainsValue(curMediaId))
                        {
                            //メディア再選択
                            int newMediaId = lineDrawType.First(x => x.Value == curMediaId).Key;
                            this.SetActiveMediaTypeForPrintTarget(newMediaId);
                            curMediaId = this._drvSetting.MediaID;

                            colorManageType = PIC_COLORMANAGEMENTEX_GRPH_LUT;
                        }
                        else
                        {
                            colorManageType = PIC_COLORMANAGEMENTEX_GRPH_LUT;
                        }

                        if (!this._drvSpec.ColorManagementExList.Contains(colorManageType))
                        {
                            colorManageType = PIC_COLORMANAGEMENTEX_DCM_DEFAULT;
                        }

                        if (!this._drvSpec.ColorManagementExList.Contains(colorManageType))
                        {
                            colorManageType = PIC_COLORMANAGEMENTEX_DCM_AUTO;
                        }

                        this._drvSetting.ColorManagementEx = colorManageType;
                        break;
                    }
                // The GIS mode is requested only when the media was moved back. Any other media
                // keeps mode 0, which becomes DCM_DEFAULT.
                case PrintTargetEnum.Poster_Black:
                    {
                        color = PIC_INK_BLACK;
                        this._drvSetting.Color = color;

                        if (lineDrawType.ContainsValue(curMediaId))
                        {
                            //メディア再選択
                            int newMediaId = lineDrawType.First(x => x.Value == curMediaId).Key;
                            this.SetActiveMediaTypeForPrintTarget(newMediaId);
                            curMediaId = this._drvSetting.MediaID;
                            colorManageType = PIC_COLORMANAGEMENTEX_GIS;
                        }

                        if (colorManageType == 0
                            || !this._drvSpec.ColorManagementExList.Contains(colorManageType))
                        {
                            colorManageType = PIC_COLORMANAGEMENTEX_DCM_DEFAULT;
                        }

                        this._drvSetting.ColorManagementEx = colorManageType;
                        break;
                    }
                // Asks for EPSTD LUT with the same two-step fallback as GIS_Color.
                case PrintTargetEnum.Poster_Perspective:
                    {
                        color = PIC_INK_COLOR;
                        this._drvSetting.Color = color;

                        if (lineDrawType.ContainsValue(curMediaId))
                        {
                            //メディア再選択
                            int newMediaId = lineDrawType.First(x => x.Value == curMediaId).Key;
                            this.SetActiveMediaTypeForPrintTarget(newMediaId);
                            curMediaId = this._drvSetting.MediaID;

                            colorManageType = PIC_COLORMANAGEMENTEX_EPSTD_LUT;
                        }
                        else
                        {
                            colorManageType = PIC_COLORMANAGEMENTEX_EPSTD_LUT;
                        }

                        if (!this._drvSpec.ColorManagementExList.Contains(colorManageType)
                            && !epsonBondTypes.Contains(curMediaId))
                        {
                            colorManageType = PIC_COLORMANAGEMENTEX_DCM_DEFAULT;
                        }


                        if (!this._drvSpec.ColorManagementExList.Contains(colorManageType))
                        {
                            colorManageType = PIC_COLORMANAGEMENTEX_DCM_AUTO;
                        }

                        this._drvSetting.ColorManagementEx = colorManageType;
                        break;
                    }
            }

            Log.Current.Debug($"SetActivePrintTarget(Color={color})");
            Log.Current.Debug($"SetActivePrintTarget(ColorManagementEx={colorManageType})");

            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.ActivePrintTarget)));
        }

        /// <summary>
        /// On selects the quality flagged IsMostHigh, the one with the largest id. Off restores the
        /// quality flagged IsDefault, the one the driver had when UpdateQualityList last ran, and
        /// writes it only if it differs. Both do nothing when the quality list is empty.
        /// </summary>
        private void SetHighQuality(bool value)
        {
            Log.Current.Debug($"SetHighQuality({value})");
            this._isHighQuality = value;
            if (this._isHighQuality)
            {
                var hqQuality = this._qualityList.FirstOrDefault(x => x.IsMostHigh);
                if (hqQuality != null)
                {
                    this._drvSetting.QualityID = hqQuality.Value;
                    Log.Current.Debug($"SetHighQuality({hqQuality.Value}({hqQuality.Name}))");
                }
            }
            else
            {
                var defaultQuality = this._qualityList.FirstOrDefault(x => x.IsDefault);
                if (defaultQuality != null)
                {
                    if (defaultQuality.Value != this._drvSetting.QualityID)
                    {
                        this._drvSetting.QualityID = defaultQuality.Value;
                        Log.Current.Debug($"SetHighQuality(default)({defaultQuality.Value}({defaultQuality.Name})");
                    }
                }
            }

            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.IsHighQuality)));
        }

        private void SetHighQualityEnabled(bool value)
        {
            Log.Current.Debug($"SetHighQualityEnabled({value})");
            this._isHighQualityEnabled = value;
            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.IsHighQualityEnabled)));
        }

        /// <summary>
        /// Writes the driver at once without checking AutoCutList, so a cut that is not listed is
        /// still sent.
        /// </summary>
        private void SetActiveAutoCut(int value)
        {
            Log.Current.Debug($"SetActiveAutoCut({value})");
            this._activeAutoCut = value;
            this._drvSetting.AutoCut = this._activeAutoCut;
            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.ActiveAutoCut)));
        }

        private void SetPrintPageLine(bool value)
        {
            Log.Current.Debug($"SetPrintPageLine({value})");
            this._isPrintPageLine = value;
            this._drvSetting.PageLine = this._isPrintPageLine;
            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.IsPrintPageLine)));
        }

        #region Update

        /// <summary>
        /// Lists each roll name the driver offers together with its roll size id.
        /// </summary>
        private void UpdateRollSizeList()
        {
            var list = this._rollSizeList;
            list.Clear();

            foreach (var rollSize in this._drvSpec.RollSizeList)
            {
                var item = new RollSizeType
                {
                    Name = rollSize,
                    Value = this._drvSpec.ToRollSizeID(rollSize),
                };
                list.Add(item);
            }

            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.RollSizeList)));
        }

        /// <summary>
        /// Builds the six fixed layouts from resource strings and marks the first entry as default;
        /// SetActiveLayout falls back to it.
        /// </summary>
        private void UpdateLayoutList()
        {
            var layout = new Dictionary<LayoutEnum, string>();
            layout.Add(LayoutEnum.OriginalSize, Resources.IDS_Details_Preset_Layout_OriginalSize);
            layout.Add(LayoutEnum.RollPaperShort, Resources.IDS_Details_Preset_Layout_RollPaperShortWidth);
            layout.Add(LayoutEnum.RollPaperLong, Resources.IDS_Details_Preset_Layout_RollPaperLongWidth);
            layout.Add(LayoutEnum.DefinedSize, Resources.IDS_Details_Preset_Layout_OutputSize);
            layout.Add(LayoutEnum.UserWidth, Resources.IDS_Details_Preset_Layout_SpecifyWidth);
            layout.Add(LayoutEnum.UserHeight, Resources.IDS_Details_Preset_Layout_SpecifyLength);

            var list = this._layoutList;
            list.Clear();
            foreach (var kv in layout)
            {
                var item = new LayoutType
                {
                    Name = kv.Value,
                    Value = kv.Key,
                };
                list.Add(item);
            }

            if (list.Count > 0)
            {
                list.First().IsDefault = true;
            }

            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.LayoutList)));
        }

        /// <summary>
        /// The driver's PageSizeList depends on its current source, so each source is selected in
        /// turn to read its sizes. The saved source is restored at the end. The user-defined id is
        /// skipped and the first size of each source is marked default.
        /// </summary>
        private Dictionary<int, List<PageSizeType>> GetPageSizeLists()
        {
            var pageSizeLists = new Dictionary<int, List<PageSizeType>>();

            int activeSourceSave = this._drvSetting.SourceID;

            foreach (var source in this._sourceList)
            {
                var pageSizes = new List<PageSizeType>();

                this._drvSetting.SourceID = source.Value;

                var sourcePageSizeList = this._drvSpec.PageSizeList;
                foreach (var pageSizeName in sourcePageSizeList)
                {
                    var id = this._drvSpec.ToPageSizeID(pageSizeName);
                    if (id != PIC_PAGE_USERDEFINED_TEMP)
                    {
                        int height = 0;
                        int width = 0;
                        bool isEnabled = false;

                        this._drvSpec.ToPageSizeName(id, out height, out width, out isEnabled);
                        var pageSize = new PageSizeType
                        {
                            Name = pageSizeName,
                            Value = id,
                            Width = width,
                            Height = height,
                            IsEnabled = isEnabled,
                        };
                        pageSizes.Add(pageSize);
                    }
                }

                if (pageSizes.Count > 0)
                {
                    pageSizes.First().IsDefault = true;
                }

                pageSizeLists.Add(source.Value, pageSizes);
            }

            if (this._drvSetting.SourceID != activeSourceSave)
            {
                this._drvSetting.SourceID = activeSourceSave;
            }

            return pageSizeLists;
        }

        /// <summary>
        /// Reuses the cache unless it is missing or lacks the active source, in which case every
        /// source is read again. An inactive source (0) gives an empty list.
        /// </summary>
        private void UpdatePageSizeList()
        {
            var list = this._pageSizeList;
            list.Clear();

            if (this._activeSource != 0)
            {
                if (this._pageSizeListAll == null || this._pageSizeListAll.ContainsKey(this._activeSource) == false)
                {
                    this._pageSizeListAll = this.GetPageSizeLists();
                }

                if (this._pageSizeListAll.ContainsKey(this._activeSource))
                {
                    var pslist = this._pageSizeListAll[this._activeSource];
                    list.AddRange(pslist);
                }
            }

            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.PageSizeList)));

            var defSize = this._pageSizeList.FirstOrDefault(x => x.IsDefault);
            if (defSize != null)
            {
                // Seeds empty user sizes from the default page size. The division is integer
                // division, so width 2975 gives 297.
                if (this._userWidth == 0)
                {
                    this.SetUserWidth(defSize.Width / 10);
                }

                if (this._userHeight == 0)
                {
                    this.SetUserHeight(defSize.Height / 10);
                }
            }
        }

        /// <summary>
        /// The error code is only logged; the returned range is applied as it is. Driver values are
        /// divided by 10, for example 890 gives 89.0. Stored user sizes outside the new range are
        /// then corrected through the setters, which store them only in the matching layout.
        /// </summary>
        private void UpdateUserDefinedPaperSizeRange()
        {
            int minWidth = 0;
            int minHeight = 0;
            int maxWidth = 0;
            int maxHeight = 0;
            var err = this._drvSpec.GetUserDefinedPaperSizeRange(ref minHeight, ref minWidth, ref maxHeight, ref maxWidth);
            this.MinUserWidth = (decimal)minWidth / 10;
            this.MinUserHeight = (decimal)minHeight / 10;
            this.MaxUserWidth = (decimal)maxWidth / 10;
            this.MaxUserHeight = (decimal)maxHeight / 10;
            Log.Current.Debug($"UpdateUserDefinedPaperSizeRange({err}), Min({this.MinUserWidth:#.0},{this.MinUserHeight:#.0}),Max({this.MaxUserWidth:#.0},{this.MaxUserHeight:#.0})");

            if (this._userWidth < this.MinUserWidth)
            {
                Log.Current.Debug($"UpdateUserDefinedPaperSizeRange, Correct UserWidth {this._userWidth:#.0} -> {this.MinUserWidth:#.0}");
                this.SetUserWidth(this.MinUserWidth);
            }
            else if (this._userWidth > this.MaxUserWidth)
            {
                Log.Current.Debug($"UpdateUserDefinedPaperSizeRange, Correct UserWidth {this._userWidth:#.0} -> {this.MaxUserWidth:#.0}");
                this.SetUserWidth(this.MaxUserWidth);
            }

            if (this._userHeight < this.MinUserHeight)
            {
                Log.Current.Debug($"UpdateUserDefinedPaperSizeRange, Correct UserHeight {this._userHeight:#.0} -> {this.MinUserHeight:#.0}");
                this.SetUserHeight(this.MinUserHeight);
            }
            else if (this._userHeight > this.MaxUserHeight)
            {
                Log.Current.Debug($"UpdateUserDefinedPaperSizeRange, Correct UserHeight {this._userHeight:#.0} -> {this.MaxUserHeight:#.0}");
                this.SetUserHeight(this.MaxUserHeight);
            }
        }

        /// <summary>
        /// Three fixed choices from resource strings, with Off marked as default.
        /// </summary>
        private void UpdatePrintPendingConditionList()
        {
            var printPending = new Dictionary<PrintPendingConditionEnum, string>();

            printPending.Add(PrintPendingConditionEnum.Off, Resources.IDS_Off);

            // 用紙サイズを超える場合
            printPending.Add(PrintPendingConditionEnum.SizeOver, Resources.IDS_Details_Preset_PrintPending_SizeOver);

            // 用紙サイズと異なる場合
            printPending.Add(PrintPendingConditionEnum.SizeMismatch, Resources.IDS_Details_Preset_PrintPending_SizeMisMatch);

            var list = this._printPendingConditionList;
            list.Clear();
            foreach (var kv in printPending)
            {
                var item = new PrintPendingConditionType
                {
                    Name = kv.Value,
                    Value = kv.Key,
                };
                list.Add(item);
            }

            if (list.Count > 0)
            {
                list.First().IsDefault = true;
            }

            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.PrintPendingConditionList)));
        }

        /// <summary>
        /// Keeps only the displayable source ids and, in roll layouts, only roll sources. Every
        /// item starts selectable, and the first one is the default.
        /// </summary>
        private void UpdateSourceList()
        {
            var list = this._sourceList;
            list.Clear();

            int sourceAttr = 0;
            int sourceEnlarge = 0;
            foreach (var sourceName in this._drvSpec.SourceList)
            {
                var source = this._drvSpec.ToSourceID(sourceName, out sourceAttr, out sourceEnlarge);
                if (this._displayableSourceIds.Contains(source))
                {
                    if ((this._activeLayout != LayoutEnum.RollPaperShort
                         && this._activeLayout != LayoutEnum.RollPaperLong)
                        || this.ConvertSourceKind(source) == PrinterInfo.SourceKindEnum.RollPaper)
                    {
                        var sourceItem = new Source
                        {
                            Name = sourceName,
                            Value = source,
                            Attr = sourceAttr,
                            Enlarge = sourceEnlarge,
                            SourceKind = this.ConvertSourceKind(source),
                            IsSelectable = true,
                        };

                        list.Add(sourceItem);
                    }
                }
            }

            if (list.Count > 0)
            {
                list.First().IsDefault = true;
            }

            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.SourceList)));
        }

        /// <summary>
        /// With a PS unit only the 0 entry (printer settings) is offered. Otherwise driver media
        /// are listed minus _exclusionMediaIds. A Manual source gets no 0 entry, and its lowest id
        /// is the default; other sources get the 0 entry appended last as the default.
        /// </summary>
        private void UpdateMediaList()
        {
            var list = this._mediaList;
            list.Clear();

            if (this.IsPSUnit == true)//PSユニット
            {
                list.Add(new MediaType
                {
                    Name = Resources.IDS_Details_Preset_UsePrinterSettings,
                    Value = 0,
                    IsDefault = true
                });
            }
            else
            {
                foreach (var mediaName in this._drvSpec.MediaList)
                {
                    string mediaCategory = null;
                    var mediaId = this._drvSpec.ToMediaID(mediaName, mediaCategory);
                    if (!this._exclusionMediaIds.Contains(mediaId))
                    {
                        var item = new MediaType
                        {
                            Name = mediaName,
                            Value = mediaId,
                        };
                        list.Add(item);
                    }
                }

                if (this.ActiveSourceKind == PrinterInfo.SourceKindEnum.Manual)
                {
                    if (list.Count > 0)
                    {
                        // OrderBy returns the same item objects, so the flag is set on the entry
                        // in the list.
                        list.OrderBy(x => x.Value).First().IsDefault = true;
                    }
                }
                else
                {
                    list.Add(new MediaType
                    {
                        Name = Resources.IDS_Details_Preset_UsePrinterSettings,
                        Value = 0,
                        IsDefault = true
                    });
                }
            }

            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.MediaList)));
        }

        /// <summary>
        /// The default quality is whichever entry matches the driver's current QualityID, and the
        /// highest id is marked IsMostHigh. SetHighQuality relies on both flags.
        /// </summary>
        private void UpdateQualityList()
        {
            var list = this._qualityList;
            list.Clear();
            foreach (var qualityName in this._drvSpec.QualityList)
            {
                var id = this._drvSpec.ToQualityID(qualityName);
                var item = new QualityType
                {
                    Name = qualityName,
                    Value = id,
                };
                list.Add(item);
            }

            if (list.Count > 0)
            {
                int qid = this._drvSetting.QualityID;

                var def = list.FirstOrDefault(x => x.Value == qid);
                if (def != null)
                {
                    def.IsDefault = true;
                }

                Log.Current.Debug($"DefaultQuality={def?.Value}({def?.Name})");

                list.OrderByDescending(x => x.Value).First().IsMostHigh = true;
                var hqQuality = list.First(x => x.IsMostHigh);

                Log.Current.Debug($"HighQuality={hqQuality.Value}({hqQuality.Name})");
            }
        }

        /// <summary>
        /// Borderless-only cuts are listed only while borderless is on, and the first entry is the
        /// default. After a borderless change, OFF stays OFF, while ONE, TWO or NORMAL becomes TWO
        /// with borderless on or NORMAL with it off, if that id is listed. Without a change, an
        /// unlisted active cut falls back to the default. _activeAutoCut changes here without a
        /// driver write; SetActiveAutoCut or the borderless steps in SetInputSizeToPIC write it.
        /// </summary>
        private void UpdateAutoCutList(bool isUpdatedBorderless)
        {
            var list = this._autoCutList;
            list.Clear();

            foreach (var autoCutName in this._drvSpec.AutoCutList)
            {
                var autoCutId = this._drvSpec.ToAutoCutID(autoCutName);
                if (this._isBorderless || !this._onlyBorderlessAutoCutIds.Contains(autoCutId))
                {
                    var autoCut = new AutoCutType
                    {
                        Name = autoCutName,
                        Value = autoCutId,
                    };
                    list.Add(autoCut);
                }
            }

            if (list.Count > 0)
            {
                list.First().IsDefault = true;
            }


            if (isUpdatedBorderless)
            {
                if (this._activeAutoCut == PIC_ROLLAUTOCUT_OFF)
                {
                    var autoCut = list.FirstOrDefault(x => x.Value == PIC_ROLLAUTOCUT_OFF);
                    if (autoCut != null)
                    {
                        this._activeAutoCut = autoCut.Value;
                    }
                }
                else if (this._activeAutoCut == PIC_ROLLAUTOCUT_ONE ||
                         this._activeAutoCut == PIC_ROLLAUTOCUT_TWO ||
                         this._activeAutoCut == PIC_ROLLAUTOCUT_NORMAL)
                {
                    if (this._isBorderless)
                    {
                        var autoCut = list.FirstOrDefault(x => x.Value == PIC_ROLLAUTOCUT_TWO);
                        if (autoCut != null)
                        {
                            this._activeAutoCut = autoCut.Value;
                        }
                    }
                    else
                    {
                        var autoCut = list.FirstOrDefault(x => x.Value == PIC_ROLLAUTOCUT_NORMAL);
                        if (autoCut != null)
                        {
                            this._activeAutoCut = autoCut.Value;
                        }
                    }
                }
            }
            else
            {
                if (list.FirstOrDefault(x => x.Value == this._activeAutoCut) == null)
                {
                    var def = list.FirstOrDefault(x => x.IsDefault);
                    if (def != null)
                    {
                        this._activeAutoCut = def.Value;
                    }
                }
            }

            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.AutoCutList)));
            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.ActiveAutoCut)));
        }

        private void UpdateSupportBorderlessPrinter()
        {
            var deviceId = this._picLib.GetDeviceID(this._activePrinter);
            var isSupported = this.IsBorderlessSupportedDevice(deviceId);
            this.SetSupportBorderlessPrinter(isSupported);
        }

        /// <summary>
        /// Returns false for a null or empty id and for the seven listed device ids, and true for
        /// any other id.
        /// </summary>
        public bool IsBorderlessSupportedDevice(string device)
        {
            var ret = false;
            if (!string.IsNullOrEmpty(device))
            {
                if (device.Equals("Epson SC-T5100 Series", StringComparison.OrdinalIgnoreCase)
                    || device.Equals("Epson SC-T3100 Series", StringComparison.OrdinalIgnoreCase)
                    || device.Equals("Epson SC-T3100X Series", StringComparison.OrdinalIgnoreCase)
                    || device.Equals("Epson SC-T3100D Series", StringComparison.OrdinalIgnoreCase)
                    || device.Equals("Epson SC-T2100 Series", StringComparison.OrdinalIgnoreCase)
                    || device.Equals("Epson SC-T3100M Series", StringComparison.OrdinalIgnoreCase)
                    || device.Equals("Epson SC-T5100M Series", StringComparison.OrdinalIgnoreCase))
                {
                    ret = false;
                }
                else
                {
                    ret = true;
                }
            }

            return ret;
        }

        private void UpdateSupportPSUnit()
        {
            var deviceId = this._picLib.GetDeviceID(this._activePrinter);
            var isSupported = this.IsPSUnitSupportedDevice(deviceId);
            this.SetSupportPSUnit(isSupported);
        }

        /// <summary>
        /// True only for the ten listed device ids, compared case-insensitively.
        /// </summary>
        public bool IsPSUnitSupportedDevice(string device)
        {
            var ret = false;
            if (!string.IsNullOrEmpty(device))
            {
                if (device.Equals("EPSON SC-T7700D Series", StringComparison.OrdinalIgnoreCase)
                    || device.Equals("EPSON SC-P8500D Series", StringComparison.OrdinalIgnoreCase)
                    || device.Equals("EPSON SC-T5700D Series", StringComparison.OrdinalIgnoreCase)
                    || device.Equals("EPSON SC-T3700D Series", StringComparison.OrdinalIgnoreCase)
                    || device.Equals("EPSON SC-P6500D Series", StringComparison.OrdinalIgnoreCase)
                    || device.Equals("EPSON SC-T7700DL Series", StringComparison.OrdinalIgnoreCase)
                    || device.Equals("EPSON SC-P8500DL Series", StringComparison.OrdinalIgnoreCase)
                    || device.Equals("EPSON SC-T5700DM Series", StringComparison.OrdinalIgnoreCase)
                    || device.Equals("EPSON SC-T7700DM Series", StringComparison.OrdinalIgnoreCase)
                    || device.Equals("EPSON SC-P8500DM Series", StringComparison.OrdinalIgnoreCase))
                {
                    ret = true;
                }
                else
                {
                    ret = false;
                }
            }

            return ret;
        }

        private void UpdateDefaultSupportPSUnit()
        {
            var deviceId = this._picLib.GetDeviceID(this._activePrinter);
            var isSupported = this.IsPSUnitDefaultSupportedDevice(deviceId);
            this.SetDefaultSupportPSUnit(isSupported);
        }

        /// <summary>
        /// The same ids as IsPSUnitSupportedDevice except two, so a printer can support the unit
        /// without it being the default.
        /// </summary>
        public bool IsPSUnitDefaultSupportedDevice(string device)
        {
            var ret = false;
            if (!string.IsNullOrEmpty(device))
            {
                if (device.Equals("EPSON SC-T7700D Series", StringComparison.OrdinalIgnoreCase)
                    || device.Equals("EPSON SC-P8500D Series", StringComparison.OrdinalIgnoreCase)
                    || device.Equals("EPSON SC-T5700D Series", StringComparison.OrdinalIgnoreCase)
                    || device.Equals("EPSON SC-T7700DL Series", StringComparison.OrdinalIgnoreCase)
                    || device.Equals("EPSON SC-P8500DL Series", StringComparison.OrdinalIgnoreCase)
                    || device.Equals("EPSON SC-T5700DM Series", StringComparison.OrdinalIgnoreCase)
                    || device.Equals("EPSON SC-T7700DM Series", StringComparison.OrdinalIgnoreCase)
                    || device.Equals("EPSON SC-P8500DM Series", StringComparison.OrdinalIgnoreCase))
                {
                    ret = true;
                }
                else
                {
                    ret = false;
                }
            }

            return ret;
        }

        /// <summary>
        /// PSユニットデフォルトサポートデバイスメソッド
        /// </summary>
        /// <param name="printerName"></param>
        /// <returns></returns>
        public bool IsPSUnitDefaultSupportedPrinterName(string printerName)
        {
            var deviceId = this._picLib.GetDeviceID(printerName);
            return (!string.IsNullOrEmpty(deviceId) && this.IsPSUnitDefaultSupportedDevice(deviceId));
        }

        /// <summary>
        /// The ten PS-unit ids plus two more.
        /// </summary>
        public bool IsMultiRollSupportedDevice(string device)
        {
            var ret = false;
            if (!string.IsNullOrEmpty(device))
            {
                if (device.Equals("EPSON SC-T5200D Series", StringComparison.OrdinalIgnoreCase)
                    || device.Equals("EPSON SC-T7200D Series", StringComparison.OrdinalIgnoreCase)
                    || device.Equals("EPSON SC-T7700D Series", StringComparison.OrdinalIgnoreCase)
                    || device.Equals("EPSON SC-P8500D Series", StringComparison.OrdinalIgnoreCase)
                    || device.Equals("EPSON SC-T5700D Series", StringComparison.OrdinalIgnoreCase)
                    || device.Equals("EPSON SC-T3700D Series", StringComparison.OrdinalIgnoreCase)
                    || device.Equals("EPSON SC-P6500D Series", StringComparison.OrdinalIgnoreCase)
                    || device.Equals("EPSON SC-T7700DL Series", StringComparison.OrdinalIgnoreCase)
                    || device.Equals("EPSON SC-P8500DL Series", StringComparison.OrdinalIgnoreCase)
                    || device.Equals("EPSON SC-T5700DM Series", StringComparison.OrdinalIgnoreCase)
                    || device.Equals("EPSON SC-T7700DM Series", StringComparison.OrdinalIgnoreCase)
                    || device.Equals("EPSON SC-P8500DM Series", StringComparison.OrdinalIgnoreCase))
                {
                    ret = true;
                }
                else
                {
                    ret = false;
                }
            }

            return ret;
        }

        /// <summary>
        /// The twelve listed ids get PIC_DEFAULT_ROLL_WIDTH_ID_HIROSHIGE; any other id, or none,
        /// gets PIC_DEFAULT_ROLL_WIDTH_ID.
        /// </summary>
        public int GetDefaultRollWidthId(string device)
        {
            if (!string.IsNullOrEmpty(device))
            {
                if (device.Equals("EPSON SC-T7700D Series", StringComparison.OrdinalIgnoreCase)
                    || device.Equals("EPSON SC-P8500D Series", StringComparison.OrdinalIgnoreCase)
                    || device.Equals("EPSON SC-T5700D Series", StringComparison.OrdinalIgnoreCase)
                    || device.Equals("EPSON SC-T3700D Series", StringComparison.OrdinalIgnoreCase)
                    || device.Equals("EPSON SC-T3700 Series", StringComparison.OrdinalIgnoreCase)
                    || device.Equals("EPSON SC-P6500D Series", StringComparison.OrdinalIgnoreCase)
                    || device.Equals("EPSON SC-P6500 Series", StringComparison.OrdinalIgnoreCase)
                    || device.Equals("EPSON SC-T7700DL Series", StringComparison.OrdinalIgnoreCase)
                    || device.Equals("EPSON SC-P8500DL Series", StringComparison.OrdinalIgnoreCase)
                    || device.Equals("EPSON SC-T5700DM Series", StringComparison.OrdinalIgnoreCase)
                    || device.Equals("EPSON SC-T7700DM Series", StringComparison.OrdinalIgnoreCase)
                    || device.Equals("EPSON SC-P8500DM Series", StringComparison.OrdinalIgnoreCase))
                {
                    return PIC_DEFAULT_ROLL_WIDTH_ID_HIROSHIGE;
                }
                else
                {
                    return PIC_DEFAULT_ROLL_WIDTH_ID;
                }
            }
            else
            {
                return PIC_DEFAULT_ROLL_WIDTH_ID;
            }

        }

        /// <summary>
        /// Borderless can be enabled only on a supporting printer in a roll layout; any other case
        /// disables it and so turns it off.
        /// </summary>
        private void UpdateBorderlessEnabled()
        {
            bool isBorderlessEnabled = false;
            if (this._isSupportBorderlessPrinter)
            {
                if (this._activeLayout == LayoutEnum.RollPaperShort ||
                    this._activeLayout == LayoutEnum.RollPaperLong)
                {
                    isBorderlessEnabled = true;
                }
            }

            this.SetBorderlessEnabled(isBorderlessEnabled);
        }

        /// <summary>
        /// In roll layouts the source control is enabled only when at least two roll sources are
        /// listed; in any other layout it is always enabled.
        /// </summary>
        private void UpdateSourceEnabled()
        {
            bool isSourceEnabled = false;
            if (this._activeLayout == LayoutEnum.RollPaperShort ||
                this._activeLayout == LayoutEnum.RollPaperLong)
            {
                if (this._sourceList.Count() >= 2)
                {
                    isSourceEnabled = true;
                }
            }
            else
            {
                isSourceEnabled = true;
            }

            this.SetSourceEnabled(isSourceEnabled);
        }

        /// <summary>
        /// Auto-rotate can be chosen only outside roll layouts.
        /// </summary>
        private void UpdateAutoRotateEnabled()
        {
            bool isAutoRotateEnabled = false;
            if (this._activeLayout == LayoutEnum.RollPaperShort ||
                this._activeLayout == LayoutEnum.RollPaperLong)
            {
                isAutoRotateEnabled = false;
            }
            else
            {
                isAutoRotateEnabled = true;
            }

            this.SetAutoRotateEnabled(isAutoRotateEnabled);
        }

        /// <summary>
        /// Maps the four displayable source ids to kinds; any other id, including 0, is Unknown.
        /// </summary>
        private PrinterInfo.SourceKindEnum ConvertSourceKind(int sourceId)
        {
            if (sourceId == DISPLAYABLE_SOURCE_IDS_ROLL_PAPER || sourceId == DISPLAYABLE_SOURCE_IDS_ROLL_PAPER_SECOND)
            {
                return PrinterInfo.SourceKindEnum.RollPaper;
            }
            else if (sourceId == DISPLAYABLE_SOURCE_IDS_AUTO_SHEET_FEEDER)
            {
                return PrinterInfo.SourceKindEnum.ASF;
            }
            else if (sourceId == DISPLAYABLE_SOURCE_IDS_AUTO_SHEET)
            {
                return PrinterInfo.SourceKindEnum.Manual;
            }
            else
            {
                return PrinterInfo.SourceKindEnum.Unknown;
            }
        }

        /// <summary>
        /// Only one fetch runs at a time, guarded by the shared AppStatus flag. A caller that finds
        /// a fetch running waits in 100 ms steps until it ends and then returns false without
        /// fetching. Otherwise the blocking status query runs on a worker thread.
        /// </summary>
        public async Task<bool> UpdatePrinterInfoAsync()
        {
            bool res = false;

            if (AppStatus.Current.IsDuringAcquirePrinterInfo)
            {
                do
                {
                    await Task.Delay(100);
                } while (AppStatus.Current.IsDuringAcquirePrinterInfo);
            }
            else
            {
                AppStatus.Current.IsDuringAcquirePrinterInfo = true;
                try
                {
                    await Task.Run(() =>
                    {
                        res = this.UpdatePrinterInfo();
                    });
                }
                finally
                {
                    // Cleared also when the fetch throws, so later callers do not wait forever.
                    AppStatus.Current.IsDuringAcquirePrinterInfo = false;
                }
            }

            return res;
        }


        /// <summary>
        /// Reads printer status, decides the active roll and refills PrinterInfo for the active
        /// source kind. It also updates the shared AppStatus fields. It runs on a worker thread,
        /// and UpdatePrinterRollWidthId raises PropertyChanged from there.
        /// </summary>
        private bool UpdatePrinterInfo()
        {
            Log.Current.Debug("UpdatePrinterInfo-S");
            AppStatus.Current.IsEditableRollPaperWidth = false;

            this._prnStatus.UpdateStatus();
            // The roll reported in status is used first, but an active roll source overrides it:
            // 532 selects the second roll and 530 the first.
            UpdateActiveRoll(this._prnStatus.StatusCode);
            var source = this.ActiveSource;
            if (source == DISPLAYABLE_SOURCE_IDS_ROLL_PAPER_SECOND)
            {
                this._activeRoll = SECOND_ROLL;
            }
            else if (source == DISPLAYABLE_SOURCE_IDS_ROLL_PAPER)
            {
                this._activeRoll = FIRST_ROLL;
            }


            var printerInfo = this.PrinterInfo;
            printerInfo.Clear();

            printerInfo.PrinterName = this.ActivePrinter;
            var valid = false;
            var sk = this.ConvertSourceKind(this.ActiveSource);
            printerInfo.SourceKind = sk;

            if (sk == PrinterInfo.SourceKindEnum.ASF)
            {
                printerInfo.MediaId = this._prnStatus.AsfMediaID;

                var pageSizeId = this._prnStatus.PaperSizeID;
                // A user-defined ASF size takes its dimensions from status. For example, 2100x2970
                // gives the name suffix "210.0 x 297.0 mm".
                if (pageSizeId == PIC_PAGE_USERDEFINED_TEMP)
                {
                    var pageSizeName = this._drvSpec.ToPageSizeName(pageSizeId, out var height, out var width);
                    printerInfo.PaperWidth = this._prnStatus.AsfPaperWidth;
                    printerInfo.PaperHeight = this._prnStatus.AsfPaperHeight;
                    decimal w = (decimal)printerInfo.PaperWidth / 10;
                    decimal h = (decimal)printerInfo.PaperHeight / 10;
                    printerInfo.PaperSizeName = $"{pageSizeName} {w:f1} x {h:f1} mm";

                    valid = true;
                }
                else if (pageSizeId > 0)
                {
                    var ps = this._pageSizeList.FirstOrDefault(x => x.Value == pageSizeId);
                    if (ps != null)
                    {
                        printerInfo.PaperSizeName = ps.Name;
                        printerInfo.PaperWidth = ps.Width;
                        printerInfo.PaperHeight = ps.Height;
                        valid = true;
                    }
                }

                AppStatus.Current.CurrentRollPaperWidth = 0;
            }
            else if (sk == PrinterInfo.SourceKindEnum.Manual)
            {
                // A manual source is valid for any status code above PRNSTS_SYSERR, in the enum's
                // order.
                if (this._prnStatus.StatusCode > PICLibV40.CPrnStatusIF.StatusCodeValue.PRNSTS_SYSERR)
                {
                    valid = true;
                }

                AppStatus.Current.CurrentRollPaperWidth = 0;
            }
            else if (sk == PrinterInfo.SourceKindEnum.RollPaper)
            {
                // The media id comes from the roll currently in use.
                printerInfo.MediaId = (this.IsSecondRoll) ? this._prnStatus.MediaID2 : this._prnStatus.MediaID;
                valid = this.UpdatePrinterRollWidthId();

                if (valid)
                {
                    printerInfo.RollWidthId = this.RollWidthId;
                    printerInfo.PaperSizeName = this._rollSizeName;
                    // Paper width is reported with ROLLWIDTH_MARGIN added, and borderless support
                    // is then looked up by that width.
                    printerInfo.PaperWidth = this._rollWidth + ROLLWIDTH_MARGIN;
                    printerInfo.IsSupportBorderless = this._isSupportBorderlessPrinter ? this.IsBorderlessRollSize(printerInfo.PaperWidth) : false;
                    AppStatus.Current.CurrentRollPaperWidth = printerInfo.PaperWidth;
                }
            }

            //PSユニット・ウインダー情報
            AppStatus.Current.IsPrinterPSOption = this._prnStatus.PSOption;
            AppStatus.Current.IsPrinterWinder = this._prnStatus.Winder;

            printerInfo.IsValid = valid;

            Log.Current.Debug($"- PrinterName={printerInfo.PrinterName}");
            Log.Current.Debug($"- SourceKind={printerInfo.SourceKind}");
            Log.Current.Debug($"- PaperSizeName={printerInfo.PaperSizeName}");
            Log.Current.Debug($"- PaperSizeId={printerInfo.PaperSizeId}");
            Log.Current.Debug($"- RollSizeId={printerInfo.RollWidthId}");
            Log.Current.Debug($"- PaperWidth={printerInfo.PaperWidth}");
            Log.Current.Debug($"- PaperHeight={printerInfo.PaperHeight}");
            Log.Current.Debug($"- IsSupportBorderless={printerInfo.IsSupportBorderless}");
            Log.Current.Debug($"- IsSupportPSUnit={printerInfo.IsSupportPSUnit}");
            // The roll width becomes editable only when the source is a roll and no roll width
            // could be matched.
            AppStatus.Current.IsEditableRollPaperWidth = !printerInfo.IsValid && sk == PrinterInfo.SourceKindEnum.RollPaper;
            Log.Current.Debug($"UpdatePrinterInfo-E ({valid})");
            return valid;
        }

        /// <summary>
        /// A width counts as borderless when it is within 15 of a listed width. For example, 6090
        /// matches 6096. The table for roll-width-expansion printers lacks 5000, 5080 and 7000.
        /// </summary>
        public bool IsBorderlessRollSize(int nWidth)
        {
            int i;
            if (this.IsOperaRoll)//ロール幅拡大
            {
                int[] borderlessRollWidths =
                    {
                        2540, 3000, 3290, 4064, 4318, 5150,
                        5940, 6096, 7280, 8410, 9144, 10300,
                        11176,
                    };
                for (i = 0; i < borderlessRollWidths.Length; i++)
                {
                    if (nWidth >= borderlessRollWidths[i] - 15 && nWidth <= borderlessRollWidths[i] + 15)
                    {
                        return true;
                    }
                }

                return false;
            }
            else//ロール幅拡大ナシ
            {
                int[] borderlessRollWidths =
                    {
                        2540, 3000, 3290, 4064, 4318, 5000, 5080, 5150,
                        5940, 6096, 7000, 7280, 8410, 9144, 10300, 11176,
                    };
                for (i = 0; i < borderlessRollWidths.Length; i++)
                {
                    if (nWidth >= borderlessRollWidths[i] - 15 && nWidth <= borderlessRollWidths[i] + 15)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// The status's active roll is taken only for these two status codes; otherwise _activeRoll
        /// keeps its value.
        /// </summary>
        private void UpdateActiveRoll(CPrnStatusIF.StatusCodeValue sts)
        {
            if (sts == CPrnStatusIF.StatusCodeValue.PRNSTS_OPTIONERR_ROLLSHEET ||
                sts == CPrnStatusIF.StatusCodeValue.PRNSTS_COVEROPEN_ROLLSHEET)
            {
                this._activeRoll = this._prnStatus.ActiveRoll;
            }
        }

        /// <summary>
        /// Matches the printer-reported widths of both rolls to driver roll ids. A roll wins when
        /// its width plus 60 is within 50 of the reported width, with the smallest difference
        /// winning; ties keep the first found. If none is close enough, the widest roll not wider
        /// than the report is used. For example, with report 6100 and rolls 4000 and 6036, the
        /// differences are 2040 and 4, so 6036 wins; with report 5500 no roll is close enough and
        /// 4000 is used.
        /// </summary>
        private bool UpdatePrinterRollWidthId()
        {
            bool valid = false;

            // Without this reset, ids from an earlier read would survive when the printer reports
            // width 0.
            if (this._isForcePrinterRollWidth)
            {
                this._rollWidthId1 = 0;
                this._rollWidthId2 = 0;
            }

            int id = 0;
            int width = 0;
            int diff = 0;

            // Borderless is switched off while roll widths are read and restored afterwards with
            // the auto-cut reapplied.
            bool isChangedBorderless = this.IsBorderless;
            if (isChangedBorderless)
            {
                this._drvSetting.SetNoMargin(false, 0);
            }

            int minDiff = 51;

            int paperWidth = this._prnStatus.PaperWidth;
            if (paperWidth != 0)
            {
                int fallbackRollId1 = 0;
                int fallbackWidth1 = 0;
                foreach (var rollName in this._drvSpec.RollSizeList)
                {
                    id = this._drvSpec.ToRollSizeID(rollName);
                    this._drvSpec.ToRollSizeName(id, ref width);
                    if (width != 0)
                    {
                        diff = Math.Abs((width + ROLLWIDTH_MARGIN) - paperWidth);
                        if (diff < minDiff)
                        {
                            minDiff = diff;
                            this._rollWidthId1 = id;
                            valid = true;
                        }

                        if (width <= paperWidth && fallbackWidth1 <= width)
                        {
                            fallbackWidth1 = width;
                            fallbackRollId1 = id;
                        }
                    }
                }

                if (!valid && fallbackRollId1 != 0)
                {
                    this._rollWidthId1 = fallbackRollId1;
                    valid = true;
                }
            }

            bool valid2 = false;
            minDiff = 51;

            int paperWidth2 = this._prnStatus.PaperWidth2;
            if (paperWidth2 != 0)
            {
                int fallbackRollId2 = 0;
                int fallbackWidth2 = 0;
                foreach (var rollName in this._drvSpec.RollSizeList)
                {
                    id = this._drvSpec.ToRollSizeID(rollName);
                    this._drvSpec.ToRollSizeName(id, ref width);
                    if (width != 0)
                    {
                        diff = Math.Abs((width + ROLLWIDTH_MARGIN) - paperWidth2);
                        if (diff < minDiff)
                        {
                            minDiff = diff;
                            this._rollWidthId2 = id;
                            valid2 = true;
                        }

                        if (width <= paperWidth2 && fallbackWidth2 <= width)
                        {
                            fallbackWidth2 = width;
                            fallbackRollId2 = id;
                        }
                    }
                }

                if (!valid2 && fallbackRollId2 != 0)
                {
                    this._rollWidthId2 = fallbackRollId2;
                    valid2 = true;
                }
            }

            // The name and width kept are those of the roll RollWidthId selects through
            // _activeRoll.
            this._rollSizeName = this._drvSpec.ToRollSizeName(this.RollWidthId, ref this._rollWidth);
            if (isChangedBorderless)
            {
                this._drvSetting.SetNoMargin(isChangedBorderless, 1);
                this._drvSetting.AutoCut = this._activeAutoCut;
            }

            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.RollWidthId)));
            // Succeeds when either roll was matched, even if it is not the active roll.
            if (valid || valid2)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds a Size from the x and y real resolution of the library's current printing info.
        /// </summary>
        public Size GetPrintingResolution()
        {
            return new Size(this._picLib.GetPrintingInf().xyRealResolution.x, this._picLib.GetPrintingInf().xyRealResolution.y);
        }

        /// <summary>
        /// ロール幅フォーマットメソッド
        /// （ガイド表示用に見切れ無限大設定を一時的に適応）
        /// </summary>
        /// <param name="id">ロールID</param>
        /// <returns></returns>
        public int GetRollWidth(int id)
        {
            if (this._drvSpec == null)
            {
                return 0;
            }

            // Returns 0 without a driver interface or on a SetNoMargin error; otherwise returns
            // the driver width plus ROLLWIDTH_MARGIN.
            int rollWidth = 0;
            int err = 0;
            if (this.IsBorderless)//見切れ設定を一時的に終了
            {
                Log.Current.Debug($"- SetNoMargin ON->OFF");
                err = this._drvSetting.SetNoMargin(false, 0);
                if (err != PICERROR_NOERROR)
                {
                    Log.Current.Error($"- SetNoMargin(err={err}) [false]");
                    return 0;
                }
            }

            this._drvSpec.ToRollSizeName(id, ref rollWidth);

            if (this.IsBorderless)//見切れ設定を適応
            {
                Log.Current.Debug($"- SetNoMargin OFF->ON");
                err = this._drvSetting.SetNoMargin(true, 1);
                if (err != PICERROR_NOERROR)
                {
                    return 0;
                }

                this._drvSetting.AutoCut = this._activeAutoCut;
            }

            return rollWidth + ROLLWIDTH_MARGIN;
        }

        #endregion

        #endregion

        #region プロパティ

        /// <summary>
        /// The list setters are private; the lists are normally changed in place by the Update
        /// methods.
        /// </summary>
        public ObservableCollection<PrinterType> PrinterList
        {
            get { return this._printerList; }
            private set { this.SetProperty(ref this._printerList, value); }
        }

        public ObservableCollection<RollSizeType> RollSizeList
        {
            get { return this._rollSizeList; }
            private set { this.SetProperty(ref this._rollSizeList, value); }
        }

        public ObservableCollection<LayoutType> LayoutList
        {
            get { return this._layoutList; }
            private set { this.SetProperty(ref this._layoutList, value); }
        }

        public ObservableCollection<PageSizeType> PageSizeList
        {
            get { return this._pageSizeList; }
            private set { this.SetProperty(ref this._pageSizeList, value); }
        }

        public ObservableCollection<PrintPendingConditionType> PrintPendingConditionList
        {
            get { return this._printPendingConditionList; }
            private set { this.SetProperty(ref this._printPendingConditionList, value); }
        }

        public ObservableCollection<Source> SourceList
        {
            get { return this._sourceList; }
            private set { this.SetProperty(ref this._sourceList, value); }
        }

        public ObservableCollection<MediaType> MediaList
        {
            get { return this._mediaList; }
            private set { this.SetProperty(ref this._mediaList, value); }
        }

        public ObservableCollection<AutoCutType> AutoCutList
        {
            get { return this._autoCutList; }
            private set { this.SetProperty(ref this._autoCutList, value); }
        }

        /// <summary>
        /// Setting this runs the full printer rebuild in SetActivePrinter.
        /// </summary>
        public string ActivePrinter
        {
            get { return this._activePrinter; }
            set { this.SetActivePrinter(value); }
        }

        public LayoutEnum ActiveLayout
        {
            get { return this._activeLayout; }
            set { this.SetActiveLayout(value); }
        }

        /// <summary>
        /// This and the other Get...Name helpers return an empty string when the value is not in
        /// the current list.
        /// </summary>
        public string GetLayoutName(LayoutEnum enumValue)
        {
            if (this.LayoutList == null)
            {
                return string.Empty;
            }

            var layout = this.LayoutList.FirstOrDefault(x => x.Value == enumValue);
            if (layout == null)
            {
                return string.Empty;
            }

            return layout.Name;
        }

        public int ActiveDefinedSize
        {
            get { return this._activeDefinedSize; }
            set { this.SetActiveDefinedSize(value); }
        }

        public string GetDefinedSizeName(int definedSize)
        {
            if (this.PageSizeList == null)
            {
                return string.Empty;
            }

            var pageSize = this.PageSizeList.FirstOrDefault(x => x.Value == definedSize);
            if (pageSize == null)
            {
                return string.Empty;
            }

            return pageSize.Name;
        }

        public decimal UserWidth
        {
            get { return this._userWidth; }
            set { this.SetUserWidth(value); }
        }

        public decimal UserHeight
        {
            get { return this._userHeight; }
            set { this.SetUserHeight(value); }
        }

        public decimal MinUserWidth
        {
            get { return this._minUserWidth; }
            private set { this.SetProperty(ref this._minUserWidth, value); }
        }

        public decimal MinUserHeight
        {
            get { return this._minUserHeight; }
            private set { this.SetProperty(ref this._minUserHeight, value); }
        }

        public decimal MaxUserWidth
        {
            get { return this._maxUserWidth; }
            private set { this.SetProperty(ref this._maxUserWidth, value); }
        }

        public decimal MaxUserHeight
        {
            get { return this._maxUserHeight; }
            private set { this.SetProperty(ref this._maxUserHeight, value); }
        }

        public bool IsBorderless
        {
            get { return this._isBorderless; }
            set { this.SetBorderless(value); }
        }

        public bool IsBorderlessEnabled
        {
            get { return this._isBorderlessEnabled; }
            private set { this.SetBorderlessEnabled(value); }
        }

        public bool IsSupportBorderlessPrinter
        {
            get { return this._isSupportBorderlessPrinter; }
            private set { this.SetSupportBorderlessPrinter(value); }
        }

        public bool IsAutoRotate
        {
            get { return this._isAutoRotate; }
            set { this.SetAutoRotate(value); }
        }

        public bool IsAutoRotateEnabled
        {
            get { return this._isAutoRotateEnabled; }
            set { this.SetAutoRotateEnabled(value); }
        }

        public PrintPendingConditionEnum ActivePrintPendingCondition
        {
            get { return this._activePrintPendingCondition; }
            set { this.SetActivePrintPendingCondition(value); }
        }

        public string GetPrintPendingConditionName(PrintPendingConditionEnum enumValue)
        {
            if (this.PrintPendingConditionList == null)
            {
                return string.Empty;
            }

            var condition = this.PrintPendingConditionList.FirstOrDefault(x => x.Value == enumValue);
            if (condition == null)
            {
                return string.Empty;
            }

            return condition.Name;
        }

        public bool IsPrintPreview
        {
            get { return this._isPrintPreview; }
            set { this.SetPrintPreview(value); }
        }

        public bool IsPrintPreviewEnabled
        {
            get { return this._isPrintPreviewEnabled; }
            set { this.SetPrintPreviewEnabled(value); }
        }

        public bool IsPSUnit
        {
            get { return this._isPSUnit; }
            set { this.SetPSUnit(value); }
        }

        public bool IsSupportPSUnit
        {
            get { return this._isSupportPSUnit; }
            set { this.SetSupportPSUnit(value); }
        }

        public bool IsDefaultSupportPSUnit
        {
            get { return this._isDefaultSupportPSUnit; }
            set { this.SetDefaultSupportPSUnit(value); }
        }

        public int ActiveSource
        {
            get { return this._activeSource; }
            set { this.SetActiveSource(value); }
        }

        public PrinterInfo.SourceKindEnum ActiveSourceKind
        {
            get { return this._activeSourceKind; }
        }

        /// <summary>
        /// Derived from the kind that SetActiveSource stored, not from the source id.
        /// </summary>
        public bool IsRollPaper
        {
            get { return this._activeSourceKind == PrinterInfo.SourceKindEnum.RollPaper; }
        }

        public string ActiveSourceName
        {
            get { return this._activeSourceName; }
        }

        public string GetSourceName(int sourceValue)
        {
            if (this.SourceList == null)
            {
                return string.Empty;
            }

            var source = this.SourceList.FirstOrDefault(x => x.Value == sourceValue);
            if (source == null)
            {
                return string.Empty;
            }

            return source.Name;
        }

        public bool IsSourceEnabled
        {
            get { return this._isSourceEnabled; }
            set { this.SetSourceEnabled(value); }
        }

        public int ActiveMediaType
        {
            get { return this._activeMediaType; }
            set { this.SetActiveMediaType(value); }
        }

        public string ActiveMediaTypeName
        {
            get { return this._activeMediaTypeName; }
        }

        public string GetMediaTypeName(int mediaValue)
        {
            if (this.MediaList == null)
            {
                return string.Empty;
            }

            var media = this.MediaList.FirstOrDefault(x => x.Value == mediaValue);
            if (media == null)
            {
                return string.Empty;
            }

            return media.Name;
        }

        public PrintTargetEnum ActivePrintTarget
        {
            get { return this._activePrintTarget; }
            set { this.SetActivePrintTarget(value); }
        }

        public bool IsHighQuality
        {
            get { return this._isHighQuality; }
            set { this.SetHighQuality(value); }
        }

        public bool IsHighQualityEnabled
        {
            get { return this._isHighQualityEnabled; }
            set { this.SetHighQualityEnabled(value); }
        }

        public int ActiveAutoCut
        {
            get { return this._activeAutoCut; }
            set { this.SetActiveAutoCut(value); }
        }

        public string GetAutoCutName(int autoCutValue)
        {
            if (this.AutoCutList == null)
            {
                return string.Empty;
            }

            var autoCut = this.AutoCutList.FirstOrDefault(x => x.Value == autoCutValue);
            if (autoCut == null)
            {
                return string.Empty;
            }

            return autoCut.Name;
        }

        /// <summary>
        /// Returns the label for the source kind. A roll on a multi-roll printer, and a manual
        /// source, show the active source name from the shared Current instance.
        /// </summary>
        public string PrinterInfoPaperSourceName(int sourceValue)
        {
            if (this.ConvertSourceKind(sourceValue) == PrinterInfo.SourceKindEnum.RollPaper)
            {
                if (this.IsMultiRoll)
                {
                    return $"{Resources.IDS_Details_PrinterSetting_RollPaperWidth} ({PicSetting.Current.ActiveSourceName})";
                }

                return Resources.IDS_Details_PrinterSetting_RollPaperWidth;
            }

            if (this.ConvertSourceKind(sourceValue) == PrinterInfo.SourceKindEnum.ASF)
            {
                return Resources.IDS_Details_PrinterSetting_PaperSize;
            }

            if (this.ConvertSourceKind(sourceValue) == PrinterInfo.SourceKindEnum.Manual)
            {
                return PicSetting.Current.ActiveSourceName;
            }

            return string.Empty;
        }

        public bool IsPrintPageLine
        {
            get { return this._isPrintPageLine; }
            set { this.SetPrintPageLine(value); }
        }

        public bool IsEpicBorderless
        {
            get { return this._isEpicBorderless; }
        }

        public bool IsOperaRoll
        {
            get { return this._isOperaRoll; }
        }

        public bool IsForcePrinterRollWidth
        {
            get { return this._isForcePrinterRollWidth; }
        }

        public bool IsMultiRoll
        {
            get { return this._isMultiRoll; }
        }

        public int ActiveRoll
        {
            get { return this._activeRoll; }
        }

        public bool IsSecondRoll
        {
            get { return this._activeRoll == SECOND_ROLL; }
        }

        public int ReduceEnlargeType
        {
            get { return this._reduceEnlargeType; }
        }

        /// <summary>
        /// Returns the second roll's id only when _activeRoll is SECOND_ROLL; an unknown roll (0)
        /// uses the first.
        /// </summary>
        public int RollWidthId
        {
            get
            {
                if (!this.IsSecondRoll)
                {
                    return this._rollWidthId1;
                }

                return this._rollWidthId2;
            }
        }

        public int RollWidth
        {
            get { return this._rollWidth; }
        }

        /// <summary>
        /// Returns _rollWidth plus ROLLWIDTH_MARGIN, the same value PrinterInfo.PaperWidth receives
        /// for roll paper.
        /// </summary>
        public int RollWidthNoMargin
        {
            get { return this._rollWidth + ROLLWIDTH_MARGIN; }
        }

        public bool IsLineDrawDefault
        {
            get { return this._isLineDrawDefault; }
        }

        public bool IsForceUserPaperID
        {
            get { return this._isForceUserPaperID; }
        }

        /// <summary>
        /// True when CreatePrinterList found at least one printer with a listed device id.
        /// </summary>
        public bool IsPrinterDriverInstalled
        {
            get { return this._printerList.Count > 0; }
        }

        /// <summary>
        /// Returns null when no listed printer has the active name.
        /// </summary>
        public string ActivePrinterDriver
        {
            get
            {
                if (this._printerList == null)
                {
                    return null;
                }

                var printer = this._printerList.FirstOrDefault(o => o.Name == this._activePrinter);
                if (printer == null)
                {
                    return null;
                }

                return printer.DriverName;
            }
        }

        #region データベース定義

        /// <summary>
        /// Name is the Windows printer name, and DriverName is the library's device id for it.
        /// </summary>
        public class PrinterType
        {
            public string Name { get; set; }
            public string DriverName { get; set; }
        }

        /// <summary>
        /// Base for list entries: a display name and a flag that marks the entry the setters fall
        /// back to.
        /// </summary>
        public class PicDataBase
        {
            public string Name { get; set; }
            public bool IsDefault { get; set; }
        }

        public class RollSizeType : PicDataBase
        {
            public int Value { get; set; }
        }

        public class LayoutType : PicDataBase
        {
            public LayoutEnum Value { get; set; }
        }

        public class PageSizeType : PicDataBase
        {
            public int Value { get; set; }

            public int Width { get; set; }

            public int Height { get; set; }

            public bool IsEnabled { get; set; }
        }

        public class PrintPendingConditionType : PicDataBase
        {
            public PrintPendingConditionEnum Value { get; set; }
        }

        /// <summary>
        /// Only IsSelectable raises change notifications, so a bound view sees
        /// SetActiveDefinedSize's updates but not later edits to the other properties.
        /// </summary>
        public class Source : BindableBase
        {
            private bool _isSelectable;
            public string Name { get; set; }
            public bool IsDefault { get; set; }

            public int Value { get; set; }

            public int Attr { get; set; }

            public int Enlarge { get; set; }

            public PrinterInfo.SourceKindEnum SourceKind { get; set; }

            public bool IsSelectable
            {
                get { return this._isSelectable; }
                set
                {
                    this.SetProperty(ref this._isSelectable, value);
                }
            }
        }

        public class MediaType : PicDataBase
        {
            public int Value { get; set; }
        }

        /// <summary>
        /// IsMostHigh is set on the entry with the largest id by UpdateQualityList.
        /// </summary>
        public class QualityType : PicDataBase
        {
            public int Value { get; set; }
            public bool IsMostHigh { get; set; }
        }

        public class PrintTargetType : PicDataBase
        {
            public PrintTargetEnum Value { get; set; }
        }

        public class AutoCutType : PicDataBase
        {
            public int Value { get; set; }
        }

        #endregion

        #region enum

        /// <summary>
        /// Unknown is the starting value. SetActiveLayout replaces it with the first list entry
        /// once the layout list exists.
        /// </summary>
        public enum LayoutEnum
        {
            Unknown = -1,

            // 原寸～用紙サイズ
            OriginalSize = 0,

            // 指定したロール幅（ロール幅優先）
            RollPaperShort = 1,

            // 指定したロール幅（オブジェクト優先）
            RollPaperLong = 2,

            // 出力サイズ
            DefinedSize = 3,

            // 幅指定
            UserWidth = 4,

            // 長さ指定
            UserHeight = 5,
        }

        /// <summary>
        /// Stored and reported only; SetActivePrintPendingCondition does not send it to the driver.
        /// </summary>
        public enum PrintPendingConditionEnum
        {
            // 出力しない
            Off = 0,

            // 用紙サイズを超える場合
            SizeOver = 1,

            // 用紙サイズと異なる場合
            SizeMismatch = 2,
        }

        /// <summary>
        /// Selects the ink, color-management mode and media remapping that SetActivePrintTarget
        /// applies.
        /// </summary>
        public enum PrintTargetEnum
        {
            // 標準
            Standard = 0,

            // CAD用亜純紙
            CAD_Black = 1,

            // CAD用上質紙
            CAD_Color = 2,

            // Cad専用普通紙
            CAD_Bi = 3,

            // GIS用紙白黒
            GIS_Black = 4,

            // GIS用紙カラー
            GIS_Color = 5,

            // ポスター/看板用紙カラー
            Poster_Color = 6,

            // ポスター/看板用紙白黒
            Poster_Black = 7,

            // 大型ポスター/看板用紙
            Poster_Perspective = 8,

            // プリンター設定内容（カラー）
            PrinterSettings_Color = 9,

            // プリンター設定内容（白黒）
            PrinterSettings_Black = 10,
        }

        #endregion
        #endregion
    }
}
