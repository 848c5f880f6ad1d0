/*
 * Sends one page of a PDF, JPEG or TIFF file to a printer and records the outcome on the
 * PageItem's status properties. PrintPage picks a path from the file type, the print-as-image
 * setting and PicSetting.Current.IsPSUnit: a PDF page goes through PSUnitPrintManager, through
 * PdfDoc with the driver, or is rendered to a bitmap and handed on to the image driver path; an
 * image file goes through PSUnitPrintManager or through an XPS document writer. Every path calls
 * SetToPIC before printing, which pushes the shared PicSetting.Current into the device mode and
 * returns the PrintingPageSize that drives scaling. Failures are thrown as plain exceptions
 * carrying a PrintErrorStatus in Exception.Data, caught in the same method and returned as a
 * status, so PrintPage only sees status values. PDF work and the PSUnit paths run inside Task.Run,
 * while the WPF page objects and the XPS writer are created on the application's dispatcher
 * thread.
 */
using CalroVik.Commons;
using CalroVik.Utils;
using Prism.Mvvm;
using System;
using System.IO;
using System.Linq;
using System.Printing;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Documents.Serialization;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Xps;



namespace CalroVik.Models
{
    class PrintManager : BindableBase, IDisposable
    {
        /// <summary>
        /// Backing field for Current, created on the first read of Current and reused afterwards.
        /// </summary>
        static PrintManager current;
        public static PrintManager Current => current ?? (current = new PrintManager());

