/*
 * Holds the state behind the main view: the ROM folder names and patch zip names found in the
 * configured directories, the open tab models and the one currently shown. Commands bound from the
 * view open files in text editors, sign an APK beside the original, reboot the device through adb
 * in the background, apply a patch to the current ROM view, and open ROM or reference-update tabs.
 * Status text from any thread reaches the view because the constructor registers UpdateStatus with
 * StatusReport. Initialize fills the lists and loads plug-ins as a separate step after
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Input;
using System.Xml.Serialization;
using Soltemex.DroidBuilder.Common;
using Soltemex.DroidBuilder.Extensibility;
using Microsoft.Win32;
using Ionic.Zip;
using System.Windows;
using System.Threading;
using Soltemex.DroidBuilder.Properties;

namespace Soltemex.DroidBuilder
{
    public class DroidBuilderViewModel : NotifyPropertyChangedObject
    {
        #region Fields

        /// <summary>
        /// Backs IsLocked; changing it also swaps the application-wide mouse cursor.
        /// </summary>
        private bool _isLocked;
        private ViewModelBase _currentModel;

        #endregion

        #region Public Properties

        /// <summary>
        /// Get or set the Open command.
        /// </summary>
        public ICommand OpenCommand { get; private set; }

        /// <summary>
        /// Get or set the Sign command.
        /// </summary>
        public ICommand SignCommand { get; private set; }

        /// <summary>
        /// Get or set the Reboot command
        /// </summary>
        public ICommand RebootCommand { get; private set; }

        /// <summary>
        /// Get or set the ApplyPatch command.
        /// </summary>
        public ICommand ApplyPatchCommand { get; private set; }

        /// <summary>
        /// Get or set the ChangeDirectory command.
        /// </summary>
        public ICommand ChangeDirectoryCommand { get; private set; }

        /// <summary>
        /// Get or set the UpdateReference command.
        /// </summary>
        public ICommand UpdateReferenceCommand { get; private set; }

        /// <summary>
        /// Get or set whether the view is locked.
        /// </summary>
        public bool IsLocked
        {
            get { return _isLocked; }
            set
            {
                // The equality check skips redundant notifications and cursor resets when the same
                // value is set again.
                if (value != _isLocked)
                {
                    _isLocked = value;
                    OnPropertyChanged(() => IsLocked);

                    // OverrideCursor applies to the whole application; null gives control back to
                    // each element's own cursor.
                    Mouse.OverrideCursor = _isLocked ? Cursors.Wait : null;
                }
            }
        }

        /// <summary>
        /// Get the status infomation.
        /// </summary>
        public String StatusInfo { get; private set; }

        /// <summary>
        /// Get the patches.
        /// </summary>
        public ObservableCollection<string> Patches { get; private set; }

        /// <summary>
        /// Get the pulled directories.
        /// </summary>
        public ObservableCollection<string> Directories { get; private set; }

        /// <summary>
        /// Get the opened models.
        /// </summary>
        public ObservableCollection<ViewModelBase> Models { get; private set; }

        /// <summary>
        /// Get or set the current model.
        /// </summary>
        public ViewModelBase CurrentModel
        {
            get { return _currentModel; }
            set
            {
                _currentModel = value;
                OnPropertyChanged(() => CurrentModel);
                // IsRomView is derived from CurrentModel, so it is raised here too or bindings to
                // it would keep a stale value.
                OnPropertyChanged(() => IsRomView);
            }
        }

        /// <summary>
        /// A boolean value that determines whether is displaying the Rom View
        /// </summary>
        public bool IsRomView
        {
            get
            {
                // True only for a ROM directory tab, the same model type OnApplyPatchCommand
                // requires before it does anything.
                return CurrentModel is RomDirectoryViewModel;
            }
        }

        #endregion

        #region Initialization

        public DroidBuilderViewModel()
        {
            // Background work such as OnRebootCommand reports progress through StatusReport, which
            // now ends in UpdateStatus.
            StatusReport.SetReportAction(UpdateStatus);

            // Every command takes a string payload from the view; some handlers ignore it.
            OpenCommand = new DelegateCommand<String>(OnOpenCommand);
            SignCommand = new DelegateCommand<String>(OnSignCommand);
            RebootCommand = new DelegateCommand<String>(OnRebootCommand);
            ApplyPatchCommand = new DelegateCommand<String>(OnApplyPatchCommand);
            ChangeDirectoryCommand = new DelegateCommand<String>(OnChangeDirectoryCommand);
            UpdateReferenceCommand = new DelegateCommand<String>(OnUpdateReferenceCommand);

            // Created here so bindings see non-null collections before Initialize fills them.
            Models = new ObservableCollection<ViewModelBase>();
            Patches = new ObservableCollection<String>();
            Directories = new ObservableCollection<String>();
        }

        /// <summary>
        /// Initialize the instance.
        /// </summary>
        public void Initialize()
        {
            // Notify welcome
            UpdateStatus(Lang.Welcome);

            // Get the directories
            String romsDirectory = Util.RomsDirectory;
            String patchDirectory = Util.PatchDirectory;

            if (Directory.Exists(romsDirectory))
            {
                foreach (var dir in Directory.GetDirectories(romsDirectory))
                {
                    // Only the folder name is kept; OnChangeDirectoryCommand joins it back onto
                    // RomsDirectory.
                    Directories.Add(Path.GetFileName(dir));
                }
            }

            if (Directory.Exists(patchDirectory))
            {
                foreach (var file in Directory.GetFiles(patchDirectory, "*.zip"))
                {
                    // Only .zip names are kept; OnApplyPatchCommand joins the chosen name back
                    // onto PatchDirectory.
                    Patches.Add(Path.GetFileName(file));
                }
            }

            // Load the plug-ins
            if (Directory.Exists(Util.PluginDirectory))
            {
                foreach (var plugin in PluginManager.LoadPlugins())
                {
                    // Each plug-in receives this instance, so it can work with the same commands
                    // and collections the view uses.
                    plugin.Initialize(this);
                }
            }
        }

        #endregion

        #region Private Methods

        private void UpdateStatus(String status)
        {
            // Invoke blocks the caller until the UI thread has set the text, so this is callable
            // from background threads; StatusInfo has a plain setter, hence the manual
            // notification.
            Application.Current.Dispatcher.Invoke(new ThreadStart(() =>
            {
                StatusInfo = status;
                OnPropertyChanged(() => StatusInfo);
            }));
        }

        #endregion

        #region Commands

        /// <summary>
        /// Shared handler given to every tab as its CloseCommand; it only removes the model from
        /// Models.
        /// </summary>
        private void OnCloseCommand(ViewModelBase model)
        {
            Models.Remove(model);
        }

        #region ROMS

        #region Tools

        private void OnOpenCommand(string payload)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            if (dialog.ShowDialog() == true)
            {
                // The chosen file goes through the same path as items opened from a ROM view, so a
                // file that is already open is focused instead of opened twice.
                OnOpenItemCommand(new RomItem(false, dialog.FileName));
            }
        }

        private void OnSignCommand(string payload)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            if (dialog.ShowDialog() == true)
            {
                string apkFile = dialog.FileName;
                // Example: C:\apps\game.apk gives C:\apps\game_signed.apk in the same folder.
                string apkSignedFile = Path.Combine(
                    Path.GetDirectoryName(apkFile),
                    String.Format("{0}_signed{1}",
                        Path.GetFileNameWithoutExtension(apkFile),
                        Path.GetExtension(apkFile)));

                try
                {
                    Connector.SignApk(dialog.FileName, apkSignedFile);
                    MessageBox.Show(String.Format(Lang.Sign_Success_Message, Path.GetFileName(apkFile)), Lang.Sign_Title);
                }
                catch (Exception ex)
                {
                    // Failures are shown with the exception message and also appended to error.log
                    // by ExceptionLogger.
                    MessageBox.Show(String.Format(Lang.Sign_Failure_Message, Path.GetFileName(apkFile), ex.Message), Lang.Sign_Title);

                    ExceptionLogger.Log(ex);
                }
            }
        }

        private void OnRebootCommand(string rebootTo)
        {
            // Runs off the UI thread so the view stays responsive while adb runs.
            BackgroundRunner.Run(() =>
                {
                    StatusReport.Update(Lang.Device_Rebooting);
                    // rebootTo follows "reboot", so "recovery" gives " reboot recovery"; an empty
                    // payload adds nothing after reboot.
                    Connector.ExecuteCommand("adb", " reboot " + rebootTo);
                });
        }

        private void OnApplyPatchCommand(string patchName)
        {
            // Check if it is a valid package
            RomDirectoryViewModel rom = CurrentModel as RomDirectoryViewModel;
            string patchFile = Path.Combine(Util.PatchDirectory, patchName);

            // Nothing happens when the patch file is gone or the current tab is not a ROM
            // directory view.
            if (!File.Exists(patchFile) || null == rom)
            {
                return;
            }

            rom.ApplyPatch(patchFile);
        }

        #endregion

        private void OnChangeDirectoryCommand(string payload)
        {
            // Each call adds a new ROM tab, even for a folder already open, unlike the editor and
            // reference-update tabs, which are reused.
            String directoryName = Path.Combine(Util.RomsDirectory, payload);
            // The tab gets callbacks into this instance, so closing it or opening a file inside it
            // goes through OnCloseCommand and OnOpenItemCommand.
            RomDirectoryViewModel romViewModel = new RomDirectoryViewModel(directoryName) {
                Name = payload,
                CloseCommand = new DelegateCommand<ViewModelBase>(OnCloseCommand),
                OpenItemCommand = new DelegateCommand<RomItem>(OnOpenItemCommand)
            };

            Models.Add(romViewModel);
            CurrentModel = romViewModel;
        }

        private void OnUpdateReferenceCommand(string payload)
        {
            UpdateReferenceViewModel updateReferenceViewModel = null;
            // At most one reference-update tab is kept: an existing one is reused and only made
            // current.
            foreach (var model in Models)
            {
                if (model is UpdateReferenceViewModel)
                {
                    updateReferenceViewModel = model as UpdateReferenceViewModel;
                    break;
                }
            }

            if (null == updateReferenceViewModel)
            {
                updateReferenceViewModel = new UpdateReferenceViewModel() {
                    Name = "Update Reference",
                    CloseCommand = new DelegateCommand<ViewModelBase>(OnCloseCommand)
                };
                Models.Add(updateReferenceViewModel);
            }

            CurrentModel = updateReferenceViewModel;
        }

        private void OnOpenItemCommand(RomItem romItem)
        {
            // Directory items open nothing; only files get an editor.
            if (romItem.IsDirectory)
            {
                return;
            }

            TextEditorViewModel textEditorViewModel = null;
            foreach (var model in Models)
            {
                // File names are compared ignoring case, so C:\A.txt and c:\a.TXT reuse the same
                // editor tab.
                if (model is TextEditorViewModel &&
                    (model as TextEditorViewModel).FileName.Equals(romItem.FileName, StringComparison.InvariantCultureIgnoreCase))
                {
                    textEditorViewModel = model as TextEditorViewModel;
                    break;
                }
            }

            if (null == textEditorViewModel)
            {
                textEditorViewModel = new TextEditorViewModel(romItem.FileName)
                {
                    Name = Path.GetFileName(romItem.FileName),
                    CloseCommand = new DelegateCommand<ViewModelBase>(OnCloseCommand)
                };
                Models.Add(textEditorViewModel);
            }

            // Whether found or new, the editor becomes the shown tab.
            CurrentModel = textEditorViewModel;
        }

        #endregion

        #endregion
    }
}
