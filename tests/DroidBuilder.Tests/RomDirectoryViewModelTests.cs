using System.IO;
using System.Linq;
using Xunit;

namespace Soltemex.DroidBuilder.Tests
{
    public class RomDirectoryViewModelTests
    {
        [Fact]
        public void TheFolderBecomesATreeOfRomItems()
        {
            string rom = TestData.NewFolder();
            TestData.WriteFile(Path.Combine(rom, "system", "app", "Phone.apk"), "apk");
            TestData.WriteFile(Path.Combine(rom, "system", "app", "Phone.odex"), "odex");
            TestData.WriteFile(Path.Combine(rom, "system", "framework", "Framework.JAR"), "jar");
            TestData.WriteFile(Path.Combine(rom, "boot.img"), "boot");
            TestData.WriteFile(Path.Combine(rom, "boot.img.bak"), "boot");

            RomDirectoryViewModel viewModel = new RomDirectoryViewModel(rom);

            var system = viewModel.Items.Single(i => i.Name == "system");
            Assert.True(system.IsDirectory);
            var app = system.SubItems.Single(i => i.Name == "app");
            Assert.True(app.SubItems.Single(i => i.Name == "Phone.apk").IsApk);
            Assert.True(app.SubItems.Single(i => i.Name == "Phone.odex").IsOdex);
            Assert.True(system.SubItems.Single(i => i.Name == "framework").SubItems.Single().IsJar);
            Assert.True(viewModel.Items.Single(i => i.Name == "boot.img").IsBootImage);
            Assert.False(viewModel.Items.Single(i => i.Name == "boot.img.bak").IsBootImage);
            Assert.Equal(Path.Combine(rom, "boot.img"), viewModel.Items.Single(i => i.Name == "boot.img").FileName);
        }
    }
}
