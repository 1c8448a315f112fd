/*
 * Wraps the Java command-line tools in the tools folder (baksmali, smali, signapk and apktool) as
 * synchronous `java` process runs. Every run uses the application directory as its working
 * directory, so the relative `.\tools` paths resolve there. Baksmali writes into the `out` folder,
 * which it clears first by default. Smali then assembles that same folder into classes.dex.
 * Baksmali, Smali and SignApk treat any standard-error text containing "ERROR" as a failure and
 * throw. The apktool calls instead hand the error text back to the caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Soltemex.DroidBuilder.Common {
  public static class Connector
  {
    /// <summary>
    /// The order of this list sets the order of the `-c` class path that Baksmali passes to
    /// baksmali.
    /// </summary>
    private static readonly List<string> ALL_LIBS = new List<string>() { "core.jar", "ext.jar", "framework.jar", "android.policy.jar", "services.jar", 
      "com.google.android.maps.jar", "javax.obex.jar", "core-junit.jar", "bouncycastle.jar", "com.android.location.provider.jar", "framework.honeycomb.jar" };

    public static void Baksmali(string fileName) {
      Baksmali( fileName, true );
    }
    public static void Baksmali(string fileName, bool deleteOutIfExists)
    {
      Baksmali(null, fileName, deleteOutIfExists);
    }

    public static void Baksmali(string frameworkDirectory, string fileName)
    {
      Baksmali(frameworkDirectory, fileName, true);
    }

    public static void Baksmali(string frameworkDirectory, string fileName, bool deleteOutIfExists)
    {
      string arguments = string.Empty;
      // Without a framework directory, baksmali gets no `-c` or `-d` options.
      if (string.IsNullOrEmpty(frameworkDirectory))
      {
        arguments = string.Format(" -Xss50M -Xmx512M -jar .\\tools\\baksmali.jar -x \"{0}\"", fileName);
      }
      else
      {
        string[] frameworkFiles = Directory.GetFiles(frameworkDirectory, "*.jar");
        // Filtering works on a copy so that the shared list keeps every name. Removal keeps the
        // list's order: a directory holding services.jar, core.jar and foo.jar yields
        // `core.jar:services.jar`.
        List<string> usedLibs = new List<string>(ALL_LIBS);
        List<string> existsLibs = new List<string>();
        foreach (string file in frameworkFiles)
        {
          string name = Path.GetFileName(file);
          if (usedLibs.Contains(name))
          {
            existsLibs.Add(name);
          }
        }
        for (int i = usedLibs.Count - 1; i >= 0; i--)
        {
          if (!existsLibs.Contains(usedLibs[i]))
          {
            usedLibs.RemoveAt(i);
          }
        }
        arguments = string.Format(" -Xss50M -Xmx512M -jar .\\tools\\baksmali.jar -c {2} -d \"{0}\" -x \"{1}\"", frameworkDirectory, fileName, string.Join(":", usedLibs.ToArray()));
      }

      // Leftover smali files from an earlier run would otherwise mix into the folder that Smali
      // later assembles.
      string outDirectory = Path.Combine(Util.ApplicationDirectory, "out");
      if (deleteOutIfExists && Directory.Exists(outDirectory))
      {
        Directory.Delete(outDirectory, true);
      }
      
      string error = ExecuteCommand("java", arguments);
      // Warnings without the word "ERROR" do not count as a failure, and a silent run never
      // throws.
      if (!string.IsNullOrEmpty(error) && error.IndexOf("ERROR", StringComparison.OrdinalIgnoreCase) >= 0)
        throw new Exception(error);
    }

    public static void Smali()
    {
      // Reads the relative `out` folder and writes classes.dex, both inside the application
      // directory.
      string arguments = " -Xss100M -Xmx512M -jar .\\tools\\smali.jar out -o classes.dex";
      string error = ExecuteCommand("java", arguments);
      if (!string.IsNullOrEmpty(error) && error.IndexOf("ERROR", StringComparison.OrdinalIgnoreCase) >= 0)
        throw new Exception(error);
    }

    public static void SignApk(string fileName, string targetName) {
      // The signing certificate and key are fixed files under tools.
      string arguments = string.Format(" -jar .\\tools\\signapk.jar .\\tools\\sign.x509.pem .\\tools\\sign.pk8 \"{0}\" \"{1}\"", fileName, targetName);
      string error = ExecuteCommand("java", arguments);
      if (!string.IsNullOrEmpty(error) && error.IndexOf("ERROR", StringComparison.OrdinalIgnoreCase) >= 0)
        throw new Exception(error);
    }

    public static string ApktoolInstall(string fileName)
    {
      string arguments = string.Format(" -jar .\\tools\\apktool.jar if \"{0}\"", fileName);
      // Errors are returned rather than thrown, so the caller decides whether the text means
      // failure.
      return ExecuteCommand("java", arguments);
    }

    public static string Apktool(string fileName, string outputDirectory)
    {
      string arguments = string.Format(" -jar .\\tools\\apktool.jar d \"{0}\" \"{1}\"", fileName, outputDirectory);
      return ExecuteCommand("java", arguments);
    }

    public static string ExecuteCommand(string command, string arguments) {
      Process process;
      // In synchronous mode the process has already exited when this call returns, so it can be
      // disposed right away.
      string error = ExecuteCommand( command, arguments, false, out process );
      process.Dispose();
      return error;
    }

    /// <summary>
    /// Only standard error is redirected, and standard output is not captured. When async is true,
    /// the call returns an empty string without waiting, and the caller owns the returned process
    /// and must dispose it.
    /// </summary>
    public static string ExecuteCommand(string command, string arguments, bool async, out Process process)
    {
      string error = string.Empty;
      process = new Process()
      {
        StartInfo = new ProcessStartInfo(command, arguments)
        {
          CreateNoWindow = true,
          UseShellExecute = false,
          RedirectStandardError = true,
          WorkingDirectory = Util.ApplicationDirectory,
        },
      };
      process.Start();
      if (!async)
      {
        // Reading the stream to its end before WaitForExit avoids a deadlock that would occur if
        // the child filled the pipe buffer.
        using (StreamReader reader = process.StandardError)
        {
          error = reader.ReadToEnd();
        }
        process.WaitForExit();
      }
      return error;
    }
  }
}
