using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Input;
using Soltemex.DroidBuilder.Common;
using Soltemex.DroidBuilder.Helpers;

namespace Soltemex.DroidBuilder
{
    /// <summary>
    /// The tab of a ROM folder. It holds the folder as a tree of RomItem and runs the tools on it.
    /// </summary>
    public class RomDirectoryViewModel : ViewModelBase
    {
        #region Fields

        private ObservableCollection<RomItem> _items;

        #endregion

        #region Initialization

        public RomDirectoryViewModel(string directoryName)
            : base(false, false, false)
        {
            DirectoryName = directoryName;

            DeodexCommand = new DelegateCommand<string>(OnDeodexCommand);
            DexoptCommand = new DelegateCommand<string>(OnDexoptCommand);
            BuildCommand = new DelegateCommand<string>(OnBuildCommand);
            DecompileCommand = new DelegateCommand<RomItem>(OnDecompileCommand);
            InstallFrameworkCommand = new DelegateCommand<RomItem>(OnInstallFrameworkCommand);

            LoadItems();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Get the full path of the ROM folder.
        /// </summary>
        public string DirectoryName { get; private set; }

        /// <summary>
        /// Get the files and folders at the top of the ROM folder.
        /// </summary>
        public ObservableCollection<RomItem> Items
        {
            get { return _items; }
            private set
            {
                _items = value;
                OnPropertyChanged(() => Items);
            }
        }

        /// <summary>
        /// Get or set the command run with the RomItem of a double-clicked row, set by the shell.
        /// </summary>
        public ICommand OpenItemCommand { get; set; }

        /// <summary>
        /// Get the Deodex command.
        /// </summary>
        public ICommand DeodexCommand { get; private set; }

        /// <summary>
        /// Get the Dexopt command, with the payload "device" or "emulator".
        /// </summary>
        public ICommand DexoptCommand { get; private set; }

        /// <summary>
        /// Get the Build command.
        /// </summary>
        public ICommand BuildCommand { get; private set; }

        /// <summary>
        /// Get the Decompile command of an apk row.
        /// </summary>
        public ICommand DecompileCommand { get; private set; }

        /// <summary>
        /// Get the Install framework command of an apk row.
        /// </summary>
        public ICommand InstallFrameworkCommand { get; private set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Extract a patch archive over the folder, replacing the files it holds.
        /// </summary>
        public void ApplyPatch(string zipFile)
        {
            BackgroundRunner.Run(() =>
            {
                PackageHelper.Extract(zipFile, DirectoryName);
                LoadItems();
            });
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Read the folder again. A new collection is set, so this may run on any thread.
        /// </summary>
        private void LoadItems()
        {
            ObservableCollection<RomItem> items = new ObservableCollection<RomItem>();
            AddItems(DirectoryName, items);
            Items = items;
        }

        private static void AddItems(string directory, ObservableCollection<RomItem> items)
        {
            foreach (string subDirectory in Directory.GetDirectories(directory))
            {
                RomItem item = new RomItem(true, subDirectory);
                AddItems(subDirectory, item.SubItems);
                items.Add(item);
            }

            foreach (string file in Directory.GetFiles(directory))
            {
                items.Add(new RomItem(false, file));
            }
        }

        #endregion

        #region Commands

        private void OnDeodexCommand(string payload)
        {
            BackgroundRunner.Run(() =>
            {
                DeodexHelper.DoDeodex(DirectoryName);
                LoadItems();
            });
        }

        private void OnDexoptCommand(string payload)
        {
            BackgroundRunner.Run(() =>
            {
                DeodexHelper.DoDexopt(DirectoryName, "/data/local/tmp", payload == "emulator");
                LoadItems();
            });
        }

        private void OnBuildCommand(string payload)
        {
            BackgroundRunner.Run(() => PackageHelper.Create(DirectoryName, DirectoryName + ".zip"));
        }

        private void OnDecompileCommand(RomItem item)
        {
            BackgroundRunner.Run(() =>
            {
                string outputDirectory = Path.Combine(Util.TempDirectory, Path.GetFileNameWithoutExtension(item.FileName));
                StatusReport.Update(Connector.Apktool(item.FileName, outputDirectory));
                item.OutputDirectory = outputDirectory;
            });
        }

        private void OnInstallFrameworkCommand(RomItem item)
        {
            BackgroundRunner.Run(() => StatusReport.Update(Connector.ApktoolInstall(item.FileName)));
        }

        #endregion
    }
}
