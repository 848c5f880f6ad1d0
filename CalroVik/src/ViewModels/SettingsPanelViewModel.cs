/*
 * Backs the print settings panel by mirroring one working PicSetting and the current preset into
 * bindable reactive properties, and by writing user edits back. Edits arrive as
 * PrintSettingEditEventArgs carrying a key from EditPropertyName. EditPrintSetting pushes that one
 * panel value into the model, pulls every value back from the model, saves the panel as the
 * current preset and publishes follow-up events. Until OnApplyStartupParamsCompleted has loaded
 * the model and preset and cleared isLoading, edits, preset switches, unit conversions and
 * roll-width follow-ups return early. IsUpdating marks work in progress, gates
 * IsSettingPanelEnabled and is mirrored into AppStatus.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using CalroVik.Commons;
using CalroVik.Models;
using CalroVik.Utils;
using Prism.Events;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace CalroVik.ViewModels
{
    /// <summary>
    /// 設定パネルViewModel
    /// </summary>
    class SettingsPanelViewModel : ViewModelBase
    {
        /// <summary>
        /// Working settings object the view binds through. It stays null until InitializePicSetting
        /// runs during startup; later loads fill the same instance instead of replacing it.
        /// </summary>
        public PicSetting PicSetting { get; private set; }

        /// <summary>
        /// Expander open states, seeded from AppSettings and written back to it by the
        /// subscriptions set up in the constructor.
        /// </summary>
        public ReactiveProperty<bool> IsPrinterSettingOpen { get; private set; } = new ReactiveProperty<bool>();
        public ReactiveProperty<bool> IsLayoutSettingOpen { get; private set; } = new ReactiveProperty<bool>();
        public ReactiveProperty<bool> IsPrintQualitySettingOpen { get; private set; } = new ReactiveProperty<bool>();
        public ReactiveProperty<bool> IsDetailsSettingOpen { get; private set; } = new ReactiveProperty<bool>();
        /// <summary>
        /// True while a load, a preset switch or an edit is being applied. It is cleared by the
        /// roll-width and copies paths of EditPrintSetting, by OnChangedCurrentPreset, by
        /// OnApplyPrintSettingCompleted and at the end of startup.
        /// </summary>
        public ReactiveProperty<bool> IsUpdating { get; private set; } = new ReactiveProperty<bool>();

        public ReactiveProperty<string> PresetPrinter { get; private set; } = new ReactiveProperty<string>();

        public ReactiveProperty<int> ActivePaperSource { get; private set; } = new ReactiveProperty<int>();

        public ReactiveProperty<int> RollPaperSizeValue { get; private set; } = new ReactiveProperty<int>();

        public ReactiveProperty<int> CopiesCount { get; private set; } = new ReactiveProperty<int>();

        public ReactiveProperty<PicSetting.LayoutEnum> ActiveLayout { get; private set; } = new ReactiveProperty<PicSetting.LayoutEnum>();

        public ReactiveProperty<int> ActiveDefinedSize { get; private set; } = new ReactiveProperty<int>();

        /// <summary>
        /// Each length is held twice, in millimetres and in inches. The inch value is derived from
        /// the millimetre one whenever the panel is loaded or refreshed, and SaveCurrentSetting
        /// reads whichever of the pair matches the configured unit.
        /// </summary>
        public ReactiveProperty<decimal> LayoutWidth { get; private set; } = new ReactiveProperty<decimal>();
        public ReactiveProperty<decimal> LayoutWidthInch { get; private set; } = new ReactiveProperty<decimal>();
        public ReactiveProperty<decimal> LayoutHeight { get; private set; } = new ReactiveProperty<decimal>();
        public ReactiveProperty<decimal> LayoutHeightInch { get; private set; } = new ReactiveProperty<decimal>();

        /// <summary>
        /// Bounds taken from the model's MinUserWidth, MaxUserWidth, MinUserHeight and
        /// MaxUserHeight, with inch copies. They are reloaded on startup, on a preset switch and
        /// after every edit.
        /// </summary>
        public ReactiveProperty<decimal> LayoutMinWidth { get; private set; } = new ReactiveProperty<decimal>();
        public ReactiveProperty<decimal> LayoutMinWidthInch { get; private set; } = new ReactiveProperty<decimal>();
        public ReactiveProperty<decimal> LayoutMaxWidth { get; private set; } = new ReactiveProperty<decimal>();
        public ReactiveProperty<decimal> LayoutMaxWidthInch { get; private set; } = new ReactiveProperty<decimal>();

        public ReactiveProperty<decimal> LayoutMinHeight { get; private set; } = new ReactiveProperty<decimal>();
        public ReactiveProperty<decimal> LayoutMinHeightInch { get; private set; } = new ReactiveProperty<decimal>();
        public ReactiveProperty<decimal> LayoutMaxHeight { get; private set; } = new ReactiveProperty<decimal>();
        public ReactiveProperty<decimal> LayoutMaxHeightInch { get; private set; } = new ReactiveProperty<decimal>();

        public ReactiveProperty<bool> IsBorderless { get; private set; } = new ReactiveProperty<bool>();

        /// <summary>
        /// Created in LoadInitializeSettingValue as a two-way synchronized view of
        /// PicSetting.ActivePrintTarget, so it is null before the first load. PrintTargetColor and
        /// PrintTargetContent are derived from its value at load time.
        /// </summary>
        public ReactiveProperty<PicSetting.PrintTargetEnum> PrintTarget { get; private set; }

        public ReactiveProperty<PrintTargetColorEnum> PrintTargetColor { get; private set; } = new ReactiveProperty<PrintTargetColorEnum>();

        public ReactiveProperty<PrintTargetContentEnum> PrintTargetContent { get; private set; } = new ReactiveProperty<PrintTargetContentEnum>();

        /// <summary>
        /// Choices offered for color and content. The color list depends on the PS-unit flag, and
        /// the content list depends on the chosen color and that flag. Both are rebuilt in place
        /// whenever an input changes, before a selection is set.
        /// </summary>
        public ObservableCollection<PrintTargetColor> PrintTargetColorList { get; private set; } = new ObservableCollection<PrintTargetColor>();
        public ObservableCollection<PrintTargetContent> PrintTargetContentList { get; private set; } = new ObservableCollection<PrintTargetContent>();

        public ReactiveProperty<bool> IsHighQuality { get; private set; } = new ReactiveProperty<bool>();

        public ReactiveProperty<int> ActiveMediaType { get; private set; } = new ReactiveProperty<int>();

        public ReactiveProperty<int> ActiveAutocut { get; private set; } = new ReactiveProperty<int>();

        public ReactiveProperty<PicSetting.PrintPendingConditionEnum> ActivePrintPendingCondition { get; private set; } = new ReactiveProperty<PicSetting.PrintPendingConditionEnum>();

        public ReactiveProperty<bool> IsAutoRotate { get; private set; } = new ReactiveProperty<bool>();

        public ReactiveProperty<bool> IsPrintPageLine { get; private set; } = new ReactiveProperty<bool>();

        public ReactiveProperty<bool> IsPrintPreview { get; private set; } = new ReactiveProperty<bool>();

        public ReactiveProperty<bool> IsPSUnit { get; private set; } = new ReactiveProperty<bool>();

        /// <summary>
        /// Display text for the configured length unit, following AppSettings' Unit through
        /// GetString.
        /// </summary>
        public ReadOnlyReactiveProperty<string> PageSizeUnitString { get; private set; }

        public ReactiveProperty<bool> IsSupportPrintPreview { get; private set; } = new ReactiveProperty<bool>();

        /// <summary>
        /// True only when no printer info acquisition is running and IsUpdating is false.
        /// </summary>
        public ReadOnlyReactiveProperty<bool> IsSettingPanelEnabled { get; private set; }

        /// <summary>
        /// Starts true so that nothing reacts before startup loading. OnApplyStartupParamsCompleted
        /// sets it again and clears it once the model and preset are loaded.
        /// </summary>
        bool isLoading = true;
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SettingsPanelViewModel()
        {
            this.isLoading = true;
            // Set before the subscription below so that the first value pushed into AppStatus
            // reports the apply as not completed.
            IsUpdating.Value = true;
            // This mirrors IsUpdating, inverted, into the shared application status on every
            // change, including the initial true set just above.
            IsUpdating.Subscribe(_ => {
                AppStatus.Current.IsApplyPrintSettingCompleted = !IsUpdating.Value;
            });

            // Stays false until startup loading or a preset switch has finished.
            AppStatus.Current.IsSettingsPanelInitialized = false;
            // Handlers are attached before any state is loaded. OnEditPrintSetting and
            // OnChangedCurrentPreset ignore events while isLoading is true. OnPrinterInfoUpdated
            // still adjusts the roll width then, but skips the follow-up edit.
            EventAggregatorUtil.EventAggregator.GetEvent<PubSubEvent<PrintSettingEditEventArgs>>().Subscribe(OnEditPrintSetting);
            EventAggregatorUtil.EventAggregator.GetEvent<PubSubEvent<SelectedPresetSettingChangedEventArgs>>().Subscribe(OnChangedCurrentPreset);
            EventAggregatorUtil.EventAggregator.GetEvent<PubSubEvent<PrinterInfoUpdatedEventArgs>>().Subscribe(OnPrinterInfoUpdated);
            EventAggregatorUtil.EventAggregator.GetEvent<PubSubEvent<ApplyPrintSettingCompletedEventArgs>>().Subscribe(OnApplyPrintSettingCompleted);
            EventAggregatorUtil.EventAggregator.GetEvent<PubSubEvent<ApplyStartupParamsCompletedEventArgs>>().Subscribe(OnApplyStartupParamsCompleted);

            // CombineLatest emits only after both sources have produced a value. ObserveProperty
            // and ReactiveProperty both push their current value on subscription, so the panel
            // gets an enabled state right away. Example: acquiring false and updating false gives
            // true; either one true gives false.
            IsSettingPanelEnabled = Observable.CombineLatest(
                AppStatus.Current.ObserveProperty(x => x.IsDuringAcquirePrinterInfo ),
                IsUpdating,
                (x,y) => !(x||y)
                ).ToReadOnlyReactiveProperty().AddTo(Disposable);

            PageSizeUnitString = AppSettings.Current.Data.ObserveProperty(x => x.Unit )
                .Select(v => v.GetString() )
                .ToReadOnlyReactiveProperty()
                .AddTo(Disposable);

            // 印刷設定サイズのデータ単位が変わったので表示をupdate.
            AppSettings.Current.Data.ObserveProperty(x => x.Unit )
                .Subscribe(v => {
                    // During loading, the length fields are filled directly from the preset, so a
                    // unit change then must not overwrite them.
                    if (isLoading) return;
                    // Switching to Millimeter recomputes the inch fields from the current
                    // millimetre values. Any other unit recomputes the millimetre fields from the
                    // inch values.
                    if (v == UnitType.Millimeter)
                    {
                        LayoutWidthInch.Value = LengthConvertUtil.GetInchValueFromMillimeter(LayoutWidth.Value);
                        LayoutHeightInch.Value = LengthConvertUtil.GetInchValueFromMillimeter(LayoutHeight.Value);
                    }
                    else
                    {
                        LayoutWidth.Value = LengthConvertUtil.GetMillimeterValueFromInch(LayoutWidthInch.Value);
                        LayoutHeight.Value = LengthConvertUtil.GetMillimeterValueFromInch(LayoutHeightInch.Value);

                    }
                }).AddTo(Disposable);

            // Seeding before subscribing means the value pushed on subscription writes the stored
            // states back to AppSettings unchanged, rather than the default false.
            IsPrinterSettingOpen.Value = AppSettings.Current.Data.IsPrinterSettingOpen;
            IsLayoutSettingOpen.Value = AppSettings.Current.Data.IsLayoutSettingOpen;
            IsPrintQualitySettingOpen.Value = AppSettings.Current.Data.IsPrintQualitySettingOpen;
            IsDetailsSettingOpen.Value = AppSettings.Current.Data.IsDetailsSettingOpen;

            IsPrinterSettingOpen.Subscribe(isOpen => AppSettings.Current.Data.IsPrinterSettingOpen = isOpen);
            IsLayoutSettingOpen.Subscribe(isOpen => AppSettings.Current.Data.IsLayoutSettingOpen = isOpen);
            IsPrintQualitySettingOpen.Subscribe(isOpen => AppSettings.Current.Data.IsPrintQualitySettingOpen = isOpen);
            IsDetailsSettingOpen.Subscribe(isOpen => AppSettings.Current.Data.IsDetailsSettingOpen = isOpen);
        }

        /// <summary>
        /// Loaded実行継承メソッド
        /// </summary>
        public override void Loaded()
        {
            base.Loaded();
        }

        /// <summary>
        /// The first call builds a new PicSetting from PicSetting.Current. Later calls run CopyTo
        /// from Current into the existing instance, so the object the view is bound to keeps its
        /// identity.
        /// </summary>
        void InitializePicSetting()
        {
            if (this.PicSetting == null)
            {
                PicSetting = new PicSetting(CalroVik.Models.PicSetting.Current);
            }
            else
            {
                CalroVik.Models.PicSetting.Current.CopyTo(PicSetting);
            }

            // Raised by hand because the auto-property setter does not notify, and because on the
            // CopyTo path the reference does not change at all, so bindings into its members must
            // be told to re-read.
            OnPropertyChanged(new PropertyChangedEventArgs("PicSetting"));
        }

        /// <summary>
        /// Fills the working model from the current preset, then fills every panel property from
        /// the model or the preset, rebuilds the print target lists, settles the roll width, and
        /// waits for a printer info update before the final notifications. It must run after
        /// InitializePicSetting, because it dereferences PicSetting.
        /// </summary>
        async Task LoadInitializeSettingValue()
        {
            // With no current preset, the panel keeps its default values. Startup still clears
            // isLoading afterwards.
            if (PresetSettingManager.Instance.CurrentPreset.Value == null) return;

            PicSetting.ActivePrinter = PresetSettingManager.Instance.CurrentPreset.Value.PrinterName;
            PicSetting.ActiveSource = PresetSettingManager.Instance.CurrentPreset.Value.PaperSource;
            PicSetting.ActiveMediaType = PresetSettingManager.Instance.CurrentPreset.Value.MediaType;
            PicSetting.ActiveLayout = PresetSettingManager.Instance.CurrentPreset.Value.Layout;
            // Only the size field that belongs to the preset's layout is copied into the model;
            // the other two keep whatever the model already held. OnChangedCurrentPreset, by
            // contrast, copies all three.
            if (PicSetting.ActiveLayout == PicSetting.LayoutEnum.DefinedSize)
            {
                PicSetting.ActiveDefinedSize = PresetSettingManager.Instance.CurrentPreset.Value.LayoutOutputSize;
            }
            if (PicSetting.ActiveLayout == PicSetting.LayoutEnum.UserWidth)
            {
                PicSetting.UserWidth = PresetSettingManager.Instance.CurrentPreset.Value.LayoutWidth;
            }
            if (PicSetting.ActiveLayout == PicSetting.LayoutEnum.UserHeight)
            {
                PicSetting.UserHeight = PresetSettingManager.Instance.CurrentPreset.Value.LayoutLength;
            }
            PicSetting.IsBorderless = PresetSettingManager.Instance.CurrentPreset.Value.IsBorderless;
            PicSetting.IsAutoRotate = PresetSettingManager.Instance.CurrentPreset.Value.IsAutoRotation;
            PicSetting.ActivePrintPendingCondition = PresetSettingManager.Instance.CurrentPreset.Value.PrintMismatch;
            PicSetting.IsPrintPreview = PresetSettingManager.Instance.CurrentPreset.Value.IsPrintPreview;
            PicSetting.IsPSUnit = PresetSettingManager.Instance.CurrentPreset.Value.IsPSUnit;
            PicSetting.ActivePrintTarget = PresetSettingManager.Instance.CurrentPreset.Value.SelectTarget;
            PicSetting.IsHighQuality = PresetSettingManager.Instance.CurrentPreset.Value.IsHighQuality;
            PicSetting.ActiveAutoCut = PresetSettingManager.Instance.CurrentPreset.Value.AutoCut;
            PicSetting.IsPrintPageLine = PresetSettingManager.Instance.CurrentPreset.Value.IsPrintPageLine;

            // PresetSettingを切り替えたときに、UICombobox((ActiveLayout-Combobox,...)のItemsSource)のBindingListをClearするバグを修正
            ActiveLayout.Value = PicSetting.LayoutEnum.RollPaperShort;
            ActiveMediaType.Value = 1;
            ActivePrintPendingCondition.Value = PicSetting.PrintPendingConditionEnum.SizeOver;

            PresetPrinter.Value = PicSetting.ActivePrinter;
            ActivePaperSource.Value = PicSetting.ActiveSource;
            CopiesCount.Value = PresetSettingManager.Instance.CurrentPreset.Value.CopiesCount;
            ActiveLayout.Value = PicSetting.ActiveLayout;

            ActiveDefinedSize.Value = PicSetting.ActiveDefinedSize;

            LayoutMinWidth.Value = PicSetting.MinUserWidth;
            LayoutMinWidthInch.Value = LengthConvertUtil.GetInchValueFromMillimeter(PicSetting.MinUserWidth);
            LayoutMaxWidth.Value = PicSetting.MaxUserWidth;
            LayoutMaxWidthInch.Value = LengthConvertUtil.GetInchValueFromMillimeter(PicSetting.MaxUserWidth);

            LayoutMinHeight.Value = PicSetting.MinUserHeight;
            LayoutMinHeightInch.Value = LengthConvertUtil.GetInchValueFromMillimeter(PicSetting.MinUserHeight);
            LayoutMaxHeight.Value = PicSetting.MaxUserHeight;
            LayoutMaxHeightInch.Value = LengthConvertUtil.GetInchValueFromMillimeter(PicSetting.MaxUserHeight);

            // Width and height are read from the preset itself rather than from the model, so the
            // panel shows them even when the layout did not copy them into UserWidth or UserHeight
            // above.
            LayoutWidth.Value = PresetSettingManager.Instance.CurrentPreset.Value.LayoutWidth;
            LayoutWidthInch.Value = LengthConvertUtil.GetInchValueFromMillimeter(PresetSettingManager.Instance.CurrentPreset.Value.LayoutWidth);
            LayoutHeight.Value = PresetSettingManager.Instance.CurrentPreset.Value.LayoutLength;
            LayoutHeightInch.Value = LengthConvertUtil.GetInchValueFromMillimeter(PresetSettingManager.Instance.CurrentPreset.Value.LayoutLength);

            IsBorderless.Value = PicSetting.IsBorderless;

            IsPSUnit.Value = PicSetting.IsPSUnit;
            // A new synchronized property replaces any earlier one on every load and is registered
            // for disposal. From then on, model writes to ActivePrintTarget, such as those in
            // UpdatePicSetting, show up here.
            PrintTarget = PicSetting.ToReactivePropertyAsSynchronized(x => x.ActivePrintTarget).AddTo(Disposable);
            // Order matters: the color list comes from the PS flag, the color is derived from the
            // target, the content list is built for that color, and then the content is set. Each
            // selection is assigned only after its list holds the matching items.
            InitializeTargetPrintColorList(IsPSUnit.Value);
            PrintTargetColor.Value = PrintTargetValueConvertUtil.ConvertToPrintTargetColorValue(PrintTarget.Value);
            InitializeTargetPrintContentList(PrintTargetColor.Value, PicSetting.IsPSUnit);
            PrintTargetContent.Value = PrintTargetValueConvertUtil.ConvertToPrintTargetContentValue(PrintTarget.Value, IsPSUnit.Value);

            IsHighQuality.Value = PicSetting.IsHighQuality;

            // Replaces the placeholder media type set earlier. ActivePrintPendingCondition and
            // ActiveLayout are likewise replaced by the preset's values.
            ActiveMediaType.Value = PicSetting.ActiveMediaType;

            ActiveAutocut.Value = PicSetting.ActiveAutoCut;

            ActivePrintPendingCondition.Value = PicSetting.ActivePrintPendingCondition;

            IsAutoRotate.Value = PicSetting.IsAutoRotate;

            IsPrintPageLine.Value = PicSetting.IsPrintPageLine;

            IsPrintPreview.Value = PicSetting.IsPrintPreview;
            // Preview is reported as unsupported when OSVersion.IsWin8 returns true.
            IsSupportPrintPreview.Value = !OSVersion.IsWin8();

            RollPaperSizeValue.Value = PresetSettingManager.Instance.CurrentPreset.Value.RollWidthId;
            // The coerced id, not the stored one, is what the shared roll width in AppStatus is
            // computed from.
            CoerceRollWidthId();
            AppStatus.Current.CurrentRollPaperWidth = PicSetting.Current.GetRollWidth(RollPaperSizeValue.Value);

            OnPropertyChanged(new PropertyChangedEventArgs("RollPaperSizeValue"));

            Log.Current.Debug("*** SettingPanel UpdatePrinterInfo() Start");
            // The final notifications below are raised only after the printer info update has
            // finished.
            await UpdatePrinterInfo();
            Log.Current.Debug("*** SettingPanel UpdatePrinterInfo() End");
            

            // SettingPanelのバインディング反映（Notify）要求イベントを送出
            OnPropertyChanged(new PropertyChangedEventArgs("ActiveLayout"));
            OnPropertyChanged(new PropertyChangedEventArgs("ActiveMediaType"));
            OnPropertyChanged(new PropertyChangedEventArgs("ActivePrintPendingCondition"));
        }

        /// <summary>
        /// The collection is cleared and refilled rather than replaced, so the instance bound by
        /// the view stays the same. The property setter is private and never reassigned.
        /// </summary>
        void InitializeTargetPrintColorList(bool isPSUnit)
        {
            PrintTargetColorList.Clear();
            foreach (var item in Models.PrintTargetColor.GetPrintTargetColorList(isPSUnit))
            {
                PrintTargetColorList.Add(item);
            }
        }

        void InitializeTargetPrintContentList(PrintTargetColorEnum color, bool isPSUnit)
        {
            PrintTargetContentList.Clear();
            foreach (var item in Models.PrintTargetContent.GetPrintTargetContentList(color, isPSUnit))
            {
                PrintTargetContentList.Add(item);
            }
        }


        /// <summary>
        /// Falls back to the first entry of PicSetting.RollSizeList when the stored id is not
        /// offered, and saves that choice as the current preset. Example: stored id 7 with a list
        /// holding ids 1, 2 and 3 becomes 1 and is saved. A listed id is left alone and nothing is
        /// saved.
        /// </summary>
        void CoerceRollWidthId()
        {
            if (PicSetting.RollSizeList.FirstOrDefault(x => x.Value == RollPaperSizeValue.Value ) == null)
            {
                RollPaperSizeValue.Value = PicSetting.RollSizeList.FirstOrDefault().Value;
                this.SaveCurrentSetting();
            }
        }

        /// <summary>
        /// Works on the shared PicSetting.Current, not on the panel's working instance. Roll width
        /// handling after a refresh is done by UpdateRollWidth.
        /// </summary>
        async Task UpdatePrinterInfo()
        {
            await PicSetting.Current.UpdatePrinterInfoAsync();
            return;
        }


        void OnEditPrintSetting(PrintSettingEditEventArgs args)
        {
            EditPrintSetting(args.EditPropertyName);
        }

        /// <summary>
        /// Applies one edit. The panel value named by changedPropertyName is written into the
        /// model, the whole panel is refreshed from the model, and the panel is saved as the
        /// current preset. Then events fitting the kind of edit are published. Edits are ignored
        /// while loading and while another update holds IsDuringUpdatePrintSetting.
        /// </summary>
        void EditPrintSetting(string changedPropertyName)
        {
            if (this.isLoading)
            {
                return;
            }
            // Any edit that arrives while the flag is set is dropped, not queued.
            if (AppStatus.Current.IsDuringUpdatePrintSetting)
            {
                return;
            }


            // イベントハンドラーの重複コールを抑制するためのFlag
            AppStatus.Current.IsDuringUpdatePrintSetting = true;

            IsUpdating.Value = true;
            Log.Current.Debug($"OnEditPrintSetting Start! property name = {changedPropertyName}");

            // 現在の印刷設定が選択されていない場合は、「現在の印刷設定」プリセットを再選択
            if (!PresetSettingManager.Instance.IsCurrentSettingSelected)
            {
                // SaveCurrentSetting takes PresetId, PresetName and IsCurrentSetting from
                // CurrentPreset, so the selection has to be settled before it runs.
                PresetSettingManager.Instance.SelectCurrentSetting();
            }

            // Order matters: the model takes the edited value first, the panel then reads back
            // every value the model may have changed, and only then is the panel saved.
            this.UpdatePicSetting(changedPropertyName);
            this.UpdateSettingPanel();
            this.SaveCurrentSetting();

            // The flag is cleared on every path that gets past the guards, before any event below
            // is published.
            AppStatus.Current.IsDuringUpdatePrintSetting = false;

            // Roll width and copy count do not touch the model in UpdatePicSetting. They publish
            // their own events and clear IsUpdating here, because no apply-completed event is
            // awaited for them.
            if (changedPropertyName == EditPropertyName.ROLL_PAPER_WIDTH)
            {
                AppStatus.Current.CurrentRollPaperWidth = PicSetting.Current.GetRollWidth(RollPaperSizeValue.Value);
                EventAggregatorUtil.EventAggregator.GetEvent<PubSubEvent<RollWidthSettingUpdatedEventArgs>>().Publish(new RollWidthSettingUpdatedEventArgs());
                EventAggregatorUtil.EventAggregator.GetEvent<PubSubEvent<UpdatedPrintSettingEventArgs>>().Publish(new UpdatedPrintSettingEventArgs());
                IsUpdating.Value = false;
                return;
            }
            else if (changedPropertyName == EditPropertyName.COPIES_COUNT)
            {
                EventAggregatorUtil.EventAggregator.GetEvent<PubSubEvent<PrintCountChangedEventArgs>>().Publish(new PrintCountChangedEventArgs(){ PrintCount = this.CopiesCount.Value });
                IsUpdating.Value = false;
                return;
            }

            // Only a printer or paper source change asks listeners to refresh printer info.
            var requireUpdatePrinterInfo = changedPropertyName == EditPropertyName.PRINTER_NAME || changedPropertyName == EditPropertyName.PAPER_SOURCE;
            EventAggregatorUtil.EventAggregator.GetEvent<PubSubEvent<CurrentPresetUpdatedEventArgs>>().Publish(new CurrentPresetUpdatedEventArgs(){RequireUpdatePrinterInfo = requireUpdatePrinterInfo});

            // Layout, size and borderless edits ask listeners to animate the update; every other
            // edit does not.
            var isLayoutRelated =
                new List<string>() { EditPropertyName.LAYOUT, EditPropertyName.BORDERLESS,
                EditPropertyName.LAYOUT_DEFINED_SIZE, EditPropertyName.LAYOUT_WIDTH, EditPropertyName.LAYOUT_WIDTH_INCH, EditPropertyName.LAYOUT_HEIGHT, EditPropertyName.LAYOUT_HEIGHT_INCH }
                .Contains(changedPropertyName);
            // IsUpdating stays true on this path. It is cleared when an
            // ApplyPrintSettingCompletedEventArgs reaches OnApplyPrintSettingCompleted.
            EventAggregatorUtil.EventAggregator.GetEvent<PubSubEvent<UpdatedPrintSettingEventArgs>>().Publish(new UpdatedPrintSettingEventArgs(){ IsAnimate = isLayoutRelated });

            Log.Current.Debug($"OnEditPrintSetting End!   property name = {changedPropertyName}");
        }

        /// <summary>
        /// Keys carried by PrintSettingEditEventArgs, compared with string equality. A key outside
        /// this set changes nothing in UpdatePicSetting, yet EditPrintSetting still refreshes the
        /// panel, saves the preset and publishes the general events for it.
        /// </summary>
        static class EditPropertyName
        {
            public static readonly string PRINTER_NAME = "printerName";
            public static readonly string PAPER_SOURCE = "paperSource";
            public static readonly string ROLL_PAPER_WIDTH = "rollPaperWIdth";
            public static readonly string COPIES_COUNT = "copiesCount";

            public static readonly string LAYOUT = "layout";
            public static readonly string LAYOUT_DEFINED_SIZE = "layoutDefinedSize";
            public static readonly string LAYOUT_WIDTH = "layoutWidth";
            public static readonly string LAYOUT_WIDTH_INCH = "layoutWidthInch";
            public static readonly string LAYOUT_HEIGHT = "layoutHeight";
            public static readonly string LAYOUT_HEIGHT_INCH = "layoutHeightInch";
            public static readonly string BORDERLESS = "isBorderless";

            public static readonly string PRINT_TARGET_COLOR = "printTargetColor";
            public static readonly string PRINT_TARGET_CONTENT = "printTargetContent";
            public static readonly string HIGH_QUALITY = "isHighQuality";
            public static readonly string MEDIA_TYPE = "mediaType";
            public static readonly string AUTO_CUT = "autoCut";
            public static readonly string CONDITION_SUSPENSION = "conditionSuspention";
            public static readonly string AUTO_ROTATE = "isAutoRotate";
            public static readonly string PRINT_PAGE_LINE = "isPrintPageLine";
            public static readonly string PRINT_PREVIEW = "isPrintPreview";
            public static readonly string PS_UNIT = "isPSUnit";
        }


        /// <summary>
        /// Copies just the one edited panel value into the model. The model keeps lengths in
        /// millimetres, so the inch keys convert their value before storing it. Printer, PS-unit
        /// and print target color edits also adjust dependent model state.
        /// </summary>
        void UpdatePicSetting(string propertyName)
        {
            if (propertyName == EditPropertyName.PRINTER_NAME)
            {
                // Remembered so the PS-unit default can be decided from both the old and the new
                // printer.
                var existingPrinter = PicSetting.ActivePrinter;
                PicSetting.ActivePrinter = PresetPrinter.Value;
                // プリンタ選択が変更されたら、印刷対象カラーリストの更新の要否確認
                if (!PicSetting.IsPSUnitDefaultSupportedPrinterName(PicSetting.ActivePrinter))
                {
                    PicSetting.IsPSUnit = false;
                    this.OnIsPSUnitUpdated();
                }
                else
                {
                    if (!PicSetting.IsPSUnitDefaultSupportedPrinterName(existingPrinter))
                    {
                        PicSetting.IsPSUnit = true;
                        this.OnIsPSUnitUpdated();
                    }
                }
            }
            else if (propertyName == EditPropertyName.PAPER_SOURCE)
            {
                PicSetting.ActiveSource = ActivePaperSource.Value;
            }
            else if (propertyName == EditPropertyName.ROLL_PAPER_WIDTH || propertyName == EditPropertyName.COPIES_COUNT)
            {
                // 処理は呼び出し元でおこなう。SettingPanelの処理は不要なのでスルーする
            }
            else if (propertyName == EditPropertyName.LAYOUT)
            {
                PicSetting.ActiveLayout = ActiveLayout.Value;
            }
            else if (propertyName == EditPropertyName.LAYOUT_DEFINED_SIZE)
            {
                PicSetting.ActiveDefinedSize = ActiveDefinedSize.Value;
            }
            else if (propertyName == EditPropertyName.LAYOUT_WIDTH)
            {
                PicSetting.UserWidth = LayoutWidth.Value;
            }
            else if (propertyName == EditPropertyName.LAYOUT_WIDTH_INCH)
            {
                PicSetting.UserWidth = LengthConvertUtil.GetMillimeterValueFromInch(LayoutWidthInch.Value);
            }
            else if (propertyName == EditPropertyName.LAYOUT_HEIGHT)
            {
                PicSetting.UserHeight = LayoutHeight.Value;
            }
            else if (propertyName == EditPropertyName.LAYOUT_HEIGHT_INCH)
            {
                PicSetting.UserHeight = LengthConvertUtil.GetMillimeterValueFromInch(LayoutHeightInch.Value);
            }
            else if (propertyName == EditPropertyName.BORDERLESS)
            {
                PicSetting.IsBorderless = IsBorderless.Value;
            }
            else if (propertyName == EditPropertyName.PS_UNIT)
            {
                // The model is updated before OnIsPSUnitUpdated, which reads PicSetting.IsPSUnit
                // to rebuild the color and content lists.
                this.PicSetting.IsPSUnit = IsPSUnit.Value;

                this.OnIsPSUnitUpdated();

                EventAggregatorUtil.EventAggregator.GetEvent<PubSubEvent<PSUnitChangedEventArgs>>().Publish(new PSUnitChangedEventArgs());
            }
            else if (propertyName == EditPropertyName.PRINT_TARGET_COLOR)
            {
                // The content chosen before the color change is captured first, since rebuilding
                // the list for the new color may drop it.
                var contentValue = PrintTargetContent.Value;
                this.InitializeTargetPrintContentList(PrintTargetColor.Value, IsPSUnit.Value);
                // A content choice is kept when the new color still offers it; otherwise the first
                // content offered for that color is used.
                if (this.PrintTargetContentList.Any(v => v.Value == contentValue))
                {
                    PicSetting.ActivePrintTarget = PrintTargetValueConvertUtil.ConvertToPrintTargetValue(PrintTargetColor.Value, contentValue, this.IsPSUnit.Value).Value;
                }
                else
                {
                    PicSetting.ActivePrintTarget = PrintTargetValueConvertUtil.ConvertToPrintTargetValue(PrintTargetColor.Value, this.PrintTargetContentList.First().Value, this.IsPSUnit.Value).Value;
                }
            }
            else if (propertyName == EditPropertyName.PRINT_TARGET_CONTENT)
            {
                PicSetting.ActivePrintTarget = PrintTargetValueConvertUtil
                    .ConvertToPrintTargetValue(PrintTargetColor.Value, PrintTargetContent.Value, this.IsPSUnit.Value).Value;
            }
            else if (propertyName == EditPropertyName.HIGH_QUALITY)
            {
                PicSetting.IsHighQuality = IsHighQuality.Value;
            }
            else if (propertyName == EditPropertyName.MEDIA_TYPE)
            {
                PicSetting.ActiveMediaType = ActiveMediaType.Value;
            }
            else if (propertyName == EditPropertyName.AUTO_CUT)
            {
                PicSetting.ActiveAutoCut = ActiveAutocut.Value;
            }
            else if (propertyName == EditPropertyName.CONDITION_SUSPENSION)
            {
                PicSetting.ActivePrintPendingCondition = ActivePrintPendingCondition.Value;
            }
            else if (propertyName == EditPropertyName.AUTO_ROTATE)
            {
                PicSetting.IsAutoRotate = IsAutoRotate.Value;
            }
            else if (propertyName == EditPropertyName.PRINT_PAGE_LINE)
            {
                PicSetting.IsPrintPageLine = IsPrintPageLine.Value;
            }
            else if (propertyName == EditPropertyName.PRINT_PREVIEW)
            {
                PicSetting.IsPrintPreview = IsPrintPreview.Value;
            }
        }

        /// <summary>
        /// Pulls every model value back into the panel after an edit, including the bounds and inch
        /// copies, and then re-announces each property. CopiesCount and RollPaperSizeValue are not
        /// reloaded here.
        /// </summary>
        void UpdateSettingPanel()
        {
            PresetPrinter.Value = PicSetting.ActivePrinter;
            ActivePaperSource.Value = PicSetting.ActiveSource;
            ActiveLayout.Value = PicSetting.ActiveLayout;

            ActiveDefinedSize.Value = PicSetting.ActiveDefinedSize;

            LayoutMinWidth.Value = PicSetting.MinUserWidth;
            LayoutMinWidthInch.Value = LengthConvertUtil.GetInchValueFromMillimeter(PicSetting.MinUserWidth);
            LayoutMaxWidth.Value = PicSetting.MaxUserWidth;
            LayoutMaxWidthInch.Value = LengthConvertUtil.GetInchValueFromMillimeter(PicSetting.MaxUserWidth);

            LayoutMinHeight.Value = PicSetting.MinUserHeight;
            LayoutMinHeightInch.Value = LengthConvertUtil.GetInchValueFromMillimeter(PicSetting.MinUserHeight);
            LayoutMaxHeight.Value = PicSetting.MaxUserHeight;
            LayoutMaxHeightInch.Value = LengthConvertUtil.GetInchValueFromMillimeter(PicSetting.MaxUserHeight);

            LayoutWidth.Value = PicSetting.UserWidth;
            LayoutWidthInch.Value = LengthConvertUtil.GetInchValueFromMillimeter(PicSetting.UserWidth);
            LayoutHeight.Value = PicSetting.UserHeight;
            LayoutHeightInch.Value = LengthConvertUtil.GetInchValueFromMillimeter(PicSetting.UserHeight);

            IsBorderless.Value = PicSetting.IsBorderless;

            // IsPSUnit is set before the content is derived, because that conversion reads it.
            IsPSUnit.Value = PicSetting.IsPSUnit;
            PrintTargetColor.Value = PrintTargetValueConvertUtil.ConvertToPrintTargetColorValue(PicSetting.ActivePrintTarget);
            PrintTargetContent.Value = PrintTargetValueConvertUtil.ConvertToPrintTargetContentValue(PicSetting.ActivePrintTarget, IsPSUnit.Value);

            IsHighQuality.Value = PicSetting.IsHighQuality;

            ActiveMediaType.Value = PicSetting.ActiveMediaType;

            ActiveAutocut.Value = PicSetting.ActiveAutoCut;

            ActivePrintPendingCondition.Value = PicSetting.ActivePrintPendingCondition;

            IsAutoRotate.Value = PicSetting.IsAutoRotate;

            IsPrintPageLine.Value = PicSetting.IsPrintPageLine;

            IsPrintPreview.Value = PicSetting.IsPrintPreview;

            // SettingPanelのバインディング反映（Notify）要求イベントを送出
            OnPropertyChanged(new PropertyChangedEventArgs("PresetPrinter"));
            // These notifications use the names of the properties that hold the reactive objects,
            // so bindings re-read their Value paths even where a value did not change.
            OnPropertyChanged(new PropertyChangedEventArgs("ActivePaperSource"));
            OnPropertyChanged(new PropertyChangedEventArgs("RollPaperSizeValue"));
            OnPropertyChanged(new PropertyChangedEventArgs("ActiveLayout"));
            OnPropertyChanged(new PropertyChangedEventArgs("ActiveDefinedSize"));
            OnPropertyChanged(new PropertyChangedEventArgs("LayoutWidth"));
            OnPropertyChanged(new PropertyChangedEventArgs("LayoutWidthInch"));
            OnPropertyChanged(new PropertyChangedEventArgs("LayoutHeight"));
            OnPropertyChanged(new PropertyChangedEventArgs("LayoutHeightInch"));
            OnPropertyChanged(new PropertyChangedEventArgs("IsBorderless"));
            OnPropertyChanged(new PropertyChangedEventArgs("IsPSUnit"));
            OnPropertyChanged(new PropertyChangedEventArgs("PrintTargetColor"));
            OnPropertyChanged(new PropertyChangedEventArgs("PrintTargetContent"));
            OnPropertyChanged(new PropertyChangedEventArgs("IsHighQuality"));
            OnPropertyChanged(new PropertyChangedEventArgs("ActiveMediaType"));
            OnPropertyChanged(new PropertyChangedEventArgs("ActiveAutocut"));
            OnPropertyChanged(new PropertyChangedEventArgs("ActivePrintPendingCondition"));
            OnPropertyChanged(new PropertyChangedEventArgs("IsAutoRotate"));
            OnPropertyChanged(new PropertyChangedEventArgs("IsPrintPageLine"));
            OnPropertyChanged(new PropertyChangedEventArgs("IsPrintPreview"));

        }

        /// <summary>
        /// Switches the model and panel to the newly selected preset, copying every field without
        /// saving. It then marks the panel initialized, asks listeners to animate the update,
        /// refreshes printer info and settles the roll width. It is ignored while loading or when
        /// there is no preset or working model.
        /// </summary>
        async void OnChangedCurrentPreset(SelectedPresetSettingChangedEventArgs args)
        {
            if (this.isLoading)
            {
                return;
            }
            var preset = PresetSettingManager.Instance.CurrentPreset.Value;
            if (preset == null || PicSetting == null) return;

            AppStatus.Current.IsDuringUpdatePrintSetting = true;
            IsUpdating.Value = true;

            PicSetting.ActivePrinter = preset.PrinterName;
            PicSetting.ActiveLayout = preset.Layout;
            PicSetting.ActiveSource = preset.PaperSource;
            PicSetting.ActiveMediaType = preset.MediaType;
            // Unlike the startup load, the defined size, width and height are all copied
            // regardless of the preset's layout.
            PicSetting.ActiveDefinedSize = preset.LayoutOutputSize;
            PicSetting.UserWidth = preset.LayoutWidth;
            PicSetting.UserHeight = preset.LayoutLength;
            PicSetting.IsBorderless = preset.IsBorderless;
            PicSetting.IsAutoRotate = preset.IsAutoRotation;
            PicSetting.ActivePrintPendingCondition = preset.PrintMismatch;
            PicSetting.IsPrintPreview = preset.IsPrintPreview;
            PicSetting.IsPSUnit = preset.IsPSUnit;
            PicSetting.ActivePrintTarget = preset.SelectTarget;
            PicSetting.IsHighQuality = preset.IsHighQuality;
            PicSetting.ActiveAutoCut = preset.AutoCut;
            PicSetting.IsPrintPageLine = preset.IsPrintPageLine;

            PresetPrinter.Value = PicSetting.ActivePrinter;
            ActivePaperSource.Value = PicSetting.ActiveSource;
            CopiesCount.Value = preset.CopiesCount;
            ActiveLayout.Value = PicSetting.ActiveLayout;
            ActiveDefinedSize.Value = PicSetting.ActiveDefinedSize;

            LayoutMinWidth.Value = PicSetting.MinUserWidth;
            LayoutMinWidthInch.Value = LengthConvertUtil.GetInchValueFromMillimeter(PicSetting.MinUserWidth);
            LayoutMaxWidth.Value = PicSetting.MaxUserWidth;
            LayoutMaxWidthInch.Value = LengthConvertUtil.GetInchValueFromMillimeter(PicSetting.MaxUserWidth);

            LayoutMinHeight.Value = PicSetting.MinUserHeight;
            LayoutMinHeightInch.Value = LengthConvertUtil.GetInchValueFromMillimeter(PicSetting.MinUserHeight);
            LayoutMaxHeight.Value = PicSetting.MaxUserHeight;
            LayoutMaxHeightInch.Value = LengthConvertUtil.GetInchValueFromMillimeter(PicSetting.MaxUserHeight);

            LayoutWidth.Value = preset.LayoutWidth;
            LayoutWidthInch.Value = LengthConvertUtil.GetInchValueFromMillimeter(preset.LayoutWidth);
            LayoutHeight.Value = preset.LayoutLength;
            LayoutHeightInch.Value = LengthConvertUtil.GetInchValueFromMillimeter(preset.LayoutLength);

            IsBorderless.Value = PicSetting.IsBorderless;
            IsPSUnit.Value = PicSetting.IsPSUnit;

            // Color and content are derived from the preset before the lists are rebuilt, and are
            // assigned only after both lists hold items for them.
            PrintTargetColorEnum printTargetColor = PrintTargetValueConvertUtil.ConvertToPrintTargetColorValue(preset.SelectTarget);
            PrintTargetContentEnum printTargetContent = PrintTargetValueConvertUtil.ConvertToPrintTargetContentValue(preset.SelectTarget, PicSetting.IsPSUnit);
            InitializeTargetPrintColorList(PicSetting.IsPSUnit);
            InitializeTargetPrintContentList(printTargetColor, PicSetting.IsPSUnit);
            PrintTargetColor.Value = printTargetColor;
            PrintTargetContent.Value = printTargetContent;
            IsHighQuality.Value = PicSetting.IsHighQuality;

            ActiveMediaType.Value = PicSetting.ActiveMediaType;
            ActiveAutocut.Value = PicSetting.ActiveAutoCut;
            ActivePrintPendingCondition.Value = PicSetting.ActivePrintPendingCondition;

            IsAutoRotate.Value = PicSetting.IsAutoRotate;

            IsPrintPageLine.Value = PicSetting.IsPrintPageLine;
            IsPrintPreview.Value = PicSetting.IsPrintPreview;

            RollPaperSizeValue.Value = preset.RollWidthId;
            // A roll width id that is not offered falls back to the first entry and is saved right
            // away, inside the preset switch.
            CoerceRollWidthId();
            AppStatus.Current.CurrentRollPaperWidth = PicSetting.Current.GetRollWidth(RollPaperSizeValue.Value);

            // SettingPanelのバインディング反映（Notify）要求イベントを送出
            OnPropertyChanged(new PropertyChangedEventArgs("PresetPrinter"));
            OnPropertyChanged(new PropertyChangedEventArgs("ActivePaperSource"));
            OnPropertyChanged(new PropertyChangedEventArgs("RollPaperSizeValue"));
            OnPropertyChanged(new PropertyChangedEventArgs("ActiveLayout"));
            OnPropertyChanged(new PropertyChangedEventArgs("ActiveDefinedSize"));
            OnPropertyChanged(new PropertyChangedEventArgs("LayoutWidth"));
            OnPropertyChanged(new PropertyChangedEventArgs("LayoutWidthInch"));
            OnPropertyChanged(new PropertyChangedEventArgs("LayoutHeight"));
            OnPropertyChanged(new PropertyChangedEventArgs("LayoutHeightInch"));
            OnPropertyChanged(new PropertyChangedEventArgs("IsBorderless"));
            OnPropertyChanged(new PropertyChangedEventArgs("PrintTargetColor"));
            OnPropertyChanged(new PropertyChangedEventArgs("PrintTargetContent"));
            OnPropertyChanged(new PropertyChangedEventArgs("IsHighQuality"));
            OnPropertyChanged(new PropertyChangedEventArgs("ActiveMediaType"));
            OnPropertyChanged(new PropertyChangedEventArgs("ActiveAutocut"));
            OnPropertyChanged(new PropertyChangedEventArgs("ActivePrintPendingCondition"));
            OnPropertyChanged(new PropertyChangedEventArgs("IsAutoRotate"));
            OnPropertyChanged(new PropertyChangedEventArgs("IsPrintPageLine"));
            OnPropertyChanged(new PropertyChangedEventArgs("IsPrintPreview"));
            OnPropertyChanged(new PropertyChangedEventArgs("IsPSUnit"));

            // 印刷設定
            AppStatus.Current.IsSettingsPanelInitialized = true;
            // Published with IsAnimate true, whatever changed between the presets.
            EventAggregatorUtil.EventAggregator.GetEvent<PubSubEvent<UpdatedPrintSettingEventArgs>>().Publish(new UpdatedPrintSettingEventArgs(){ IsAnimate = true });

            // Both flags are cleared before the await. Otherwise EditPrintSetting, which
            // UpdateRollWidth may call below, would return early on IsDuringUpdatePrintSetting.
            AppStatus.Current.IsDuringUpdatePrintSetting = false;
            IsUpdating.Value = false;

            // printer情報の再取得：
            await UpdatePrinterInfo();
            // Runs after the printer info is refreshed, so a roll width reported by the printer
            // can replace the preset's value.
            this.UpdateRollWidth();
        }

        void OnPrinterInfoUpdated(PrinterInfoUpdatedEventArgs args)
        {
            // printer情報が取得された後も実行が必要な追加処理.
            this.UpdateRollWidth();
        }

        /// <summary>
        /// Takes the roll width id reported by the printer when printer info is valid, the source
        /// is roll paper and the id is positive. When the id actually changed and loading is over,
        /// this is applied as a roll width edit. Example: panel id 3, printer reports 5, so it
        /// becomes 5 and is saved and published. A report of 0 leaves 3 and does nothing more.
        /// </summary>
        void UpdateRollWidth()
        {
            int preValue = RollPaperSizeValue.Value;
            if ( PicSetting.Current.PrinterInfo.IsValid)
            {
                if (PicSetting.Current.PrinterInfo.SourceKind == PrinterInfo.SourceKindEnum.RollPaper)
                {
                    if (PicSetting.Current.PrinterInfo.RollWidthId > 0)
                    {
                        RollPaperSizeValue.Value = PicSetting.Current.PrinterInfo.RollWidthId;
                    }
                    // Re-announced for any valid roll paper info, even when the id was kept.
                    OnPropertyChanged(new PropertyChangedEventArgs("RollPaperSizeValue"));
                }

            }

            //値が更新された場合だけ、以下を実施
            if (!isLoading && preValue != RollPaperSizeValue.Value)
            {
                // Goes through the normal edit path, so the new id is saved, the shared roll width
                // is recomputed and the roll width events are published.
                EditPrintSetting(EditPropertyName.ROLL_PAPER_WIDTH);
            }
        }


        /// <summary>
        /// Rebuilds both print target lists for the model's new PS-unit flag and fits the print
        /// target to them. The previous color is kept if still offered, else the first color is
        /// used; the content is then kept or replaced by the first content for that color in the
        /// same way. Only the model's ActivePrintTarget is written; the panel picks it up in
        /// UpdateSettingPanel.
        /// </summary>
        void OnIsPSUnitUpdated()
        {
            PrintTargetColorEnum currentPrintTargetColorValue = PrintTargetColor.Value;
            InitializeTargetPrintColorList(PicSetting.IsPSUnit);
            if (!this.PrintTargetColorList.Any(v => v.Value == currentPrintTargetColorValue))
            {
                currentPrintTargetColorValue = this.PrintTargetColorList.First().Value;
            }
            PrintTargetContentEnum currentPrintTargetContentValue = PrintTargetContent.Value;
            InitializeTargetPrintContentList(currentPrintTargetColorValue, PicSetting.IsPSUnit);
            if (this.PrintTargetContentList.Any(v => v.Value == currentPrintTargetContentValue))
            {
                PicSetting.ActivePrintTarget = PrintTargetValueConvertUtil.ConvertToPrintTargetValue
                    (currentPrintTargetColorValue, currentPrintTargetContentValue, PicSetting.IsPSUnit).Value;
            }
            else
            {
                PicSetting.ActivePrintTarget = PrintTargetValueConvertUtil.ConvertToPrintTargetValue
                    (currentPrintTargetColorValue, this.PrintTargetContentList.First().Value, PicSetting.IsPSUnit).Value;
            }
        }

        /// <summary>
        /// Builds the preset entirely from panel values plus the identity of the current preset.
        /// Width and height come from the field pair of the configured unit, with inch values
        /// converted to millimetres. The print target is rebuilt from the color, content and PS
        /// flag.
        /// </summary>
        void SaveCurrentSetting()
        {
            PresetSetting presetSetting = new PresetSetting()
            {
                PresetId = PresetSettingManager.Instance.CurrentPreset.Value.PresetId,
                PresetName = PresetSettingManager.Instance.CurrentPreset.Value.PresetName,
                IsCurrentSetting = PresetSettingManager.Instance.CurrentPreset.Value.IsCurrentSetting,
                PrinterName = PresetPrinter.Value,
                PrinterDriver = PicSetting.ActivePrinterDriver,
                PaperSource = ActivePaperSource.Value,
                Layout = ActiveLayout.Value,
                LayoutOutputSize = ActiveDefinedSize.Value,
                LayoutWidth = (AppSettings.Current.Data.Unit == UnitType.Millimeter ? LayoutWidth.Value : LengthConvertUtil.GetMillimeterValueFromInch(LayoutWidthInch.Value)),
                LayoutLength = (AppSettings.Current.Data.Unit == UnitType.Millimeter ? LayoutHeight.Value : LengthConvertUtil.GetMillimeterValueFromInch(LayoutHeightInch.Value)),
                IsAutoRotation = IsAutoRotate.Value,
                IsBorderless = IsBorderless.Value,
                IsPSUnit = IsPSUnit.Value,
                MediaType = ActiveMediaType.Value,
                SelectTarget = PrintTargetValueConvertUtil.ConvertToPrintTargetValue(PrintTargetColor.Value, PrintTargetContent.Value, IsPSUnit.Value).Value,
                IsHighQuality = IsHighQuality.Value,
                AutoCut = ActiveAutocut.Value,
                IsPrintPageLine = IsPrintPageLine.Value,
                IsPrintPreview = IsPrintPreview.Value,
                CopiesCount = CopiesCount.Value,
                PrintMismatch = ActivePrintPendingCondition.Value,
                RollWidthId = RollPaperSizeValue.Value
            };

            // This runs with no isLoading guard, so CoerceRollWidthId can save during startup
            // loading as well.
            PresetSettingManager.Instance.SetCurrentPresetSetting(presetSetting);
        }

        /// <summary>
        /// The apply-completed event releases the panel after a general edit, whatever the edit
        /// was.
        /// </summary>
        void OnApplyPrintSettingCompleted(ApplyPrintSettingCompletedEventArgs obj)
        {
            IsUpdating.Value = false;
        }

        /// <summary>
        /// Loads the working model and the preset once startup parameters are applied. The load
        /// runs on the application dispatcher while the panel is held in the loading and updating
        /// state.
        /// </summary>
        async void OnApplyStartupParamsCompleted(ApplyStartupParamsCompletedEventArgs obj)
        {
            // Set again because this handler may run more than once, and each run must suppress
            // edits until its load completes.
            this.isLoading = true;
            IsUpdating.Value = true;

            // The task of the async lambda is awaited too, so isLoading stays true until the
            // printer info is loaded. A failed load is logged and the panel is still released.
            try
            {
                await (Application.Current as App).Dispatcher.InvokeAsync( async () => {
                    InitializePicSetting();
                    await LoadInitializeSettingValue();
                }).Task.Unwrap();
            }
            catch (Exception ex)
            {
                Log.Current.Error(ex);
            }
            // Reached after success or a logged failure, so the panel is always released and
            // marked initialized.
            this.isLoading = false;
            IsUpdating.Value = false;
            AppStatus.Current.IsSettingsPanelInitialized = true;
        }

    }
}
