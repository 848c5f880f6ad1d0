using System;
using System.Diagnostics;
using System.IO;
using CalroVik.Models;
using CalroVik.Notifications;
using CalroVik.ViewModels;
using Xunit;

namespace CalroVik.Tests.WatchFolders
{
    public class ShortcutAndAboutTests
    {
        [Fact]
        public void AShortcutIsAskedForUnderThePresetNameOnceAnIconIsChosen()
        {
            var window = new MakeShortcutWindowViewModel();
            window.ShortcutPresetSetting.Value = new PresetSetting { PresetName = "Night CAD" };
            // With a preset chosen but no icon, the command must stay disabled; Eventually polls
            // for up to about ten seconds rather than reading CanExecute once.
            WatchFolderTests.Eventually(() => !window.MakeShortcutCommand.CanExecute());
            window.SelectedShortcutIcon.Value = window.ShortcutIcons[3];
            WatchFolderTests.Eventually(() => window.MakeShortcutCommand.CanExecute());

            SaveFileNotification asked = null;
            // The handler acts as the save dialog: it keeps the notification for the asserts,
            // fills in a path under the scratch folder and calls the callback so the command goes
            // on.
            window.MakeShortcutRequest.Raised += (sender, e) =>
            {
                asked = (SaveFileNotification)e.Context;
                asked.TargetFilePath = Path.Combine(TestSupport.Scratch, "Night CAD.lnk");
                e.Callback();
            };

            // The chosen path goes on to ShortcutManager.CreateShortcut, whose shell link is made through COM,
            // which Mono lacks.
            Assert.Throws<NotImplementedException>(() => window.MakeShortcutCommand.Execute());
            Assert.Equal("Night CAD", asked.DefaultFileName);
            Assert.EndsWith("|*.lnk", asked.Filter);
        }

        [Fact]
        public void AboutShowsVersionAndCopyrightAndTheLicencesWindowShowsLicensesTxt()
        {
            var exe = typeof(AboutWindowViewModel).Assembly.Location;
            var about = new AboutWindowViewModel();
            Assert.Equal(FileVersionInfo.GetVersionInfo(exe).FileVersion, about.VersionName);
            Assert.StartsWith("Copyright", about.Copyright);

            var licences = File.ReadAllText(Path.Combine(Path.GetDirectoryName(exe), "Licenses.txt"));
            Assert.NotEmpty(licences);
            Assert.Equal(licences, new SoftwareLicensesWindowViewModel().LicensesText);
        }
    }
}
