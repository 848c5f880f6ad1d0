/*
 * Checks that preset edits, selections, Save As, rename, delete, import, export, start-up repair
 * and restore-defaults all end up in settings.xml. Every check reads the file back from disk
 * rather than the in-memory data. Field initializers capture the shared event aggregator and the
 * stored unit, preset JSON, selected preset id and watch folders before the constructor clears the
 * preset JSON and drops the PresetSettingManager singleton. Dispose puts all of them back and
 * removes the page items the test added. Helpers reach private panel and window methods by
 * reflection, and Edit publishes the event the panel's handlers answer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Serialization;
using CalroVik.Commons;
using CalroVik.Models;
using CalroVik.Notifications;
using CalroVik.Properties;
using CalroVik.Utils;
using CalroVik.ViewModels;
using Newtonsoft.Json;
using Prism.Events;
using Xunit;
using static CalroVik.Models.PicSetting;

namespace CalroVik.Tests.Presets
{
    /// <summary>
    /// Settings panel, presets and preferences, read back from settings.xml and from the driver stand-in's
    /// DEVMODE. Each test starts from a first run's presets, its printers filled in as the program's start does,
    /// on an event aggregator of its own; the shared settings are put back afterwards.
    /// </summary>
    public class PresetTests : IDisposable
    {
        /// <summary>
        /// The printer the tests expect wherever presets get their printer filled in or an absent
        /// printer replaced.
        /// </summary>
        private const string Printer = "SC-T5700D";
        /// <summary>
        /// Flags used with GetMethod and GetField to reach both private instance members and
        /// private static fields.
        /// </summary>
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        /// <summary>
        /// Field initializers run before the constructor body, so this holds the shared aggregator,
        /// not the new one made below, for Dispose to restore.
        /// </summary>
        private readonly EventAggregator aggregator = EventAggregatorUtil.EventAggregator;
        /// <summary>
        /// Captured before the constructor empties the preset JSON, so these are the values the
        /// suite ran with. The watch folders are included because the restore-defaults test
        /// overwrites them.
        /// </summary>
        private readonly (UnitType, string, Guid, List<string>) saved = (AppSettings.Current.Data.Unit, AppSettings.Current.Data.PresetSettingsJsonText,
            AppSettings.Current.Data.SelectedPresetId, AppSettings.Current.Data.WatchFolderSettings);
        /// <summary>
        /// Every page AddPage puts into the shared PageItemCollection, so Dispose can take exactly
        /// those out again.
        /// </summary>
        private readonly List<PageItem> pages = new List<PageItem>();
        private readonly PresetSettingManager manager;

        public PresetTests()
        {
            EventAggregatorUtil.EventAggregator = new EventAggregator();
            // An empty preset text is what makes the next manager a first run, with the current
            // setting and the two templates.
            AppSettings.Current.Data.PresetSettingsJsonText = "";
            // Nulling the singleton makes the next read of Instance build a fresh manager from the
            // settings just changed.
            PresetSettingManager.Instance = null;
            this.manager = PresetSettingManager.Instance;
            // Fills in the printer on the fresh presets; every later assert on PrinterName depends
            // on this having run.
            this.manager.SetDefaultWhenPrinterNotExists();
        }

        public void Dispose()
        {
            // Removes only this test's pages, leaving any page that other code placed in the
            // shared collection.
            this.pages.ForEach(x => PageItemManager.Instance.PageItemCollection.Remove(x));
            var data = AppSettings.Current.Data;
            (data.Unit, data.PresetSettingsJsonText, data.SelectedPresetId, data.WatchFolderSettings) = this.saved;
            // Dropped again so the next test's manager is built from the restored JSON and not
            // from this test's presets.
            PresetSettingManager.Instance = null;
            EventAggregatorUtil.EventAggregator = this.aggregator;
        }

        [Fact]
        public void SettingsPanelEditsReachTheDriverAndAreSavedAsTheCurrentSetting()
        {
            // Panel selects Template1 and copies it into the current setting before the edits
            // start.
            var panel = this.Panel();
            var page = this.AddPage();
            // Each edit changes the panel value first and then announces the control by name, as a
            // user change would.
            Edit("isPSUnit", () => panel.IsPSUnit.Value = false);
            Edit("mediaType", () => panel.ActiveMediaType.Value = 393);
            Edit("isPrintPageLine", () => panel.IsPrintPageLine.Value = true);
            Edit("layout", () => panel.ActiveLayout.Value = LayoutEnum.UserWidth);
            Edit("layoutWidth", () => panel.LayoutWidth.Value = 420);
            Edit("copiesCount", () => panel.CopiesCount.Value = 3);
            // Shows the edits were pushed on to the print settings, not only kept in the panel.
            Assert.True(AppStatus.Current.IsApplyPrintSettingCompleted);

            var driver = TestSupport.Driver(panel.PicSetting);
            // The media edit reaches the driver as 393, and the page-line check box shows up there
            // as PageLine 2.
            Assert.Equal(new[] { 393, 2 }, new[] { driver.Media, driver.PageLine });
            // The first stored preset is the current setting, which is where panel edits are
            // saved.
            var current = StoredPresets()[0];
            // Expected values in order: still the current setting, then each edited value.
            // LayoutWidth is a decimal, hence 420m.
            Assert.Equal(new object[] { true, false, 393, true, LayoutEnum.UserWidth, 420m, 3 },
                new object[] { current.IsCurrentSetting, current.IsPSUnit, current.MediaType, current.IsPrintPageLine, current.Layout, current.LayoutWidth,
                    current.CopiesCount });
            // A named preset was selected, so the edit selected the current setting again.
            Assert.Equal(current.PresetId, Stored().SelectedPresetId);
            // The copies edit also reaches a page already in the list.
            Assert.Equal(3, page.Count.Value);
        }

        [Fact]
        public void UnitIsSavedOnCloseAndThePanelConvertsSizesInIt()
        {
            (this.manager.PresetSettings[1].Layout, this.manager.PresetSettings[1].LayoutWidth) = (LayoutEnum.UserWidth, 420m);
            var panel = this.Panel();
            // Template1 is given a 420 mm user width first, so the panel shows 420 / 25.4 =
            // 16.535, rounded to 16.54 inches.
            Assert.Equal(16.54m, panel.LayoutWidthInch.Value);

            var preferences = new PreferencesWindowViewModel();
            preferences.Unit.Value = UnitType.Inch;
            // The unit is written only when the window closes; before Closed the stored unit is
            // unchanged.
            preferences.Closed();
            Assert.Equal(UnitType.Inch, Stored().Unit);
            // The panel picks up the new unit without being rebuilt.
            Assert.Equal(Resources.IDS_Unit_Inch, panel.PageSizeUnitString.Value);
            // Typing in the inch box stores millimetres: 10.01 × 25.4 = 254.254, stored rounded to
            // one place as 254.3.
            Edit("layoutWidthInch", () => panel.LayoutWidthInch.Value = 10.01m);
            Assert.Equal(254.3m, StoredPresets()[0].LayoutWidth);
        }

        [Fact]
        public void SelectingAPresetGivesEveryPageItsCopiesAndStoresItsId()
        {
            // Making the current setting current first means the selection below is a real change
            // of preset.
            this.manager.SetCurrentPresetSetting(this.manager.PresetSettings[0]);
            var items = new[] { this.AddPage(), this.AddPage() };
            var poster = this.manager.PresetSettings[2];
            // The count is changed on the manager's own object, so selecting it applies 4 to every
            // page.
            poster.CopiesCount = 4;
            this.manager.SelectPreset(poster.PresetId);
            Assert.All(items, x => Assert.Equal(4, x.Count.Value));
            Assert.Equal(poster.PresetId, Stored().SelectedPresetId);
        }

        [Fact]
        public void SaveAsAddsAPresetAndOverwritingKeepsItsIdAndReplacesAnAbsentPrinter()
        {
            var current = this.manager.PresetSettings[0];
            // A new name appends a named preset with a fresh id; it never becomes the current
            // setting.
            this.manager.AddPresetSetting(current, "Night CAD");
            var added = StoredPresets().Last();
            Assert.Equal(new object[] { "Night CAD", false }, new object[] { added.PresetName, added.IsCurrentSetting });
            Assert.NotEqual(current.PresetId, added.PresetId);

            // The same name again overwrites rather than adds: the count stays at 4 (current
            // setting, two templates, Night CAD), and the id from the first save is kept.
            this.manager.AddPresetSetting(new PresetSetting(current) { PrinterName = "Gone", CopiesCount = 5, RollWidthId = 1 }, "Night CAD");
            var stored = StoredPresets();
            Assert.Equal(4, stored.Count);
            // The roll width becomes the default of the replacing printer's driver.
            Assert.Equal(new object[] { added.PresetId, 5, Printer, 5 },
                new object[] { stored[3].PresetId, stored[3].CopiesCount, stored[3].PrinterName, stored[3].RollWidthId });
        }

        [Fact]
        public void RenameAndDeleteInThePresetListReachTheStoredPresetsAlsoAfterAnOverwrite()
        {
            // Selecting the current setting makes the overwrite below happen on a preset that is
            // not selected.
            this.manager.SelectPreset(this.manager.PresetSettings[0].PresetId);
            var list = new PresetManagementWindowViewModel();
            // Save As with an existing name replaces the stored preset; the list syncs when the dialog closes.
            this.manager.AddPresetSetting(this.manager.PresetSettings[0], "Template1 (CAD)");
            // Calls the private sync the dialog runs on closing, so the list holds the overwritten
            // Template1.
            Invoke(list, "SyncPresetCollection");
            AppStatus.Current.IsPresetRenamed = true; // as the list's cell edit sets it
            // The list has no current setting, so its first entry is the overwritten Template1.
            // Renaming it shows up in the manager's list-bind collection.
            list.PresetSettings[0].PresetName = "A";
            Assert.Contains(this.manager.PresetSettingsForPresetListBind, x => x.PresetName == "A");

            // The current setting is passed in too, yet it stays stored; only Template2, the
            // list's second entry, is removed.
            this.manager.RemovePresetSettings(new List<PresetSetting> { this.manager.PresetSettings[0], list.PresetSettings[1] });
            Assert.Equal(new[] { Resources.IDS_Preset_CurrentSetting, "A" }, StoredPresets().Select(x => x.PresetName));
        }

        [Fact]
        public void ImportMergesByNameAndReplacesAnAbsentPrinter()
        {
            var cad = this.manager.PresetSettings[1];
            // The first entry shares Template1's name but has a new id, so it merges into the
            // stored Template1 with copies 7 and keeps the stored id. The second has a new name
            // and is appended with its unknown printer replaced.
            Assert.True(this.manager.ReadPresetSettingsFile(WritePresets(new PresetSetting(cad) { PresetId = Guid.NewGuid(), CopiesCount = 7 },
                new PresetSetting(cad) { PresetName = "Night CAD", PrinterName = "Printer of another PC" })));
            var stored = StoredPresets();
            Assert.Equal(new[] { Resources.IDS_Preset_CurrentSetting, "Template1 (CAD)", "Template2 (Poster)", "Night CAD" }, stored.Select(x => x.PresetName));
            Assert.Equal(new object[] { cad.PresetId, 7, Printer }, new object[] { stored[1].PresetId, stored[1].CopiesCount, stored[3].PrinterName });
        }

        [Fact]
        public void ImportCountsSharedNamesOnceRefusesMoreThanFiftyAndRethrowsAMalformedFile()
        {
            var cad = this.manager.PresetSettings[1];
            // 2 stored + 49 read - 1 shared name = 50
            var read = Enumerable.Range(0, 48).Select(i => new PresetSetting(cad) { PresetName = "P" + i }).Append(cad);
            Assert.True(this.manager.ReadPresetSettingsFile(WritePresets(read.ToArray())));
            // One more name would make 51 named presets, so the read returns false and nothing is
            // added.
            Assert.False(this.manager.ReadPresetSettingsFile(WritePresets(new PresetSetting(cad) { PresetName = "P48" })));
            var malformed = Path.Combine(TestSupport.Scratch, "malformed.json");
            File.WriteAllText(malformed, "{");
            // A truncated JSON file is not caught: the parser's exception leaves the read method.
            Assert.ThrowsAny<JsonException>(() => this.manager.ReadPresetSettingsFile(malformed));
            // 50 named presets plus the current setting; neither the refused read nor the
            // malformed one changed the store.
            Assert.Equal(51, StoredPresets().Count);
        }

        [Fact]
        public void ExportWritesEveryPresetButTheCurrentSetting()
        {
            var path = Path.Combine(TestSupport.Scratch, "export.json");
            var preferences = new PreferencesWindowViewModel();
            // Answers the save-file request as a dialog would: sets the target path, then calls
            // the callback that writes the file.
            preferences.ShowSaveFileRequest.Raised += (s, e) => { ((SaveFileNotification)e.Context).TargetFilePath = path; e.Callback(); };
            preferences.ExportCommand.Execute();
            Assert.Equal((byte)'[', File.ReadAllBytes(path)[0]); // no byte order mark
            var exported = JsonConvert.DeserializeObject<List<PresetSetting>>(File.ReadAllText(path));
            // Only the two templates are written; the current setting is left out.
            Assert.Equal(new[] { "Template1 (CAD)", "Template2 (Poster)" }, exported.Select(x => x.PresetName));
            // A file that can't be written is an error the command can report.
            Assert.ThrowsAny<IOException>(() => this.manager.WritePresetSettingsFile(Path.Combine(TestSupport.Scratch, "missing", "export.json")));
        }

        [Fact]
        public void StartPutsACurrentSettingFirstWhenTheStoredPresetsHaveNone()
        {
            // Stored presets without a current setting get one, copied from the preset selected last.
            AppSettings.Current.Data.SelectedPresetId = this.manager.PresetSettings[1].PresetId;
            // Stores every preset except the first, so the stored list has no current setting;
            // Template1 is marked as selected.
            AppSettings.Current.Data.PresetSettingsJsonText = JsonConvert.SerializeObject(this.manager.PresetSettings.Skip(1));
            PresetSettingManager.Instance = null;
            // The stored text is not empty, so this manager is not a first run and repairs the
            // list instead.
            Assert.False(PresetSettingManager.Instance.IsFirstTime);
            var stored = StoredPresets();
            // Three presets, with a current setting placed first, named as usual, and carrying
            // Template1's layout and auto-cut values.
            Assert.Equal(new object[] { 3, true, Resources.IDS_Preset_CurrentSetting, LayoutEnum.OriginalSize, 6 },
                new object[] { stored.Count, stored[0].IsCurrentSetting, stored[0].PresetName, stored[0].Layout, stored[0].AutoCut });
        }

        [Fact]
        public void PrintAsImageIsTurnedOffWhenTheSettingsAreLoaded()
        {
            // Turns the flag on by editing the XML text of the file itself.
            File.WriteAllText(TestSupport.SettingsXml, File.ReadAllText(TestSupport.SettingsXml).Replace("<IsPrintAsImage>false<", "<IsPrintAsImage>true<"));
            // Constructing AppSettings loads the file, and the flag read back off disk afterwards
            // is false, so loading also wrote it back.
            new AppSettings();
            Assert.False(Stored().IsPrintAsImage);
        }

        [Fact]
        public void RestoringAllDefaultsResetsPresetsAndUnitAndSelectsTheCurrentSetting()
        {
            this.manager.SelectPreset(this.manager.PresetSettings[1].PresetId);
            // Together with the preset added below, this moves the current setting and the preset
            // list away from their defaults.
            this.manager.SetCurrentPresetSetting(this.manager.PresetSettings[1]);
            this.manager.AddPresetSetting(this.manager.PresetSettings[0], "Night CAD");
            var unit = AppSettings.Current.UnitDefaultValue;
            // Chooses whichever unit is not the default, so resetting it can be seen.
            AppSettings.Current.Data.Unit = unit == UnitType.Inch ? UnitType.Millimeter : UnitType.Inch;

            // The default watch folder asks the Windows shell for Downloads, which throws here: the watch
            // folders are restored last, so no manager of them is made and the steps before it are done.
            var watchFolders = typeof(WatchFolderSettingManager).GetField("instance", Private);
            // Kept so the shared manager can be put back after the restore.
            var watchFolderManager = watchFolders.GetValue(null);
            watchFolders.SetValue(null, null);
            // An empty list here means the watch folders differ from any restored defaults.
            AppSettings.Current.Data.WatchFolderSettings = new List<string>();
            var reselected = false;
            // The restore only publishes this event; the test records that it was raised.
            EventAggregatorUtil.EventAggregator.GetEvent<PubSubEvent<RollWidthChangedWhenSelectPresetAndGetPrinterRollWidthEventArgs>>()
                .Subscribe(x => reselected = true);
            // The restore's exception reaches the test wrapped in TargetInvocationException,
            // because the method is called through reflection.
            Assert.Throws<TargetInvocationException>(() => Invoke(new PreferencesWindowViewModel(), "RestoreDefaultSetting"));
            watchFolders.SetValue(null, watchFolderManager);

            var stored = StoredPresets();
            Assert.Equal(unit, Stored().Unit);
            Assert.Equal(new[] { Resources.IDS_Preset_CurrentSetting, "Template1 (CAD)", "Template2 (Poster)" }, stored.Select(x => x.PresetName));
            // Every restored preset is filled with the one printer and has the PS unit on.
            Assert.All(stored, x => Assert.Equal((Printer, true), (x.PrinterName, x.IsPSUnit)));
            // After the restore, the stored selection is the current setting's id.
            Assert.Equal(stored[0].PresetId, Stored().SelectedPresetId);
            // The main window selects the current setting again and so applies it to the driver and the panel.
            Assert.True(reselected);
        }

        /// <summary>
        /// The settings panel as the start-up parameters leave it (the program does this on the WPF dispatcher):
        /// its own copy of the driver settings, filled from the current preset, here Template1 as chosen in the
        /// preset list. Loading ends at the Windows version query (WMI), after the values are in.
        /// </summary>
        private SettingsPanelViewModel Panel()
        {
            // Select and copy run in this order, so the current setting holds Template1's values
            // when the panel reads it.
            this.manager.SelectPreset(this.manager.PresetSettings[1].PresetId);
            this.manager.SetCurrentPresetSetting(this.manager.SelectedPreset.Value);
            var panel = new SettingsPanelViewModel();
            // Called by reflection because the panel's setup methods are private.
            Invoke(panel, "InitializePicSetting");
            ((Task)Invoke(panel, "LoadInitializeSettingValue")).ContinueWith(x => { }).Wait();
            // The load ended early, so its loading flag is cleared here before any edits are made.
            typeof(SettingsPanelViewModel).GetField("isLoading", Private).SetValue(panel, false);
            return panel;
        }

        /// <summary>
        /// What the panel's handlers do when a control named so changes.
        /// </summary>
        private static void Edit(string control, Action change)
        {
            // The value changes before the publish, so the handlers already see the new value when
            // they run.
            change();
            EventAggregatorUtil.EventAggregator.GetEvent<PubSubEvent<PrintSettingEditEventArgs>>()
                .Publish(new PrintSettingEditEventArgs { EditPropertyName = control });
        }

        private PageItem AddPage()
        {
            // An A4-sized page marked as already rendered; "a.pdf" need not exist, because these
            // tests never print it.
            var page = new PageItem(Guid.NewGuid(), "a.pdf", "", 1, MediaId.Unknown, new System.Windows.Size(210, 297), PageItem.ImageState.Completed);
            PageItemManager.Instance.PageItemCollection.Add(page);
            // Recorded so Dispose can take it out of the shared collection.
            this.pages.Add(page);
            return page;
        }

        /// <summary>
        /// Calls a parameterless method by name. Exceptions it throws come back wrapped, and an
        /// unknown name fails on the null MethodInfo.
        /// </summary>
        private static object Invoke(object target, string method) => target.GetType().GetMethod(method, Private).Invoke(target, null);

        /// <summary>
        /// Every call overwrites the same scratch file and returns its path.
        /// </summary>
        private static string WritePresets(params PresetSetting[] presets)
        {
            var path = Path.Combine(TestSupport.Scratch, "presets.json");
            File.WriteAllText(path, JsonConvert.SerializeObject(presets));
            return path;
        }

        /// <summary>
        /// Reads the file on disk rather than AppSettings.Current.Data, so an assert only passes
        /// once a value has really been saved.
        /// </summary>
        private static SettingData Stored()
        {
            using (var file = File.OpenRead(TestSupport.SettingsXml))
            {
                return (SettingData)new XmlSerializer(typeof(SettingData)).Deserialize(file);
            }
        }

        /// <summary>
        /// The presets as saved: the JSON text inside the settings file, deserialized.
        /// </summary>
        private static List<PresetSetting> StoredPresets() => JsonConvert.DeserializeObject<List<PresetSetting>>(Stored().PresetSettingsJsonText);
    }
}
