/*
 * Tests the spec and setting interfaces of CPICLib opened for the SC-T5700D model. They cover how
 * spec lists name and look up entries, how changing the source narrows those lists, and what value
 * a rejected colour-management mode leaves behind. Each test opens its own library through Open
 * and disposes it.
 */
using PICLibV40;
using Xunit;

namespace CalroVik.Tests.PICLib
{
    // Every Init reads PICSDK.ini beside PICLib32V40.dll, which other tests rewrite.
    [Collection("PICSDK.ini")]
    public class PICLibTests
    {
        /// <summary>
        /// InitializeLibrary must come before Init, and the test fails at once if Init refuses the
        /// model name.
        /// </summary>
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
                // Media id 399 appears twice, once per inkset, so the bare name occurs only once
                // while another entry carries the Matte Black suffix.
                Assert.Single(spec.MediaList, "Custom Paper");
                Assert.Contains("Custom Paper - Matte Black", spec.MediaList);
                Assert.Equal(399, spec.ToMediaID("Custom Paper - Matte Black", null));
                Assert.Equal(0, spec.ToMediaID("Plain Paper - Matte Black", null));
                Assert.Equal(0, spec.ToSourceID("No Such Source", out int attribute, out int enlarge));
                Assert.Equal("", spec.ToMediaName(0));
                // The width starts at -1, so the assertions show that an unknown roll id writes 0
                // into it.
                int width = -1;
                Assert.Equal("", spec.ToRollSizeName(99, ref width));
                Assert.Equal(0, width);
                Assert.Equal("36 in (914 mm)", spec.ToRollSizeName(5, ref width));
                // Roll 5 is 9144 tenths wide and the 60-tenth margin is taken off, leaving 9084.
                Assert.Equal(9144 - 60, width);
            }
        }

        [Fact]
        public void ChangingTheSourceRebuildsTheSpecLists()
        {
            using (var lib = Open())
            {
                Assert.Contains("A0", lib.DrvSpecIF.PageSizeList);
                // A0 is fed by roll or sheet (feeds 5, which is 1 plus 4) but not by the sheet
                // feeder (2), and Bond Paper only by roll. Selecting source 7 therefore drops
                // both.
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
                // Mode 7 is not one of the model's modes, and afterwards the value reads 1, not
                // the 14 set just before.
                setting.ColorManagementEx = 7;
                Assert.Equal(1, setting.ColorManagementEx);
                setting.MediaID = 332; // line-drawing media take only auto (5) and CAD (14)
                setting.ColorManagementEx = 14;
                setting.ColorManagementEx = 12;
                // On line-drawing media the result is 5, because the default 1 is not allowed
                // there either.
                Assert.Equal(5, setting.ColorManagementEx);
            }
        }
    }
}
