/*
 * Print gathers the job values from the page item, the printed size, the environment and
 * PicSetting.Current, then passes each through a private Set... helper. Each helper turns its
 * value into one of the string constants or a point size and stores it on the shared EPRPCLR
 * object, returning false for a value it cannot map. All settings must be stored before
 * EPRPCLR.Print runs, and m_result is the state Print writes and GetResult reads afterwards.
 * Dispose clears the unit reference, after which Print stops at its null guard.
 */
using System;

namespace CalroVik.Models
{
    /// <summary>
    /// Turns a page and the current PicSetting options into PS-unit job settings on EPRPCLR and
    /// submits the job; GetResult reports the outcome.
    /// </summary>
    internal class PSUnitPrintManager : IDisposable
    {
        /// <summary>
        /// Holds the outcome text of the latest Print call: the null-guard text, "Parameter error."
        /// or the unit's own result. It stays null until Print is first called, so GetResult
        /// returns null before any job.
        /// </summary>
        private string m_result;
        /// <summary>
        /// Created once in the constructor and reused by every Print call; this class never resets
        /// it, so values stored by an earlier job stay on it unless a later job overwrites them.
        /// </summary>
        private MivolixPSUnitPrint.EPRPCLR m_EPRPCLR;
        /// <summary>
        /// These strings are the literal values the unit receives; each Set... helper picks one of
        /// them, so changing a value here changes what is sent for every job.
        /// </summary>
        private static readonly string SEPT_FILE_TYPE_PDF = "PDF";
        private static readonly string SEPT_FILE_TYPE_JPEG = "JPEG";
        private static readonly string SEPT_FILE_TYPE_TIFF = "TIFF";
        /// <summary>
        /// Used only as a pair in SetMarginOptions: each margin mode writes one no-margin value and
        /// one margin value.
        /// </summary>
        private static readonly string SEPT_NO_MARGIN_ON_STD = "AutoExpandStd";
        private static readonly string SEPT_NO_MARGIN_OFF = "NoMarginOff";
        private static readonly string SEPT_MARGIN_STD = "Standard";
        private static readonly string SEPT_MARGIN_CLIP = "NoMargin";
        /// <summary>
        /// The cut-line, auto-cut and auto-rotate constants share "On" and "Off" texts but are
        /// separate fields, so each can be changed alone.
        /// </summary>
        private static readonly string SEPT_CUT_LINE_ON = "On";
        private static readonly string SEPT_CUT_LINE_OFF = "Off";
        private static readonly string SEPT_AUTO_CUT_OFF = "Off";
        private static readonly string SEPT_AUTO_CUT_NORMAL = "NormalCut";
        private static readonly string SEPT_AUTO_CUT_SINGLE = "SingleCut";
        private static readonly string SEPT_AUTO_CUT_DOUBLE = "DoubleCut";
        private static readonly string SEPT_AUTO_ROTATE_ON = "On";
        private static readonly string SEPT_AUTO_ROTATE_OFF = "Off";
        /// <summary>
        /// Chosen in SetInputSlot from the PicSetting source code.
        /// </summary>
        private static readonly string SEPT_INPUT_SLOT_SHEET = "Sheet";
        private static readonly string SEPT_INPUT_SLOT_ROLL1 = "Roll1";
        private static readonly string SEPT_INPUT_SLOT_ROLL2 = "Roll2";
        /// <summary>
        /// Only Color and Black from PrintTargetColorEnum have a value here.
        /// </summary>
        private static readonly string SEPT_COLOR_MODE_COLOR = "CMYK";
        private static readonly string SEPT_COLOR_MODE_BLACK = "Black";
        /// <summary>
        /// Three content types are mapped; any other content leaves the unit's target contents
        /// untouched.
        /// </summary>
        private static readonly string SEPT_TARGET_CONTENTS_POP = "POP";
        private static readonly string SEPT_TARGET_CONTENTS_CAD = "CAD";
        private static readonly string SEPT_TARGET_CONTENTS_GIS = "GIS";
        /// <summary>
        /// Read only by GetPageSizeId, which maps a MediaId to one of these identifiers.
        /// </summary>
        private static readonly string SEPT_PAGE_SIZE_ID_A4 = "A4";
        private static readonly string SEPT_PAGE_SIZE_ID_A3 = "A3";
        private static readonly string SEPT_PAGE_SIZE_ID_A3_SUPER = "SuperA3";
        private static readonly string SEPT_PAGE_SIZE_ID_A2 = "A2";
        private static readonly string SEPT_PAGE_SIZE_ID_A2_SUPER = "SuperA2";
        private static readonly string SEPT_PAGE_SIZE_ID_A1 = "A1";
        private static readonly string SEPT_PAGE_SIZE_ID_A1_SUPER = "SuperA1";
        private static readonly string SEPT_PAGE_SIZE_ID_A0 = "A0";
        private static readonly string SEPT_PAGE_SIZE_ID_A0_SUPER = "SuperA0";
        private static readonly string SEPT_PAGE_SIZE_ID_B5 = "B5";
        private static readonly string SEPT_PAGE_SIZE_ID_B4 = "B4";
        private static readonly string SEPT_PAGE_SIZE_ID_B3 = "B3";
        private static readonly string SEPT_PAGE_SIZE_ID_B2 = "B2";
        private static readonly string SEPT_PAGE_SIZE_ID_B1 = "B1";
        private static readonly string SEPT_PAGE_SIZE_ID_B1_LANDSCAPE = "B1Landscape";
        private static readonly string SEPT_PAGE_SIZE_ID_B0 = "B0";
        private static readonly string SEPT_PAGE_SIZE_ID_B0_SUPER = "SuperB0";
        private static readonly string SEPT_PAGE_SIZE_ID_ISO_B4 = "ISOB4";
        private static readonly string SEPT_PAGE_SIZE_ID_ISO_B3 = "ISOB3";
        private static readonly string SEPT_PAGE_SIZE_ID_ISO_B2 = "ISOB2";
        private static readonly string SEPT_PAGE_SIZE_ID_ISO_B1 = "ISOB1";
        private static readonly string SEPT_PAGE_SIZE_ID_ISO_B0 = "ISOB0";
        private static readonly string SEPT_PAGE_SIZE_ID_LETTER = "Letter";
        private static readonly string SEPT_PAGE_SIZE_ID_LEGAL = "Legal";
        private static readonly string SEPT_PAGE_SIZE_ID_US_B = "Tabloid";
        private static readonly string SEPT_PAGE_SIZE_ID_US_C = "AnsiC";
        private static readonly string SEPT_PAGE_SIZE_ID_US_D = "AnsiD";
        private static readonly string SEPT_PAGE_SIZE_ID_US_E = "AnsiE";
        private static readonly string SEPT_PAGE_SIZE_ID_ARCH_A = "ARCHA";
        private static readonly string SEPT_PAGE_SIZE_ID_ARCH_B = "ARCHB";
        private static readonly string SEPT_PAGE_SIZE_ID_ARCH_C = "ARCHC";
        private static readonly string SEPT_PAGE_SIZE_ID_ARCH_D = "ARCHD";
        private static readonly string SEPT_PAGE_SIZE_ID_ARCH_E1 = "ARCHE1";
        private static readonly string SEPT_PAGE_SIZE_ID_ARCH_E = "ARCHE";
        private static readonly string SEPT_PAGE_SIZE_ID_INCH_24_30 = "24x30";
        private static readonly string SEPT_PAGE_SIZE_ID_INCH_30_40 = "30x40i";
        private static readonly string SEPT_PAGE_SIZE_ID_INCH_36_44 = "36x44";
        private static readonly string SEPT_PAGE_SIZE_ID_CM_30_40 = "30x40";
        private static readonly string SEPT_PAGE_SIZE_ID_CM_40_60 = "40x60";
        private static readonly string SEPT_PAGE_SIZE_ID_CM_50_70 = "50x70";
        private static readonly string SEPT_PAGE_SIZE_ID_CM_60_90 = "60x90";
        private static readonly string SEPT_PAGE_SIZE_ID_CM_70_100 = "70x100";


