/*
 * Drives the page pipeline against the PICSDK driver interface. It covers PDF pages turned into
 * PageItems with size and paper id, printer status acquired per source, the mismatch checker's
 * hold reasons and roll-width tables, and the view models that show a page. Acquire, Preset and
 * Check set up the printer status, the current preset and a finished mismatch check, in that
 * order. All of these act on shared singletons, so Dispose and the finally blocks put back what
 * the tests change.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using CalroVik.Commons;
using CalroVik.Models;
using CalroVik.ViewModels;
using Xunit;
using Pending = CalroVik.Models.PicSetting.PrintPendingConditionEnum;
using Size = System.Windows.Size;

namespace CalroVik.Tests.Pages
{
    // The printer the driver stand-in reports comes from PICSDK.ini, which these tests rewrite.
    [Collection("PICSDK.ini")]
    public class PagesTests : IDisposable
    {
        // Roll 1: plain paper, 24 in; roll 2: coated paper, 36 in; sheet feeder: A4; PS unit fitted, no winder.
        private const string Ready = "Status=3\nActiveRoll=1\nRoll1Media=1\nRoll1Width=6096\nRoll2Media=393\nRoll2Width=9144\n"
            + "SheetFeederMedia=1\nPaperSize=9\nSheetFeederWidth=2100\nSheetFeederHeight=2970\nPSOption=1\nWinder=0\n";

        /// <summary>
        /// xUnit builds a new instance for each test, so this captures the preset that was current
        /// before that test ran.
        /// </summary>
        private readonly PresetSetting savedPreset = PresetSettingManager.Instance.CurrentPreset.Value;

        /// <summary>
        /// Page 1 is 210 x 297 mm and page 2 is 914 x 1292 mm; later assertions identify them as A4
        /// and Super A0.
        /// </summary>
        private readonly string pdf = TestSupport.MakePdf(Path.Combine(TestSupport.Scratch, "a.pdf"), (210, 297), (914, 1292));

        /// <summary>Puts back the preset and the status of the printer as PICSDK.ini ships it, roll 1.</summary>
        public void Dispose()
        {
            PresetSettingManager.Instance.CurrentPreset.Value = this.savedPreset;
            PicSetting.Current.ActiveSource = 530;
            // Dispose cannot be async, so the update is waited on synchronously.
            PicSetting.Current.UpdatePrinterInfoAsync().Wait();
        }

        private static PresetSetting Preset(int source = 530, Pending pending = Pending.SizeOver)
        {
            // Only the source, the pending rule and the copy count are set. The preset becomes
            // current before it is returned, so callers adjust the preset that is already
            // installed.
            var preset = new PresetSetting { PaperSource = source, PrintMismatch = pending, CopiesCount = 1 };
            PresetSettingManager.Instance.CurrentPreset.Value = preset;
            return preset;
        }

        /// <summary>Selects the source on the supported printer and acquires the status that keys report.</summary>
        private static async Task<PrinterInfo> Acquire(string keys, int source = 530)
        {
            var setting = PicSetting.Current;
            setting.ActivePrinter = setting.PrinterList[0].Name;
            setting.ActiveLayout = PicSetting.LayoutEnum.OriginalSize; // a roll layout would keep the source on a roll
            setting.ActiveSource = source;
            using (TestSupport.ReportPrinter(keys))
            {
                // The update is awaited inside the using block, so it runs while ReportPrinter's
                // scope is still open.
                await setting.UpdatePrinterInfoAsync();
            }
            return setting.PrinterInfo;
        }

        private static PageItem Check(PageItem page)
        {
            MismatchChecker.Current.AddFile(page);
            // AddFile returns before the check is done, so this polls every 10 ms until the
            // checker reports it is idle.
            while (AppStatus.Current.IsCheckingMismatch)
            {
                Thread.Sleep(10);
            }
            return page;
        }

        private PageItem Page(int index)
        {
            // The whole PDF is read on every call, and the page is picked by zero-based index.
            return PageItemManager.GeneratePageItems(this.pdf)[index];
        }

        [Fact]
        public void PdfPagesGetTheirSizeAndPaperAndOtherFilesAreRefused()
        {
            Preset();
            var pages = PageItemManager.GeneratePageItems(this.pdf);
            // Page numbers start at 1, and both pages share one GroupId because they come from one
            // file.
            Assert.Equal(new[] { 1, 2 }, pages.Select(p => p.Page.Value));
            Assert.Equal(new[] { new Size(210, 297), new Size(914, 1292) }, pages.Select(p => p.MediaSizeMM.Value));
            Assert.Equal(new[] { MediaId.A4, MediaId.A0_Super }, pages.Select(p => p.MediaId.Value).ToArray());
            Assert.Single(pages.Select(p => p.GroupId.Value).Distinct());
            var document = new PdfDoc(this.pdf);
            Assert.True(document.Lock());
            document.Unlock();
            // A PdfDoc that was only locked and unlocked reports 0 pages.
            Assert.Equal(0, document.GetNumPages());
            var text = Path.Combine(TestSupport.Scratch, "a.txt");
            File.WriteAllText(text, "text");
            Assert.ThrowsAny<Exception>(() => PageItemManager.GeneratePageItems(text));
            File.Copy(text, text + ".pdf", true);
            // The text file is refused under both extensions, so the refusal rests on the file's
            // content rather than its name.
            Assert.ThrowsAny<Exception>(() => PageItemManager.GeneratePageItems(text + ".pdf"));
        }

        [Fact]
        public async Task AcquiringPrinterInfoReadsTheLoadedRollAndFailsWithoutAnAnswer()
        {
            // Ready's PSOption and Winder are flipped so that both AppStatus flags are seen to
            // follow the report. Roll 1 is 6096 tenths, which is the 24 in driver roll.
            var info = await Acquire(Ready.Replace("PSOption=1", "PSOption=0").Replace("Winder=0", "Winder=1"));
            Assert.True(info.IsValid);
            Assert.Equal(("24 in (610 mm)", 6096, 1), (info.PaperSizeName, info.PaperWidth, info.MediaId));
            Assert.Equal((false, true), (AppStatus.Current.IsPrinterPSOption, AppStatus.Current.IsPrinterWinder));
            // Status -1 means the printer did not answer, and PrinterInfo becomes invalid.
            Assert.False((await Acquire("Status=-1\n")).IsValid);
        }

        [Fact]
        public async Task MismatchCheckHoldsAPageWiderThanTheRoll()
        {
            await Acquire(Ready);
            Preset();
            // Roll 1 is 24 in (610 mm). Page 1, at 210 mm wide, passes to SelectCount, while page
            // 2, at 914 mm, is wider than the roll and is held under SizeOver.
            Assert.Equal(PrintStatus.SelectCount, Check(this.Page(0)).CurrentPrintStatus.Value);
            var page = Check(this.Page(1));
            Assert.Equal((PrintStatus.Pending, MismatchPendingStatus.W02_PageSizeOutOfBounds), (page.CurrentPrintStatus.Value, page.MismatchState.Value));
        }

        [Fact]
        public async Task DetailsShowTheSelectedPageAndThePaperInThePrinter()
        {
            await Acquire(Ready);
            Preset();
            var page = Check(this.Page(1));
            // The view model is built before anything is selected, so the assertions also check
            // that it follows SelectedPageItems as it changes.
            var details = new DetailsPanelViewModel();
            PageItemManager.Instance.SelectedPageItems.Add(page);
            try
            {
                Assert.Equal("Super A0 (914 mm x 1292 mm)", details.ThumbnailPageSizeString.Value);
                Assert.Equal(MismatchPendingStatus.W02_PageSizeOutOfBounds.GetString(), details.SettingMismatchWarning.Value);
                Assert.True(details.IsMismatchWarningVisible.Value);
                Assert.Equal(("Roll Paper Width (Roll Paper 1)", "24 in (610 mm)"), (details.PaperSourceName.Value, details.PaperSizeString.Value));
                AppSettings.Current.Data.Unit = UnitType.Inch;
                // 914 / 25.4 = 35.984 and 1292 / 25.4 = 50.866, shown to two places.
                Assert.Equal("Super A0 (35.98 inch x 50.87 inch)", details.ThumbnailPageSizeString.Value);
                PageItemManager.Instance.SelectedPageItems.Clear();
                // With nothing selected the thumbnail page is null and the size string is empty,
                // not null.
                Assert.Equal((null, string.Empty), (details.ThumbnailPageItem.Value, details.ThumbnailPageSizeString.Value));
            }
            finally
            {
                // Unit and selection are shared state, so they are reset even when an assertion
                // fails.
                AppSettings.Current.Data.Unit = UnitType.Millimeter;
                PageItemManager.Instance.SelectedPageItems.Clear();
                details.Dispose();
            }
        }

        [Fact]
        public void ZoomWindowShowsThePageWithItsTitle()
        {
            Preset();
            var page = this.Page(1);
            var zoom = new ZoomThumbnailWindowViewModel();
            zoom.TargetPageItem.Value = page;
            zoom.Loaded();
            // The title joins the file name and the page's 1-based number, so index 1 gives Page
            // 2.
            Assert.Equal("a.pdf - Page 2", zoom.Title.Value);
        }

        [Fact]
        public void PaperMatchesWithin1MmInEitherOrientationWithItsSpecialCases()
        {
            // 211 x 298 is 1 mm off A4 on each side and still matches, while 212 is 2 mm off and
            // does not.
            Assert.Equal(MediaId.A4, new Size(211, 298).GetMatchedMediaId());
            // A rotated size matches the same id, except B1, whose landscape size has an id of its
            // own.
            Assert.Equal(MediaId.A4, new Size(297, 210).GetMatchedMediaId());
            Assert.Equal(MediaId.Unknown, new Size(212, 297).GetMatchedMediaId());
            // 609.6 x 914.4 is exactly 24 x 36 in and gives ARCH_D, while 610 x 914 gives Super
            // A1. The same size computed in double arithmetic still gives ARCH_D.
            Assert.Equal(MediaId.ARCH_D, new Size(609.6, 914.4).GetMatchedMediaId());
            Assert.Equal(MediaId.A1_Super, new Size(610, 914).GetMatchedMediaId());
            Assert.Equal(MediaId.ARCH_D, new Size(24 * 25.4, 36 * 25.4).GetMatchedMediaId());
            Assert.Equal(MediaId.B1_Landscape, new Size(1030, 728).GetMatchedMediaId());
            Assert.Equal(MediaId.B1, new Size(728, 1030).GetMatchedMediaId());
        }

        [Fact]
        public void RollOverAndMismatchFollowTheMmAndInchTables()
        {
            // Calls the checker's private rules on the shared instance through reflection; each
            // takes the page width and the roll width in mm as decimals.
            bool Rule(string name, decimal page, decimal roll) => (bool)typeof(MismatchChecker)
                .GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(MismatchChecker.Current, new object[] { page, roll });
            // A millimetre roll takes its own width exactly.
            Assert.Equal((false, true), (Rule("IsRollOver", 594, 594), Rule("IsRollOver", 594.1M, 594)));
            // IsRollMismatched is the opposite edge: a page narrower than the roll, 593.9 on 594,
            // counts as mismatched.
            Assert.Equal((false, true), (Rule("IsRollMismatched", 594, 594), Rule("IsRollMismatched", 593.9M, 594)));
            // A 24 in roll takes 609.6 to 610 mm; a width in neither table never holds a page.
            Assert.Equal((false, true, false), (Rule("IsRollOver", 610, 609.6M), Rule("IsRollOver", 610.1M, 609.6M), Rule("IsRollOver", 999, 123.4M)));
            // On the 24 in roll, widths from 609.6 to 610 pass, and 609.5 is narrower and
            // mismatched.
            Assert.Equal((false, false, true), (Rule("IsRollMismatched", 609.6M, 609.6M), Rule("IsRollMismatched", 610, 609.6M), Rule("IsRollMismatched", 609.5M, 609.6M)));
            // 609.6 rounds up to 610, 594 stays as it is, and a width that is in neither table
            // gives -1.
            Assert.Equal((610M, 594M, -1M), (MismatchChecker.GetRoundedRollWidthValue(609.6M), MismatchChecker.GetRoundedRollWidthValue(594), MismatchChecker.GetRoundedRollWidthValue(123.4M)));
            // An inch roll reported rounded down to the millimetre is still that roll; 39 in has widths of its own.
            Assert.Equal((457.2M, 330.2M, 991M), (MismatchChecker.GetRoundedRollWidthValue(457), MismatchChecker.GetRoundedRollWidthValue(329), MismatchChecker.GetRoundedRollWidthValue(990.6M)));
        }

        [Fact]
        public async Task EachMismatchReasonComesFromThePrinterStatus()
        {
            async Task<MismatchPendingStatus> Reason(string keys, int source, Action<PresetSetting> preset, int index = 0, PageItem page = null)
            {
                // Reason acquires status for a source, installs a preset for that source, lets the
                // callback alter it, and returns the checked page's hold reason. It uses page 0
                // (A4) unless a page or an index is given.
                await Acquire(keys, source);
                preset(Preset(source));
                return Check(page ?? this.Page(index)).MismatchState.Value;
            }

            // 420 mm rolls print with margins only.
            Assert.Equal(MismatchPendingStatus.W01_NotSupportedBorderless, await Reason(Ready.Replace("6096", "4200"), 530, p => p.IsBorderless = true));
            // Under SizeMismatch, the 210 mm A4 page on the 610 mm roll is held for being
            // narrower.
            Assert.Equal(MismatchPendingStatus.W03_PageSizeMismatch, await Reason(Ready, 530, p => p.PrintMismatch = Pending.SizeMismatch));
            // The printer does not answer while the sheet feeder is selected, and the hold reason
            // comes out as W04.
            Assert.Equal(MismatchPendingStatus.W04_PrintSettingsMismatch, await Reason("Status=-1\n", 7, p => { }));
            Assert.Equal(MismatchPendingStatus.W05_PSUnitMismatch, await Reason(Ready.Replace("PSOption=1", "PSOption=0"), 530, p => p.IsPSUnit = true));
            Assert.Equal(MismatchPendingStatus.W06_PrinterWinderMismatch, await Reason(Ready.Replace("Winder=0", "Winder=1"), 530, p => { }));
            var image = new PageItem(Guid.NewGuid(), "large.jpg", null);
            // OrgSize is set directly, giving 12000 x 9000 pixels.
            image.ImageInfo.OrgSize = new Size(12000, 9000);
            Assert.Equal(MismatchPendingStatus.Image_Pixel_Over, await Reason(Ready, 530, p => { }, page: image));
            // Manual feed passes whatever the page and preset, here borderless on a sheet that has no size.
            Assert.Equal(MismatchPendingStatus.NoMismatch, await Reason(Ready, 4, p => p.IsBorderless = true, 1));
        }

        [Fact]
        public async Task PrinterInfoFollowsTheSourceAndMatchesTheRollWidthToADriverRoll()
        {
            var info = await Acquire(Ready, 532);
            // Source 532 reads roll 2: 36 in, 9144 tenths, coated paper 393.
            Assert.Equal((true, "36 in (914 mm)", 9144, 393), (info.IsValid, info.PaperSizeName, info.PaperWidth, info.MediaId));
            info = await Acquire(Ready, 7);
            Assert.Equal((true, "A4", 2100, 2970), (info.IsValid, info.PaperSizeName, info.PaperWidth, info.PaperHeight));
            info = await Acquire(Ready.Replace("PaperSize=9", "PaperSize=256").Replace("2100", "3000").Replace("2970", "4000"), 7);
            // Paper size 256 is named with its sides in mm to one decimal, so 3000 x 4000 tenths
            // becomes 300.0 x 400.0 mm.
            Assert.Equal((true, "User Defined 300.0 x 400.0 mm", 3000, 4000), (info.IsValid, info.PaperSizeName, info.PaperWidth, info.PaperHeight));
            // The manual sheet source is valid with status 3 and invalid with status 0.
            Assert.Equal((true, false), ((await Acquire(Ready, 4)).IsValid, (await Acquire("Status=0\n", 4)).IsValid));
            // Within 50 tenths of a driver roll (width + margin) that roll, else the widest roll below.
            Assert.Equal((4, 6096), ((info = await Acquire(Ready.Replace("6096", "6140"))).RollWidthId, info.PaperWidth));
            // 8000 is within 50 of no roll, so it maps to the widest roll below it: B1, id 6, 7280
            // tenths.
            Assert.Equal((6, 7280), ((info = await Acquire(Ready.Replace("6096", "8000"))).RollWidthId, info.PaperWidth));
        }

        [Fact]
        public void OnlyPrintablePagesWaitingToPrintOrSelectedOnesAreShownOpaque()
        {
            Preset();
            var page = this.Page(0);
            // A page is opaque while printable, turns transparent when it cannot print unless it
            // is selected, and is transparent once completed even when selected.
            Assert.False(page.IsThumbnailTransparent);
            page.IsPrintable.Value = false;
            Assert.True(page.IsThumbnailTransparent);
            page.IsSelected.Value = true;
            Assert.False(page.IsThumbnailTransparent);
            page.CurrentPrintStatus.Value = PrintStatus.Completed;
            Assert.True(page.IsThumbnailTransparent);
        }
    }
}
