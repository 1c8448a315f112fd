/*
 * Tests the zip handling: a patch extracted over a ROM folder, and a ROM folder built into a zip
 * while progress is passed to StatusReport.
 */
using System.Collections.Generic;
using System.IO;
using Ionic.Zip;
using Soltemex.DroidBuilder.Common;
using Soltemex.DroidBuilder.Helpers;
using Xunit;

namespace Soltemex.DroidBuilder.Tests
{
    public class PackageHelperTests
    {
        [Fact]
        public void APatchIsExtractedOverTheRomFolder()
        {
            string rom = TestData.NewFolder();
            TestData.WriteFile(Path.Combine(rom, "system", "build.prop"), "old");
            string patch = Path.Combine(TestData.NewFolder(), "patch.zip");
            using (ZipFile zip = new ZipFile())
            {
                zip.AddEntry("system/build.prop", "new");
                // One entry replaces an existing file, and the other needs a folder that does not
                // exist yet.
                zip.AddEntry("system/app/Added.apk", "apk");
                zip.Save(patch);
            }

            PackageHelper.Extract(patch, rom);

            Assert.Equal("new", File.ReadAllText(Path.Combine(rom, "system", "build.prop")));
            Assert.True(File.Exists(Path.Combine(rom, "system", "app", "Added.apk")));
        }

        [Fact]
        public void BuildZipsTheFolderContentsAtTheRootAndReportsProgress()
        {
            string rom = TestData.NewFolder();
            TestData.WriteFile(Path.Combine(rom, "boot.img"), "boot");
            TestData.WriteFile(Path.Combine(rom, "system", "build.prop"), "prop");
            List<string> statuses = new List<string>();
            // Collects every status reported during the build.
            StatusReport.SetReportAction(statuses.Add);
            try
            {
                PackageHelper.Create(rom, rom + ".zip");
            }
            finally
            {
                // StatusReport is static, so the action is cleared to keep this list from catching
                // reports from other tests.
                StatusReport.SetReportAction(null);
            }

            Assert.True(PackageHelper.Contains(rom + ".zip", "boot.img"));
            // The entry names have no folder prefix and use forward slashes, which shows that the
            // folder's contents sit at the root of the zip.
            Assert.True(PackageHelper.Contains(rom + ".zip", "system/build.prop"));
            Assert.NotEmpty(statuses);
            // 1.0 formatted as "P0" is 100 percent in the current culture, so the last status must
            // show complete progress.
            Assert.Contains(1.0.ToString("P0"), statuses[statuses.Count - 1]);
        }
    }
}
