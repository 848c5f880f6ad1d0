/*
 * Holds the bindable state of one page or image entry: identity, path and page number, image
 * sources, copy count, file type, print, mismatch and error states, media size and selection. Most
 * members are ReactiveProperty instances built in the constructor, and GroupId and FileName are
 * derived from Guid and FilePath. Page width and height are computed on demand in tenths of a
 * millimetre. PDFs use the media size, and JPEG and TIFF use the pixel size and DPI.
 * IsThumbnailTransparent has no stored value, so Initialize and the Notify methods raise
 * PropertyChanged for it whenever one of its inputs changes.
 */
using CalroVik.Behaviors;
using CalroVik.Utils;
using Prism.Mvvm;
using Reactive.Bindings;
using System;
using System.ComponentModel;
using System.IO;
using System.Reactive.Linq;
using System.Windows;

namespace CalroVik.Models
{
    public class PageItem : BindableBase, IAsyncImage
    {
        /// <summary>
        /// Constructor for an item whose media is not yet known: MediaId.Unknown, a 0 x 0 media
        /// size and ImageState.WIP.
        /// </summary>
        public PageItem(Guid guid, string filePath, string imageSource, int page = 0) :
            this(guid, filePath, imageSource, page, CalroVik.Models.MediaId.Unknown, new Size(0, 0), ImageState.WIP)
        {
        }

        // 画像取得等の処理中に削除された時にtrue
        public bool IsRemoved { get; set; }
        public ReactiveProperty<bool> IsSelected { get; private set; } = new ReactiveProperty<bool>(false);
        public ReactiveProperty<bool> IsPrintableBadgeVisible { get; private set; } = new ReactiveProperty<bool>(false);
        public ReactiveProperty<Guid> Guid { get; private set; }
        public ReactiveProperty<string> FilePath { get; private set; }
        public ReactiveProperty<int> Page { get; private set; }
        public ReactiveProperty<string> ImageSource { get; private set; }
        public ReactiveProperty<string> ImageSourceFull { get; private set; }
        /// <summary>
        /// Pixel size and resolution of the source image, read by PageWidth and PageHeight for JPEG
        /// and TIFF items; a fresh instance yields a 0 x 0 ImageSize.
        /// </summary>
        public ImageInformation ImageInfo = new ImageInformation();

        public bool IsImageSourceValid()
        {
            // Checks both the property and its value, so a null property or a null path both count
            // as no image; an empty string still counts as valid.
            return (this.ImageSource != null && this.ImageSource.Value != null);
        }

        public void NotifyImageSourceChanged()
        {
            // ForceNotify pushes the current value to subscribers even when it has not changed, so
            // bindings reload the image although the path string is the same.
            this.ImageSource.ForceNotify();
        }

        public void NotifyMismatchStateChanged()
        {
            // The mismatch state is re-sent unchanged. The badge is shown only while the item is
            // still in SelectCount, and PropertyChanged is raised under the property name so
            // bindings on the PageItem itself refresh too.
            this.MismatchState.ForceNotify();
            this.IsPrintableBadgeVisible.Value = CurrentPrintStatus.Value == PrintStatus.SelectCount;

            this.OnPropertyChanged(new PropertyChangedEventArgs("IsPrintableBadgeVisible"));
        }

        public void NotifyThumbnailTransparent()
        {
            // Raises the change for the computed IsThumbnailTransparent on demand, in addition to
            // the automatic raises set up in Initialize.
            this.OnPropertyChanged(new PropertyChangedEventArgs("IsThumbnailTransparent"));
        }

        public ReactiveProperty<int> Count { get; private set; }
        public ReactiveProperty<FileType> Type { get; private set; }
        public ReactiveProperty<PrintStatus> CurrentPrintStatus { get; private set; }
        public ReactiveProperty<MismatchPendingStatus> MismatchState { get; private set; }
        public ReactiveProperty<PrintErrorStatus> PrintErrorState { get; private set; }
        public ReadOnlyReactiveProperty<string> GroupId { get; private set; }
        public ReactiveProperty<string> FileName { get; private set; }
        public ReactiveProperty<MediaId> MediaId { get; private set; }
        public ReactiveProperty<Size> MediaSizeMM { get; private set; }
        /// <summary>
        /// Width in tenths of a millimetre, truncated. A PDF with a 210 mm media width gives 2100,
        /// and a JPEG or TIFF passes its ImageSize width through LengthConvertUtil before
        /// multiplying by 10. Any other type gives 0.
        /// </summary>
        public int PageWidth
        {
            get
            {
                int width = 0;
                if (this.Type.Value == FileType.Pdf)
                {
                    width = (int)(MediaSizeMM.Value.Width * 10);
                }
                else if (this.Type.Value == FileType.Jpeg || this.Type.Value == FileType.Tiff)
                {
                    width = (int)(LengthConvertUtil.GetMillimeterValueFromInch(ImageInfo.ImageSize.Width) * 10);
                }
                return width;
            }
        }
        /// <summary>
        /// Same rules as PageWidth, applied to the height, e.g. a 297 mm PDF media height gives
        /// 2970.
        /// </summary>
        public int PageHeight
        {
            get
            {
                int height = 0;
                if (this.Type.Value == FileType.Pdf)
                {
                    height = (int)(MediaSizeMM.Value.Height * 10);
                }
                else if (this.Type.Value == FileType.Jpeg || this.Type.Value == FileType.Tiff)
                {
                    height = (int)(LengthConvertUtil.GetMillimeterValueFromInch(ImageInfo.ImageSize.Height) * 10);
                }
                return height;
            }
        }
        public ReactiveProperty<ImageState> ImageStatus { get; private set; }
        public ReactiveProperty<bool> IsPrintable { get; private set; }