        /// <summary>
        /// Creates the unit object up front, so Print can fail on the null guard only after Dispose
        /// has run.
        /// </summary>
        public PSUnitPrintManager()
        {
            m_EPRPCLR = new MivolixPSUnitPrint.EPRPCLR();
        }

        /// <summary>
        /// Only drops the reference; after Dispose, Print fails with "EPRPCLR is null." instead of
        /// throwing.
        /// </summary>
        public void Dispose()
        {
            // The null check makes Dispose repeatable: a second call finds the field already null
            // and does nothing.
            if (m_EPRPCLR != null)
            {
                m_EPRPCLR = null;
            }
        }

        /// <summary>
        /// Returns false when any setting is rejected, and then the job is never sent; GetResult
        /// holds "Parameter error." or the unit's own result text.
        /// </summary>
        public bool Print(string pageFilePath, PageItem pageItem, PrintingPageSize printPageSize)
        {
            // Checked first so that no Set... helper ever calls into a missing unit object.
            if (m_EPRPCLR == null)
            {
                m_result = "EPRPCLR is null.";
                return false;
            }

            #region Parameter

            // A null pageItem or printPageSize makes these member accesses throw
            // NullReferenceException before any setting is stored.
            FileType pageFileType = pageItem.Type.Value;            // ファイル種別
            string jobName = pageItem.FileName.Value;               // ジョブ名
            // The count is sent as text; SetCopies checks only that this text is not empty, so the
            // number itself is not range-checked here.
            string copies = pageItem.Count.Value.ToString();        // コピー数
            // Width and Height are in tenths of a millimetre; SetPageSize converts them to points.
            int printPaperSizeWidth = printPageSize.Width;          // 印刷用紙サイズ幅
            int printPaperSizeHeight = printPageSize.Height;        // 印刷用紙サイズ高さ
            // Both orientations are read before the forced auto-rotate below and passed together
            // to SetAutoRotate.
            bool isOrgLand = printPageSize.IsOrgLand;
            bool isLand = printPageSize.IsLand;
            // SetMachineName and SetUserName reject null or empty text, so an empty environment
            // value stops the job.
            string machineName = Environment.MachineName;           // クライアントマシン名
            string userName = Environment.UserName;                 // ユーザ名
            // An unset active printer, null or empty, fails SetPrinterQueueName and rejects the
            // whole job.
            string printerQueueName = PicSetting.Current.ActivePrinter;       // プリンタキュー名
            bool isBorderless = PicSetting.Current.IsBorderless;              // 縁なし印刷（余白：する or しない）
            bool isPrintPageLine = PicSetting.Current.IsPrintPageLine;        // このままでは切れてしまう線を引く（切替：する or しない）
            bool isAutoRotate = PicSetting.Current.IsAutoRotate;              // 自動回転（切替：する or しない）
            // A page whose source is landscape is always sent with auto rotation on, overriding
            // the user's setting.
            if (printPageSize.IsOrgLand)
            {
                isAutoRotate = true;
            }
            // These raw codes are checked against PicSetting constants; unlisted codes fail
            // SetAutoCut or SetInputSlot.
            int activeAutoCut = PicSetting.Current.ActiveAutoCut;             // 自動カット：指定
            int activeSource = PicSetting.Current.ActiveSource;               // 用紙展開：指定
            // Color mode and target contents are both derived from the same ActivePrintTarget
            // setting.
            var activeColor = PrintTargetValueConvertUtil.ConvertToPrintTargetColorValue(PicSetting.Current.ActivePrintTarget);          // カラー：指定
            var activeTarget = PrintTargetValueConvertUtil.ConvertToPrintTargetContentValue(PicSetting.Current.ActivePrintTarget, PicSetting.Current.IsPSUnit);          // ターゲットコンテンツ：指定

            #endregion

            // 各値を設定する
            bool setResult = true;
            // || short-circuits, so settings after the first rejected one are never applied; the
            // EPRPCLR object may keep earlier values from a failed call.
            if (!SetFileType(pageFileType) ||
                !SetMachineName(machineName) ||
                !SetUserName(userName) ||
                !SetFilePath(pageFilePath) ||
                !SetJobName(jobName) ||
                !SetCopies(copies) ||
                !SetPrinterQueueName(printerQueueName) ||
                !SetPageSize(printPaperSizeWidth, printPaperSizeHeight) ||
                !SetMarginOptions(isBorderless) ||
                !SetCutLine(isPrintPageLine) ||
                !SetAutoRotate(isAutoRotate, isOrgLand, isLand) ||
                !SetAutoCut(activeAutoCut) ||
                !SetInputSlot(activeSource) ||
                !SetColorMode(activeColor) ||
                !SetTargetContents(activeTarget)
                )
            {
                // Any single helper returning false marks the whole job as failed, and
                // EPRPCLR.Print is then skipped.
                setResult = false;
                m_result = "Parameter error.";
            }

            if (setResult)
            {
                // The unit's result text replaces m_result only when it was actually asked to
                // print.
                setResult = m_EPRPCLR.Print();
                // Read even when the unit's Print returned false, so a device-side failure reports
                // the unit's text rather than a fixed message.
                m_result = m_EPRPCLR.GetResult();
            }

            // True only when every setting was accepted and the unit's Print also returned true.
            return setResult;
        }

