/*
 * Bindable snapshot of a printer's state: status code, name, paper source, active roll, media,
 * roll width, paper size and borderless and PS unit support. Every property except PrinterName
 * goes through Prism's SetProperty, which stores the value and raises PropertyChanged only when it
 * differs from the current one. Clear returns the fields it assigns to empty defaults.
 */
using Prism.Mvvm;

namespace CalroVik.Models
{
    public class PrinterInfo : BindableBase
    {
        /// <summary>
        /// Assigning through the properties raises a change notification for each value that
        /// actually changes, so bound views refresh. StatusCode is set to the enum value -1 and
        /// SourceKind to Unknown.
        /// </summary>
        public void Clear()
        {
            IsValid = false;

            StatusCode = (PICLibV40.CPrnStatusIF.StatusCodeValue)(-1);

            PrinterName = null;

            SourceId = 0;
            SourceKind = PrinterInfo.SourceKindEnum.Unknown;

            ActiveRoll = 0;

            MediaId = 0;

            RollWidthId = 0;

            PaperSizeId = 0;
            PaperSizeName = null;

            PaperWidth = 0;
            PaperHeight = 0;

            IsSupportBorderless = false;
        }

        private PICLibV40.CPrnStatusIF.StatusCodeValue _statusCode;
        public PICLibV40.CPrnStatusIF.StatusCodeValue StatusCode
        {
            get { return _statusCode; }
            set { SetProperty(ref _statusCode, value); }
        }

        /// <summary>
        /// A plain auto-property, so setting it raises no PropertyChanged, unlike the other
        /// properties.
        /// </summary>
        public string PrinterName { get; set; }

        private bool _isValid;
        public bool IsValid
        {
            get { return _isValid; }
            set { SetProperty(ref _isValid, value); }
        }

        private int _sourceId;
        public int SourceId
        {
            get { return _sourceId; }
            set { SetProperty(ref _sourceId, value); }
        }

        private SourceKindEnum _sourceKind;
        public SourceKindEnum SourceKind
        {
            get { return _sourceKind; }
            set { SetProperty(ref _sourceKind, value); }
        }

        private int _activeRoll;
        public int ActiveRoll
        {
            get { return _activeRoll; }
            set { SetProperty(ref _activeRoll, value); }
        }

        private const int SECOND_ROLL = 2;
        /// <summary>
        /// Recomputed from _activeRoll on each read: ActiveRoll 2 gives true, and any other value,
        /// including the 0 that Clear assigns, gives false.
        /// </summary>
        public bool IsSecondRoll
        {
            get
            {
                return (_activeRoll == SECOND_ROLL);
            }
        }

        private int _mediaId;
        public int MediaId
        {
            get { return _mediaId; }
            set { SetProperty(ref _mediaId, value); }
        }

        private int _paperSizeId;
        public int PaperSizeId
        {
            get { return _paperSizeId; }
            set { SetProperty(ref _paperSizeId, value); }
        }

        private int _rollWidthId;
        public int RollWidthId
        {
            get { return _rollWidthId; }
            set { SetProperty(ref _rollWidthId, value); }
        }

        private string _paperSizeName;
        public string PaperSizeName
        {
            get { return _paperSizeName; }
            set { SetProperty(ref _paperSizeName, value); }
        }

        private int _paperWidth;
        /// <summary>
        /// Stored as whole numbers; Clear sets both PaperWidth and PaperHeight to 0.
        /// </summary>
        public int PaperWidth
        {
            get { return _paperWidth; }
            set { SetProperty(ref _paperWidth, value); }
        }

        private int _paperHeight;
        public int PaperHeight
        {
            get { return _paperHeight; }
            set { SetProperty(ref _paperHeight, value); }
        }

        private bool _isSupportBorderless;
        public bool IsSupportBorderless
        {
            get { return _isSupportBorderless; }
            set { SetProperty(ref _isSupportBorderless, value); }
        }

        private bool _isSupportPSUnit;
        public bool IsSupportPSUnit
        {
            get { return _isSupportPSUnit; }
            set { SetProperty(ref _isSupportPSUnit, value); }
        }
        /// <summary>
        /// Kind of paper source; Unknown (0) is the value Clear assigns.
        /// </summary>
        public enum SourceKindEnum
        {
            Unknown = 0,
            ASF = 1,
            Manual = 2,
            RollPaper = 3
        }
    }
}
