/*
 * Lets the user choose drives and partitions to erase, then copies that choice from the shared
 * DriveList control into the DiskErase singleton and adds or removes the disk erase task.
 * ApplyChanges asks for confirmation through TotalEraseDialog, either once for TotalErase or for
 * the first selected item that can only be destroyed offline. The static checkOnce flag makes sure
 * the per-item dialog appears at most once per call. Next_clicked goes on to the method chooser
 * when ApplyChanges succeeds and navigates back to this page when it does not.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

using FunctionNano;


using OOSoftware.Shared.Lib.UI.Support;

using SafeEraseGUI.UI.Controls.Main;
using SafeEraseGUI.UI.Controls.Support;

using SafeEraseResources;

namespace QUALERIO
{
    /// <summary>
    /// Interaction logic for DelDrivesPage.xaml
    /// </summary>
    public partial class DelDrivesPage : Page
    {
        #region Fields

        /// <summary>
        /// Static selection that reload hands to each new DriveList it builds.
        /// </summary>
        public static ObservableCollection<XmlFileSystemObject> SelectedDrives = [];
        public static bool checkOnce;
        /// <summary>
        /// Each constructor call overwrites this, so it always refers to the most recently created
        /// page.
        /// </summary>
        public static DelDrivesPage? DrivesPage;

        #endregion Fields

        #region Constructors

        public DelDrivesPage()
        {
            InitializeComponent();

            DrivesPage = this;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Null when no DriveList has been created yet; ApplyChanges then adds nothing.
        /// </summary>
        public static Collection<XmlFileSystemObject>? UserSelectedFileSystemObjects => DriveList.drives?.SelectedDrivesAndPartitions;

        public static int HelpTopicId => 4;

        #endregion Properties

        #region Methods

        /// <summary>
        /// Swaps the current DriveList for a new one. DriveList.drives must be a child of
        /// DrivesGrid: otherwise IndexOf returns -1 and RemoveAt throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void reload()
        {
            var i = DrivesGrid.Children.IndexOf(DriveList.drives);
            this.DrivesGrid.Children.RemoveAt(i);
            DriveList newList = new(true, SelectedDrives);
            this.DrivesGrid.Children.Add(newList);

            // Displays this UserControl below the list added before
            if (DrivesGrid.RowDefinitions.Count > 0)
                Grid.SetRow(newList, DrivesGrid.RowDefinitions.Count - 1);
        }

        public void Next_clicked()
        {
            // On failure, navigating to this same page keeps the user here with the current
            // selection.
            if (ApplyChanges())
            {
                MainWindow.main?._mainFrame.Navigate(new MethodChooserPage());
            }
            else
            {
                MainWindow.main?._mainFrame.Navigate(this);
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
                // An ArgumentOutOfRangeException while setting up the toolbar is ignored, so the
                // page still loads.
                try
                {
                    ToolbarControl.SetTitle(Strings.Del_drives);
                    ToolbarControl.SetExplanation(StringHelper.CreateExplanation(Strings.DescDrives, Strings.DescChooseMethod, Strings.DescSetTotalErase, Strings.DescChooseMethodOrGoBack));
                    ToolbarControl.ShowControls(false);
                }
                catch (ArgumentOutOfRangeException)
                {
                }
            }
        }

        // Clear user selection
        // Make sure user selection is in synch with the ConfigData.SelectedCollection
        public bool ApplyChanges()
        {
            // Reset on every call. It is cleared once any confirmation dialog has been accepted,
            // so later items skip CheckForSystemDrive.
            checkOnce = true;
            if (SettingClass.TotalErase == true && !FunctionNano.Helper.AmIPE())
            {
                var totalErase = new TotalEraseDialog(isTotalErase: true);
                var result = totalErase.ShowDialog();
                // ShowDialog returns bool?, and only an explicit false cancels; null counts as
                // confirmed.
                if (result == false)
                {
                    return false;
                }
                else
                {
                    checkOnce = false;
                }
            }
            // Rebuilt from scratch so DiskErase holds exactly the current selection.
            DiskErase.Instance.ClearUserSelectedItems();

            if (UserSelectedFileSystemObjects != null)
            {
                foreach (XmlFileSystemObject selectedItem in UserSelectedFileSystemObjects)
                {
                    if (checkOnce && !FunctionNano.Helper.AmIPE())
                    {
                        if (!CheckForSystemDrive(selectedItem))
                        {
                            // Returning here leaves DiskErase with the items added before this
                            // one, and the task list is not updated.
                            return false;
                        }
                    }
                    DiskErase.Instance.AddUserSelectedFileSystemObject(selectedItem);
                }
            }
            if (DiskErase.Instance.UserSelectedItemCount > 0)
            {
                // If the task cannot be added, the selection is dropped so no items remain without
                // a task.
                if (!TasksToExecute.Add(DiskEraseTask.Instance))
                {
                    DiskErase.Instance.ClearUserSelectedItems();
                    return false;
                }
            }
            else if (DiskErase.Instance.UserSelectedFileSystemObjects.Count == 0)
            {
                TasksToExecute.Remove(DiskEraseTask.Instance);
            }

            if (MainWindow.main is not null) MainWindow.main.IsDirty = false;
            return true;
        }

        private static bool CheckForSystemDrive(XmlFileSystemObject o)
        {
            // Throws when there is no drive list or it has no partitions, even when the item is a
            // partition.
            ObservableCollection<XmlFileSystemObject>? partitions = DriveList.drives?.partitions ?? throw new NullReferenceException(nameof(DriveList.drives.partitions));

            if (o.ObjectType == XmlFileSystemObjectType.Disk)
            {
                // For a whole disk, the first partition with the same DiskId that is only
                // destroyable offline triggers one dialog for the disk. The remaining partitions
                // are not checked.
                foreach (XmlFileSystemObject partition in partitions)
                {
                    if (partition.DiskId == o.DiskId && partition.IsOnlyDestructableOffline)
                    {
                        var dialog = new TotalEraseDialog(false);
                        checkOnce = false;
                        var result = dialog.ShowDialog();
                        if (result == false)
                        {
                            return false;
                        }
                        return true;
                    }
                }
                return true;
            }
            // Partition has been chosen
            else if (o.IsOnlyDestructableOffline == true)
            {
                // A partition chosen by itself gets the same dialog and follows the same rule for
                // cancelling.
                var dialog = new TotalEraseDialog(false);
                checkOnce = false;
                var result = dialog.ShowDialog();
                if (result == false)
                {
                    return false;
                }
                return true;
            }
            return true;
        }
        public void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            // Refreshes this page first, then passes the click to the drive list so it can reload
            // its own contents.
            this.Refresh();
            DriveList.drives?.RefreshButton_Click(sender, e);
        }

        #endregion Methods
    }
}