        /// <summary>
        /// Returns whatever the latest Print stored; it does not query the unit.
        /// </summary>
        public string GetResult()
        {
            return m_result;
        }

        /// <summary>
        /// File type is the first setting, so an unmapped type rejects the job before anything is
        /// written to the unit.
        /// </summary>
        private bool SetFileType(FileType pageFileType)
        {
            // The empty start value is never sent: the default branch returns before the unit
            // call.
            string targetFileType = "";

            switch (pageFileType)
            {
                case FileType.Pdf:
                    targetFileType = SEPT_FILE_TYPE_PDF;
                    break;
                case FileType.Jpeg:
                    targetFileType = SEPT_FILE_TYPE_JPEG;
                    break;
                case FileType.Tiff:
                    targetFileType = SEPT_FILE_TYPE_TIFF;
                    break;
                default:
                    return false;
            }

            m_EPRPCLR.SetFileType(targetFileType);

            return true;
        }

        /// <summary>
        /// Only null or empty is rejected; a name of spaces is passed on unchanged.
        /// </summary>
        private bool SetPrinterQueueName(string printerQueueName)
        {
            if (string.IsNullOrEmpty(printerQueueName))
            {
                return false;
            }

            m_EPRPCLR.SetPrinterQueueName(printerQueueName);

            return true;
        }

