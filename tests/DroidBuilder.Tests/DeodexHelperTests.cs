/*
 * Tests dexopt and deodex on a ROM folder. Each test points ADB_DEVICE_DIR at its own new folder,
 * which serves adb as the device storage. Dispose clears that variable and restores the current
 * directory, which one test changes. Dexopt is expected to move classes.dex out of each package
 * into an .odex file beside it, and deodex is expected to put it back and delete the .odex.
 */
using System;
using System.IO;
using System.Text;
using Ionic.Zip;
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
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own device folder.
        /// </summary>
        private readonly string _device = TestData.NewFolder();
        /// <summary>
        /// Captured before any test can change it, so that Dispose can put it back.
        /// </summary>
        private readonly string _currentDirectory = Environment.CurrentDirectory;

        public DeodexHelperTests()
        {
            Environment.SetEnvironmentVariable("ADB_DEVICE_DIR", _device);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("ADB_DEVICE_DIR", null);
            Environment.CurrentDirectory = _currentDirectory;
        }

        [Fact]
        public void DexoptThenDeodexGivesTheClassesBack()
        {
            string rom = TestData.NewFolder();
            string apk = TestData.MakeApk(Path.Combine(rom, "system", "app", "app.apk"));
            // The apk is given a classes.dex so that dexopt has something to move into an .odex.
            TestData.AddClassesDex(apk);
            string odex = Path.Combine(rom, "system", "app", "app.odex");

            // false runs against the device rather than an emulator.
            DeodexHelper.DoDexopt(rom, "/data/local/tmp", false);

            Assert.True(File.Exists(odex));
            Assert.False(PackageHelper.Contains(apk, "classes.dex"));

            // A class left in the out folder by an earlier run, with the current directory elsewhere.
            TestData.WriteFile(Path.Combine(Util.ApplicationDirectory, "out", "Left.smali"), ".class public LLeft;\n.super Ljava/lang/Object;\n");
            // The stale class sits under the application directory while the current directory
            // points elsewhere. Deodex is expected to keep it out of the rebuilt dex either way.
            Environment.CurrentDirectory = rom;
            DeodexHelper.DoDeodex(rom);

            Assert.False(File.Exists(odex));
            using (ZipFile zip = ZipFile.Read(apk))
            using (MemoryStream dex = new MemoryStream())
            {
                zip["classes.dex"].Extract(dex);
                // The dex bytes are read as ASCII so that the class descriptor LLeft; can be
                // searched for as text.
                Assert.DoesNotContain("LLeft;", Encoding.ASCII.GetString(dex.ToArray()));
            }
        }

        [Fact]
        public void DeodexWithAFrameworkFolderGivesTheJarsTheirClassesBack()
        {
            string rom = TestData.NewFolder();
            string framework = Path.Combine(rom, "system", "framework");
            Directory.CreateDirectory(framework);
            string[] packages = { Path.Combine(framework, "framework.jar"), Path.Combine(framework, "core.jar"), Path.Combine(rom, "system", "app", "X.apk") };
            foreach (string jar in new[] { packages[0], packages[1] })
            {
                using (ZipFile zip = new ZipFile())
                {
                    // Each jar starts as a zip holding only a manifest; AddClassesDex then adds
                    // the dex to it.
                    zip.AddEntry("META-INF/MANIFEST.MF", "Manifest-Version: 1.0\n");
                    zip.Save(jar);
                }
            }
            TestData.MakeApk(packages[2]);
            foreach (string package in packages)
            {
                TestData.AddClassesDex(package);
            }

            DeodexHelper.DoDexopt(rom, "/data/local/tmp", false);
            // Left by an earlier run that failed.
            File.WriteAllText(Path.Combine(framework, "framework.honeycomb.jar"), string.Empty);
            DeodexHelper.DoDeodex(rom);

            Assert.Empty(Directory.GetFiles(rom, "*.odex", SearchOption.AllDirectories));
            // Every jar and the apk must hold classes.dex again.
            Assert.All(packages, package => Assert.True(PackageHelper.Contains(package, "classes.dex")));
            Assert.False(File.Exists(Path.Combine(framework, "framework.honeycomb.jar")));
        }

        [Fact]
        public void DexoptStartsTheEmulatorAndStopsItAtTheEnd()
        {
            string rom = TestData.NewFolder();
            TestData.MakeApk(Path.Combine(rom, "system", "app", "app.apk"));

            // true makes dexopt start and use an emulator.
            DeodexHelper.DoDexopt(rom, "/data/local/tmp", true);

            // An emulator.pid file in the device folder shows that an emulator was started.
            Assert.True(File.Exists(Path.Combine(_device, "emulator.pid")));
            // The test takes non-empty output from a remount on the emulator as the sign that it
            // has been stopped.
            Assert.NotEqual(string.Empty, Connector.ExecuteCommand("adb", " -e remount"));
        }

        [Fact]
        public void DexoptGivesUpWhenTheEmulatorNeverComesUpAndStopsIt()
        {
            string rom = TestData.NewFolder();
            // This marker file makes the device report itself offline, so the wait for the
            // emulator fails. The ROM folder is empty, so no package is reached first.
            File.WriteAllText(Path.Combine(_device, "offline"), string.Empty);

            Exception ex = Assert.Throws<Exception>(() => DeodexHelper.DoDexopt(rom, "/data/local/tmp", true));

            // The exception carries adb's error text unchanged, including its newline.
            Assert.Equal("error: device offline\n", ex.Message);
            // The marker is removed first, so the remount check below tests whether the emulator
            // was stopped, not the offline state.
            File.Delete(Path.Combine(_device, "offline"));
            Assert.NotEqual(string.Empty, Connector.ExecuteCommand("adb", " -e remount"));
        }
    }
}
