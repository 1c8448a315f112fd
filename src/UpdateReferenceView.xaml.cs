/*
 * Holds the code-behind for a view and the view model behind it. The view model gathers a
 * directory and two resource definition files through dialogs. It then runs
 * UpdateReferenceHelper.UpdateReference on a background thread. The results come back as a text
 * table in Output, and its change notifications refresh the bound view. IsSearchOnly is passed
 * through unchanged to that helper call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using Soltemex.DroidBuilder.Common;
using Soltemex.DroidBuilder.Helpers;
using Microsoft.Win32;
using System.Threading;

namespace Soltemex.DroidBuilder {
  /// <summary>
  /// Interaction logic for UpdateReferenceView.xaml
  /// </summary>
  public partial class UpdateReferenceView : System.Windows.Controls.UserControl {
    public UpdateReferenceView() {
      InitializeComponent();
    }
  }

  public class UpdateReferenceViewModel : ViewModelBase {
    private bool _isSearchOnly;
    private string _targetDirectory;
    private string _originalDefinition;
    private string _targetDefinition;
    private string _output;

    public UpdateReferenceViewModel() :base(false, false, false) {
      BrowseDirectoryCommand = new DelegateCommand<string>(this.OnBrowseDirectoryCommand);
      BrowseOriginalDefinitionCommand = new DelegateCommand<string>(this.OnBrowseOriginalDefinitionCommand);
      BrowseTargetDefinitionCommand = new DelegateCommand<string>(this.OnBrowseTargetDefinitionCommand);
      SearchCommand = new DelegateCommand<string>(this.OnSearchCommand);
    }

    public ICommand BrowseDirectoryCommand { get; set; }
    public ICommand BrowseOriginalDefinitionCommand { get; set; }
    public ICommand BrowseTargetDefinitionCommand { get; set; }
    public ICommand SearchCommand { get; set; }

    public bool IsSearchOnly {
      get { return _isSearchOnly; }
      set
      {
        _isSearchOnly = value;
        OnPropertyChanged(() => IsSearchOnly);
      }
    }
    public string TargetDirectory {
      get { return _targetDirectory; }
      set
      {
        _targetDirectory = value;
        OnPropertyChanged(() => TargetDirectory);
      }
    }

    public string OriginalDefinition {
      get { return _originalDefinition; }
      set
      {
        _originalDefinition = value;
        OnPropertyChanged(() => OriginalDefinition);
      }
    }

    public string TargetDefinition {
      get { return _targetDefinition; }
      set
      {
        _targetDefinition = value;
        OnPropertyChanged(() => TargetDefinition);
      }
    }

    public string Output {
      get { return _output; }
      set
      {
        _output = value;
        OnPropertyChanged(() => Output);
      }
    }

    /// <summary>
    /// A WinForms folder dialog is used here, while the two file pickers use the WPF dialog.
    /// </summary>
    private void OnBrowseDirectoryCommand(string payload) {
      using (FolderBrowserDialog dialog = new FolderBrowserDialog()) {
        if (dialog.ShowDialog() == DialogResult.OK) {
          TargetDirectory = dialog.SelectedPath;
        }
      }
    }
    private void OnBrowseOriginalDefinitionCommand(string payload) {
      Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
      if (dialog.ShowDialog().GetValueOrDefault()) {
        OriginalDefinition = dialog.FileName;
      }
    }
    private void OnBrowseTargetDefinitionCommand(string payload) {
      Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
      if (dialog.ShowDialog().GetValueOrDefault()) {
        TargetDefinition = dialog.FileName;
      }
    }
    private void OnSearchCommand(string payload) {
      // A file path that does not exist fails the check just as an empty one does.
      if ( !System.IO.Directory.Exists(TargetDirectory) || !System.IO.File.Exists(OriginalDefinition) || !System.IO.File.Exists(TargetDefinition)) {
        System.Windows.MessageBox.Show("Please select directory and resource definition file.");
        return;
      }

      // The lambda reads the properties when the thread runs, not when the command fired. The
      // thread is a background thread, so it does not keep the process alive on exit.
      Thread thread = new Thread(() => {
        var results = UpdateReferenceHelper.UpdateReference(TargetDirectory, OriginalDefinition, TargetDefinition, IsSearchOnly);
        UpdateOutput(results);
      } ) { IsBackground = true };
      thread.Start();
    }

    private void UpdateOutput(IEnumerable<ResourceReference> results) {
      var builder = new System.Text.StringBuilder();
      builder.Append("Update result:\r\n");
      foreach (var item in results) {
        // Columns are padded to 12 and 40 characters, and hex values use at least 8 digits. For
        // example, a Value of 0x7f020001 prints as 0x7F020001. An UpdatedValue of zero prints
        // dashes instead of a number.
        builder.AppendFormat("{0,-12}{1,-40}\t0x{2,-12:X8}\t{3}\r\n", item.Type, item.Name, item.Value, item.UpdatedValue == 0L ? "----------" : "0x" + item.UpdatedValue.ToString("X8"));

      }
      // This assignment runs on the worker thread, not the UI thread.
      Output = builder.ToString();
    }
  }
}
