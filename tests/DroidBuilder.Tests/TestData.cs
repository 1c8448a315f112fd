/*
 * Static helpers that give each test unique temp folders and text files, with missing parent
 * folders created as needed. They also build real packages through the external aapt tool and
 * Connector.Smali, so those tools must be present.
 */
using System;
using System.IO;
using Soltemex.DroidBuilder.Common;
using Soltemex.DroidBuilder.Helpers;

namespace Soltemex.DroidBuilder.Tests
{
    /// <summary>
    /// Folders and packages that the tests work on.
    /// </summary>
    internal static class TestData
    {
        public static string NewFolder()
        {
            // The "N" format gives 32 hex digits with no dashes. Nothing here deletes the folder
            // afterwards.
            string folder = Path.Combine(Path.GetTempPath(), "droidbuilder-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static void WriteFile(string fileName, string text)
        {
            // CreateDirectory builds any missing parents and does nothing if the folder already
            // exists.
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            File.WriteAllText(fileName, text);
        }

        /// <summary>
        /// Make an apk with aapt, with only a manifest in it.
        /// </summary>
        public static string MakeApk(string fileName)
        {
            // The manifest goes in a fresh folder of its own, so runs never share it.
            string manifest = Path.Combine(NewFolder(), "AndroidManifest.xml");
            File.WriteAllText(manifest, "<manifest xmlns:android=\"http://schemas.android.com/apk/res/android\" package=\"com.example.app\"><application android:label=\"App\" /></manifest>");
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            // Here -M names the manifest, -I links against the framework resource apk at that
            // fixed path, -F names the output, and -f overwrites an existing file.
            Connector.ExecuteCommand("aapt", string.Format("package -f -M \"{0}\" -I /usr/share/android-framework-res/framework-res.apk -F \"{1}\"", manifest, fileName));
            return fileName;
        }

        /// <summary>
        /// Put a classes.dex assembled by Connector.Smali from a small class into the package.
        /// </summary>
        public static void AddClassesDex(string fileName)
        {
            string outDirectory = Path.Combine(Util.ApplicationDirectory, "out");
            // Leftovers from earlier runs are removed, so only Hello.smali is in the folder when
            // Connector.Smali runs.
            if (Directory.Exists(outDirectory))
            {
                Directory.Delete(outDirectory, true);
            }
            WriteFile(Path.Combine(outDirectory, "Hello.smali"),
                ".class public LHello;\n.super Ljava/lang/Object;\n\n.method public static main([Ljava/lang/String;)V\n    .registers 1\n    return-void\n.end method\n");
            Connector.Smali();
            // The test expects Smali to leave classes.dex in the application directory, and that
            // file is then placed into the package.
            PackageHelper.UpdateFile(fileName, Path.Combine(Util.ApplicationDirectory, "classes.dex"));
        }
    }
}
