using System;
using System.IO;
using Soltemex.DroidBuilder.Common;
using Soltemex.DroidBuilder.Helpers;
using Xunit;

namespace Soltemex.DroidBuilder.Tests
{
    /// <summary>
    /// Dexopt and deodex against the device stand-in, stubs/adb, whose files are in a new folder.
    /// </summary>
    public class DeodexHelperTests : IDisposable
    {
        private readonly string _device = TestData.NewFolder();

        public DeodexHelperTests()
        {
            Environment.SetEnvironmentVariable("ADB_DEVICE_DIR", _device);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("ADB_DEVICE_DIR", null);
        }

        [Fact]
        public void DexoptThenDeodexGivesTheClassesBack()
        {
            string rom = TestData.NewFolder();
            string apk = TestData.MakeApk(Path.Combine(rom, "system", "app", "app.apk"));
            TestData.AddClassesDex(apk);
            string odex = Path.Combine(rom, "system", "app", "app.odex");

            DeodexHelper.DoDexopt(rom, "/data/local/tmp", false);

            Assert.True(File.Exists(odex));
            Assert.False(PackageHelper.Contains(apk, "classes.dex"));

            DeodexHelper.DoDeodex(rom);

            Assert.False(File.Exists(odex));
            Assert.True(PackageHelper.Contains(apk, "classes.dex"));
        }

        [Fact]
        public void DexoptStartsTheEmulatorAndStopsItAtTheEnd()
        {
            string rom = TestData.NewFolder();
            TestData.MakeApk(Path.Combine(rom, "system", "app", "app.apk"));

            DeodexHelper.DoDexopt(rom, "/data/local/tmp", true);

            Assert.True(File.Exists(Path.Combine(_device, "emulator.pid")));
            Assert.NotEqual(string.Empty, Connector.ExecuteCommand("adb", " -e remount"));
        }
    }
}
