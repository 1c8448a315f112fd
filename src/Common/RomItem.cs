/*
 * Describes one entry in a ROM file tree. The constructor derives a display name, type flags and a
 * FileSystemInfo from one path, and SubItems holds child entries to build a hierarchy. Only
 * OutputDirectory can change after construction.
 */
using System;
using System.IO;
using System.Collections.ObjectModel;

namespace Soltemex.DroidBuilder.Common
{
    public class RomItem : NotifyPropertyChangedObject
    {
        #region Private Fields
        private bool isApk;
        private bool isJar;
        private bool isOdex;
        private bool isBootImage;
        private bool isDirectory;
        private string outputDirectory;
        private string name;
        private string fileName;
        private FileSystemInfo systemInfo;
        private ObservableCollection<RomItem> subItems;
        #endregion

        #region Ctor
        public RomItem(bool isDirectory, string fileName)
        {
            IsDirectory = isDirectory;
            SubItems = new ObservableCollection<RomItem>();
            // Name must be set before the flag checks below, which test it rather than the full
            // path; "system/app/Phone.APK" gives Name "Phone.APK" and IsApk true, since
            // comparisons ignore case.
            Name = Path.GetFileName(fileName);
            FileName = fileName;
            // The suffix checks ignore IsDirectory, so a directory named "x.apk" is also flagged
            // as an APK.
            IsApk = Name.EndsWith(".apk", StringComparison.OrdinalIgnoreCase);
            IsJar = Name.EndsWith(".jar", StringComparison.OrdinalIgnoreCase);
            IsOdex = Name.EndsWith(".odex", StringComparison.OrdinalIgnoreCase);
            // Matched by exact name, not extension: "Boot.img" matches, "recovery.img" does not.
            IsBootImage = Name.Equals("boot.img", StringComparison.OrdinalIgnoreCase);
            // The cast lets the conditional choose a subtype from the isDirectory argument, not
            // from what is on disk.
            SystemInfo = IsDirectory ? (FileSystemInfo)new DirectoryInfo(fileName) : new FileInfo(fileName);
        }
        #endregion

        #region Properties
        public bool IsApk { get { return isApk; } private set { isApk = value; } }

        public bool IsJar { get { return isJar; } private set { isJar = value; } }

        public bool IsOdex { get { return isOdex; } private set { isOdex = value; } }

        public bool IsBootImage { get { return isBootImage; } private set { isBootImage = value; } }

        public bool IsDirectory { get { return isDirectory; } private set { isDirectory = value; } }

        public string OutputDirectory { get { return outputDirectory; } set { outputDirectory = value; } }

        public string Name { get { return name; } private set { name = value; } }

        public string FileName { get { return fileName; } private set { fileName = value; } }

        public FileSystemInfo SystemInfo { get { return systemInfo; } private set { systemInfo = value; } }

        public ObservableCollection<RomItem> SubItems { get { return subItems; } private set { subItems = value; } }

        #endregion
    }
}
