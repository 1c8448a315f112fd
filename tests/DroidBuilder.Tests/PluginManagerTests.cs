/*
 * Checks that LoadPlugins still returns a concrete plug-in after meeting a DLL that fails to load
 * and an abstract IPlugin type. It uses the real plug-in directory and deletes it at the end.
 */
using System.IO;
using Soltemex.DroidBuilder.Common;
using Soltemex.DroidBuilder.Extensibility;
using Xunit;

namespace Soltemex.DroidBuilder.Tests
{
    /// <summary>
    /// Declared before TestPlugin, so LoadPlugins meets it first in the assembly.
    /// </summary>
    public abstract class AbstractTestPlugin : IPlugin
    {
        public abstract void Initialize(DroidBuilderViewModel viewModel);
    }

    public class TestPlugin : IPlugin
    {
        public void Initialize(DroidBuilderViewModel viewModel)
        {
        }
    }

    public class PluginManagerTests
    {
        [Fact]
        public void APluginLoadsAfterABrokenDllAndAnAbstractPluginType()
        {
            Directory.CreateDirectory(Util.PluginDirectory);
            try
            {
                File.WriteAllText(Path.Combine(Util.PluginDirectory, "first.dll"), string.Empty);
                File.WriteAllText(Path.Combine(Util.PluginDirectory, "second.dll"), string.Empty);
                // Whichever DLL the folder lists first is the broken one.
                string[] dlls = Directory.GetFiles(Util.PluginDirectory, "*.dll");
                // Writing by listing position means the broken DLL is met first, whatever order
                // the folder gives.
                File.WriteAllText(dlls[0], "not an assembly");
                File.Copy(typeof(TestPlugin).Assembly.Location, dlls[1], true);

                var plugins = PluginManager.LoadPlugins();

                // The plug-in is matched by full name, because its type comes from the copied
                // file.
                Assert.Contains(plugins, plugin => plugin.GetType().FullName == typeof(TestPlugin).FullName);
            }
            finally
            {
                // The directory is deleted recursively so the copied assembly and the broken file
                // do not affect later runs.
                Directory.Delete(Util.PluginDirectory, true);
            }
        }
    }
}