        public bool IsThumbnailTransparent
        {
            get
            {
                // Completed items are always transparent. Otherwise an item is transparent only
                // when it is unselected, not in DataSending, and not a printable item still in
                // SelectCount. For example, an unselected SelectCount item whose IsPrintable is
                // false is transparent, while a selected one is not.
                return this.CurrentPrintStatus.Value == PrintStatus.Completed ||
                       (!this.IsSelected.Value && CurrentPrintStatus.Value != PrintStatus.DataSending &&
                        !(this.CurrentPrintStatus.Value == PrintStatus.SelectCount && this.IsPrintable.Value));
            }
        }

        public PageItem(Guid guid, string filePath, string imageSource, int page,
                        MediaId mediaId, Size mediaSizeMM, ImageState imageStatus)
        {
            this.Guid = new ReactiveProperty<Guid>(guid);
            this.FilePath = new ReactiveProperty<string>(filePath);
            this.Page = new ReactiveProperty<int>(page);
            this.ImageSource = new ReactiveProperty<string>(imageSource);
            this.ImageSourceFull = new ReactiveProperty<string>(string.Empty);
            // The starting copy count is read from the current preset once, when the item is
            // created.
            this.Count = new ReactiveProperty<int>(
                                PresetSettingManager.Instance.CurrentPreset.Value.CopiesCount);
            // Type is set once from the constructor's path; changing FilePath later does not
            // recompute it, unlike GroupId and FileName.
            this.Type = new ReactiveProperty<FileType>(FileTypeExtention.GetFileType(filePath));
            this.CurrentPrintStatus = new ReactiveProperty<PrintStatus>(PrintStatus.SelectCount);
            this.MismatchState = new ReactiveProperty<MismatchPendingStatus>(MismatchPendingStatus.NoMismatch);
            this.PrintErrorState = new ReactiveProperty<PrintErrorStatus>(PrintErrorStatus.NoError);
            // Joins the two values with "?", e.g. guid g and path C:\a.pdf give "g?C:\a.pdf", and
            // recomputes whenever either source changes.
            this.GroupId = Observable.CombineLatest(this.Guid, this.FilePath, (id, f) => $"{id}?{f}").ToReadOnlyReactiveProperty();
            // A null or empty path yields an empty file name instead of being passed to
            // Path.GetFileName.
            this.FileName = Observable.Select(this.FilePath, f => string.IsNullOrEmpty(f) ? string.Empty : Path.GetFileName(f)).ToReactiveProperty();
            this.MediaId = new ReactiveProperty<MediaId>(mediaId);
            this.MediaSizeMM = new ReactiveProperty<Size>(mediaSizeMM);
            this.ImageStatus = new ReactiveProperty<ImageState>(imageStatus);
            this.IsPrintable = new ReactiveProperty<bool>(true);

            // Runs last, because it subscribes to CurrentPrintStatus, IsSelected and IsPrintable,
            // which must already exist.
            this.Initialize();
        }

        private void Initialize()
        {
            // Each of the three inputs of IsThumbnailTransparent raises PropertyChanged for it
            // when it changes, so bindings re-read the getter.
            this.CurrentPrintStatus.Subscribe(v =>
            {
                this.OnPropertyChanged(new PropertyChangedEventArgs("IsThumbnailTransparent"));
            });

            this.IsSelected.Subscribe(b =>
            {
                this.OnPropertyChanged(new PropertyChangedEventArgs("IsThumbnailTransparent"));
            });

            this.IsPrintable.Subscribe(b =>
            {
                this.OnPropertyChanged(new PropertyChangedEventArgs("IsThumbnailTransparent"));
            });
        }

        /// <summary>
        /// Raw image metadata; ImageSize reads OrgSize as pixel dimensions and DpiX and DpiY as
        /// dots per inch.
        /// </summary>
        public class ImageInformation
        {
            public System.Windows.Size OrgSize { get; set; }
            public double DpiX { get; set; }
            public double DpiY { get; set; }
            public ResolutionUnitType ResolutionUnit { get; set; }
            public ushort Orientation { get; set; }
            public enum ResolutionUnitType
            {
                DotPerInch = 0,     // Units per inch
                DotPerCentimeter,   // Units per centimeter
            }

            public System.Windows.Size ImageSize
            {
                get
                {
                    // Size.Empty marks an unknown size and is passed through; a default (0, 0)
                    // size is not Empty and gives 0 x 0 inches.
                    if (this.OrgSize.IsEmpty)
                    {
                        return System.Windows.Size.Empty;
                    }

                    // A missing or non-positive DPI falls back to 72, e.g. 1440 x 720 pixels at
                    // DPI 0 give 20 x 10 inches; the division is done in decimal before converting
                    // back to double.
                    decimal dpiX = (DpiX > 0) ? (decimal)DpiX : 72.0m;
                    decimal dpiY = (DpiY > 0) ? (decimal)DpiY : 72.0m;
                    decimal width = (decimal)this.OrgSize.Width / dpiX;
                    decimal height = (decimal)this.OrgSize.Height / dpiY;
                    return new System.Windows.Size((double)width, (double)height);
                }
            }
        }

        public enum ImageState
        {
            WIP = 0,
            Completed,
            Error
        }
    }
}
