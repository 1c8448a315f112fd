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
      // The try encloses the whole loop, so the first failing DLL stops the rest from loading.
      // Plugins created before the failure are still returned.
      try
      {
        foreach (var dll in dlls)
        {
          Assembly assembly = Assembly.LoadFile(dll);
          foreach (Type type in assembly.GetTypes())
          {
            if (interfaceType.IsAssignableFrom(type))
            {
              plugins.Add(Activator.CreateInstance(type) as IPlugin);
            }
          }
        }
      }
      catch (Exception ex)
      {
        ExceptionLogger.Log(ex);
      }
      return plugins.ToArray();
    }
  }
}
