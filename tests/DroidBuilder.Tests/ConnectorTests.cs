using System;
using System.IO;
using Soltemex.DroidBuilder.Common;
using Soltemex.DroidBuilder.Helpers;
using Xunit;

namespace Soltemex.DroidBuilder.Tests
{
    public class ConnectorTests
    {
        [Fact]
        public void SignApkWritesTheSignedCopy()
        {
            string folder = TestData.NewFolder();
            string apk = TestData.MakeApk(Path.Combine(folder, "app.apk"));
            string signed = Path.Combine(folder, "app_signed.apk");

            Connector.SignApk(apk, signed);

            // Signing is judged only by the presence of the certificate entry in the output zip.
            Assert.True(PackageHelper.Contains(signed, "META-INF/CERT.RSA"));
        }

        [Fact]
        public void DecompileAfterInstallingTheFramework()
        {
            string folder = TestData.NewFolder();
            string apk = TestData.MakeApk(Path.Combine(folder, "app.apk"));
            string output = Path.Combine(folder, "app");

            Connector.ApktoolInstall("/usr/share/android-framework-res/framework-res.apk");
            Connector.Apktool(apk, output);

            Assert.True(File.Exists(Path.Combine(output, "AndroidManifest.xml")));
        }

        /// <summary>
        /// Runs the action with a java on PATH that records its arguments and writes the given text
        /// to standard error.
        /// </summary>
        private static string RunWithRecordingJava(string error, Action action)
        {
            string folder = TestData.NewFolder();
            string arguments = Path.Combine(folder, "arguments");
            // "$*" writes all arguments joined by spaces. printf '%s' writes the error with no
            // trailing newline, which is why the message check below can compare the exact text.
            TestData.WriteFile(Path.Combine(folder, "java"), string.Format("#!/bin/sh\necho \"$*\" > \"{0}\"\nprintf '%s' \"{1}\" >&2\n", arguments, error));
            // The script must be executable before the shell can run it as java.
            Connector.ExecuteCommand("chmod", "+x " + Path.Combine(folder, "java"));
            string path = Environment.GetEnvironmentVariable("PATH");
            // The folder is prepended so that this script is found before any other java on the
            // path.
            Environment.SetEnvironmentVariable("PATH", folder + ":" + path);
            try
            {
                action();
            }
            finally
            {
                // The path is restored even if the action throws, so later tests see the original.
                Environment.SetEnvironmentVariable("PATH", path);
            }
            return File.ReadAllText(arguments);
        }

        [Fact]
        public void OnlyAnErrorOnStandardErrorThrows()
        {
            // Warnings on standard error are expected not to throw.
            RunWithRecordingJava("Warning: old key format", () => Connector.SignApk("in.apk", "out.apk"));
            RunWithRecordingJava("warning", () => Connector.Smali());

            // The thrown message is expected to be exactly the standard error text.
            Exception ex = Assert.Throws<Exception>(() => RunWithRecordingJava("Fatal error: bad key", () => Connector.SignApk("in.apk", "out.apk")));
            Assert.Equal("Fatal error: bad key", ex.Message);
            Assert.Throws<Exception>(() => RunWithRecordingJava("ERROR: no classes", () => Connector.Smali()));
        }

        [Fact]
        public void BaksmaliPassesTheFrameworkJarsFoundInLibsOrder()
        {
            string framework = TestData.NewFolder();
            // framework.odex and other.jar act as distractors. Only core.jar and services.jar are
            // expected in the class path, and in that order, not in the order they were written.
            foreach (string name in new[] { "services.jar", "core.jar", "other.jar", "framework.odex" })
            {
                File.WriteAllText(Path.Combine(framework, name), string.Empty);
            }

            string arguments = RunWithRecordingJava(string.Empty, () => Connector.Baksmali(framework, "app.odex"));

            Assert.Contains(string.Format("-c core.jar:services.jar -d {0} -x app.odex", framework), arguments);
            string plain = RunWithRecordingJava(string.Empty, () => Connector.Baksmali("app.odex"));
            Assert.Contains("-x app.odex", plain);
            // Without a framework folder, no -c option is passed at all.
            Assert.DoesNotContain("-c", plain);
        }
    }
}