        public PrintManager()
        {
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Print page. Print file extension are supported by pdf, image.
        /// </summary>
        /// <param name="pageItem"></param>
        /// <returns></returns>
        public async Task PrintPage(PageItem pageItem)
        {
            // The shared settings object is read once, and IsPSUnit is taken before any branch, so
            // every routing decision below sees the same value.
            PicSetting pic = PicSetting.Current;

            var isPSUnit = pic.IsPSUnit;
            // Dummy print never touches a printer: status goes to DataSending, waits 2 seconds,
            // then becomes Pending if the forced-error flag is set, otherwise Completed.
            if (AppSettings.Current.Debug.IsDummyPrint == true)
            {
                pageItem.CurrentPrintStatus.Value = PrintStatus.DataSending;
                await Task.Delay(2000);
                if (AppSettings.Current.Debug.IsForceErrorAfterPrintingPage == true)
                {
                    pageItem.CurrentPrintStatus.Value = PrintStatus.Pending;
                }
                else
                {
                    pageItem.CurrentPrintStatus.Value = PrintStatus.Completed;
                }
                return;
            }


            // Starts as NoError, so a file type that is neither PDF, JPEG nor TIFF reaches the end
            // untouched and is marked Completed.
            PrintErrorStatus errorStatus = PrintErrorStatus.NoError;

            pageItem.CurrentPrintStatus.Value = PrintStatus.DataSending;

            var fileType = pageItem.Type.Value;
            if (fileType == FileType.Pdf)
            {
                // Print-as-image is checked before IsPSUnit, so with both set a PDF is rendered to
                // a bitmap and printed through PrintImageWithDriver, not through PSUnit.
                if (AppSettings.Current.Data.IsPrintAsImage)
                {
                    errorStatus = await PrintPDFAsImage(pageItem);
                }
                else if (isPSUnit)
                {
                    errorStatus = await PrintPDFWithPSUnit(pageItem);
                }
                else
                {
                    errorStatus = await PrintPDFWithDriver(pageItem);
                }
            }
            else if (fileType == FileType.Jpeg || fileType == FileType.Tiff)
            {
                if (isPSUnit)
                {
                    errorStatus = await PrintImageWithPSUnit(pageItem);
                }
                else
                {
                    errorStatus = await PrintImageWithDriver(pageItem);
                }
            }


            // this is for debug
            if (AppSettings.Current.Debug.IsForceErrorAfterPrintingPage == true)
            {
                // The forced-error debug flag overrides the real result, so even a page that
                // printed is reported as GeneralError.
                pageItem.CurrentPrintStatus.Value = PrintStatus.PrintError;
                pageItem.PrintErrorState.Value = PrintErrorStatus.GeneralError;
            }
            else
            {
                if (errorStatus == PrintErrorStatus.NoError)
                {
                    pageItem.CurrentPrintStatus.Value = PrintStatus.Completed;

                    // The badge is hidden on both success and failure; only the status and error
                    // state differ.
                    pageItem.IsPrintableBadgeVisible.Value = false;
                }
                else
                {
                    pageItem.CurrentPrintStatus.Value = PrintStatus.PrintError;
                    pageItem.PrintErrorState.Value = errorStatus;
                    pageItem.IsPrintableBadgeVisible.Value = false;
                    Log.Current.Debug($"Error: PrintPage({errorStatus}), File={pageItem.FileName.Value}, Page={pageItem.Page.Value}");
                }
            }
        }

        /// <summary>
        /// Call PIC to set options.
        /// </summary>
        /// <param name="pageItem"></param>
        /// <returns>NoError: success, otherwise the error status</returns>
        private PrintErrorStatus SetToPIC(PageItem pageItem, out PrintingPageSize outputPrintingPageSize)
        {
            // Returns NoError only after both the base settings and the input size have been
            // pushed; any earlier return leaves the out value null, and callers read it only after
            // checking for NoError.
            Log.Current.Debug("PrintManager.SetToPIC.S");
            var pic = PicSetting.Current;
            outputPrintingPageSize = null;

            // for Win8, 8.1
            if (OSVersion.IsWin8())
            {
                // Only on Windows 8 and 8.1 is the preview flag decided per page: images force
                // IsPrintPreview to true, while other types copy it from the user-default print
                // ticket read through a temporary PicSetting copy.
                var fileType = pageItem.Type.Value;
                // image: TB now, GetPrintTicket(USER_DEFAULT) return "IsPrintPreview == true". so, This process will be not change optimized system setting.
                if (fileType == FileType.Jpeg || fileType == FileType.Tiff)
                {
                    pic.IsPrintPreview = true;
                    Log.Current.Debug($"- Win8/8.1 Preview: pageType[{fileType.ToString()}] -> force [{pic.IsPrintPreview}]");
                }
                else
                {
                    // call PIC::GetPrintTicket(USER_DEFAULT)
                    using (var bkup = new PicSetting(pic))
                    {
                        // The copy is disposed by the using block, so the only change made to the
                        // shared settings here is IsPrintPreview; if the user default cannot be
                        // read, the method stops before anything is pushed.
                        if (bkup.ApplyUserDefault() == true)
                        {
                            bkup.ApplyPrinterPreviewFromPIC();
                            pic.IsPrintPreview = bkup.IsPrintPreview;
                            Log.Current.Debug($"- Win8/8.1 Preview: pageType[{fileType.ToString()}] -> UserDefault[{pic.IsPrintPreview}]");
                        }
                        else
                        {
                            return PrintErrorStatus.PicGetUserDefaultDevMode;
                        }
                    }
                }
            }

            // In order to be in fact effective, IsPrintPreview should be executed at the following first SetDevMode.
            if (pic.SetToPIC() == false)
            {
                // SetToPIC on the shared settings must succeed before the paper size is looked up,
                // since the preview flag only takes effect on this first device-mode update.
                return PrintErrorStatus.Pic;
            }

            var mediaId = pageItem.MediaId.Value;
            // Size.Empty is never read, because every use of mediaSize below is behind the same
            // Unknown check.
            var mediaSize = (mediaId != MediaId.Unknown) ? mediaId.GetMediaSize() : Size.Empty;
            // Strictly less-than, so a square page is treated as landscape.
            var isPortrait = pageItem.PageWidth < pageItem.PageHeight;
            // Known media sizes are scaled by 10 and laid out to match the page's orientation,
            // e.g. media 210 x 297 on a portrait page gives 2100 x 2970 and on a landscape page
            // 2970 x 2100; B1_Landscape inverts this swap, and Unknown media falls back to the
            // page's own width and height.
            var pdfWidthMM = (mediaId != MediaId.Unknown)
                ? ((mediaId == MediaId.B1_Landscape)
                ? (isPortrait) ? (int)(mediaSize.Height * 10) : (int)(mediaSize.Width * 10)
                : (isPortrait) ? (int)(mediaSize.Width * 10) : (int)(mediaSize.Height * 10))
                : pageItem.PageWidth;
            var pdfHeightMM = (mediaId != MediaId.Unknown)
                ? ((mediaId == MediaId.B1_Landscape)
                ? (isPortrait) ? (int)(mediaSize.Width * 10) : (int)(mediaSize.Height * 10)
                : (isPortrait) ? (int)(mediaSize.Height * 10) : (int)(mediaSize.Width * 10))
                : pageItem.PageHeight;

            // get paper id from pdf mm.
            var pageSizeType = pic.GetPaperSizeId(pdfWidthMM, pdfHeightMM);

            // output output_paper_size 
            var printingPageSize = new PrintingPageSize();
            // Chooses between keeping the page's own size (PageSizeId 0) and mapping to a named
            // paper size; the first matching branch wins: PSUnit, no matching paper id,
            // IsOperaRoll, or borderless on a paper that does not support borderless all keep the
            // original size.
            bool isOrgDeviceScale = false;
            if (pic.IsPSUnit)
            {
                isOrgDeviceScale = true;
            }
            else if (pageSizeType == null)
            {
                isOrgDeviceScale = true;
            }
            else if (pic.IsOperaRoll)
            {
                 isOrgDeviceScale = true;
            }
            else if (pic.IsBorderless)
            {
                // pageSizeType is known to be non-null here because the null case is handled
                // earlier in the chain.
                if (pic.IsSupportPaperBorderless(pageSizeType.Value))
                {
                    isOrgDeviceScale = false;
                }
                else
                {
                    isOrgDeviceScale = true;
                }
            }
            else
            {
                 isOrgDeviceScale = false;
            }

            if (isOrgDeviceScale)
            {
                // Only the original dimensions are set; Name, Width and Height keep whatever the
                // new PrintingPageSize starts with.
                printingPageSize.PageSizeId = 0;
                printingPageSize.OrgWidth = pdfWidthMM;
                printingPageSize.OrgHeight = pdfHeightMM;
            }
            else
            {
                printingPageSize.PageSizeId = pageSizeType.Value;
                printingPageSize.Name = pageSizeType.Name;
                // The named paper is turned to match the page, e.g. a page of 300 x 200 with paper
                // Width 200 and Height 300 gives Width 300 and Height 200.
                printingPageSize.Width = (pdfWidthMM < pdfHeightMM) ? pageSizeType.Width : pageSizeType.Height;
                printingPageSize.Height = (pdfWidthMM < pdfHeightMM) ? pageSizeType.Height : pageSizeType.Width;
                printingPageSize.OrgWidth = pdfWidthMM;
                printingPageSize.OrgHeight = pdfHeightMM;
            }
            // These fields are copied in both branches so SetInputSizeToPIC sees the media and
            // image details.
            printingPageSize.MediaId = pageItem.MediaId.Value;
            printingPageSize.FileType = pageItem.Type.Value;
            printingPageSize.MediaSizeMM = pageItem.MediaSizeMM.Value;
            printingPageSize.ImageInfo = pageItem.ImageInfo;

            // apply to DevMode
            if (pic.SetInputSizeToPIC(ref printingPageSize) == false)
            {
                // The size is passed by ref; Scale, ToCenter, IsScaling, IsLand and IsOrgLand,
                // which callers read later, are not set in this method, so they come from
                // SetInputSizeToPIC or the type's defaults.
                return PrintErrorStatus.Pic;
            }
            // Assigned only after every step succeeded, so a non-null result always comes with
            // NoError.
            outputPrintingPageSize = printingPageSize;
            Log.Current.Debug("PrintManager.SetToPIC.E");
            return PrintErrorStatus.NoError;
        }


        private async Task<PrintErrorStatus> PrintPDFWithPSUnit(PageItem pageItem)
        {
            Log.Current.Debug($"PrintPDFWithPSUnit.S [{pageItem.FilePath.Value}],page=[{pageItem.Page.Value}]");

            var filePath = pageItem.FilePath.Value;
            // Page is 1-based and the PDF calls take a 0-based index, e.g. page 3 becomes index 2.
            var pageIndex = pageItem.Page.Value - 1;
            // Declared outside the lambda but only assigned and read inside it.
            string pageFilePath = null;

            // All PDF and PSUnit work, including SetToPIC, runs on a thread-pool thread.
            var errorStatus = await Task.Run(() =>
            {
                var _errorStatus = PrintErrorStatus.NoError;

                // create page pdf file
                var pdfDoc = new PdfDoc(filePath);
                PSUnitPrintManager printManager = null;
                try
                {
                    // A failed Lock is reported as PdfOpen by storing the status under the
                    // PrintErrorStatus type key in Exception.Data.
                    if (!pdfDoc.Lock())
                    {
                        var ex = new Exception();
                        ex.Data.Add(typeof(PrintErrorStatus), PrintErrorStatus.PdfOpen);
                        throw ex;
                    }

                    // output: temp/{uuid}.pdf
                    pageFilePath = Path.Combine(AppTemp.Current.PagePDFDir, $"{Guid.NewGuid()}.pdf");
                    // Writes just the one page to a new GUID-named PDF in PagePDFDir; failure is
                    // reported as PdfGetImage.
                    if (!pdfDoc.CreatePagePDFFile(pageIndex, pageFilePath))
                    {
                        var ex = new Exception();
                        ex.Data.Add(typeof(PrintErrorStatus), PrintErrorStatus.PdfGetImage);
                        throw ex;
                    }
                    Log.Current.Debug($"pagePDFPath[{pageFilePath}]");
                }
                catch (Exception ex)
                {
                    // Exceptions that carry no status, such as ones from PdfDoc itself, map to
                    // GeneralError; returning here skips the print step, and the finally block
                    // still runs.
                    Log.Current.Error(ex);
                    _errorStatus = PrintErrorStatus.GeneralError;
                    if (ex.Data.Contains(typeof(PrintErrorStatus)))
                    {
                        _errorStatus = (PrintErrorStatus)ex.Data[typeof(PrintErrorStatus)];
                    }
                    Log.Current.Debug($"PrintPDFWithPSUnit.E({_errorStatus})");
                    return _errorStatus;
                }
                finally
                {
                    // Runs on every exit from the try, including after a failed Lock.
                    pdfDoc.Unlock();
                }

                // The source PDF is already unlocked here; PSUnitPrintManager prints from the
                // separate single-page file.
                printManager = new PSUnitPrintManager();
                try
                {
                    // set to pic
                    var ret = SetToPIC(pageItem, out PrintingPageSize outputInputPaperSize);
                    // SetToPIC runs only after the page file exists, and its status is passed
                    // through unchanged.
                    if (ret != PrintErrorStatus.NoError)
                    {
                        var ex = new Exception();
                        ex.Data.Add(typeof(PrintErrorStatus), ret);
                        throw ex;
                    }

                    // A false result from Print carries no detail of its own and becomes
                    // GeneralError; GetResult is only logged in the catch.
                    if (!printManager.Print(pageFilePath, pageItem, outputInputPaperSize))
                    {
                        var ex = new Exception();
                        ex.Data.Add(typeof(PrintErrorStatus), PrintErrorStatus.GeneralError);
                        throw ex;
                    }
                }
                catch (Exception ex)
                {
                    Log.Current.Error(ex);
                    _errorStatus = PrintErrorStatus.GeneralError;
                    if (ex.Data.Contains(typeof(PrintErrorStatus)))
                    {
                        _errorStatus = (PrintErrorStatus)ex.Data[typeof(PrintErrorStatus)];
                    }
                    Log.Current.Debug($"PrintPDFWithPSUnit.E({printManager.GetResult()})");
                    return _errorStatus;
                }
                finally
                {
                    // Disposed on success and on failure, after the catch has read GetResult.
                    printManager.Dispose();
                }
                return _errorStatus;
            });

            Log.Current.Debug($"PrintPDFWithPSUnit.E({errorStatus})");
            return errorStatus;
        }

        /// <summary>
        /// Print with GDI driver
        /// </summary>
        /// <param name="pageItem"></param>
        /// <returns></returns>
        private async Task<PrintErrorStatus> PrintPDFWithDriver(PageItem pageItem)
        {
            Log.Current.Debug($"PrintPDFWithDriver.S [{pageItem.FilePath.Value}],page=[{pageItem.Page.Value}]");
            var pic = PicSetting.Current;

            var filePath = pageItem.FilePath.Value;
            var pageIndex = pageItem.Page.Value - 1;
            // The copy count goes to PdfDoc.PrintPage, not into the settings.
            var numCopies = pageItem.Count.Value;

            var errorStatus = await Task.Run(() =>
            {
                var _errorStatus = PrintErrorStatus.NoError;

                var pdfDoc = new PdfDoc(filePath);
                try
                {
                    if (!pdfDoc.Lock())
                    {
                        var ex = new Exception();
                        ex.Data.Add(typeof(PrintErrorStatus), PrintErrorStatus.PdfOpen);
                        throw ex;
                    }

                    // set PIC(call SetDevMode)
                    var ret = SetToPIC(pageItem, out PrintingPageSize outputInputPaperSize);
                    // SetToPIC runs while the PDF is locked, so a settings failure still passes
                    // through the finally that unlocks it.
                    if (ret != PrintErrorStatus.NoError)
                    {
                        var ex = new Exception();
                        ex.Data.Add(typeof(PrintErrorStatus), ret);
                        throw ex;
                    }

                    // printing
                    pdfDoc.SetPrinter(pic.ActivePrinter);
                    // The device mode is read after SetToPIC, so it carries the options and input
                    // size just pushed; reversing this order would print with stale settings.
                    pdfDoc.SetDevMode(pic.GetDevMode());
                    // Scale and ToCenter come from the page size computed by SetToPIC.
                    if (!pdfDoc.PrintPage(pageIndex, numCopies, outputInputPaperSize.Scale, outputInputPaperSize.ToCenter))
                    {
                        var ex = new Exception();
                        ex.Data.Add(typeof(PrintErrorStatus), PrintErrorStatus.PdfPrint);
                        throw ex;
                    }
                }
                catch (Exception ex)
                {
                    Log.Current.Error(ex);
                    _errorStatus = PrintErrorStatus.GeneralError;
                    if (ex.Data.Contains(typeof(PrintErrorStatus)))
                    {
                        _errorStatus = (PrintErrorStatus)ex.Data[typeof(PrintErrorStatus)];
                    }
                }
                finally
                {
                    // Unlock runs whether printing succeeded, failed or threw.
                    pdfDoc.Unlock();
                }
                return _errorStatus;
            });

            Log.Current.Debug($"PrintPDFWithDriver.E({errorStatus})");
            return errorStatus;
        }

        /// <summary>
        /// Convert to image.
        /// </summary>
        /// <param name="pageItem"></param>
        /// <returns></returns>
        private async Task<PrintErrorStatus> PrintPDFAsImage(PageItem pageItem)
        {
            // Unlike the other PDF path, the rendering here runs on the calling thread without
            // Task.Run.
            Log.Current.Debug($"PrintPDFAsImage.S [{pageItem.FilePath.Value}],Page[{pageItem.Page.Value}]");
            var pic = PicSetting.Current;

            var filePath = pageItem.FilePath.Value;
            var pageIndex = pageItem.Page.Value - 1;
            var numCopies = pageItem.Count.Value;

            var errorStatus = PrintErrorStatus.NoError;

            var pdfDoc = new PdfDoc(filePath);
            string imagePath = null;
            try
            {
                if (!pdfDoc.Lock())
                {
                    var ex = new Exception();
                    ex.Data.Add(typeof(PrintErrorStatus), PrintErrorStatus.PdfOpen);
                    throw ex;
                }

                // Get best resolution
                var resolution = pic.GetPrintingResolution();

                // The page is rendered at the printer's resolution to a GUID-named bitmap in
                // PrintingImageDir, and that file is printed in place of the PDF.
                imagePath = Path.Combine(AppTemp.Current.PrintingImageDir, $"{Guid.NewGuid()}.bmp");
                if (!pdfDoc.CreatePageImageFile(pageIndex, imagePath, resolution))
                {
                    var ex = new Exception();
                    ex.Data.Add(typeof(PrintErrorStatus), PrintErrorStatus.PdfGetImage);
                    throw ex;
                }
                Log.Current.Debug($"imagePath[{imagePath}]");
            }
            catch (Exception ex)
            {
                // Render failures return early with the stored status, PdfGetImage or PdfOpen, or
                // GeneralError otherwise; the delete step below is not reached on this path.
                Log.Current.Error(ex);
                errorStatus = PrintErrorStatus.GeneralError;
                if (ex.Data.Contains(typeof(PrintErrorStatus)))
                {
                    errorStatus = (PrintErrorStatus)ex.Data[typeof(PrintErrorStatus)];
                }
                Log.Current.Debug($"PrintPDFAsImage.E({errorStatus})");
                return errorStatus;
            }
            finally
            {
                pdfDoc.Unlock();
            }

            try
            {
                // A fresh PageItem stands for the bitmap; only the file name and copy count are
                // carried over, so other properties of the original page, such as MediaId, are not
                // copied, and SetToPIC sizes the job from this item.
                var item = new PageItem(Guid.NewGuid(), imagePath, null, 0)
                {
                    FileName = { Value = pageItem.FileName.Value },
                    Count = { Value = numCopies },
                };

                // get image size
                if (!ImageUtil.GetImageSize(imagePath, out Size orgSize, out double dpiX, out double dpiY, out ushort resolutionUnit, out ushort orientation))
                {
                    // Without size and DPI the driver path cannot lay out the page, so failure is
                    // reported as GetImage.
                    var ex = new Exception();
                    ex.Data.Add(typeof(PrintErrorStatus), PrintErrorStatus.GetImage);
                    throw ex;
                }
                // These ImageInfo values are what PrintImageWithDriver and SetToPIC read for the
                // bitmap.
                item.ImageInfo.OrgSize = orgSize;
                item.ImageInfo.DpiX = dpiX;
                item.ImageInfo.DpiY = dpiY;
                // A unit value of 3 means per-centimetre; every other value means per-inch.
                item.ImageInfo.ResolutionUnit = (resolutionUnit == 3) ? PageItem.ImageInformation.ResolutionUnitType.DotPerCentimeter : PageItem.ImageInformation.ResolutionUnitType.DotPerInch;
                // The orientation is later passed to ImageUtil.GetBitmapImage when the bitmap is
                // loaded for printing.
                item.ImageInfo.Orientation = orientation;
                Log.Current.Debug($"OrgSize[{orgSize}],Dpi[{dpiX},{dpiY}],");

                // The rendered bitmap always goes through the driver path, even when PSUnit is
                // selected.
                errorStatus = await PrintImageWithDriver(item);
            }
            catch (Exception ex)
            {
                Log.Current.Error(ex);
                errorStatus = PrintErrorStatus.GeneralError;
                if (ex.Data.Contains(typeof(PrintErrorStatus)))
                {
                    errorStatus = (PrintErrorStatus)ex.Data[typeof(PrintErrorStatus)];
                }
            }
            finally
            {
                // delete temporary image file
                if (imagePath != null)
                {
                    try
                    {
                        // The bitmap is deleted after printing has been awaited, on success or
                        // failure; a failed delete is ignored so it cannot replace the print
                        // result.
                        File.Delete(imagePath);
                    }
                    catch { }
                }
            }

            Log.Current.Debug($"PrintPDFAsImage.E({errorStatus})");
            return errorStatus;
        }

        /// <summary>
        /// Image print with PSUnit.
        /// </summary>
        /// <param name="pageItem"></param>
        /// <returns></returns>
        private async Task<PrintErrorStatus> PrintImageWithPSUnit(PageItem pageItem)
        {
            Log.Current.Debug($"PrintImageWithPSUnit.S [{pageItem.FilePath.Value}]");

            // The image file is handed to PSUnit as it is; unlike the PDF path, no temporary file
            // is made.
            var filePath = pageItem.FilePath.Value;

            var errorStatus = await Task.Run(() =>
            {
                var _errorStatus = PrintErrorStatus.NoError;

                // Created before the try so the catch can read GetResult and the finally can
                // dispose it.
                var printManager = new PSUnitPrintManager();

                try
                {
                    // set to pic
                    var ret = SetToPIC(pageItem, out PrintingPageSize outputInputPaperSize);
                    if (ret != PrintErrorStatus.NoError)
                    {
                        var ex = new Exception();
                        ex.Data.Add(typeof(PrintErrorStatus), ret);
                        throw ex;
                    }

                    // SetToPIC's PrintingPageSize tells PSUnit how to size the image; a false
                    // result becomes GeneralError.
                    if (!printManager.Print(filePath, pageItem, outputInputPaperSize))
                    {
                        var ex = new Exception();
                        ex.Data.Add(typeof(PrintErrorStatus), PrintErrorStatus.GeneralError);
                        throw ex;
                    }
                }
                catch (Exception ex)
                {
                    Log.Current.Error(ex);
                    _errorStatus = PrintErrorStatus.GeneralError;
                    if (ex.Data.Contains(typeof(PrintErrorStatus)))
                    {
                        _errorStatus = (PrintErrorStatus)ex.Data[typeof(PrintErrorStatus)];
                    }
                    Log.Current.Debug($"PrintPDFWithPSUnit.E({printManager.GetResult()})");
                    return _errorStatus;
                }
                finally
                {
                    printManager.Dispose();
                }
                return _errorStatus;
            });

            Log.Current.Debug($"PrintImageWithPSUnit.E({errorStatus})");
            return errorStatus;
        }

        /// <summary>
        /// Image print with GDI driver.
        /// </summary>
        /// <param name="pageItem"></param>
        /// <returns></returns>
        private async Task<PrintErrorStatus> PrintImageWithDriver(PageItem pageItem)
        {
            Log.Current.Debug($"PrintImageWithDriver.S [{pageItem.FilePath.Value}]");
            var pic = PicSetting.Current;

            var filePath = pageItem.FilePath.Value;
            var numCopies = pageItem.Count.Value;

            // The whole method runs in one try, and SetToPIC runs on the calling thread rather
            // than in Task.Run.
            var errorStatus = PrintErrorStatus.NoError;
            
            try
            {
                // set to pic
                var ret = SetToPIC(pageItem, out PrintingPageSize outputInputPaperSize);
                if (ret != PrintErrorStatus.NoError)
                {
                    var ex = new Exception();
                    ex.Data.Add(typeof(PrintErrorStatus), ret);
                    throw ex;
                }

                // Create BitmapImage
                var bitmapImage = ImageUtil.GetBitmapImage(filePath, pageItem.ImageInfo.Orientation,0);
                // A missing bitmap and a degenerate one of 1 unit or less in either side are both
                // reported as GetImage.
                if (bitmapImage == null)
                {
                    Log.Current.Debug($"Error: BitmapImage is null.");
                    var ex = new Exception();
                    ex.Data.Add(typeof(PrintErrorStatus), PrintErrorStatus.GetImage);
                    throw ex;
                }
                if (bitmapImage.Width <= 1 || bitmapImage.Height <= 1)
                {
                    Log.Current.Debug($"Error: BitmapImage size failure.");
                    var ex = new Exception();
                    ex.Data.Add(typeof(PrintErrorStatus), PrintErrorStatus.GetImage);
                    throw ex;
                }

                // FixedDocument size
                double srcPageW = 0;
                double srcPageH = 0;
                // When scaling, the page takes the paper size, converted with the divisions by
                // 25.4 and by 10 and the multiplication by 96, e.g. Width 2100 gives 2100 / 25.4 *
                // 96 / 10 ≈ 793.7 units.
                if (outputInputPaperSize.IsScaling)
                {
                    // conversion from mm to inch96dpi
                    srcPageW = (double)(((decimal)outputInputPaperSize.Width / 25.4m) * 96.0m / 10.0m);
                    srcPageH = (double)(((decimal)outputInputPaperSize.Height / 25.4m) * 96.0m / 10.0m);

                    // If the image's original orientation differs from the paper's, width and
                    // height are swapped so the page keeps the image's orientation.
                    if (outputInputPaperSize.IsOrgLand != outputInputPaperSize.IsLand)
                    {
                        var tmp = srcPageW;
                        srcPageW = srcPageH;
                        srcPageH = tmp;
                    }
                }
                else
                {
                    // Otherwise the page is as large as the bitmap, whose Width and Height are in
                    // WPF device-independent units of 1/96 inch.
                    srcPageW = bitmapImage.Width;
                    srcPageH = bitmapImage.Height;
                }
                Log.Current.Debug($"BitmapImage({srcPageW},{srcPageH})(96dpi conversion)");

                // Create FixedDocument (Call on Dispatcher UI thread)
                FixedDocument fixedDocument = null;
                // FixedDocument, FixedPage and Image are WPF objects bound to the thread that
                // makes them, so they are built synchronously on the dispatcher thread that the
                // writer also uses.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Uniform stretch fits the bitmap inside the page box while keeping its aspect
                    // ratio.
                    var image = new Image
                    {
                        Source = bitmapImage,
                        Width = srcPageW,
                        Height = srcPageH,
                        Stretch = System.Windows.Media.Stretch.Uniform
                    };

                    var page = new FixedPage()
                    {
                        Width = srcPageW,
                        Height = srcPageH,
                    };
                    page.Children.Add(image);

                    var pageContent = new PageContent
                    {
                        Child = page,
                    };

                    fixedDocument = new FixedDocument();
                    fixedDocument.Pages.Add(pageContent);
                });

                // Turns the writer's completion events into an awaitable result.
                var tcs = new TaskCompletionSource<WritingCompletedEventArgs>();

                // write (Call on Dispatcher UI thread)
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // The print queue, copy count and writer are set up on the dispatcher thread,
                    // the same thread that owns the document.
                    var printQueue = pic.GetPrintQueue();
                    printQueue.CurrentJobSettings.CurrentPrintTicket.CopyCount = numCopies;
                    var document = PrintQueue.CreateXpsDocumentWriter(printQueue);
                    document.WritingCompleted += (sender, e) =>
                    {
                        Log.Current.Debug($"@WritingCompleted (Cancelled={e.Cancelled})");
                        // Completion events are raised after WriteAsync returns, so the result
                        // arrives later through this source.
                        tcs.SetResult(e);
                    };

                    document.WritingCancelled += (sender, e) =>
                    {
                        Log.Current.Debug($"@WritingCancelled");
                        // A cancel is turned into completed arguments with Cancelled true and no
                        // error, so it ends up as a plain "cancelled" exception and GeneralError.
                        tcs.SetResult(new WritingCompletedEventArgs(true, null, null));
                    };

                    // write(document) - async
                    document.WriteAsync(fixedDocument, pic.GetDevMode());
                });

