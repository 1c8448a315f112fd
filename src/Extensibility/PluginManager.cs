/*
 * Finds every DLL in the plugin directory and creates one instance of each concrete type that
 * implements IPlugin, using its parameterless constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Soltemex.DroidBuilder.Common;

namespace Soltemex.DroidBuilder.Extensibility
{
  public static class PluginManager
  {
    public static IEnumerable<IPlugin> LoadPlugins() {
      List<IPlugin> plugins = new List<IPlugin>();
      Type interfaceType = typeof(IPlugin);
      string[] dlls = Directory.GetFiles(Util.PluginDirectory, "*.dll");
      // Each DLL has its own try, so one that fails is logged and the others still load.
      foreach (var dll in dlls)
      {
        try
        {
          Assembly assembly = Assembly.LoadFile(dll);
          foreach (Type type in assembly.GetTypes())
          {
            // The IsAbstract check also excludes the IPlugin interface itself.
            if (interfaceType.IsAssignableFrom(type) && !type.IsAbstract)
            {
              // If a constructor throws, the types left in that DLL are skipped, but plugins
              // already added from it are kept.
              plugins.Add(Activator.CreateInstance(type) as IPlugin);
            }
          }
        }
        catch (Exception ex)
        {
          ExceptionLogger.Log(ex);
        }
      }
      return plugins.ToArray();
    }
  }
}
