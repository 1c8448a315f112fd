/*
 * Drives a DroidBuilderViewModel through its commands against a throwaway ROM folder built under
 * Util.RomsDirectory. xUnit makes a new instance for each test, so the constructor writes the
 * folder and Dispose clears the status report action and deletes the folder. The first test checks
 * that the folder opens as a tree whose items are flagged by file type. The second test checks
 * that opening a file adds a single editor tab, which is reused for the same file and removed by
 * its close command.
 */
using System;
using System.IO;
using System.Linq;
using Soltemex.DroidBuilder.Common;
using Xunit;

namespace Soltemex.DroidBuilder.Tests
{
    /// <summary>
    /// The shell's commands that open and close tabs, run as the main window runs them.
    /// </summary>
    public class ShellTests : IDisposable
    {
        /// <summary>
        /// The GUID keeps each instance's folder apart, and ChangeDirectoryCommand is given only
        /// this name, not the full path.
        /// </summary>
        private readonly string _romName = "rom-" + Guid.NewGuid().ToString("N");
        private readonly string _rom;
        private readonly DroidBuilderViewModel _shell = new DroidBuilderViewModel();

        public ShellTests()
        {
            _rom = Path.Combine(Util.RomsDirectory, _romName);
            // Each file tests one flag: apk, odex, an upper-case JAR extension, and a boot.img
            // beside a boot.img.bak that must not count as a boot image.
            TestData.WriteFile(Path.Combine(_rom, "system", "app", "Phone.apk"), "apk");
            TestData.WriteFile(Path.Combine(_rom, "system", "app", "Phone.odex"), "odex");
            TestData.WriteFile(Path.Combine(_rom, "system", "framework", "Framework.JAR"), "jar");
            TestData.WriteFile(Path.Combine(_rom, "system", "etc", "permissions.xml"), "<permissions />");
            TestData.WriteFile(Path.Combine(_rom, "boot.img"), "boot");
            TestData.WriteFile(Path.Combine(_rom, "boot.img.bak"), "boot");
        }

        public void Dispose()
        {
            // The shell sends the status to its window, which does not run here.
            StatusReport.SetReportAction(null);
            // The delete is recursive, so the whole tree written by the constructor goes.
            Directory.Delete(_rom, true);
        }

        [Fact]
        public void ChangeDirectoryOpensTheRomFolderAsATree()
        {
            _shell.ChangeDirectoryCommand.Execute(_romName);

            RomDirectoryViewModel rom = Assert.IsType<RomDirectoryViewModel>(_shell.CurrentModel);
            Assert.True(_shell.IsRomView);
            Assert.Equal(_romName, rom.Name);
            var system = rom.Items.Single(i => i.Name == "system");
            Assert.True(system.IsDirectory);
            var app = system.SubItems.Single(i => i.Name == "app");
            Assert.True(app.SubItems.Single(i => i.Name == "Phone.apk").IsApk);
            Assert.True(app.SubItems.Single(i => i.Name == "Phone.odex").IsOdex);
            // The framework folder holds only Framework.JAR, so Single() finds it, and the test
            // expects the upper-case extension to be flagged as a jar.
            Assert.True(system.SubItems.Single(i => i.Name == "framework").SubItems.Single().IsJar);
            Assert.True(rom.Items.Single(i => i.Name == "boot.img").IsBootImage);
            // The test expects a name that only starts with boot.img, as here, to stay unflagged.
            Assert.False(rom.Items.Single(i => i.Name == "boot.img.bak").IsBootImage);
        }

        [Fact]
        public void OpenItemOpensOneEditorTabAFileAndCloseRemovesIt()
        {
            _shell.ChangeDirectoryCommand.Execute(_romName);
            RomDirectoryViewModel rom = (RomDirectoryViewModel)_shell.CurrentModel;
            var system = rom.Items.Single(i => i.Name == "system");
            var etc = system.SubItems.Single(i => i.Name == "etc");

            // Opening a directory item adds no tab, so the ROM stays the current model.
            rom.OpenItemCommand.Execute(etc);
            Assert.Same(rom, _shell.CurrentModel);

            rom.OpenItemCommand.Execute(etc.SubItems.Single());
            TextEditorViewModel editor = Assert.IsType<TextEditorViewModel>(_shell.CurrentModel);
            Assert.Equal("permissions.xml", editor.Name);
            Assert.Equal("<permissions />", editor.Text);
            Assert.Equal(".xml", editor.TextFormat);

            // This is a new RomItem whose path differs only in the case of SYSTEM. The test
            // expects it to match the open editor, so the tab is reused and there are still two
            // models: the ROM and the editor.
            rom.OpenItemCommand.Execute(new RomItem(false, Path.Combine(_rom, "SYSTEM", "etc", "permissions.xml")));
            Assert.Same(editor, _shell.CurrentModel);
            Assert.Equal(2, _shell.Models.Count);

            // Closing leaves only the ROM tab, in that order.
            editor.CloseCommand.Execute(editor);
            Assert.Equal(new ViewModelBase[] { rom }, _shell.Models);
        }
    }
}
