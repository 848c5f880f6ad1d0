/*
 * Exercises the watch-folder feature through shared singletons: WatchFolderSettingManager edits,
 * the management window's flags, the special-folder check, and the folder watcher that fills
 * TaskTrayNotificationManager's private queue. Each test wraps its work in Folders, which replaces
 * the folder list through the manager and restores the list and flags on dispose, because
 * AppSettings.Current and settings.xml under the scratch folder are shared by all tests. Saved
 * reads settings.xml back to prove persistence. Every asynchronous effect is awaited with
 * Eventually, which polls before asserting.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using CalroVik.Commons;
using CalroVik.Models;
using CalroVik.ViewModels;
using Xunit;

namespace CalroVik.Tests.WatchFolders
{
    public class WatchFolderTests
    {

        [Fact]
        public void FoldersAndFlagsSetInTheWindowAreSaved()
        {
            using (Folders("/w/a", "/w/b"))
            {
                var manager = WatchFolderSettingManager.Instance;
                var window = new WatchFolderManagementWindowViewModel();
                // Adding c gives a, b, c. Updating index 1 gives a, b2, c. Removing row 0 leaves
                // b2, c, which Saved joins as "/w/b2|/w/c".
                manager.AddWatchFolderSetting("/w/c");
                manager.UpdateWatchFolderSetting(1, "/w/b2");
                manager.RemoveWatchFolderSettings(new List<WatchFolderSetting> { manager.WatchFolderSettings[0] });
                Eventually(() => Saved("WatchFolderSettings") == "/w/b2|/w/c");

                window.IsFileTypeTiff.Value = true;
                window.IsFileTypePdfUpperA3Only.Value = false;
                window.IsShowWatchFolderMessage.Value = false;
                try
                {
                    window.SaveCommand.Execute();
                }
                catch (Exception)
                {
                    // UpdateIsWatchFolder, after the flags are stored, needs WPF's Application.
                }

                // The three flags are checked in one poll, so a write that has stored only some of
                // them does not pass.
                Eventually(() => Saved("IsFileTypeTiff") == "true" && Saved("IsFileTypePdfUpperA3Only") == "false" && Saved("IsShowWatchFolderMessage") == "false");
            }
        }

        [Fact]
        public void AddingStopsAtTenFolders()
        {
            // Nine folders leave room for one more. The tenth is added straight through the
            // manager, and it must disable AppendCommand in the window that is already open, so
            // the limit is ten.
            using (Folders(Enumerable.Range(0, 9).Select(i => "/w/" + i).ToArray()))
            {
                var window = new WatchFolderManagementWindowViewModel();
                Assert.True(window.AppendCommand.CanExecute());
                WatchFolderSettingManager.Instance.AddWatchFolderSetting("/w/9");
                Eventually(() => !window.AppendCommand.CanExecute());
            }
        }

        [Fact]
        public void ARowChangedAfterARemovalIsTheRowShown()
        {
            using (Folders("/w/a", "/w/b", "/w/c"))
            {
                var manager = WatchFolderSettingManager.Instance;
                manager.RemoveWatchFolderSettings(new List<WatchFolderSetting> { manager.WatchFolderSettings[0] });
                // After the removal, the rows are updated by the Index the manager gives the row,
                // not by a position counted here, and the change must land on c, giving
                // "/w/b|/w/c2".
                var row = manager.WatchFolderSettings.Last();
                manager.UpdateWatchFolderSetting(row.Index, "/w/c2");
                Eventually(() => Saved("WatchFolderSettings") == "/w/b|/w/c2");
            }
        }

        [Fact]
        public void DriveRootsAndSystemFoldersAreRefused()
        {
            using (Folders("/w/a"))
            {
                var manager = WatchFolderSettingManager.Instance;
                var programData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                // Drive roots with or without a backslash, ProgramData and folders below it are
                // refused. A sibling that only shares the text prefix (programData + "Apps") and
                // an ordinary folder are allowed, so a plain prefix match would fail this test.
                Assert.True(manager.IsSpecialFolder(@"C:\"));
                Assert.True(manager.IsSpecialFolder("D:"));
                Assert.True(manager.IsSpecialFolder(programData));
                Assert.True(manager.IsSpecialFolder(programData + @"\Vendor"));
                Assert.False(manager.IsSpecialFolder(programData + "Apps"));
                Assert.False(manager.IsSpecialFolder(@"C:\Scans"));
            }
        }

        [Fact]
        public void NewFilesInAWatchedFolderReachTheQueueOnceTheyCanBeOpened()
        {
            var folder = Directory.CreateDirectory(Path.Combine(TestSupport.Scratch, "Watched")).FullName;
            var presets = PresetSettingManager.Instance;
            // Remembered so the end of the test can put back the shared current preset, which
            // Folders does not restore.
            var current = presets.CurrentPreset.Value;
            using (Folders(folder))
            {
                // A page takes its copies from the current preset, which the program sets at start.
                presets.SetCurrentPresetSetting(presets.PresetSettings[0]);
                var data = AppSettings.Current.Data;
                data.IsFileTypePdf = true;
                data.IsFileTypePdfUpperA3Only = true;
                var manager = TaskTrayNotificationManager.Instance;
                manager.StartFolderWatcher();
                // Enumerating a BlockingCollection takes a snapshot without removing items, so
                // queued can be read repeatedly; it compares bare file names.
                var queue = (BlockingCollection<PageItemFileInfo>)typeof(TaskTrayNotificationManager).GetField("selectFileQueue", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);
                Func<IEnumerable<string>> queued = () => queue.Select(f => Path.GetFileName(f.FileName));

                // Mono's watcher matches the filter "*.PDF" case-sensitively, hence the upper-case names. A page at
                // least as long as A3 passes the A3-only rule even when narrower.
                Drop(folder, "A4.PDF", (210, 297));
                Drop(folder, "LONG.PDF", (250, 450));
                // A1 exists but is held open with FileShare.None, so the watcher cannot open it
                // yet. It must still be missing 1.5 s after LONG.PDF, dropped earlier, has
                // arrived.
                using (var writing = new FileStream(Path.Combine(folder, "A1.PDF"), FileMode.CreateNew, FileAccess.Write, FileShare.None))
                {
                    var pdf = File.ReadAllBytes(TestSupport.MakePdf(Path.Combine(TestSupport.Scratch, "A1.tmp"), (594, 841)));
                    writing.Write(pdf, 0, pdf.Length);
                    Eventually(() => queued().Contains("LONG.PDF"));
                    Thread.Sleep(1500);
                    Assert.DoesNotContain("A1.PDF", queued());
                }

                // Once the stream closes, A1 (594 x 841 mm) is queued.
                Eventually(() => queued().Contains("A1.PDF"));
                // A4 is 297 mm long, short of A3's 420 mm, so the A3-only rule keeps it out, while
                // LONG at 450 mm passes.
                Assert.DoesNotContain("A4.PDF", queued());

                // With the rule off, the same A4 size is accepted under a new name.
                data.IsFileTypePdfUpperA3Only = false;
                Drop(folder, "B4.PDF", (210, 297));
                Eventually(() => queued().Contains("B4.PDF"));
            }

            presets.CurrentPreset.Value = current;
        }

        /// <summary>
        /// Gives the watch-folder list these folders through the manager, and puts the list and flags back afterwards.
        /// </summary>
        private static IDisposable Folders(params string[] folders)
        {
            var data = AppSettings.Current.Data;
            // The list is copied with ToArray, so later edits through the manager leave the saved
            // copy as it was.
            var saved = (data.WatchFolderSettings?.ToArray() ?? new string[0], data.IsShowWatchFolderMessage, data.IsFileTypePdf, data.IsFileTypePdfUpperA3Only, data.IsFileTypeJpeg, data.IsFileTypeTiff);
            // This seeds the data only when the saved list is empty.
            if (saved.Item1.Length == 0)
            {
                // An empty list sends the manager to the shell for the Downloads folder.
                data.WatchFolderSettings = folders.ToList();
            }

            // Clearing then adding through the manager makes the change the way the window does,
            // not by setting the data list directly.
            Action<string[]> set = names =>
            {
                var manager = WatchFolderSettingManager.Instance;
                manager.RemoveWatchFolderSettings(manager.WatchFolderSettings.ToList());
                Array.ForEach(names, manager.AddWatchFolderSetting);
            };
            set(folders);
            return Disposable.Create(() =>
            {
                set(saved.Item1);
                (data.IsShowWatchFolderMessage, data.IsFileTypePdf, data.IsFileTypePdfUpperA3Only, data.IsFileTypeJpeg, data.IsFileTypeTiff) = (saved.Item2, saved.Item3, saved.Item4, saved.Item5, saved.Item6);
            });
        }

        private static void Drop(string folder, string name, (double, double) size)
        {
            // The PDF is built under the scratch folder and then moved in, so the watcher sees it
            // only once it is complete.
            File.Move(TestSupport.MakePdf(Path.Combine(TestSupport.Scratch, name + ".tmp"), size), Path.Combine(folder, name));
        }

        private static string Saved(string name)
        {
            try
            {
                var element = XDocument.Load(TestSupport.SettingsXml).Root.Element(name);
                // A list element yields its children joined with "|", and a plain element yields
                // its text. A missing file or element lands in the catch as null, so Eventually
                // keeps polling.
                return element.HasElements ? string.Join("|", element.Elements().Select(e => e.Value)) : element.Value;
            }
            catch (Exception)
            {
                return null;
            }
        }

        internal static void Eventually(Func<bool> condition)
        {
            // There are at most 100 tries 100 ms apart, about ten seconds. The final assert
            // evaluates the condition once more.
            for (var i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(100);
            }

            Assert.True(condition());
        }
    }
}
