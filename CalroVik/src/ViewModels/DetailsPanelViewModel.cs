/*
 * Keeps the details panel in step with the page selection, the unit setting, the current preset
 * and the printer info. A handler on the selected-page collection rebinds the thumbnail, mismatch
 * warning and print error text to the one selected page, disposing the previous page's properties
 * first; selecting several pages hides both messages, and selecting none also clears the
 * thumbnail. Unit changes rebuild the page size text. Preset changes and the print-setting-updated
 * event both push the preset's paper source number, from which the paper source name is derived.
 * The printer settings command refreshes printer info, queues every page for a mismatch check and
 * publishes an update event.
 */
using CalroVik.Commons;
using CalroVik.Models;
using CalroVik.Notifications;
using CalroVik.Properties;
using CalroVik.Utils;
using CalroVik.Views;
using Prism.Events;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Linq;
using System.Printing;
using System.Reactive.Linq;
using System.Windows;

namespace CalroVik.ViewModels
{
    /// <summary>
    /// The ViewModel of details panel.
    /// </summary>
    internal class DetailsPanelViewModel : ViewModelBase
    {
        /// <summary>
        /// Bound to the image path of the page selected last; it is replaced on each single
        /// selection and disposed before its replacement is built.
        /// </summary>
        private ReadOnlyReactiveProperty<string> ImagePath;

        public ReactiveProperty<string> SettingMismatchWarning { get; private set; } = new ReactiveProperty<string>();

        public ReactiveProperty<bool> IsMismatchWarningVisible { get; private set; } = new ReactiveProperty<bool>();

        public ReactiveProperty<string> PrintErrorDetail { get; private set; } = new ReactiveProperty<string>();

        public ReactiveProperty<bool> IsPrintErrorDetailVisible { get; private set; } = new ReactiveProperty<bool>();

        public ReactiveProperty<PrinterInfo.SourceKindEnum> PaperSource { get; private set; } = new ReactiveProperty<PrinterInfo.SourceKindEnum>();

        public ReactiveProperty<bool> IsPrinterInfoValid { get; private set; } = new ReactiveProperty<bool>();

        public ReactiveProperty<Uri> ThumbnailImageSource { get; private set; } = new ReactiveProperty<Uri>();

        public ReactiveProperty<PageItem> ThumbnailPageItem { get; private set; } = new ReactiveProperty<PageItem>();

        public ReactiveProperty<string> ThumbnailPageSizeString { get; private set; } = new ReactiveProperty<string>();

        public ReadOnlyReactiveProperty<MismatchPendingStatus> MismatchState { get; private set; }

        public ReadOnlyReactiveProperty<PrintErrorStatus> PrintErrorState { get; private set; }

        public ReadOnlyReactiveProperty<string> PaperSourceName { get; private set; }

        public ReadOnlyReactiveProperty<string> PaperSizeString { get; private set; }

        public ReactiveProperty<int> PresetPaperSource { get; private set; } = new ReactiveProperty<int>();

        public ReactiveCommand ZoomThumbnailCommand { get; private set; }

        public ReactiveCommand GetPrinterSettingsCommand { get; private set; }

        public Prism.Interactivity.InteractionRequest.InteractionRequest<ShowDialogNotification> ShowDialogRequest { get; private set; } = new Prism.Interactivity.InteractionRequest.InteractionRequest<ShowDialogNotification>();

