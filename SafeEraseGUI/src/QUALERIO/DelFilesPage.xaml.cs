/*
 * Collects files and folders for deletion in a FilesCollectionViewModel bound as DataContext.
 * Paths come from drag-and-drop, a file dialog or a folder picker, and each source starts the same
 * BackgroundWorker. While the worker runs, the buttons and list are disabled and progress is
 * shown. RunWorkerCompleted either starts another run for drops that arrived while busy, or posts
 * DataToUI, which restores the controls. ApplyChanges turns each model row into an
 * XmlFileSystemObject in the DeleteFilesFolders singleton and adds or removes its engine task
 * before Next_clicked navigates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using FunctionNano;

using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Dialogs;


using OOSoftware.Shared.Lib.UI.Support;

using SafeEraseGUI.UI.Controls.Main;
using SafeEraseGUI.UI.Controls.Support;

using SafeEraseResources;

namespace QUALERIO
{
    /// <summary>
    /// Interaction logic for DelFilesPage.xaml
    /// </summary>
    public partial class DelFilesPage : Page
    {
        #region Fields

        private readonly List<FileSystemObjectDataGridViewRow> Files = [];

        #endregion Fields

        /// <summary>
        /// One worker serves drop, file dialog and folder dialog; paths dropped while it is busy
        /// wait in droppedWhileBusy and are added when the running job completes.
        /// </summary>
        private BackgroundWorker backgroundWorker = new();
        /// <summary>
        /// Filled only by StackPanel_Drop while the worker is busy, and emptied when
        /// RunWorkerCompleted starts a run for those paths.
        /// </summary>
        private readonly List<string> droppedWhileBusy = [];
        FilesCollectionViewModel? model;

        #region Constructors

        public DelFilesPage()
        {
            InitializeComponent();
            // Every later use of the model dereferences it with !, relying on this assignment.
            model = new FilesCollectionViewModel();
            DataContext = model;
            // Cancellation is needed so cancelBGWorker can stop DoWork between paths.
            this.backgroundWorker.WorkerSupportsCancellation = true;
            this.backgroundWorker.DoWork += this.backgroundWorker_DoWork;
            this.backgroundWorker.RunWorkerCompleted += this.backgroundWorker_RunWorkerCompleted;
        }

        #endregion Constructors

        #region Methods

        public static int HelpTopicId => 2;

        // Clear user selection
        public bool ApplyChanges()
        {
            using (new WaitCursor())
            {
                // Rebuilt from the model on every call so DeleteFilesFolders mirrors the list
                // exactly.
                DeleteFilesFolders.Instance.ClearUserSelectedItems();
                foreach (var f in model!.Files)
                {
                    // The full path is the row's folder and name joined by a backslash, e.g.
                    // "C:\Data" and "a.txt" become "C:\Data\a.txt".
                    XmlFileSystemObject item = new()
                    {
                        ObjectType = f.ObjectType,
                        ObjectPath = f.FileSystemObjectPath + "\\" + f.FileSystemObjectName,
                        Size = f.FileSystemObjectSize
                    };
                    DeleteFilesFolders.Instance.AddUserSelectedFileSystemObject(item);
                }
                if (DeleteFilesFolders.Instance.UserSelectedItemCount > 0)
                {
                    // If the engine task cannot be added, the selection is cleared and the caller
                    // stays on the page.
                    if (!TasksToExecute.Add(DeleteFilesFolders.Instance.EngineTask))
                    {
                        DeleteFilesFolders.Instance.ClearUserSelectedItems();
                        return false;
                    }
                }
                else if (DeleteFilesFolders.Instance.UserSelectedFileSystemObjects.Count == 0)
                {
                    TasksToExecute.Remove(DeleteFilesFolders.Instance.EngineTask);
                }
                if (MainWindow.main is not null) MainWindow.main.IsDirty = false;
                DragDropPanel.Visibility = Visibility.Visible;
                return true;
            }
        }

        private void StackPanel_Drop(object sender, System.Windows.DragEventArgs e)
        {
            // Drops that carry no file paths are ignored and change nothing on the page.
            if (!e.Data.GetDataPresent(DataFormats.FileDrop)) return;
            var droppedPaths = (string[]?)e.Data.GetData(DataFormats.FileDrop);
            // These controls stay disabled until DataToUI runs after the worker finishes.
            AddFileButton.IsEnabled = false;
            AddFolderButton.IsEnabled = false;
            RemoveFileButton.IsEnabled = false;
            FilesList.IsEnabled = false;

            if (CustomProgress.customProgress != null)
                CustomProgress.customProgress.Visibility = Visibility.Visible;
            Progressparent.Visibility = Visibility.Visible;
            Helper.DisableNextButton();
            // If the worker is busy, the paths wait for the running job to complete.
            if (backgroundWorker.IsBusy != true)
            {
                DragDropPanel.Visibility = Visibility.Collapsed;
                // Start the asynchronous operation.
                if (!backgroundWorker.IsBusy)
                    backgroundWorker.RunWorkerAsync(droppedPaths);
                if (MainWindow.main is not null) MainWindow.main.IsDirty = true;
            }
            else if (droppedPaths != null)
                droppedWhileBusy.AddRange(droppedPaths);
        }
        private void AddFileButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofnFileDialog = new()
            {
                Multiselect = true
            };
            ofnFileDialog.Title = Strings.AddFiles;
            ofnFileDialog.DereferenceLinks = false;
            var result = ofnFileDialog.ShowDialog();
            // Only an explicit OK continues; cancel or closing the dialog returns before any
            // control is disabled.
            if (result != true) return; // User selected cancel
            AddFileButton.IsEnabled = false;
            AddFolderButton.IsEnabled = false;
            RemoveFileButton.IsEnabled = false;
            FilesList.IsEnabled = false;

            if (CustomProgress.customProgress != null)
                CustomProgress.customProgress.Visibility = Visibility.Visible;
            Progressparent.Visibility = Visibility.Visible;
            Helper.DisableNextButton();
            // Only an idle worker takes the dialog. Unlike drops, dialog selections made while
            // busy are not queued.
            if (backgroundWorker.IsBusy != true)
            {
                DragDropPanel.Visibility = Visibility.Collapsed;
                // Start the asynchronous operation.
                if (!backgroundWorker.IsBusy)
                    backgroundWorker.RunWorkerAsync(ofnFileDialog);
                if (MainWindow.main is not null) MainWindow.main.IsDirty = true;
            }
        }

        private void AddFolderButton_Click(object sender, RoutedEventArgs e)
        {
            // On older Windows versions the folder button does nothing.
            if (!OperatingSystem.IsWindowsVersionAtLeast(10))
                return;

            var fileDialog = new CommonOpenFileDialog()
            {
                IsFolderPicker = true,
                Multiselect = true,
                NavigateToShortcut = false
            };

            // Only Cancel ends early; any other result goes on to start the worker.
            if (fileDialog.ShowDialog() == CommonFileDialogResult.Cancel)
                return; // User selected cancel

            AddFileButton.IsEnabled = false;
            AddFolderButton.IsEnabled = false;
            RemoveFileButton.IsEnabled = false;
            FilesList.IsEnabled = false;

            if (CustomProgress.customProgress != null)
                CustomProgress.customProgress.Visibility = Visibility.Visible;
            Progressparent.Visibility = Visibility.Visible;
            Helper.DisableNextButton();
            if (backgroundWorker.IsBusy != true)
            {
                DragDropPanel.Visibility = Visibility.Collapsed;
                backgroundWorker.RunWorkerAsync(fileDialog);
                if (MainWindow.main is not null) MainWindow.main.IsDirty = true;
            }
        }

        public void Delete()
        {
            using (new WaitCursor())
            {
                // SelectedItems is copied into an array first, because removing rows from the
                // model changes the live selection during enumeration.
                foreach (var curInst in ((object[])([.. FilesList.SelectedItems])).Cast<FileSystemObjectDataGridViewRow>())
                    model!.Files.Remove(curInst);

                // Test if the list is empty and set the initial state
                if (FilesList.Items.Count == 0)
                {
                    // An empty list returns the page to its start state: no Next, no remove, drop
                    // panel shown, not dirty.
                    Helper.DisableNextButton();
                    if (MainWindow.main is not null) MainWindow.main.IsDirty = false;
                    RemoveFileButton.IsEnabled = false;
                    DragDropPanel.Visibility = Visibility.Visible;
                }
            }
        }

        private void RemoveFileFolderButton_Click(object sender, RoutedEventArgs e)
        {
            using (new WaitCursor())
            {
                // Same removal as Delete, but the emptiness check below uses the model instead of
                // the grid's items.
                foreach (var curInst in ((object[])[.. FilesList.SelectedItems]).Cast<FileSystemObjectDataGridViewRow>())
                    model!.Files.Remove(curInst);

                // Test if the list is empty and set the initial state
                if (model!.Files.Count == 0)
                {
                    Helper.DisableNextButton();
                    if (MainWindow.main is not null) MainWindow.main.IsDirty = false;
                    RemoveFileButton.IsEnabled = false;
                    DragDropPanel.Visibility = Visibility.Visible;
                }
            }
        }

        public void SelectAll()
        {
            using (new WaitCursor())
            {
                FilesList.SelectAll();
            }
        }

        public void cancelBGWorker()
        {
            if (backgroundWorker != null)
            {
                // CancelAsync only sets CancellationPending; DoWork notices it before the next
                // path, so the current path still finishes.
                backgroundWorker.CancelAsync();
            }
        }

        /// <summary>
        /// Adds the dropped paths, or the ones chosen in the file or folder dialog, to the list.
        /// </summary>
        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The argument type decides where the paths come from: a drop passes string[] and the
            // dialogs pass themselves. Any other argument yields no paths.
            IEnumerable<string> paths = e.Argument switch
            {
                string[] dropped => dropped,
                OpenFileDialog fileDialog => fileDialog.FileNames,
                CommonOpenFileDialog folderDialog => folderDialog.FileNames,
                _ => []
            };

            foreach (var path in paths)
            {
                // Checked before each path; a cancelled run stops without adding the remaining
                // paths.
                if (backgroundWorker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                // Existing directories go to AddFolderToList; every other path, including ones
                // that no longer exist, goes to AddFileToList.
                if (Directory.Exists(path))
                    model!.AddFolderToList(path);
                else
                    model!.AddFileToList(path);
            }
        }

        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A cancelled run returns here, so neither queued drops nor DataToUI are processed.
            if (e.Cancelled)
                return;
            // The error is shown, but processing goes on so the controls are still restored.
            if (e.Error != null)
                new ErrorForm(e.Error.Message).Show();
            if (droppedWhileBusy.Count > 0)
            {
                // ToArray takes a snapshot before Clear, so the new run keeps its paths. Returning
                // skips DataToUI until that run completes too.
                backgroundWorker.RunWorkerAsync(droppedWhileBusy.ToArray());
                droppedWhileBusy.Clear();
                return;
            }
            if (backgroundWorker != null)
            {
                // DataToUI is queued on the dispatcher rather than run directly.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render,
                  new System.Action(() => DataToUI()));
            }
        }

        private void DataToUI()
        {
            Files.Clear();
            AddFileButton.IsEnabled = true;
            AddFolderButton.IsEnabled = true;
            // Remove is enabled only when rows are still selected after the reload.
            RemoveFileButton.IsEnabled = FilesList.SelectedItems.Count > 0;
            FilesList.IsEnabled = true;

            if (CustomProgress.customProgress != null)
                CustomProgress.customProgress.Visibility = Visibility.Collapsed;
            Progressparent.Visibility = Visibility.Collapsed;
            Helper.EnableNextButton();
        }

        public void Next_clicked()
        {
            using (new WaitCursor())
            {
                if (ApplyChanges())
                {
                    if (MainWindow.main is not null) MainWindow.main._mainFrame.Navigate(new MethodChooserPage());
                }
                else
                {
                    if (MainWindow.main is not null) MainWindow.main._mainFrame.Navigate(this);
                }
            }
        }

        /// <summary>
        /// Handles Loaded event of page object
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event object</param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            using (new WaitCursor())
            {
                try
                {
                    ToolbarControl.SetTitle(Strings.Del_files);
                    ToolbarControl.SetExplanation(StringHelper.CreateExplanation(Strings.DescFiles, Strings.DescChooseMethod, Strings.DescChooseMethodOrGoBack));
                    ToolbarControl.ShowControls(false);

                    // A start from the file shredder replaces the explanation set just above with
                    // a dedicated one.
                    if (FunctionNano.Config.CommandLineArgs.StartedFromFileShredder)
                    {
                        ToolbarControl.SetExplanation(Strings.DescFileshredder);
                    }
                    else
                    {
                        ToolbarControl.SetExplanation(StringHelper.CreateExplanation(Strings.DescFiles, Strings.DescChooseMethod, Strings.DescChooseMethodOrGoBack));
                    }

                    // When the page is shown again with rows already listed, the drop panel stays
                    // hidden.
                    if (model?.Files.Count > 0)
                    {
                        DragDropPanel.Visibility = Visibility.Collapsed;
                    }
                }
                catch (ArgumentOutOfRangeException)
                {
                }
            }
        }
        public void RefreshButton_Click(object sender, RoutedEventArgs e) => this.Refresh();

        private void DataGridRow_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Default processing if we are selecting an item
            if (e.LeftButton == MouseButtonState.Pressed)
                return;
            // Only the left button gets normal row handling; every other button press is marked
            // handled and so suppressed.
            if (e.RightButton == MouseButtonState.Pressed)
                e.Handled = true;
            else
                e.Handled = true;
        }

        private void DragDropPanel_DragOver(object sender, System.Windows.DragEventArgs e)
        {
            // Offers a copy effect only for file drops; everything else shows no drop effect.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = System.Windows.DragDropEffects.Copy;
                e.Handled = true;
            }
            else
            {
                e.Effects = System.Windows.DragDropEffects.None;
            }
        }

        private void FilesList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps the remove button in step with the grid selection.
            RemoveFileButton.IsEnabled = FilesList.SelectedItems.Count > 0;
        }

        #endregion Methods
    }
}
