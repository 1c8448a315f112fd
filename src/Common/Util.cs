using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;

namespace Soltemex.DroidBuilder.Common
{
    /// <summary>
    /// Utilities
    /// </summary>
    public static class Util
    {
        #region Properties

        /// <summary>
        /// Get or set the application directory
        /// </summary>
        public static String ApplicationDirectory { get; private set; }

        /// <summary>
        /// Get or set the ROMS directory
        /// </summary>
        public static String RomsDirectory { get; private set; }

        /// <summary>
        /// Get or set the TOOLS directory
        /// </summary>
        public static String ToolsDirectory { get; private set; }

        /// <summary>
        /// Get or set the TEMP directory
        /// </summary>
        public static String TempDirectory { get; private set; }

        /// <summary>
        /// Get or set the Patch directory
        /// </summary>
        public static String PatchDirectory { get; private set; }

        /// <summary>
        /// Get or set the Plugins directory
        /// </summary>
        public static String PluginDirectory { get; private set; }

        #endregion

        #region Initialization

        /// <summary>
        /// The static ctor that initializes the enviroment variables.
        /// </summary>
        static Util()
        {
            // Must be set first, because GetConfiguredDirectory combines the default folder names
            // with it.
            ApplicationDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // With checkExists true, a configured path is used only if it exists. TEMP_DIR and
            // PLUGIN_DIR are accepted even when their folder is missing.
            RomsDirectory = GetConfiguredDirectory("ROMS_DIR", "roms", true);
            TempDirectory = GetConfiguredDirectory("TEMP_DIR", "temp", false);
            ToolsDirectory = GetConfiguredDirectory("TOOLS_DIR", "tools", true);
            PatchDirectory = GetConfiguredDirectory("PATCH_DIR", "patches", true);
            PluginDirectory = GetConfiguredDirectory("PLUGIN_DIR", "plugins", false);
        }

        #endregion

        /// <summary>
        /// Show a message box
        /// </summary>
        /// <param name="message">The message to show</param>
        public static void ShowMessage(String message)
        {
            Application.Current.Dispatcher.Invoke(new System.Threading.ThreadStart(
                delegate
                {
                    MessageBox.Show(Application.Current.MainWindow, message);
                }));
        }

        /// <summary>
        /// Deep clone an object graph.
        /// </summary>
        /// <typeparam name="T">The type of instance to clone.</typeparam>
        /// <param name="source">The instance to clone.</param>
        /// <returns>The cloned instance.</returns>
        public static T Clone<T>(T source)
        {
            // The check is on T, not on the runtime type, so a serializable T can still hold an
            // object that fails to serialize.
            if (!typeof(T).IsSerializable)
            {
                throw new ArgumentException("The type must be serializable.", "source");
            }

            // Don't serialize a null object, simply return the default for that object. 
            if (Object.ReferenceEquals(source, null))
            {
                // Reached only after the serializable check, so null of a non-serializable T still
                // throws.
                return default(T);
            }

            IFormatter formatter = new BinaryFormatter();
            using (Stream stream = new MemoryStream())
            {
                formatter.Serialize(stream, source);
                // Rewind, or Deserialize would start reading at the end of the stream.
                stream.Seek(0, SeekOrigin.Begin);
                return (T)formatter.Deserialize(stream);
            }
        }

        public static TARGETTYPE LoadXml<TARGETTYPE>(string fileName)
            where TARGETTYPE : class
        {
            TARGETTYPE instance = null;

            var serializer = new XmlSerializer(typeof(TARGETTYPE));
            // A missing file returns null without an error. A root element of another type also
            // yields null through the as cast.
            if (File.Exists(fileName))
            {
                // ReadWrite sharing lets the file be read while another writer holds it open.
                using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    instance = serializer.Deserialize(fs) as TARGETTYPE;
                }
            }
            return instance;
        }

        public static void SaveXml(string fileName, object instance)
        {
            var serializer = new XmlSerializer(instance.GetType());
            // Either mode leaves only the new content, because Create truncates an existing file.
            using (var fs = new FileStream(fileName, File.Exists(fileName) ? FileMode.Create : FileMode.CreateNew))
            {
                serializer.Serialize(fs, instance);
            }
        }

        public static TARGETTYPE FindParent<TARGETTYPE>(DependencyObject source) where TARGETTYPE : class
        {
            DependencyObject current = source;
            // The source itself is skipped even if it matches. The type must match exactly, so
            // subclasses do not count. Returns null when the top of the tree is reached without a
            // match.
            while (current != null && (typeof(TARGETTYPE) != current.GetType() || current == source))
            {
                DependencyObject last = current;
                current = current is Visual ? VisualTreeHelper.GetParent(last) : null;

                // Non-visual elements, and visuals at the top of the visual tree, continue through
                // their logical parent.
                if (null == current)
                {
                    current = LogicalTreeHelper.GetParent(last);
                }
            }

            return current as TARGETTYPE;
        }

        private static string GetConfiguredDirectory(string settingsKey, string defaultValue, bool checkExists)
        {
            string directory = string.Empty;
            string apDir = ConfigurationManager.AppSettings[settingsKey];
            if (!string.IsNullOrEmpty(apDir) && (!checkExists || Directory.Exists(apDir)))
            {
                directory = apDir;
            }
            else
            {
                directory = Path.Combine(ApplicationDirectory, defaultValue);
            }

            // FullName resolves a relative configured path against the current working directory,
            // not the application directory.
            return new DirectoryInfo(directory).FullName;
        }
    }
}
