using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using Soltemex.DroidBuilder.Common;
using Soltemex.DroidBuilder.Properties;

namespace Soltemex.DroidBuilder.Helpers
{
    public static class DeodexHelper
    {
        /// <summary>
        /// Dodeodex files
        /// </summary>
        /// <param name="currentDirectory">Directory to work in</param>
        public static void DoDeodex(string currentDirectory)
        {
            List<string> list = new List<string>(Directory.GetFiles(currentDirectory, "*.odex", SearchOption.AllDirectories));

            string[] frameworks = Directory.GetFiles(currentDirectory, "framework.jar", SearchOption.AllDirectories);
            string frameworkPath = string.Empty;
            string honeycombFile = string.Empty;

            // if the framework has odex (2.x)
            if (frameworks.Length > 0)
            {
                // The first framework.jar found sets the framework directory. That directory is
                // passed to Baksmali and also marks which odex files belong to jars.
                frameworkPath = Path.GetDirectoryName(frameworks[0]);
            }

            if (!string.IsNullOrEmpty(frameworkPath))
            {
                honeycombFile = Path.Combine(frameworkPath, "framework.honeycomb.jar");
                // Copy overwrites a jar left by an earlier run that failed. It is removed again
                // after all files are done.
                File.Copy(Path.Combine(Util.ToolsDirectory, "framework.honeycomb.jar"), honeycombFile, true);
            }

            // sort the list for smoother joys
            list.Sort();

            foreach (string s in list)
            {
                StatusReport.Update(string.Format(Lang.Deodex_Processing, s.Replace(currentDirectory, string.Empty)));

                // remove the output directory
                string outDirectory = Path.Combine(Util.ApplicationDirectory, "out");
                if (Directory.Exists(outDirectory))
                {
                    // Cleared before each file so the previous file's output is not carried into
                    // this one.
                    Directory.Delete(outDirectory, true);
                }

                try
                {
                    Connector.Baksmali(frameworkPath, s);
                }
                catch(Exception baksmaliException)
                {
                    ExceptionLogger.Log(baksmaliException);
                    Util.ShowMessage(string.Format(Lang.Deodex_Error, Path.GetFileName(s), baksmaliException.Message));
                    // A file that fails to disassemble is logged, reported and skipped, and its
                    // odex stays in place.
                    continue;
                }
                
                string apkName = s.Replace(".odex", ".apk");
                string newDexFile = Path.Combine(Util.ApplicationDirectory, "classes.dex");

                if (!string.IsNullOrEmpty(frameworkPath) && apkName.StartsWith(frameworkPath))
                {
                    // Odex files under the framework directory pair with jars rather than apks.
                    apkName = apkName.Replace(".apk", ".jar");
                }

                try
                {
                    // smali
                    Connector.Smali();
                }
                catch(Exception smaliException)
                {
                    Util.ShowMessage(string.Format(Lang.Deodex_Error, Path.GetFileName(s), smaliException.Message));
                    // A smali failure is reported but not logged, and the file is skipped with its
                    // odex kept.
                    continue;
                }

                // if everything is good
                if (File.Exists(apkName) && File.Exists(newDexFile))
                {
                    // update (add) classes.dex into it
                    PackageHelper.UpdateFile(apkName, newDexFile);

                    // delete odex as it serves no other purpose
                    File.Delete(s);
                }
            }

            if (!string.IsNullOrEmpty(honeycombFile) && File.Exists(honeycombFile))
            {
                File.Delete(honeycombFile);
            }

            StatusReport.Update(Lang.Deodex_Done);
        }


