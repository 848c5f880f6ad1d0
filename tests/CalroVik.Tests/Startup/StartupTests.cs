/*
 * Runs the start-up work that does not need WPF: first-run presets, StartupParam parsing of
 * command-line options, a second launch's arguments carried through a copy-data structure, the
 * printer list read through the driver's ini, settings.xml versions and defaults, and the per-run
 * temp folders. The tests touch process-wide objects (AppSettings.Current,
 * PresetSettingManager.Instance, AppTemp.Current), and each test that changes them restores them
 * in a finally block. The PICSDK.ini collection keeps this class from running in parallel with
 * other classes of that collection, since one test rewrites that ini.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Linq;
using CalroVik.Commons;
using CalroVik.Models;
using CalroVik.Utils;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CalroVik.Tests.Startup
{
    // The start-up jobs (App.OnStartup, OpenMainWindow, OnExit) as far as they run without WPF.
    [Collection("PICSDK.ini")]
    public class StartupTests
    {
        /// <summary>
        /// Reads one element of settings.xml as it is on disk; an element that is absent gives null
        /// and fails on .Value.
        /// </summary>
        private static XElement Saved(string name) => XDocument.Load(TestSupport.SettingsXml).Root.Element(name);

        [Fact]
        public void FirstStartFindsThePrinterAndSavesTheDefaultPresetsForIt()
        {
            // The shared preset JSON, kept so the finally block can restore it whatever the
            // asserts do.
            var json = AppSettings.Current.Data.PresetSettingsJsonText;
            try
            {
                // As OpenMainWindow on a first run: printer check, PrepareStartup, then the presets' missing printer.
                AppSettings.Current.Data.PresetSettingsJsonText = string.Empty;
                PresetSettingManager.Instance = null;
                Assert.True(PicSetting.Current.IsPrinterDriverInstalled);
                var manager = PresetSettingManager.Instance;
                // Empty stored presets make this manager a first run.
                Assert.True(manager.IsFirstTime);
                // The freshly made presets' printer is not found, which is why their printer gets
                // filled in next.
                Assert.False(manager.CheckPrinterExists());
                manager.SetDefaultWhenPrinterNotExists(false);

                // Read from disk, so this shows the filled-in presets were saved, not only held in
                // memory.
                var presets = JArray.Parse(Saved("PresetSettingsJsonText").Value);
                Assert.Equal(new[] { Properties.Resources.IDS_Preset_CurrentSetting, "Template1 (CAD)", "Template2 (Poster)" }, presets.Select(p => (string)p["PresetName"]));
                Assert.All(presets, p => Assert.Equal("SC-T5700D", (string)p["PrinterName"]));
            }
            finally
            {
                AppSettings.Current.Data.PresetSettingsJsonText = json;
                PresetSettingManager.Instance = null;
            }
        }

        [Fact]
        public void ArgumentsGiveFilesOrAPresetPrintRun()
        {
            // "b c.jpg" arrives as one argument and stays one input file.
            var files = new StartupParam(new[] { "a.pdf", "b c.jpg" });
            Assert.Equal(new[] { "a.pdf", "b c.jpg" }, files.InputFiles);
            Assert.False(files.IsPresetSpecified || files.IsNoPrintSpecified || files.IsAutoRun);
            Assert.True(files.IsShowSplashWindow);

            // /np is honoured here because a preset is given as well; the option words and their
            // values are not taken as files.
            var print = new StartupParam(new[] { "/np", "/preset", "A", "/copies", "2", "x.pdf" });
            Assert.True(print.IsNoPrintSpecified);
            Assert.Equal(("A", "2"), (print.PresetName, print.Copies));
            Assert.Equal(new[] { "x.pdf" }, print.InputFiles);
            // A preset print run shows no splash window.
            Assert.False(print.IsShowSplashWindow);
        }

        [Fact]
        public void OptionsCountOnlyInTheirPlace()
        {
            // /np without /preset is not taken, but it still does not become a file name.
            var shortNoPrint = new StartupParam(new[] { "/np", "x.pdf" });
            Assert.False(shortNoPrint.IsNoPrintSpecified);
            Assert.Equal(new[] { "x.pdf" }, shortNoPrint.InputFiles);

            var autoRun = new StartupParam(new[] { "/startup", "x.pdf" });
            Assert.True(autoRun.IsAutoRun);
            // /startup in first place makes an auto run, and the files after it are dropped.
            Assert.Empty(autoRun.InputFiles);
            var lateStartup = new StartupParam(new[] { "x.pdf", "/startup" });
            Assert.False(lateStartup.IsAutoRun);
            // /startup anywhere else is just another file name.
            Assert.Equal(new[] { "x.pdf", "/startup" }, lateStartup.InputFiles);

            // /preset with no name after it sets no preset and leaves no file.
            var noPresetName = new StartupParam(new[] { "/preset" });
            Assert.False(noPresetName.IsPresetSpecified);
            Assert.Empty(noPresetName.InputFiles);
        }

        [Fact]
        public void SecondLaunchArgumentsArriveThroughCopyDataUnchanged()
        {
            var args = new[] { "/preset", "My Preset", "C:\\a b\\x.pdf" };
            // The message as WindowMessageUtil.SendCopyDataMessage builds it for App.OnStartup.
            var bytes = Encoding.Unicode.GetBytes(StartupParam.ArgsToCommandLine(args));
            var data = Marshal.AllocHGlobal(bytes.Length);
            // The structure itself also lives in unmanaged memory, because the parsing code
            // receives a pointer to it.
            var message = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WindowMessageUtil.COPYDATASTRUCT)));
            try
            {
                Marshal.Copy(bytes, 0, data, bytes.Length);
                // fDeleteOld is false because the block is fresh and holds no earlier structure.
                Marshal.StructureToPtr(new WindowMessageUtil.COPYDATASTRUCT { dwData = (IntPtr)1, cbData = bytes.Length, lpData = data }, message, false);
                Assert.True(WindowMessageUtil.GetCopyData(message, out _, out var text));
                // Splitting the received text gives back the original arguments: the quoted path
                // is one input file.
                var received = new StartupParam(StartupParam.CommandLineToArgs(text).ToArray());
                Assert.Equal("My Preset", received.PresetName);
                Assert.Equal(new[] { "C:\\a b\\x.pdf" }, received.InputFiles);
            }
            finally
            {
                // Both blocks are freed in finally, so a failing assert does not leak them.
                Marshal.FreeHGlobal(data);
                Marshal.FreeHGlobal(message);
            }
        }

        [Fact]
        public void PrinterListHoldsOnlyQueuesTheDriverMapsToASupportedModel()
        {
            using (var pic = new PicSetting())
            {
                // Exactly one queue maps to a supported model, and its driver name is read from
                // it.
                var printer = Assert.Single(pic.PrinterList);
                Assert.Equal(("SC-T5700D", "EPSON SC-T5700D Series"), (printer.Name, printer.DriverName));
            }

            using (TestSupport.ReportPrinter(string.Empty))
            {
                // The ini is rewritten to hold only a comment line, so no queue is known as a
                // printer.
                File.WriteAllText(TestSupport.PicsdkIni, "; no queue is a printer\n");
                using (var pic = new PicSetting())
                {
                    // With no queue known, the driver counts as not installed.
                    Assert.False(pic.IsPrinterDriverInstalled);
                }
            }
        }

        [Fact]
        public void FirstRunWritesVersionTwoWithDefaults()
        {
            // A null XML means the settings file is absent, as on a first run.
            WithSettingsFile(null, () =>
            {
                new AppSettings();
                // A new file is written at version 2 with the panel defaults.
                Assert.Equal("2", Saved("Version").Value);
                Assert.Equal("true", Saved("IsPrinterSettingOpen").Value);
                Assert.Equal("false", Saved("IsDetailsSettingOpen").Value);
            });
        }

        [Fact]
        public void OlderSettingsGetDefaultPanelsAndWatchingButKeepThePlacement()
        {
            // A version-1 file with a window placement and watching turned on.
            WithSettingsFile("<SettingData><Version>1</Version><MainWindowPlacement>P</MainWindowPlacement><IsWatchFolder>true</IsWatchFolder></SettingData>", () =>
            {
                new AppSettings();
                Assert.Equal("2", Saved("Version").Value);
                Assert.Equal("P", Saved("MainWindowPlacement").Value);
                // The upgrade turns folder watching off and fills in the panel defaults, while the
                // placement string is copied unchanged.
                Assert.Equal("false", Saved("IsWatchFolder").Value);
                Assert.Equal("true", Saved("IsPrinterSettingOpen").Value);
            });
        }

        [Fact]
        public void AChangedSettingIsSavedAtOnce()
        {
            WithSettingsFile("<SettingData><Unit>Millimeter</Unit></SettingData>", () =>
            {
                // Assigning the property alone writes the file; no Save call is made.
                new AppSettings().Data.Unit = UnitType.Inch;
                Assert.Equal("Inch", Saved("Unit").Value);
            });
        }

        [Fact]
        public void RunFoldersAreMadeOnUseAndEarlierRunsRemovedAtStart()
        {
            // Touching the current run's folders first makes sure they are in the listing below
            // and can be recreated afterwards.
            _ = AppTemp.Current;
            var existing = Directory.GetDirectories(Path.Combine(Path.GetTempPath(), "CalroVik"), "*", SearchOption.AllDirectories);
            try
            {
                var earlier = new AppTemp();
                // A file inside makes the earlier run's folder non-empty, so its removal has to
                // delete contents too.
                File.WriteAllText(Path.Combine(earlier.ThumbnailDir, "t.jpg"), "");
                var run = new AppTemp();
                var folders = new[] { run.ThumbnailDir, run.PrintingImageDir, run.PagePDFDir };
                // Reading each folder property was enough to create the folder.
                Assert.All(folders, folder => Assert.True(Directory.Exists(folder)));

                run.RemovePrev();
                // The parent of ThumbnailDir is the run folder, and the earlier run's whole folder
                // is gone.
                Assert.False(Directory.Exists(Path.GetDirectoryName(earlier.ThumbnailDir)));
                Assert.True(Directory.Exists(run.ThumbnailDir));
                // Remove deletes this run's own folder, after RemovePrev had left it in place.
                run.Remove();
                Assert.False(Directory.Exists(Path.GetDirectoryName(run.ThumbnailDir)));
            }
            finally
            {
                // RemovePrev also took this process's other run folders.
                Array.ForEach(existing, folder => Directory.CreateDirectory(folder));
            }
        }

        private static void WithSettingsFile(string xml, Action test)
        {
            // Loads the shared settings before the file is deleted, so the instance is not built
            // from a test's file. The finally block then writes its data back over whatever the
            // test left.
            _ = AppSettings.Current;
            try
            {
                // Deleting first means a null XML leaves no file at all.
                File.Delete(TestSupport.SettingsXml);
                if (xml != null)
                {
                    File.WriteAllText(TestSupport.SettingsXml, xml);
                }

                test();
            }
            finally
            {
                AppSettings.Current.Save();
            }
        }
    }
}