        /// <summary>
        /// クライアントマシン名を設定する
        /// </summary>
        /// <param name="machineName">マシン名</param>
        /// <returns>true:正常終了 false:パラメータエラー</returns>
        private bool SetMachineName(string machineName)
        {
            if (string.IsNullOrEmpty(machineName))
            {
                return false;
            }

            m_EPRPCLR.SetMachineName(machineName);

            return true;
        }

        /// <summary>
        /// ユーザ名を設定する
        /// </summary>
        /// <param name="userName">ユーザ名</param>
        /// <returns>true:正常終了 false:パラメータエラー</returns>
        private bool SetUserName(string userName)
        {
            if (string.IsNullOrEmpty(userName))
            {
                return false;
            }

            m_EPRPCLR.SetUserName(userName);

            return true;
        }

        /// <summary>
        /// The path is passed to the unit as given; only null or empty is rejected, and the file's
        /// existence is not checked here.
        /// </summary>
        private bool SetFilePath(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return false;
            }

            m_EPRPCLR.SetFilePath(filePath);

            return true;
        }

        /// <summary>
        /// Print passes the page's file name here, so a page with an empty file name cannot be
        /// printed.
        /// </summary>
        private bool SetJobName(string jobName)
        {
            if (string.IsNullOrEmpty(jobName))
            {
                return false;
            }

            m_EPRPCLR.SetJobName(jobName);

            return true;
        }

        /// <summary>
        /// Receives the text form of the page count built in Print.
        /// </summary>
        private bool SetCopies(string copies)
        {
            if (string.IsNullOrEmpty(copies))
            {
                return false;
            }

            m_EPRPCLR.SetCopies(copies);

            return true;
        }

        /// <summary>
        /// Borderless pairs auto-expand with standard margins; otherwise no-margin mode is off and
        /// the margin option is clip.
        /// </summary>
        private bool SetMarginOptions(bool isBorderless)
        {
            // Never fails; both options are always written together so they cannot disagree within
            // one job.
            if (isBorderless)
            {
                m_EPRPCLR.SetNoMargintOption(SEPT_NO_MARGIN_ON_STD);
                m_EPRPCLR.SetMargintOption(SEPT_MARGIN_STD);
            }
            else
            {
                m_EPRPCLR.SetNoMargintOption(SEPT_NO_MARGIN_OFF);
                m_EPRPCLR.SetMargintOption(SEPT_MARGIN_CLIP);
            }

            return true;
        }

