using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using FunctionNano;
using System.Collections.ObjectModel;
using SafeEraseResources;
using SafeEraseGUI.UI;
using SafeEraseGUI.UI.Controls.Main;

using OOSoftware.Shared.Lib.UI.Support;

namespace QUALERIO
{
	/// <summary>
	/// Interaction logic for DelFreeSpacePage.xaml
	/// </summary>
	public partial class DelFreeSpacePage : Page
    {
        /// <summary>
        /// Set by the constructor, so it refers to the most recently constructed page; other code
        /// can reach the page through it.
        /// </summary>
        public static DelFreeSpacePage FreeSpacePage;

        /// <summary>
        /// Static, so the drive selection outlives any single page instance and is handed to each
        /// new DriveList built by reload.
        /// </summary>
        public static ObservableCollection<XmlFileSystemObject> SelectedDrives = new ObservableCollection<XmlFileSystemObject>();

        public static int HelpTopicId
        {
            get
            {
                return 7;
            }
        }
        
        /// <summary>
        /// Constructor method
        /// </summary>
        public DelFreeSpacePage()
		{
			
			this.InitializeComponent();
            FreeSpacePage = this;
		}

        /// <summary>
        /// This handler is called every time the page is shown
        /// </summary>
        /// <param name="sender"> The object that initiates the call to Page_Loaded</param>
        /// <param name="e"> The event that initiates the call to Page_Loaded</param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            using (WaitCursor cursor = new WaitCursor())
            {

                try
                {
                    ToolbarControl.SetTitle(Strings.Del_free_space);
                    ToolbarControl.SetExplanation(Strings.DescFreeSpace);
                    ToolbarControl.ShowControls(false);
                }
                catch (ArgumentOutOfRangeException ae)
                {
                }
            }
        }

        /// <summary>
        /// Reloads the page
        /// </summary>
        public void reload()
        {
            // IndexOf returns -1 if DriveList.drives is not a child of this grid, and RemoveAt(-1)
            // then throws ArgumentOutOfRangeException.
            int index = DrivesGrid.Children.IndexOf(DriveList.drives);
            DrivesGrid.Children.RemoveAt(index);
            DriveList newList = new DriveList(true, SelectedDrives);
            DrivesGrid.Children.Add(newList);
            // The new list goes into the last row when rows are defined; with none it stays in row
            // 0.
            if (DrivesGrid.RowDefinitions.Count > 0)
                Grid.SetRow(newList, DrivesGrid.RowDefinitions.Count - 1);
        }


        /// <summary>
        /// Hands the selected drives to the free space wiping task
        /// and adds it to the tasks to execute
        /// </summary>
        /// <returns> false if the task could not be added, otherwise true </returns>
        public bool ApplyChanges()
        {
            using (WaitCursor cursor = new WaitCursor())
            {
                // The shared task is emptied first so drives deselected since the last call do not
                // remain in it.
                FreeSpaceWipingTask.Instance.UserSelectedFileSystemObjects.Clear();
                if (UserSelectedFileSystemObjects != null)
                {
                    foreach (XmlFileSystemObject o in UserSelectedFileSystemObjects)
                    {
                        FreeSpaceWipingTask.Instance.UserSelectedFileSystemObjects.Add(o);
                    }
                }

                // A task with no drives is never queued; instead any earlier queued copy is
                // removed.
                if (FreeSpaceWipingTask.Instance.UserSelectedFileSystemObjects.Count > 0)
                {
                    // When the queue refuses the task, its drive list is emptied again so the
                    // singleton carries no selection that will not run.
                    if (!TasksToExecute.Add(FreeSpaceWipingTask.Instance))
                    {
                        FreeSpaceWipingTask.Instance.UserSelectedFileSystemObjects.Clear();
                        return false;
                    }
                }
                else
                {
                    if (FreeSpaceWipingTask.Instance.UserSelectedFileSystemObjects.Count == 0)
                        TasksToExecute.Remove(FreeSpaceWipingTask.Instance);
                }

                // Only reached when the task list matches the selection, so the window is no
                // longer marked as having unsaved changes.
                if (MainWindow.main != null)
                    MainWindow.main.IsDirty = false;

                return true;
            }
        }

        public Collection<XmlFileSystemObject> UserSelectedFileSystemObjects
        {
            get
            {
                // Returns null when no drive list exists yet; ApplyChanges treats that as an empty
                // selection.
                if (DriveList.drives == null)
                    return null;

                return DriveList.drives.SelectedPartitions;
            }
        }

        /// <summary>
        /// This method is called when the next button is pressed
        /// </summary>
        public void Next_clicked()
        {
            using (WaitCursor cursor = new WaitCursor())
            {
                // On failure the frame stays on this page instead of moving to the method chooser.
                if (!ApplyChanges())
                {
                    MainWindow.main?._mainFrame.Navigate(this);
                    return;
                }

                MainWindow.main?._mainFrame.Navigate(new MethodChooserPage());
            }
        }

        public static void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            DriveList.drives?.RefreshButton_Click(sender, e);
        }
    }
}