        public DetailsPanelViewModel()
        {
            // The handler copies the current preset's paper source into PresetPaperSource and
            // re-raises it, so the name is looked up again.
            EventAggregatorUtil.EventAggregator.GetEvent<PubSubEvent<CurrentPrintSettingUpdatedEventArgs>>().Subscribe(OnCurrentPrintSettingUpdated);

            PageItemManager.Instance.SelectedPageItems.CollectionChangedAsObservable().Subscribe(_ =>
            {
                // The details panel only shows messages for a single selected page; with several,
                // both message areas are hidden. With none, the page shown is cleared below.
                if (PageItemManager.Instance.SelectedPageItems.Count > 1)
                {
                    IsMismatchWarningVisible.Value = false;
                    IsPrintErrorDetailVisible.Value = false;
                    return;
                }

                var pageItem = PageItemManager.Instance.SelectedPageItems.FirstOrDefault();
                if (pageItem != null)
                {
                    // Disposing the old property first stops the previously selected page's image
                    // changes from reaching the thumbnail once the new page is bound.
                    ImagePath?.Dispose();
                    ImagePath = pageItem.ImageSource
                                         .ObserveProperty(x => x.Value)
                                         .ToReadOnlyReactiveProperty()
                                         .AddTo(Disposable);

                    ImagePath.Subscribe(x =>
                    {
                        // A null path clears the thumbnail, which also disables
                        // ZoomThumbnailCommand; a non-null path is passed to the Uri constructor
                        // as it stands.
                        ThumbnailImageSource.Value = x == null ? null : new Uri(x);
                    })
                    .AddTo(Disposable);

                    MismatchState?.Dispose();
                    MismatchState = pageItem.MismatchState
                                             .ObserveProperty(x => x.Value)
                                             .ToReadOnlyReactiveProperty(MismatchPendingStatus.NoMismatch)
                                             .AddTo(Disposable);

                    // The selection count is read again on each emission rather than captured, so
                    // the warning shows only while exactly one page is selected and its state is
                    // not NoMismatch.
                    MismatchState.Subscribe(v =>
                    {
                        SettingMismatchWarning.Value = v.GetString();
                        IsMismatchWarningVisible.Value = (PageItemManager.Instance.SelectedPageItems.Count == 1) && (v != MismatchPendingStatus.NoMismatch);
                    });

                    PrintErrorState?.Dispose();
                    PrintErrorState = pageItem.PrintErrorState
                                               .ObserveProperty(x => x.Value)
                                               .ToReadOnlyReactiveProperty(PrintErrorStatus.NoError)
                                               .AddTo(Disposable);

                    PrintErrorState.Subscribe(v =>
                    {
                        // GetImage and WinPrint share one message, while PdfOpen, PdfPrint and
                        // PicGetUserDefaultDevMode each have their own. Any other status, NoError
                        // included, goes through E07 with its integer value inserted: a status
                        // whose value is n produces the E07 text with n in its placeholder. For
                        // NoError that text is set but stays hidden.
                        if (v == PrintErrorStatus.GetImage || v == PrintErrorStatus.WinPrint)
                        {
                            PrintErrorDetail.Value = Resources.IDS_MSG_E99;
                        }
                        else if (v == PrintErrorStatus.PdfOpen)
                        {
                            PrintErrorDetail.Value = Resources.IDS_Details_MistmacthError_W08;
                        }
                        else if (v == PrintErrorStatus.PdfPrint)
                        {
                            PrintErrorDetail.Value = Resources.IDS_Details_MistmacthError_W09;
                        }
                        else if (v == PrintErrorStatus.PicGetUserDefaultDevMode)
                        {
                            PrintErrorDetail.Value = Resources.IDS_Details_MistmacthError_W10;
                        }
                        else
                        {
                            PrintErrorDetail.Value = string.Format(Resources.IDS_MSG_E07, (int)v);
                        }
                        IsPrintErrorDetailVisible.Value = (PageItemManager.Instance.SelectedPageItems.Count == 1) && (v != PrintErrorStatus.NoError);
                    });
                }
                else
                {
                    // With no page selected, the thumbnail is cleared and both messages are
                    // hidden.
                    ThumbnailImageSource.Value = null;
                    IsMismatchWarningVisible.Value = false;
                    IsPrintErrorDetailVisible.Value = false;
                }
                // Set on both paths, so it becomes null and the size text becomes empty when
                // nothing is selected.
                ThumbnailPageItem.Value = pageItem;
                ThumbnailPageSizeString.Value = pageItem == null ? string.Empty : GetPageSizeString(pageItem);
            }).AddTo(Disposable);

            // A unit change rebuilds the size text only when exactly one page is selected; with
            // several selected, the last text is left as it was.
            AppSettings.Current.Data.ObserveProperty(x => x.Unit)
                .Subscribe(_ =>
                {
                    if (PageItemManager.Instance.SelectedPageItems.Count == 1)
                    {
                        var pageItem = PageItemManager.Instance.SelectedPageItems.FirstOrDefault();
                        ThumbnailPageSizeString.Value = pageItem == null ? string.Empty : GetPageSizeString(pageItem);
                    }
                })
                .AddTo(Disposable);

            // Enabled only while a thumbnail URI is set.
            ZoomThumbnailCommand = ThumbnailImageSource.Select(x => x != null).ToReactiveCommand().AddTo(Disposable);
            ZoomThumbnailCommand.Subscribe(_ =>
            {
                // The dialog targets the first selected page. When several pages are selected, the
                // thumbnail keeps the page it showed before, so the two may differ.
                ShowDialogRequest.Raise(new ShowDialogNotification
                {
                    DialogType = typeof(ZoomThumbnailWindow),
                    TargetPageItem = PageItemManager.Instance.SelectedPageItems.FirstOrDefault()
                });
            });

            // Enabled only while the app is not printing, not reading printer info and not
            // checking mismatches, that is, while all three flags are false.
            GetPrinterSettingsCommand = Observable
                                        .CombineLatest(
                                            AppStatus.Current.ObserveProperty(x => x.IsPrinting).Select(x => !x),
                                            AppStatus.Current.ObserveProperty(x => x.IsDuringAcquirePrinterInfo).Select(x => !x),
                                            AppStatus.Current.ObserveProperty(x => x.IsCheckingMismatch).Select(x => !x),
                                            (x, y, z) => x && y && z)
                                        .ToReactiveCommand().AddTo(Disposable);
            // Printer info is awaited first, so the mismatch check and the validity test both use
            // the refreshed info. The update event is published even when the info is invalid and
            // the A08 message has been shown.
            GetPrinterSettingsCommand.Subscribe(async _ =>
            {
                await PicSetting.Current.UpdatePrinterInfoAsync();

                // get image file's paper size.
                MismatchChecker.Current.AddFile(PageItemManager.Instance.PageItemCollection.ToList());

                if (!PicSetting.Current.PrinterInfo.IsValid)
                {
                    ShowMessage(MessageIds.A08);
                }

                EventAggregatorUtil.EventAggregator.GetEvent<PubSubEvent<PrinterInfoUpdatedEventArgs>>().Publish(new PrinterInfoUpdatedEventArgs());
            });

            // Each new current preset pushes its paper source number; a null preset leaves the
            // previous value in place.
            PresetSettingManager.Instance.CurrentPreset.Subscribe(p =>
            {
                UpdatePaperSizeInfo(p);
            })
            .AddTo(Disposable);

            PaperSource = PicSetting.Current.PrinterInfo
                                    .ObserveProperty(x => x.SourceKind)
                                    .ToReactiveProperty()
                                    .AddTo(Disposable);

            IsPrinterInfoValid = PicSetting.Current.PrinterInfo
                                           .ObserveProperty(x => x.IsValid)
                                           .ToReactiveProperty()
                                           .AddTo(Disposable);

            // The name comes from the preset's paper source number, looked up through PicSetting,
            // not from the printer's SourceKind.
            PaperSourceName = PresetPaperSource
                              .Select(v =>
                              {
                                  return PicSetting.Current.PrinterInfoPaperSourceName(v);
                              })
                              .ToReadOnlyReactiveProperty()
                              .AddTo(Disposable);

            PaperSizeString = PicSetting.Current.PrinterInfo
                                                .ObserveProperty(x => x.PaperSizeName)
                                                .ToReadOnlyReactiveProperty()
                                                .AddTo(Disposable);
        }