        /// <summary>
        /// Never fails: any boolean maps to On or Off.
        /// </summary>
        private bool SetCutLine(bool isPrintPageLine)
        {
            string targetValue = "";

            if (isPrintPageLine)
            {
                targetValue = SEPT_CUT_LINE_ON;
            }
            else
            {
                targetValue = SEPT_CUT_LINE_OFF;
            }

            m_EPRPCLR.SetCutLine(targetValue);

            return true;
        }

        /// <summary>
        /// Maps the auto-cut setting codes 1, 6, 2 and 3 to unit values; any other code rejects the
        /// whole job.
        /// </summary>
        private bool SetAutoCut(int activeAutoCut)
        {
            // The empty start value is never sent, since unmatched codes return false first.
            string targetValue = "";

            if (activeAutoCut == PicSetting.PIC_ROLLAUTOCUT_OFF)
            {
                targetValue = SEPT_AUTO_CUT_OFF;
            }
            else if (activeAutoCut == PicSetting.PIC_ROLLAUTOCUT_NORMAL)
            {
                targetValue = SEPT_AUTO_CUT_NORMAL;
            }
            else if (activeAutoCut == PicSetting.PIC_ROLLAUTOCUT_ONE)
            {
                targetValue = SEPT_AUTO_CUT_SINGLE;
            }
            else if (activeAutoCut == PicSetting.PIC_ROLLAUTOCUT_TWO)
            {
                targetValue = SEPT_AUTO_CUT_DOUBLE;
            }
            else
            {
                return false;
            }

            m_EPRPCLR.SetAutoCut(targetValue);

            return true;
        }

        /// <summary>
        /// Example: user setting off, source 2100 by 2970 (portrait), printed 2970 by 2100
        /// (landscape) gives On. Off results only when the user setting is off and both source and
        /// printed size are portrait, because Print already forces isAutoRotate for a landscape
        /// source.
        /// </summary>
        private bool SetAutoRotate(bool isAutoRotate, bool isOrgLand, bool isLand)
        {
            string targetValue;

            // Rotation is also forced on when the source was portrait but the printable data
            // became landscape, so the page still lands correctly.
            if (isAutoRotate ||
                (!isOrgLand && isLand))
            {
                // 回転可能 または 回転が中途半端で、印刷用データは横向きの場合⇒ON
                targetValue = SEPT_AUTO_ROTATE_ON;
            }
            else
            {
                targetValue = SEPT_AUTO_ROTATE_OFF;
            }

            m_EPRPCLR.SetAutoRotate(targetValue);

            return true;
        }

        /// <summary>
        /// Accepts only source codes 4 (sheet), 530 (roll 1) and 532 (roll 2); any other code fails
        /// the job.
        /// </summary>
        private bool SetInputSlot(int activeSource)
        {
            // Codes are compared against PicSetting constants, so a source code shown in the UI
            // but not listed here rejects the job.
            string targetValue = "";

            if (activeSource == PicSetting.DISPLAYABLE_SOURCE_IDS_AUTO_SHEET)
            {
                targetValue = SEPT_INPUT_SLOT_SHEET;
            }
            else if (activeSource == PicSetting.DISPLAYABLE_SOURCE_IDS_ROLL_PAPER)
            {
                targetValue = SEPT_INPUT_SLOT_ROLL1;
            }
            else if (activeSource == PicSetting.DISPLAYABLE_SOURCE_IDS_ROLL_PAPER_SECOND)
            {
                targetValue = SEPT_INPUT_SLOT_ROLL2;
            }
            else
            {
                return false;
            }

            m_EPRPCLR.SetInputSlot(targetValue);

            return true;
        }

        /// <summary>
        /// Any value other than Color or Black rejects the job, unlike SetTargetContents, which
        /// lets unknown values through.
        /// </summary>
        private bool SetColorMode(PrintTargetColorEnum activeColor)
        {
            string targetValue = "";

            switch (activeColor)
            {
                case PrintTargetColorEnum.Color:
                    targetValue = SEPT_COLOR_MODE_COLOR;
                    break;
                case PrintTargetColorEnum.Black:
                    targetValue = SEPT_COLOR_MODE_BLACK;
                    break;
                default:
                    return false;
            }

            m_EPRPCLR.SetColorMode(targetValue);

            return true;
        }