                // wait WritingCompleted or WritingCancelled
                Log.Current.Debug($"WriteAsync.Wait.S");
                // Awaited outside Dispatcher.Invoke, so the UI thread is not blocked while the job
                // is written.
                var writeResult = await tcs.Task;
                Log.Current.Debug($"WriteAsync.Wait.E");

                // A cancelled write with an error maps to WinPrint; a cancelled write without one
                // maps to GeneralError.
                if (writeResult.Cancelled)
                {
                    if (writeResult.Error != null)
                    {
                        Log.Current.Error(writeResult.Error);
                        Log.Current.Debug($"Error: XpsDocumentWriter.WriteAsync");
                        var ex = new Exception();
                        ex.Data.Add(typeof(PrintErrorStatus), PrintErrorStatus.WinPrint);
                        throw ex;
                    }
                    else
                    {
                        throw new Exception("cancelled");
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches everything thrown above, so the method returns a status and does not
                // throw.
                Log.Current.Error(ex);
                errorStatus = PrintErrorStatus.GeneralError;
                if (ex.Data.Contains(typeof(PrintErrorStatus)))
                {
                    errorStatus = (PrintErrorStatus)ex.Data[typeof(PrintErrorStatus)];
                }
            }

            Log.Current.Debug($"PrintImageWithDriver.E({errorStatus})");
            return errorStatus;
        }

    }
}
