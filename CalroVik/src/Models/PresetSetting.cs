/*
 * Holds one print preset as a bindable object. Each property goes through Prism's SetProperty,
 * which updates the field and raises a change notice only when the value differs. Because the
 * class opts in, Json.NET reads and writes only members marked JsonProperty, so
 * IsDummyForShowPresetManagement is never saved. With DefaultValueHandling.Populate, a member
 * absent from the JSON is set to its type's default on load, such as false, 0, null or an empty
 * Guid. Json.NET builds instances through the parameterless constructor; the other two take
 * explicit values or copy another preset.
 */
using Newtonsoft.Json;
using Prism.Mvvm;
using System;

namespace CalroVik.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    internal class PresetSetting : BindableBase
    {
        /// <summary>
        /// RollWidthId has no DefaultValue attribute, so a preset loaded without that member gets 0
        /// rather than this value.
        /// </summary>
        public static readonly int ROLL_WIDTH_ID_PRESET_DEFAULT_VALUE = 1;

        private Guid presetId;
        private string presetName;
        private string printerName;
        private string printerDriver;
        private int paperSource;
        /// <summary>
        /// Layout, SelectTarget and PrintMismatch hold enums nested in PicSetting; Json.NET writes
        /// enums as numbers unless a converter is configured.
        /// </summary>
        private PicSetting.LayoutEnum layout;
        private int layoutOutputSize;
        private decimal layoutWidth;
        private decimal layoutLength;
        private bool isAutoRotation;
        /// <summary>
        /// These initialisers repeat the type defaults, so a new preset and one loaded with these
        /// members missing agree.
        /// </summary>
        private bool isBorderless = false;
        private int mediaType = 0;
        private PicSetting.PrintTargetEnum selectTarget;
        private bool isHighQuality = false;
        private int autoCut = 0;
        private bool isPrintPageLine = false;
        private bool isPrintPreview = false;
        private bool isPSUnit;
        private int copiesCount;
        private PicSetting.PrintPendingConditionEnum printMismatch;
        private int _rollWidthId;
        private bool _isCurrentSetting = false;
        private bool _isDummyForShowPresetManagement = false;

        public PresetSetting()
        {
        }

        /// <summary>
        /// Assigns every property through its setter. The parameters are not in property order:
        /// rollWidthId follows paperSource, printCount fills CopiesCount and printPendingCondition
        /// fills PrintMismatch. Positional callers must follow this list exactly.
        /// </summary>
        public PresetSetting(Guid guid, string presetName, string printerName, string printerDriver, int paperSource, int rollWidthId,
                          PicSetting.LayoutEnum layout, int layoutOutputSize, decimal layoutWidth, decimal layoutLength, bool isAutoRotation, bool isBorderless, int mediaType,
                          PicSetting.PrintTargetEnum selectTarget, bool isHighQuality, int autoCut, bool isPrintPageLine, bool isPrintPreview, bool isPSUnit, int printCount,
                          PicSetting.PrintPendingConditionEnum printPendingCondition, bool isCurrentSetting, bool isDummyForShowPresetManagement)
        {
            // Setters run before anything can subscribe, so no handler sees these change notices.
            this.PresetId = guid;
            this.PresetName = presetName;
            this.PrinterName = printerName;
            this.PrinterDriver = printerDriver;
            this.PaperSource = paperSource;
            this.RollWidthId = rollWidthId;
            this.Layout = layout;
            this.LayoutOutputSize = layoutOutputSize;
            this.LayoutWidth = layoutWidth;
            this.LayoutLength = layoutLength;
            this.IsAutoRotation = isAutoRotation;
            this.IsBorderless = isBorderless;
            this.MediaType = mediaType;
            this.SelectTarget = selectTarget;
            this.IsHighQuality = isHighQuality;
            this.AutoCut = autoCut;
            this.IsPrintPageLine = isPrintPageLine;
            this.IsPrintPreview = isPrintPreview;
            this.IsPSUnit = isPSUnit;
            this.CopiesCount = printCount;
            this.PrintMismatch = printPendingCondition;
            this.IsCurrentSetting = isCurrentSetting;
            this.IsDummyForShowPresetManagement = isDummyForShowPresetManagement;
        }

        /// <summary>
        /// Copies every property, including PresetId, IsCurrentSetting and the dummy flag, so the
        /// copy has the same identity and state as its source. A null source throws
        /// NullReferenceException.
        /// </summary>
        public PresetSetting(PresetSetting src)
        {
            this.PresetId = src.PresetId;
            this.PresetName = src.PresetName;
            this.PrinterName = src.PrinterName;
            this.PrinterDriver = src.PrinterDriver;
            this.PaperSource = src.PaperSource;
            this.RollWidthId = src.RollWidthId;
            this.Layout = src.Layout;
            this.LayoutOutputSize = src.LayoutOutputSize;
            this.LayoutWidth = src.LayoutWidth;
            this.LayoutLength = src.LayoutLength;
            this.IsAutoRotation = src.IsAutoRotation;
            this.IsBorderless = src.IsBorderless;
            this.MediaType = src.MediaType;
            this.SelectTarget = src.SelectTarget;
            this.IsHighQuality = src.IsHighQuality;
            this.AutoCut = src.AutoCut;
            this.IsPrintPageLine = src.IsPrintPageLine;
            this.IsPrintPreview = src.IsPrintPreview;
            this.IsPSUnit = src.IsPSUnit;
            this.CopiesCount = src.CopiesCount;
            this.PrintMismatch = src.PrintMismatch;
            this.IsCurrentSetting = src.IsCurrentSetting;
            this.IsDummyForShowPresetManagement = src.IsDummyForShowPresetManagement;
        }

        #region jsonSerializer/Deserializer = OptIn Target Fields

        /// <summary>
        /// Populate also keeps default values in saved JSON, since only the Ignore flag would leave
        /// them out.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public Guid PresetId { get => presetId; set => SetProperty(ref presetId, value); }

        /// <summary>
        /// A name missing from the JSON loads as null, not as an empty string.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public string PresetName { get => presetName; set => SetProperty(ref presetName, value); }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public string PrinterName { get => printerName; set => SetProperty(ref printerName, value); }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public string PrinterDriver { get => printerDriver; set => SetProperty(ref printerDriver, value); }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public int PaperSource { get => paperSource; set => SetProperty(ref paperSource, value); }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public PicSetting.LayoutEnum Layout { get => layout; set => SetProperty(ref layout, value); }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public int LayoutOutputSize { get => layoutOutputSize; set => SetProperty(ref layoutOutputSize, value); }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public decimal LayoutWidth { get => layoutWidth; set => SetProperty(ref layoutWidth, value); }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public decimal LayoutLength { get => layoutLength; set => SetProperty(ref layoutLength, value); }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool IsAutoRotation { get => isAutoRotation; set => SetProperty(ref isAutoRotation, value); }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool IsBorderless { get => isBorderless; set => SetProperty(ref isBorderless, value); }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public int MediaType { get => mediaType; set => SetProperty(ref mediaType, value); }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public PicSetting.PrintTargetEnum SelectTarget { get => selectTarget; set => SetProperty(ref selectTarget, value); }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool IsHighQuality { get => isHighQuality; set => SetProperty(ref isHighQuality, value); }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public int AutoCut { get => autoCut; set => SetProperty(ref autoCut, value); }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool IsPrintPageLine { get => isPrintPageLine; set => SetProperty(ref isPrintPageLine, value); }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool IsPrintPreview { get => isPrintPreview; set => SetProperty(ref isPrintPreview, value); }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool IsPSUnit { get => isPSUnit; set => SetProperty(ref isPSUnit, value); }

        /// <summary>
        /// No range check: zero or negative copy counts are stored as given.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public int CopiesCount { get => copiesCount; set => SetProperty(ref copiesCount, value); }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public PicSetting.PrintPendingConditionEnum PrintMismatch { get => printMismatch; set => SetProperty(ref printMismatch, value); }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public int RollWidthId { get => _rollWidthId; set => SetProperty(ref _rollWidthId, value); }

        /// <summary>
        /// Saved with the preset values, so which preset is current survives a save and reload.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool IsCurrentSetting { get => _isCurrentSetting; set => SetProperty(ref _isCurrentSetting, value); }

        #endregion

        #region JSONへのシリアライズ非対象

        /// <summary>
        /// Lacks JsonProperty, so it is never written and a loaded preset always has it false; only
        /// the two non-default constructors set it.
        /// </summary>
        public bool IsDummyForShowPresetManagement { get => _isDummyForShowPresetManagement; set => SetProperty(ref _isDummyForShowPresetManagement, value); }

        #endregion
    }
}