        /// <summary>
        /// Always returns true, so this last helper can never fail the job.
        /// </summary>
        private bool SetTargetContents(PrintTargetContentEnum activeTarget)
        {
            string targetValue = "";

            switch (activeTarget)
            {
                case PrintTargetContentEnum.CAD:
                    targetValue = SEPT_TARGET_CONTENTS_CAD;
                    break;
                case PrintTargetContentEnum.Poster:
                    targetValue = SEPT_TARGET_CONTENTS_POP;
                    break;
                case PrintTargetContentEnum.GIS:
                    targetValue = SEPT_TARGET_CONTENTS_GIS;
                    break;
                // An unknown content type is not an error: the unit keeps its default and the job
                // goes ahead.
                default:
                    // 予期せぬ値の場合もエラー扱いはしない。デフォルト設定のままとする。
                    return true;
            }

            m_EPRPCLR.SetTargetContents(targetValue);

            return true;
        }

        /// <summary>
        /// A size that converts to zero points, such as a zero or negative input, rejects the job.
        /// </summary>
        private bool SetPageSize(int printPaperSizeWidth, int printPaperSizeHeight)
        {
            // Both sizes are converted before either is stored, so when one is non-positive
            // neither is written to the unit.
            int pageSizeWidth = GetPageSizeWidth(printPaperSizeWidth);
            int pageSizeHeight = GetPageSizeHeight(printPaperSizeHeight);

            if (pageSizeWidth > 0 && pageSizeHeight > 0)
            {
                m_EPRPCLR.SetPageSizeWidth(pageSizeWidth);
                m_EPRPCLR.SetPageSizeHeight(pageSizeHeight);
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns an empty string when the size matches no known media.
        /// </summary>
        private string GetPageSizeId(int printPaperSizeWidth, int printPaperSizeHeight)
        {
            // Divides by 10.0 to get millimetres with fractions kept, unlike the point conversion:
            // 2105 gives 210.5 here.
            var mediaId = MediaIdEnumExtention.GetMatchedMediaId(new System.Windows.Size(printPaperSizeWidth / 10.0, printPaperSizeHeight / 10.0));
            string pageSizeId = "";

            switch (mediaId)
            {
                case MediaId.A4: pageSizeId = SEPT_PAGE_SIZE_ID_A4; break;
                case MediaId.A3: pageSizeId = SEPT_PAGE_SIZE_ID_A3; break;
                case MediaId.A3_Super: pageSizeId = SEPT_PAGE_SIZE_ID_A3_SUPER; break;
                case MediaId.A2: pageSizeId = SEPT_PAGE_SIZE_ID_A2; break;
                case MediaId.A2_Super: pageSizeId = SEPT_PAGE_SIZE_ID_A2_SUPER; break;
                case MediaId.A1: pageSizeId = SEPT_PAGE_SIZE_ID_A1; break;
                case MediaId.A1_Super: pageSizeId = SEPT_PAGE_SIZE_ID_A1_SUPER; break;
                case MediaId.A0: pageSizeId = SEPT_PAGE_SIZE_ID_A0; break;
                case MediaId.A0_Super: pageSizeId = SEPT_PAGE_SIZE_ID_A0_SUPER; break;
                case MediaId.B5: pageSizeId = SEPT_PAGE_SIZE_ID_B5; break;
                case MediaId.B4: pageSizeId = SEPT_PAGE_SIZE_ID_B4; break;
                case MediaId.B3: pageSizeId = SEPT_PAGE_SIZE_ID_B3; break;
                case MediaId.B2: pageSizeId = SEPT_PAGE_SIZE_ID_B2; break;
                case MediaId.B1: pageSizeId = SEPT_PAGE_SIZE_ID_B1; break;
                case MediaId.B1_Landscape: pageSizeId = SEPT_PAGE_SIZE_ID_B1_LANDSCAPE; break;
                case MediaId.B0: pageSizeId = SEPT_PAGE_SIZE_ID_B0; break;
                case MediaId.B0_Super: pageSizeId = SEPT_PAGE_SIZE_ID_B0_SUPER; break;
                case MediaId.ISO_B4: pageSizeId = SEPT_PAGE_SIZE_ID_ISO_B4; break;
                case MediaId.ISO_B3: pageSizeId = SEPT_PAGE_SIZE_ID_ISO_B3; break;
                case MediaId.ISO_B2: pageSizeId = SEPT_PAGE_SIZE_ID_ISO_B2; break;
                case MediaId.ISO_B1: pageSizeId = SEPT_PAGE_SIZE_ID_ISO_B1; break;
                case MediaId.ISO_B0: pageSizeId = SEPT_PAGE_SIZE_ID_ISO_B0; break;
                case MediaId.Letter: pageSizeId = SEPT_PAGE_SIZE_ID_LETTER; break;
                case MediaId.Legal: pageSizeId = SEPT_PAGE_SIZE_ID_LEGAL; break;
                case MediaId.US_B: pageSizeId = SEPT_PAGE_SIZE_ID_US_B; break;
                case MediaId.US_C: pageSizeId = SEPT_PAGE_SIZE_ID_US_C; break;
                case MediaId.US_D: pageSizeId = SEPT_PAGE_SIZE_ID_US_D; break;
                case MediaId.US_E: pageSizeId = SEPT_PAGE_SIZE_ID_US_E; break;
                case MediaId.ARCH_A: pageSizeId = SEPT_PAGE_SIZE_ID_ARCH_A; break;
                case MediaId.ARCH_B: pageSizeId = SEPT_PAGE_SIZE_ID_ARCH_B; break;
                case MediaId.ARCH_C: pageSizeId = SEPT_PAGE_SIZE_ID_ARCH_C; break;
                case MediaId.ARCH_D: pageSizeId = SEPT_PAGE_SIZE_ID_ARCH_D; break;
                case MediaId.ARCH_E1: pageSizeId = SEPT_PAGE_SIZE_ID_ARCH_E1; break;
                case MediaId.ARCH_E: pageSizeId = SEPT_PAGE_SIZE_ID_ARCH_E; break;
                case MediaId.Inch_24_30: pageSizeId = SEPT_PAGE_SIZE_ID_INCH_24_30; break;
                case MediaId.Inch_30_40: pageSizeId = SEPT_PAGE_SIZE_ID_INCH_30_40; break;
                case MediaId.Inch_36_44: pageSizeId = SEPT_PAGE_SIZE_ID_INCH_36_44; break;
                case MediaId.CM_30_40: pageSizeId = SEPT_PAGE_SIZE_ID_CM_30_40; break;
                case MediaId.CM_40_60: pageSizeId = SEPT_PAGE_SIZE_ID_CM_40_60; break;
                case MediaId.CM_50_70: pageSizeId = SEPT_PAGE_SIZE_ID_CM_50_70; break;
                case MediaId.CM_60_90: pageSizeId = SEPT_PAGE_SIZE_ID_CM_60_90; break;
                case MediaId.CM_70_100: pageSizeId = SEPT_PAGE_SIZE_ID_CM_70_100; break;
                // Unknown and any unlisted MediaId leave the identifier empty.
                case MediaId.Unknown:
                default:
                    break;
            }

            return pageSizeId;
        }

        private int GetPageSizeWidth(int printPaperSizeWidth)
        {
            // Stays zero for zero or negative input, which SetPageSize treats as a rejection.
            int pageSizeWidth = 0;

            if (printPaperSizeWidth > 0)
            {
                // Input is tenths of a millimetre; integer division drops the last digit before
                // converting to points at 72 per 25.4 mm. For example 2100 gives 210 mm, then
                // 595.27, rounded to 595.
                pageSizeWidth = (int)((printPaperSizeWidth / 10 * 72 / 25.4) + 0.5);
            }

            return pageSizeWidth;
        }

        private int GetPageSizeHeight(int printPaperSizeHeight)
        {
            // Same zero default as the width, giving the same rejection for non-positive heights.
            int pageSizeHeight = 0;

            if (printPaperSizeHeight > 0)
            {
                // Same conversion as the width: 2970 gives 297 mm, then 297 * 72 / 25.4 = 841.89,
                // plus 0.5 truncates to 842; 2975 also gives 842, because the last digit is
                // dropped first.
                pageSizeHeight = (int)((printPaperSizeHeight / 10 * 72 / 25.4) + 0.5);
            }

            return pageSizeHeight;
        }
    }
}
