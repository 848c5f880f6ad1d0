using System;
using System.IO;
using System.Linq;
using PICLibV40;
using Xunit;

namespace CalroVik.Tests.PICLib
{
    // Every Init reads PICSDK.ini beside PICLib32V40.dll, and one test here rewrites it.
    [Collection("PICSDK.ini")]
    public unsafe class PICLibTests
    {
        private static CPICLib Open()
        {
            var lib = new CPICLib();
            lib.InitializeLibrary();
            Assert.True(lib.Init("SC-T5700D"));
            return lib;
        }

        [Fact]
        public void MediaListShowsRepeated399ByInksetAndLookupsGiveZeroOrEmptyWhenAbsent()
        {
            using (var lib = Open())
            {
                var spec = lib.DrvSpecIF;
                Assert.Single(spec.MediaList, "Custom Paper");
                Assert.Contains("Custom Paper - Matte Black", spec.MediaList);
                Assert.Equal(399, spec.ToMediaID("Custom Paper - Matte Black", null));
                Assert.Equal(0, spec.ToMediaID("Plain Paper - Matte Black", null));
                Assert.Equal(0, spec.ToSourceID("No Such Source", out int attribute, out int enlarge));
                Assert.Equal("", spec.ToMediaName(0));
                int width = -1;
                Assert.Equal("", spec.ToRollSizeName(99, ref width));
                Assert.Equal(0, width);
                Assert.Equal("36 in (914 mm)", spec.ToRollSizeName(5, ref width));
                Assert.Equal(9144 - 60, width);
            }
        }

        [Fact]
        public void ChangingTheSourceRebuildsTheSpecLists()
        {
            using (var lib = Open())
            {
                Assert.Contains("A0", lib.DrvSpecIF.PageSizeList);
                lib.DrvSettingIF.SourceID = 7;
                Assert.Equal(7, lib.DrvSettingIF.SourceID);
                Assert.DoesNotContain("A0", lib.DrvSpecIF.PageSizeList);
                Assert.DoesNotContain("Bond Paper", lib.DrvSpecIF.MediaList);
            }
        }

        [Fact]
        public void RejectedColorManagementFallsBackToDefaultThenAuto()
        {
            using (var lib = Open())
            {
                var setting = lib.DrvSettingIF;
                setting.ColorManagementEx = 14;
                setting.ColorManagementEx = 7;
                Assert.Equal(1, setting.ColorManagementEx);
                setting.MediaID = 332; // line-drawing media take only auto (5) and CAD (14)
                setting.ColorManagementEx = 14;
                setting.ColorManagementEx = 12;
                Assert.Equal(5, setting.ColorManagementEx);
            }
        }

        [Fact]
        public void SwitchesAreWrittenAsTwoForOnAndOneForOff()
        {
            using (var lib = Open())
            {
                var setting = lib.DrvSettingIF;
                setting.AutoRotate = true;
                setting.PageLine = false;
                setting.Preview = true;
                DriverSettings driver;
                fixed (byte* devMode = lib.GetDevMode()) { driver = *(DriverSettings*)(devMode + 220); }
                Assert.Equal(new[] { 2, 1, 2 }, new[] { driver.AutoRotate, driver.PageLine, driver.Preview });
                Assert.True(setting.Preview);
                setting.Preview = false;
                Assert.False(setting.Preview);
            }
        }

        [Fact]
        public void UserSizeIsPassedHeightFirst()
        {
            using (var lib = Open())
            {
                Assert.Equal(0, lib.DrvSettingIF.SetPageSize(5000, 3000));
                byte[] devMode = lib.GetDevMode();
                Assert.Equal(new short[] { 256, 5000, 3000 }, new[] { 78, 80, 82 }.Select(x => BitConverter.ToInt16(devMode, x)));
            }
        }

        [Fact]
        public void StatusAndDeviceIdAreReadFromPicsdkIniEachTime()
        {
            using (TestSupport.ReportPrinter("Status=2\nActiveRoll=2\nRoll1Media=1\nRoll1Width=6096\nRoll2Media=393\nRoll2Width=9144\n"
                + "SheetFeederMedia=283\nPaperSize=256\nSheetFeederWidth=3000\nSheetFeederHeight=4500\nPSOption=1\nWinder=1\n"))
            {
                using (var lib = Open())
                {
                    var status = lib.PrnStatusIF;
                    status.UpdateStatus();
                    Assert.Equal(CPrnStatusIF.StatusCodeValue.PRNSTS_COVEROPEN_ROLLSHEET, status.StatusCode);
                    Assert.Equal(new[] { 2, 1, 6096, 393, 9144, 283, 256, 3000, 4500 }, new[] { status.ActiveRoll, status.MediaID, status.PaperWidth,
                        status.MediaID2, status.PaperWidth2, status.AsfMediaID, status.PaperSizeID, status.AsfPaperWidth, status.AsfPaperHeight });
                    Assert.True(status.PSOption && status.Winder);
                    Assert.Equal("EPSON SC-T5700D Series", lib.GetDeviceID("SC-T5700D"));
                    Assert.Equal("", lib.GetDeviceID("No Such Queue"));

                    File.WriteAllText(TestSupport.PicsdkIni, "[SC-T5700D]\nDriver=Test Driver\nStatus=0\n");
                    status.UpdateStatus();
                    Assert.Equal(CPrnStatusIF.StatusCodeValue.PRNSTS_SYSERR, status.StatusCode);
                    Assert.False(status.PSOption);
                    Assert.Equal("Test Driver", lib.GetDeviceID("SC-T5700D"));
                }
            }
        }
    }
}
