/*
 * Produces JPEG thumbnail files for document pages and records each result on its PageItem. A
 * background task started by the constructor takes one file's page list at a time from a blocking
 * queue fed by AddFile. It renders PDF pages through PdfDoc, decodes JPEG or TIFF files through
 * ImageUtil, then stores the output path in ImageSource and sets ImageStatus to Completed or
 * Error. Dispose only requests cancellation; a continuation releases the queue and token source
 * after the loop ends. Two static methods do the same work for a single page on the caller's
 * thread.
 */
using CalroVik.Commons;
using CalroVik.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CalroVik.Models
{
    internal class PageThumbnailMaker : IDisposable
    {
        /// <summary>
        /// Bounding box for queued and MakeThumbnail output: PDF pages are requested at this size,
        /// and images are decoded so that neither side exceeds it.
        /// </summary>
        private const int ThumbnailReqW = 800;
        private const int ThumbnailReqH = 800;

        /// <summary>
        /// Each queued entry is the complete page list of one file. The worker reads path and type
        /// from the first item only, so every item in an entry must come from the same file.
        /// </summary>
        private BlockingCollection<List<PageItem>> bc = new BlockingCollection<List<PageItem>>();
        private CancellationTokenSource cts = new CancellationTokenSource();

        public PageThumbnailMaker()
        {
            // Run starts on the thread pool at once. The continuation runs however Run ends, and
            // it is the only place the token source and queue are disposed, so both stay usable
            // until the loop has exited.
            _ = Task.Run(() => Run(), cts.Token)
                .ContinueWith(_ =>
                {
                    cts.Dispose();
                    bc.Dispose();
                });
        }

        public void Dispose()
        {
            // Wakes a blocked Take in Run and stops a PDF batch before its next page. A JPEG or
            // TIFF batch already in progress runs to its end.
            cts.Cancel();
        }

        public void AddFile(List<PageItem> pageItems)
        {
            // Null or empty lists are dropped here, which lets Run and MakeThumbnails index item
            // zero without a check.
            if (pageItems != null && pageItems.Count > 0)
            {
                bc.Add(pageItems);
            }
        }

        private void Run()
        {
            while (!cts.IsCancellationRequested)
            {
                try
                {
                    // Blocks until a list is queued; cancellation makes Take throw
                    // OperationCanceledException, which ends the loop.
                    var pageItems = bc.Take(cts.Token);

                    // When every page of the file has been removed, nothing is rendered and a
                    // single debug line names the file.
                    if (pageItems.Where(x => x.IsRemoved == false).Count() > 0)
                    {
                        MakeThumbnails(pageItems);
                    }
                    else
                    {
                        var fileName = pageItems[0].FileName.Value;
                        Log.Current.Debug($"MakeThumbnails Skip[{fileName}],page[All]");
                    }
                }
                catch (OperationCanceledException)
                {
                    break;
                }
            }
        }

        private void MakeThumbnails(List<PageItem> list)
        {
            var targetPath = list[0].FilePath.Value;
            // Types other than PDF, JPEG and TIFF fall through both branches, leaving every page's
            // status unchanged.
            var type = list[0].Type.Value;

            if (type == FileType.Pdf)
            {
                PdfDoc pdfDoc = new PdfDoc(targetPath);
                var thumbnailDir = AppTemp.Current.ThumbnailDir;
                // One prefix serves the whole file, and the zero-based page index is appended with
                // at least two digits. Printed page 3 ends in _02.jpg, and index 123 ends in
                // _123.jpg.
                var tempPrefix = $"{DateTime.Now:yyyyMMdd_HHmmss_}{Guid.NewGuid()}";

                foreach (var p in list)
                {
                    try
                    {
                        // The document is opened again for every page and closed in the finally
                        // block, so a skipped page or a cancellation return still closes it.
                        if (pdfDoc.Lock() == false)
                        {
                            throw new Exception($"pdfDoc.Lock [{targetPath}]");
                        }

                        // Checked after the lock, so the return still passes through finally and
                        // unlocks. Pages not yet reached keep their current status.
                        if (cts.IsCancellationRequested)
                        {
                            return;
                        }

                        if (p.IsRemoved == true)
                        {
                            Log.Current.Debug($"MakeThumbnails Skip[{p.FileName.Value}],page[{(p.Page.Value - 1).ToString()}]");
                            continue;
                        }

                        var pageIndex = p.Page.Value - 1;
                        var outThumbnailPath = Path.Combine(thumbnailDir, $"{tempPrefix}_{pageIndex:D2}.jpg");
                        try
                        {
                            if (pdfDoc.CreatePageThumbnailFile(pageIndex, outThumbnailPath, ThumbnailReqW, ThumbnailReqH) == false)
                            {
                                throw new Exception($"pdfDoc.CreatePageThumbnailFile [{targetPath}] page={pageIndex}");
                            }

                            // The path is set before the status, so code reacting to Completed
                            // already finds ImageSource filled.
                            p.ImageSource.Value = outThumbnailPath;
                            p.ImageStatus.Value = PageItem.ImageState.Completed;
                        }
                        catch (Exception ex)
                        {
                            Log.Current.Error(ex);
                            p.ImageStatus.Value = PageItem.ImageState.Error;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A file that can't be opened marks the page as failed, and the worker
                        // goes on with the next page and the next file.
                        Log.Current.Error(ex);
                        p.ImageStatus.Value = PageItem.ImageState.Error;
                    }
                    finally
                    {
                        pdfDoc.Unlock();
                    }
                }
            }
            else if (type == FileType.Jpeg || type == FileType.Tiff)
            {
                foreach (var p in list)
                {
                    try
                    {
                        // Each image page gets its own timestamp and Guid prefix, with no page
                        // index in the name.
                        var thumbnailDir = AppTemp.Current.ThumbnailDir;
                        var tempPrefix = $"{DateTime.Now:yyyyMMdd_HHmmss_}{Guid.NewGuid()}";
                        var outThumbnailPath = Path.Combine(thumbnailDir, $"{tempPrefix}.jpg");

                        Size orgSize = p.ImageInfo.OrgSize;
                        int decodePixelWidth = (int)Math.Min(ThumbnailReqW, orgSize.Width);
                        int decodePixelHeight = (int)Math.Min(ThumbnailReqH, orgSize.Height);
                        // Fits the original into the 800 by 800 box, keeping the aspect ratio and
                        // never enlarging. 4000x2000 gives rates 0.2 and 0.4, so 0.2 and width
                        // 800. 1000x3000 gives 0.8 and 0.267, so width 266. 600x400 stays at 600.
                        // The division is in double because the size is double.
                        double resizeRate = Math.Min(decodePixelWidth / orgSize.Width, decodePixelHeight / orgSize.Height);
                        decodePixelWidth = (int)(orgSize.Width * resizeRate);

                        // Only the width and the stored orientation are passed. A null result
                        // becomes an exception, so the page is marked Error.
                        BitmapImage bitmap = ImageUtil.GetBitmapImage(targetPath, p.ImageInfo.Orientation, decodePixelWidth);
                        if (bitmap is null) throw new Exception($"GetBitmapImage [{targetPath}]");

                        using (var fs = new FileStream(outThumbnailPath, FileMode.Create))
                        {
                            var encoder = new JpegBitmapEncoder { QualityLevel = 100 };
                            encoder.Frames.Add(BitmapFrame.Create(bitmap));
                            encoder.Save(fs);
                        }

                        p.ImageSource.Value = outThumbnailPath;
                        p.ImageStatus.Value = PageItem.ImageState.Completed;
                    }
                    catch (Exception ex)
                    {
                        Log.Current.Error(ex);
                        p.ImageStatus.Value = PageItem.ImageState.Error;
                    }
                }
            }
        }

        /// <summary>
        /// Renders one page on the caller's thread into a directory the caller chooses, with the
        /// same size rules but no removed-page or cancellation checks. In the PDF branch a failed
        /// Lock is not caught: the exception reaches the caller after Unlock runs, with ImageStatus
        /// unchanged. A failed render is logged and marks the page Error.
        /// </summary>
        public static void MakeThumbnail(string thumbnailDir, PageItem item)
        {
            string targetPath = item.FilePath.Value;
            var type = item.Type.Value;

            if (type == FileType.Pdf)
            {
                PdfDoc pdfDoc = new PdfDoc(targetPath);
                var tempPrefix = $"{DateTime.Now:yyyyMMdd_HHmmss_}{Guid.NewGuid()}";

                try
                {
                    if (pdfDoc.Lock() == false)
                    {
                        throw new Exception($"pdfDoc.Lock [{targetPath}]");
                    }

                    var pageIndex = item.Page.Value - 1;
                    var outThumbnailPath = Path.Combine(thumbnailDir, $"{tempPrefix}_{pageIndex:D2}.jpg");

                    try
                    {
                        if (pdfDoc.CreatePageThumbnailFile(pageIndex, outThumbnailPath, ThumbnailReqW, ThumbnailReqH) == false)
                        {
                            throw new Exception($"pdfDoc.CreatePageThumbnailFile [{targetPath}] page={pageIndex}");
                        }

                        item.ImageSource.Value = outThumbnailPath;
                        item.ImageStatus.Value = PageItem.ImageState.Completed;
                    }
                    catch (Exception ex)
                    {
                        Log.Current.Error(ex);
                        item.ImageStatus.Value = PageItem.ImageState.Error;
                    }
                }
                finally
                {
                    pdfDoc.Unlock();
                }
            }
            else if (type == FileType.Jpeg || type == FileType.Tiff)
            {
                try
                {
                    var tempPrefix = $"{DateTime.Now:yyyyMMdd_HHmmss_}{Guid.NewGuid()}";
                    var outThumbnailPath = Path.Combine(thumbnailDir, $"{tempPrefix}.jpg");

                    Size orgSize = item.ImageInfo.OrgSize;
                    int decodePixelWidth = (int)Math.Min(ThumbnailReqW, orgSize.Width);
                    int decodePixelHeight = (int)Math.Min(ThumbnailReqH, orgSize.Height);
                    double resizeRate = Math.Min(decodePixelWidth / orgSize.Width, decodePixelHeight / orgSize.Height);
                    decodePixelWidth = (int)(orgSize.Width * resizeRate);

                    BitmapImage bitmap = ImageUtil.GetBitmapImage(targetPath, item.ImageInfo.Orientation, decodePixelWidth);
                    if (bitmap is null) throw new Exception($"GetBitmapImage [{targetPath}]");

                    using (var fs = new FileStream(outThumbnailPath, FileMode.Create))
                    {
                        var encoder = new JpegBitmapEncoder { QualityLevel = 100 };
                        encoder.Frames.Add(BitmapFrame.Create(bitmap));
                        encoder.Save(fs);
                    }

                    item.ImageSource.Value = outThumbnailPath;
                    item.ImageStatus.Value = PageItem.ImageState.Completed;
                }
                catch (Exception ex)
                {
                    Log.Current.Error(ex);
                    item.ImageStatus.Value = PageItem.ImageState.Error;
                }
            }
        }

        /// <summary>
        /// Builds the large black and white image held in ImageSourceFull. A PDF page is rendered
        /// at the item's PageWidth and PageHeight, and a JPEG or TIFF at its original width. Render
        /// failures are only logged: ImageStatus is never touched, and ImageSourceFull keeps its
        /// previous value.
        /// </summary>
        public static void MakeThumbnailFull(string thumbnailDir, PageItem item, int decodePixelWidth)
        {
            string targetPath = item.FilePath.Value;
            var type = item.Type.Value;

            if (type == FileType.Pdf)
            {
                PdfDoc pdfDoc = new PdfDoc(targetPath);
                var tempPrefix = $"{DateTime.Now:yyyyMMdd_HHmmss_}{Guid.NewGuid()}";

                try
                {
                    if (pdfDoc.Lock() == false)
                    {
                        throw new Exception($"pdfDoc.Lock [{targetPath}]");
                    }

                    var pageIndex = item.Page.Value - 1;
                    var outThumbnailPath = Path.Combine(thumbnailDir, $"{tempPrefix}_{pageIndex:D2}.jpg");

                    try
                    {
                        if (pdfDoc.CreatePageThumbnailFile(pageIndex, outThumbnailPath, item.PageWidth, item.PageHeight) == false)
                        {
                            throw new Exception($"pdfDoc.CreatePageThumbnailFile [{targetPath}] page={pageIndex}");
                        }

                        SaveMonochromeImageFile(item, outThumbnailPath, decodePixelWidth);
                        item.ImageSourceFull.Value = outThumbnailPath;
                    }
                    catch (Exception ex)
                    {
                        Log.Current.Error(ex);
                    }
                }
                finally
                {
                    pdfDoc.Unlock();
                }
            }
            else if (type == FileType.Jpeg || type == FileType.Tiff)
            {
                try
                {
                    var tempPrefix = $"{DateTime.Now:yyyyMMdd_HHmmss_}{Guid.NewGuid()}";
                    var outThumbnailPath = Path.Combine(thumbnailDir, $"{tempPrefix}.jpg");

                    Size orgSize = item.ImageInfo.OrgSize;
                    int decodePixelWidthOrg = (int)orgSize.Width;
                    int decodePixelHeightOrg = (int)orgSize.Height;
                    // With the original size as the decode size, the rate is 1 for whole-pixel
                    // sizes, so a 3000x2000 image is decoded 3000 pixels wide.
                    double resizeRate = Math.Min(decodePixelWidthOrg / orgSize.Width, decodePixelHeightOrg / orgSize.Height);
                    var decodePixelWidthResized = (int)(orgSize.Width * resizeRate);

                    BitmapImage bitmap = ImageUtil.GetBitmapImage(targetPath, item.ImageInfo.Orientation, decodePixelWidthResized);
                    if (bitmap is null) throw new Exception($"GetBitmapImage [{targetPath}]");

                    using (var fs = new FileStream(outThumbnailPath, FileMode.Create))
                    {
                        var encoder = new JpegBitmapEncoder { QualityLevel = 100 };
                        encoder.Frames.Add(BitmapFrame.Create(bitmap));
                        encoder.Save(fs);
                    }

                    // The file just written is the input here. It is re-decoded at the caller's
                    // width and replaced by its monochrome version, which ImageSourceFull then
                    // points to.
                    SaveMonochromeImageFile(item, outThumbnailPath, decodePixelWidth);
                    item.ImageSourceFull.Value = outThumbnailPath;
                }
                catch (Exception ex)
                {
                    Log.Current.Error(ex);
                }
            }
        }

        private static void SaveMonochromeImageFile(PageItem pageItem, string filePath, int decodePixelWidth)
        {
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                bitmap.DecodePixelWidth = decodePixelWidth;
                // OnLoad reads the whole image before the stream closes, which frees the file for
                // the overwrite at the end. Freeze makes the bitmap immutable.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = stream;
                bitmap.EndInit();
                bitmap.Freeze();
            }

            FormatConvertedBitmap src = null;
            src = new FormatConvertedBitmap();
            src.BeginInit();
            src.Source = bitmap;
            src.DestinationFormat = PixelFormats.Gray8;
            src.EndInit();
            src.Freeze();

            var width = src.PixelWidth;
            var height = src.PixelHeight;
            // Rounds the row length in bytes up to a multiple of 16, with one byte per Gray8
            // pixel: width 1001 gives (1016/16)*16 = 1008.
            var stride = ((width + 15) / 16) * 16;
            var pixels = new byte[height * stride];
            src.CopyPixels(pixels, stride, 0);

            // Threshold: only 254 and 255 stay white, so even light gray such as 240 turns black.
            // Padding bytes past the width are rewritten too.
            for (int i = 0; i < pixels.Length; i++)
            {
                if (pixels[i] < 254)
                {
                    pixels[i] = 0;  // black
                }
                else
                {
                    pixels[i] = 255;  // white
                }
            }

            var dst = new FormatConvertedBitmap(
                BitmapSource.Create(width, height, src.DpiX, src.DpiY, src.Format, null, pixels, stride),
                PixelFormats.BlackWhite,
                null, 0);

            using (var stream = new FileStream(filePath, FileMode.Create)) // overwrite
            {
                var encoder = new JpegBitmapEncoder { QualityLevel = 100 };
                encoder.Frames.Add(BitmapFrame.Create(dst));
                encoder.Save(stream);
            }
        }
    }
}