        /// <summary>
        /// ForceNotify makes PresetPaperSource emit even when the number is unchanged, so
        /// PaperSourceName looks the name up again against printer info that may have changed.
        /// </summary>
        private void OnCurrentPrintSettingUpdated(CurrentPrintSettingUpdatedEventArgs obj)
        {
            var preset = PresetSettingManager.Instance.CurrentPreset.Value;
            if (preset is null) return;

            // Update UI
            PresetPaperSource.Value = preset.PaperSource;
            PresetPaperSource.ForceNotify();
        }

        /// <summary>
        /// Same update as OnCurrentPrintSettingUpdated, but fed with the preset from the
        /// CurrentPreset stream.
        /// </summary>
        private void UpdatePaperSizeInfo(PresetSetting setting)
        {
            // Can't Setting
            if (setting is null) return;

            // SourceKind
            PresetPaperSource.Value = setting.PaperSource;
            PresetPaperSource.ForceNotify();
        }

        /// <summary>
        /// Returns "media name (W unit x H unit)" for a known media id, or "W unit x H unit"
        /// otherwise, with the unit text taken from the current Unit setting. For example, a PDF
        /// with an unknown media id, MediaSizeMM of 100 x 150 and the unit set to millimetres gives
        /// "100 U x 150 U", where U is Unit.GetString(). Numbers use double.ToString with the
        /// current culture.
        /// </summary>
        private string GetPageSizeString(PageItem pageItem)
        {
            string pageSizeString = string.Empty;
            double size_width = 0;
            double size_height = 0;
            var mediaId = pageItem.MediaId.Value;
            var mediaSize = pageItem.MediaSizeMM.Value;

            if (pageItem.Type.Value == FileType.Pdf)
            {
                // For a PDF, an unknown media id uses the page's own millimetre size and a known
                // one uses the media's size; either is converted to inches when the unit is not
                // millimetres.
                size_width = mediaId == MediaId.Unknown ? AppSettings.Current.Data.Unit == UnitType.Millimeter ? mediaSize.Width : LengthConvertUtil.GetInchValueFromMillimeter(mediaSize.Width) : AppSettings.Current.Data.Unit == UnitType.Millimeter ? mediaId.GetMediaSize().Width : LengthConvertUtil.GetInchValueFromMillimeter(mediaId.GetMediaSize().Width);
                size_height = mediaId == MediaId.Unknown ? AppSettings.Current.Data.Unit == UnitType.Millimeter ? mediaSize.Height : LengthConvertUtil.GetInchValueFromMillimeter(mediaSize.Height) : AppSettings.Current.Data.Unit == UnitType.Millimeter ? mediaId.GetMediaSize().Height : LengthConvertUtil.GetInchValueFromMillimeter(mediaId.GetMediaSize().Height);
            }
            else if (pageItem.Type.Value == FileType.Jpeg || pageItem.Type.Value == FileType.Tiff)
            {
                var imageSize = pageItem.ImageInfo.ImageSize;
                // For JPEG and TIFF, an empty ImageSize gives 0 in both directions. Otherwise an
                // unknown media id treats ImageSize as inches: it is converted to millimetres, or
                // rounded to 2 places away from zero for inches. A known media id uses the media
                // size, as PDF pages do.
                size_width = imageSize == Size.Empty ? 0 : mediaId == MediaId.Unknown ? AppSettings.Current.Data.Unit == UnitType.Millimeter ? LengthConvertUtil.GetMillimeterValueFromInch(imageSize.Width) : Math.Round(imageSize.Width, 2, MidpointRounding.AwayFromZero) : AppSettings.Current.Data.Unit == UnitType.Millimeter ? mediaId.GetMediaSize().Width : LengthConvertUtil.GetInchValueFromMillimeter(mediaId.GetMediaSize().Width);
                size_height = imageSize == Size.Empty ? 0 : mediaId == MediaId.Unknown ? AppSettings.Current.Data.Unit == UnitType.Millimeter ? LengthConvertUtil.GetMillimeterValueFromInch(imageSize.Height) : Math.Round(imageSize.Height, 2, MidpointRounding.AwayFromZero) : AppSettings.Current.Data.Unit == UnitType.Millimeter ? mediaId.GetMediaSize().Height : LengthConvertUtil.GetInchValueFromMillimeter(mediaId.GetMediaSize().Height);
            }
            else
            {
                // Any other file type is logged and yields an empty size text.
                Log.Current.Warn($"GetPageSizeString - Unsupported File. [{pageItem.FileName.Value}] Page = {pageItem.Page.Value}");
                return string.Empty;
            }

            if (mediaId != MediaId.Unknown)
            {
                pageSizeString = $"{mediaId.GetMediaIdString()}" + " " + $"({size_width.ToString()} {AppSettings.Current.Data.Unit.GetString()} x {size_height.ToString()} {AppSettings.Current.Data.Unit.GetString()})";
            }
            else
            {
                pageSizeString = $"{size_width.ToString()} {AppSettings.Current.Data.Unit.GetString()} x {size_height.ToString()} {AppSettings.Current.Data.Unit.GetString()}";
            }
            return pageSizeString;
        }
    }
}
