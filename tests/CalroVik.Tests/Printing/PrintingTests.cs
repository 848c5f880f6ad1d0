/*
 * Prints single pages through PrintManager.Current, and once directly through PSUnitPrintManager,
 * on the shared PicSetting.Current. The checks read what each job leaves in %TEMP%\PrintSpool: a
 * .txt ticket of key=value lines beside a job file of the same name without the extension. Setup
 * sets the printer options a preset would and refreshes the printer information. Print compares
 * the spool listing before and after to find the one new ticket and records every print status the
 * page passes through. The constructor seeds the OS-version cache and makes sure a current preset
 * exists; Dispose clears the cache and turns the PS unit off.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using CalroVik.Commons;
using CalroVik.Models;
using CalroVik.Utils;
using Xunit;
using Layout = CalroVik.Models.PicSetting.LayoutEnum;

namespace CalroVik.Tests.Printing
{
    /// <summary>
    /// Printing through PrintManager, PSUnitPrintManager and PicSetting on PicSetting.Current and the driver
    /// stand-in; a job's result is what the stand-ins write into the spool folder.
    /// </summary>
    public class PrintingTests : IDisposable
    {
        /// <summary>
        /// The folder where each job's ticket and file appear.
        /// </summary>
        private static readonly string Spool = Path.Combine(Path.GetTempPath(), "PrintSpool");
        /// <summary>
        /// Created once for the class; all generated PDFs and JPEGs go here.
        /// </summary>
        private static readonly string Folder = Directory.CreateDirectory(Path.Combine(TestSupport.Scratch, "Printing")).FullName;
        /// <summary>
        /// OSVersion's private static cache; a non-null value is answered without a query.
        /// </summary>
        private static readonly FieldInfo OSVersionCache = typeof(OSVersion).GetField("_version", BindingFlags.NonPublic | BindingFlags.Static);

        public PrintingTests()
        {
            // OSVersion.IsWin8 asks WMI, which Mono lacks: its cache answers instead, as for Windows 10.
            OSVersionCache.SetValue(null, "10.0.19045");
            // A fresh manager may have no current preset; in that case the first preset, the
            // current setting, is made current.
            if (PresetSettingManager.Instance.CurrentPreset.Value == null)
            {
                PresetSettingManager.Instance.SetCurrentPresetSetting(PresetSettingManager.Instance.PresetSettings[0]);
            }
        }

        public void Dispose()
        {
            // Cleared so later code asks for the version again, and the PS unit is turned off so
            // no later test sends to it by accident.
            OSVersionCache.SetValue(null, null);
            PicSetting.Current.IsPSUnit = false;
        }

        [Fact]
        public async Task PdfPageGoesToTheDriverOnceWithItsCopies()
        {
            await Setup(Layout.RollPaperShort, 530);
            // Index 1 is the second, A3 page of a two-page PDF.
            var page = PageItemManager.GeneratePageItems(TestSupport.MakePdf(Path.Combine(Folder, "a3.pdf"), (210, 297), (297, 420)))[1];
            page.Count.Value = 3;

            var (job, statuses) = await Print(page);

            Assert.Equal(new[] { PrintStatus.SelectCount, PrintStatus.DataSending, PrintStatus.Completed }, statuses);
            // One job for the second page (zero-based index 1), carrying all 3 copies at 100%
            // scale and a 300-byte DEVMODE, rather than three separate jobs.
            Assert.Equal(new[] { "SC-T5700D", "1", "3", "100", "True", "300" },
                new[] { "printer", "pageIndex", "copies", "scale", "centerCropBox", "devModeLength" }.Select(key => job[key]));
            // The ticket's job file exists beside it in the spool.
            Assert.True(File.Exists(job["job"]));
        }

        [Fact]
        public async Task PdfPageAndJpegGoToThePSUnit()
        {
            await Setup(Layout.RollPaperShort, 530, isPSUnit: true);
            var pdf = PageItemManager.GeneratePageItems(TestSupport.MakePdf(Path.Combine(Folder, "ps.pdf"), (210, 297), (210, 297)))[1];
            pdf.Count.Value = 2;
            // A single JPEG page built without WPF; see Jpeg below.
            var jpeg = Jpeg(Path.Combine(Folder, "a4.jpg"));

            var (pdfJob, pdfStatuses) = await Print(pdf);
            var (jpegJob, _) = await Print(jpeg);

            Assert.Equal(PrintStatus.Completed, pdfStatuses.Last());
            // The PS unit sends a PDF page from a file the app writes into this run's page-PDF
            // folder.
            Assert.Equal(AppTemp.Current.PagePDFDir, Path.GetDirectoryName(pdfJob["FilePath"]));
            // That file holds only the chosen page, not the whole two-page document.
            Assert.Equal(1, PdfSharp.Pdf.IO.PdfReader.Open(pdfJob["job"], PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import).PageCount);
            Assert.Equal(new[] { "PDF", "ps.pdf", "2", "SC-T5700D" }, new[] { pdfJob["FileType"], pdfJob["JobName"], pdfJob["Copies"], pdfJob["PrinterQueueName"] });
            // A JPEG is sent from its own path, with no converted copy.
            Assert.Equal(new[] { "JPEG", jpeg.FilePath.Value }, new[] { jpegJob["FileType"], jpegJob["FilePath"] });
            // A4 fitted to the 36-inch roll: 914 x 1293 mm in points.
            foreach (var job in new[] { pdfJob, jpegJob })
            {
                // Both jobs give the same size: 914 mm / 25.4 × 72 = 2590.9, giving 2591 points
                // wide, and A4's 297 × 914 / 210 = 1292.7, about 1293 mm, which gives 3665 points
                // high.
                Assert.Equal(new[] { "2591", "3665", "NoMarginOff", "NoMargin", "Off", "Roll1", "CMYK" }, new[] { "PageSizeWidth", "PageSizeHeight",
                    "NoMargintOption", "MargintOption", "CutLine", "InputSlot", "ColorMode" }.Select(key => job[key]));
                // With the Standard print target, the ticket has no contents key at all; compare
                // the GIS case below.
                Assert.False(job.ContainsKey("TargetContents"));
            }
        }

        [Fact]
        public async Task FailedPagesEndInPrintErrorWithTheirStatusAndSendNothing()
        {
            var pdf = TestSupport.MakePdf(Path.Combine(Folder, "gone.pdf"), (210, 297));
            // The page is built while the file exists; the second half deletes the file before
            // printing.
            var page = PageItemManager.GeneratePageItems(pdf)[0];
            await Setup(Layout.OriginalSize, 7, isPSUnit: true);

            // The PS unit takes no sheet feeder (7): the job is refused before it is sent.
            var (job, statuses) = await Print(page);
            // No ticket: the refusal happens after DataSending is reported but before anything
            // reaches the spool.
            Assert.Null(job);
            Assert.Equal(new[] { PrintStatus.SelectCount, PrintStatus.DataSending, PrintStatus.PrintError }, statuses);
            Assert.Equal(PrintErrorStatus.GeneralError, page.PrintErrorState.Value);

            // Without the PS unit the same source is accepted, so the failure below comes only
            // from the deleted file.
            await Setup(Layout.OriginalSize, 7);
            File.Delete(pdf);
            (job, _) = await Print(page);
            Assert.Null(job);
            // A missing file gives the PDF-open error rather than the general one.
            Assert.Equal(PrintErrorStatus.PdfOpen, page.PrintErrorState.Value);
        }

        [Fact]
        public async Task PSUnitOptionsFollowThePresetAndALandscapePageTurns()
        {
            var pic = await Setup(Layout.RollPaperShort, 532, isPSUnit: true, isBorderless: true);
            pic.ActiveAutoCut = PicSetting.PIC_ROLLAUTOCUT_ONE;
            pic.ActivePrintTarget = PicSetting.PrintTargetEnum.GIS_Black;
            pic.IsPrintPageLine = true;
            pic.IsAutoRotate = false;
            // A landscape A1 page, 841 mm wide and 594 mm high.
            var pdf = TestSupport.MakePdf(Path.Combine(Folder, "a1.pdf"), (841, 594));
            // Listing taken first, so the single new ticket can be picked out afterwards.
            var before = Spooled();

            Assert.True(new PSUnitPrintManager().Print(pdf, PageItemManager.GeneratePageItems(pdf)[0],
                new PrintingPageSize { Width = 8410, Height = 5940, OrgWidth = 8410, OrgHeight = 5940 }));

            var job = Ticket(Spooled().Except(before).Single());
            // 841 / 25.4 × 72 = 2383.9, so 2384 points wide, and 594 / 25.4 × 72 = 1683.8, so 1684
            // high. The options follow the preset values set above.
            Assert.Equal(new[] { "2384", "1684", "AutoExpandStd", "Standard", "On", "On", "SingleCut", "Roll2", "Black", "GIS" },
                new[] { "PageSizeWidth", "PageSizeHeight", "NoMargintOption", "MargintOption", "CutLine", "AutoRotate", "AutoCut", "InputSlot",
                    "ColorMode", "TargetContents" }.Select(key => job[key]));
        }

        /// <summary>
        /// What each layout leaves in the driver for a page, as PrintManager.SetToPIC hands it on: PageSizeId is the
        /// matched page size (0 for none), the sizes are in tenths of a millimetre. Expected: page size, user height
        /// and width, orientation, fit type and size, no-margin, and the scale PdfDoc prints at.
        /// </summary>
        [Theory]
        [InlineData((int)Layout.RollPaperShort, 530, true, 8, 2970, 4200, new[] { 8, 0, 0, 1, 3, 5, 1 }, 100)]
        [InlineData((int)Layout.RollPaperLong, 530, false, 0, 2000, 3000, new[] { 256, 6096, 9144, 2, 1, 256, 0 }, 304.8)]
        [InlineData((int)Layout.UserWidth, 530, false, 9, 2100, 2970, new[] { 256, 4200, 5940, 2, 1, 256, 0 }, 200)]
        [InlineData((int)Layout.UserHeight, 4, false, 9, 2970, 2100, new[] { 9, 5940, 4200, 2, 1, 256, 0 }, 100)]
        [InlineData((int)Layout.DefinedSize, 530, false, 8, 2970, 4200, new[] { 256, 5940, 8410, 2, 1, 256, 0 }, 200)]
        [InlineData((int)Layout.OriginalSize, 530, false, 304, 11890, 8410, new[] { 256, 11890, 8410, 2, 1, 256, 0 }, 100)]
        public async Task LayoutLeavesSizeOrientationFitAndBorderlessInTheDriver(int layoutValue, int source, bool isBorderless, int pageSizeId,
            int width, int height, int[] expected, double scale)
        {
            // The layout arrives as an int in InlineData and is turned back into the enum here.
            var layout = (Layout)layoutValue;
            var pic = await Setup(layout, source, isBorderless: isBorderless);
            // Taken only under the UserWidth and UserHeight layouts.
            pic.UserWidth = 420;
            pic.UserHeight = 594;
            // MediaSizeMM uses integer division, so 2970 becomes 297 mm.
            var size = new PrintingPageSize
            {
                PageSizeId = pageSizeId, OrgWidth = width, OrgHeight = height, FileType = FileType.Pdf, MediaSizeMM = new System.Windows.Size(width / 10, height / 10),
            };
            // PicSetting.Current is shared, so the finally block resets the layout even when an
            // assert fails.
            try
            {
                if (layout == Layout.DefinedSize)
                {
                    // Setting this layout posts to the WPF dispatcher, which Mono lacks: A1 is set behind it.
                    typeof(PicSetting).GetField("_activeLayout", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(pic, layout);
                    // Written straight into the backing fields so that no setter runs.
                    typeof(PicSetting).GetField("_activeDefinedSize", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(pic, 302);
                }

                // Passed by ref because the call writes the chosen scale back into size. For
                // UserWidth, 420 mm over A4's 210 mm gives 200%, and 2100 × 2970 doubles to the
                // expected 4200 and 5940.
                Assert.True(pic.SetInputSizeToPIC(ref size));
                var driver = TestSupport.Driver(pic);
                // Compared in the order the expected array lists: page size, user height, user
                // width, orientation, fit type, fit size, no-margin.
                Assert.Equal(expected, new[] { driver.PageSize, driver.UserHeight, driver.UserWidth, driver.Orientation, driver.FitType, driver.FitSize, driver.NoMargin });
                // For RollPaperLong, 304.8% takes 2000 × 3000 to 6096 × 9144.
                Assert.Equal(scale, (double)size.Scale);
            }
            finally
            {
                // Restores the layout Setup uses by default, so the next case starts the same way.
                pic.ActiveLayout = Layout.OriginalSize;
            }
        }

        /// <summary>
        /// Sets PicSetting.Current as the main window applies a preset, then reads the printer's status.
        /// </summary>
        private static async Task<PicSetting> Setup(Layout layout, int source, bool isPSUnit = false, bool isBorderless = false)
        {
            var pic = PicSetting.Current;
            pic.ActivePrinter = "SC-T5700D";
            // DefinedSize is never set through the setter here; the theory writes it straight into
            // the field instead.
            pic.ActiveLayout = layout == Layout.DefinedSize ? Layout.OriginalSize : layout;
            pic.ActiveSource = source;
            pic.ActivePrintTarget = PicSetting.PrintTargetEnum.Standard;
            pic.IsAutoRotate = true;
            pic.IsBorderless = isBorderless;
            pic.ActiveAutoCut = PicSetting.PIC_ROLLAUTOCUT_OFF;
            pic.IsPrintPageLine = false;
            pic.IsPSUnit = isPSUnit;
            // Refreshes the printer information for the options above; a false result ends the
            // test here.
            Assert.True(await pic.UpdatePrinterInfoAsync());
            return pic;
        }

        /// <summary>
        /// An A4 JPEG at 300 dpi, as PageItemManager.GeneratePageItems makes its page (its image part needs WPF).
        /// </summary>
        private static PageItem Jpeg(string path)
        {
            using (var bitmap = new Bitmap(24, 35))
            {
                // The file's pixel size does not matter; the page item below carries the image
                // size.
                bitmap.Save(path, ImageFormat.Jpeg);
            }

            var page = new PageItem(Guid.NewGuid(), path, null, 0);
            // 2480 / 300 × 25.4 = 209.97 mm and 3508 / 300 × 25.4 = 297.0 mm, so the page is A4,
            // matching the media id set below.
            page.ImageInfo.OrgSize = new System.Windows.Size(2480, 3508);
            page.ImageInfo.DpiX = page.ImageInfo.DpiY = 300;
            page.MediaId.Value = MediaId.A4;
            return page;
        }

        /// <summary>
        /// Prints the page; returns the ticket of the one job it spooled (null for none) and the statuses it went through.
        /// </summary>
        private static async Task<(Dictionary<string, string>, PrintStatus[])> Print(PageItem page)
        {
            var statuses = new List<PrintStatus>();
            var before = Spooled();
            // Disposing the subscription at the end of the using block stops recording, so only
            // this print's statuses are kept.
            using (page.CurrentPrintStatus.Subscribe(statuses.Add))
            {
                await PrintManager.Current.PrintPage(page);
            }

            // Files that were not in the spool before this print belong to this job.
            var jobs = Spooled().Except(before).ToList();
            Assert.True(jobs.Count <= 1);
            // SingleOrDefault gives null when the page spooled nothing, as a failed print does.
            return (jobs.Select(Ticket).SingleOrDefault(), statuses.ToArray());
        }

        private static string[] Spooled()
        {
            // The spool folder only exists once a job has been written, so an empty list stands
            // for none before that.
            return Directory.Exists(Spool) ? Directory.GetFiles(Spool, "*.txt") : new string[0];
        }

        private static Dictionary<string, string> Ticket(string path)
        {
            // Each line is split at its first '=' only, so a value containing '=' stays whole. A
            // repeated key would make ToDictionary throw.
            var ticket = File.ReadAllLines(path).Select(line => line.Split(new[] { '=' }, 2)).ToDictionary(pair => pair[0], pair => pair[1]);
            // The job file is the ticket's path without ".txt".
            ticket["job"] = path.Substring(0, path.Length - ".txt".Length);
            return ticket;
        }
    }
}