        /// <summary>
        /// Dexopt files
        /// </summary>
        /// <param name="currentDirectory">Directory to search jar/apk files in</param>
        /// <param name="remoteTemp">Remote temporary directory of dexopt</param>
        public static void DoDexopt(string currentDirectory, string remoteTemp, bool useEmu)
        {
            // emulator process, if started here
            Process emuProcess = null;

            // try to remount the device
            string result = AdbCommand("remount", useEmu);

            // check if the device is emulator-based, if offline then start
            if (string.Empty != result && useEmu)
            {
                StatusReport.Update(Lang.Dexopt_StartEmulator);
                // The emulator is started only when the first remount fails and emulator use was
                // asked for. Its process is kept so it can be closed at the end.
                Connector.ExecuteCommand("emulator", string.Format(" -data \"{0}\\dexopt.img\" -noaudio -no-boot-anim -noskin -no-window", Util.ToolsDirectory), true, out emuProcess);
            }
            try
            {
                // listen the status, for five minutes at most
                DateTime giveUp = DateTime.Now.AddMinutes(5);
                while (string.Empty != result)
                {
                    if (DateTime.Now > giveUp)
                    {
                        // The last answer of adb tells why the target was not reached.
                        throw new Exception(result);
                    }
                    // Remount gives empty output once the target accepts it. This polls every
                    // half second until then.
                    result = AdbCommand("remount", useEmu);

                    Thread.Sleep(500);
                }
                StatusReport.Update(Lang.Dexopt_EmulatorConnected);

                // push dexopt-wrapper
                string localWrapper = Path.Combine(Util.ToolsDirectory, "dexopt-wrapper");
                string remoteWrapper = string.Format("{0}/dexopt-wrapper", remoteTemp);
                AdbCommand(string.Format("push \"{0}\" \"{1}\"", localWrapper, remoteWrapper), useEmu);
                // The wrapper has to be executable on the target before it can run.
                AdbCommand(string.Format("shell chmod 755 \"{0}\"", remoteWrapper), useEmu);

                // list the file
                List<string> list = new List<string>();
                list.AddRange(Directory.GetFiles(currentDirectory, "*.jar", SearchOption.AllDirectories));
                list.AddRange(Directory.GetFiles(currentDirectory, "*.apk", SearchOption.AllDirectories));

                // produce odex
                foreach (string f in list)
                {
                    // we only want those with classes.dex inside
                    if (!PackageHelper.Contains(f, "classes.dex"))
                    {
                        // Packages without classes.dex are skipped, as there is nothing in them to
                        // optimize.
                        continue;
                    }

                    // where we put odex after
                    string odexFile = f.Replace(".jar", ".odex").Replace(".apk", ".odex");

                    // filename
                    string localFileName = Path.GetFileName(f);
                    // Both .jar and .apk map to an .odex of the same name beside the package.
                    string remoteFileName = Path.GetFileName(odexFile);

                    StatusReport.Update(Lang.Dexopt_ProcessItem, localFileName);

                    // push
                    AdbCommand(string.Format("push \"{0}\" \"{1}\"", f, remoteTemp), useEmu);

                    // dexopt
                    AdbCommand(string.Format("shell \"{0}\" \"{1}/{2}\" \"{1}/{3}\"", remoteWrapper, remoteTemp, localFileName, remoteFileName), useEmu);

                    // pull
                    AdbCommand(string.Format("pull \"{0}/{1}\" \"{2}\"", remoteTemp, remoteFileName, odexFile), useEmu);

                    // clean remote
                    AdbCommand(string.Format("shell rm \"{0}/{1}\"", remoteTemp, localFileName), useEmu);
                    // Both remote files are removed so the temporary directory holds only the
                    // wrapper between items.
                    AdbCommand(string.Format("shell rm \"{0}/{1}\"", remoteTemp, remoteFileName), useEmu);

                    // clean local, remove classes.dex from jar/apk
                    PackageHelper.Delete(f, "classes.dex");
                }
            }
            finally
            {
                if (null != emuProcess)
                {
                    StatusReport.Update(Lang.Dexopt_CloseEmulator);
                    // Only an emulator started here is killed, also when a step fails; a device or
                    // an emulator that was already running is left alone.
                    emuProcess.Kill();
                    emuProcess.Dispose();
                    StatusReport.Update(Lang.Dexopt_CloseEmulatorCompleted);
                }
            }

            StatusReport.Update(Lang.Dexopt_Completed);
        }


        private static string AdbCommand(string arguments, bool useEmulator)
        {
            if (!arguments.StartsWith(" "))
            {
                arguments = " " + arguments;
            }
            if (useEmulator)
            {
                // With the emulator flag, remount is sent as " -e remount".
                arguments = " -e" + arguments;
            }

            return Connector.ExecuteCommand("adb", arguments);
        }
    }
}
