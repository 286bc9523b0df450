/*
 * Lets the user pick Windows and program-data cleanup actions from eight check boxes and turns the
 * picks into queued tasks. The constructor stores each task's Id in its box's Tag. The Checked and
 * Unchecked handlers keep selectedActions in step with the boxes and switch the next button and
 * the window's IsDirty flag. Check all and Uncheck all swap visibility and set every box, and the
 * UnCheckAll flag decides whether an Uncheck all click clears the boxes. ApplyChanges adds every
 * child task of the engine task whose Id was selected to TasksToExecute, and Next_clicked runs it
 * before moving to MethodChooserPage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using FunctionNano;
using System.Collections.ObjectModel;
using SafeEraseResources;
using SafeEraseGUI.UI;
using FunctionNative;
using SafeEraseGUI.UI.Controls.Main;

using OOSoftware.Shared.Lib.UI.Support;

namespace QUALERIO
{
    /// <summary>
    /// Interaction logic for DelWinProgDataPage.xaml
    /// </summary>
    public partial class DelWinProgDataPage : Page
    {
        /// <summary>
        /// True after CheckAll has checked every box, and after a reload while Uncheck all is shown;
        /// UncheckAll_Click then clears them all. Any single uncheck resets it to false.
        /// </summary>
        private bool UnCheckAll = false;

        /// <summary>
        /// Holds the Tag Guid of each checked box; it is filled and emptied only by the box
        /// handlers and UncheckAll_Click, and read by ApplyChanges.
        /// </summary>
        private Collection<Guid> selectedActions = new Collection<Guid>();


        /// <summary>
        /// Fixed help topic number for this page, read through the type rather than through an
        /// instance.
        /// </summary>
        public static int HelpTopicId
        {
            get
            {
                return 5;
            }
        }
        
        /// <summary>
        /// Constructor method
        /// Note that all names of the selectable actions are initialied here
        /// </summary>
        public DelWinProgDataPage()
        {
            this.InitializeComponent();

            // These variables could be set in the XAML, but then it would be harder to translate
            this.DelShortcuts.Content = DeleteLastOpenedFilesTask.Instance.Name;
            // The handlers unbox each Tag as a Guid, so each task Id must be a Guid; ApplyChanges
            // later matches these values against the Ids of the engine's child tasks.
            this.DelShortcuts.Tag = DeleteLastOpenedFilesTask.Instance.Id;
            this.DelImageCache.Content = DeletePicturePreviewCacheTask.Instance.Name;
            this.DelImageCache.Tag = DeletePicturePreviewCacheTask.Instance.Id;
            this.DelTemp.Content = DeleteTempWindowsFilesTask.Instance.Name;
            this.DelTemp.Tag = DeleteTempWindowsFilesTask.Instance.Id;
            this.DelBin.Content = DeleteRecyclerTask.Instance.Name;
            this.DelBin.Tag = DeleteRecyclerTask.Instance.Id;
            this.DelAdobe.Content = DeleteAdobeFlashTask.Instance.Name;
            this.DelAdobe.Tag = DeleteAdobeFlashTask.Instance.Id;
            this.DelDumps.Content = DeleteDumpsTask.Instance.Name;
            this.DelDumps.Tag = DeleteDumpsTask.Instance.Id;
            this.DelChkDisk.Content = DeleteCheckDiskFilesTask.Instance.Name;
            this.DelChkDisk.Tag = DeleteCheckDiskFilesTask.Instance.Id;
            this.DelFTP.Content = DeleteFTPAccountsTask.Instance.Name;
            this.DelFTP.Tag = DeleteFTPAccountsTask.Instance.Id;

            // No actions are selected by default
            selectedActions.Clear();
        }

        /// <summary>
        /// This handler is called every time the page is shown
        /// </summary>
        /// <param name="sender">The object that initiates the call to Page_Loaded</param>
        /// <param name="e">The event that initiates the call to Page_Loaded</param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            using (WaitCursor cursor = new WaitCursor())
            {
                // Only ArgumentOutOfRangeException is swallowed, so the title, explanation or
                // header may be left partly set, while any other exception leaves the handler.
                try
                {
                    ToolbarControl.SetTitle(Strings.Del_win_prog_data);
                    ToolbarControl.SetExplanation(Strings.DescWinProg);
                    ToolbarControl.ShowControls(false);
                    this.Header.Text = Strings.HeaderDelWinProgData;
                }
                catch (ArgumentOutOfRangeException ae)
                {
                }

                // Clear away any other tasks that were added by this page,
                // only if there is a previous task
                if (TasksToExecute.Count != 0)
                {
                    // Queued tasks are about to be dropped, so the window is marked as changed.
                    if (MainWindow.main != null)
                        MainWindow.main.IsDirty = true;

                    // This empties the whole list, not only entries from this page; the boxes and
                    // selectedActions keep their state, so the next ApplyChanges adds the same
                    // selection again.
                    TasksToExecute.Clear();
                }

                // After a reload the flag follows the shown button, so a visible Uncheck all
                // clears the boxes on its first click.
                UnCheckAll = UncheckAll.Visibility == System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Adds the selected actions to the tasks to execute
        /// </summary>
        /// <returns>true</returns>
        public bool ApplyChanges()
        {
            using (WaitCursor cursor = new WaitCursor())
            {
                string FailedTasks = string.Empty;

                // The selected actions are added to the tasks to execute
                foreach (BaseTask task in DeleteWindowsAndAppFiles.Instance.EngineTask.ChildTasks)
                {
                    // Tasks are queued in ChildTasks order, not in the order the boxes were
                    // ticked: ticking DelFTP and then DelTemp still queues them in whatever order
                    // the engine lists them. A child task with no matching box is never queued,
                    // and the result of TasksToExecute.Add is not checked here.
                    if (selectedActions.Contains(task.Id))
                    {
                        TasksToExecute.Add(task);
                    }
                }

                if (!string.IsNullOrEmpty(FailedTasks))
                {
                    ErrorForm errorForm = new ErrorForm(FailedTasks);
                    errorForm.Show();
                }

                // The selection is now in the task list, so the page no longer counts as having
                // unapplied changes.
                if (MainWindow.main != null)
                    MainWindow.main.IsDirty = false;

                return true;
            }
        }

        /// <summary>
        /// This method is called when the next button is pressed
        /// </summary>
        public void Next_clicked()
        {
            using (WaitCursor cursor = new WaitCursor())
            {
                // On failure the frame is sent back to this same page instead of moving on.
                if (!ApplyChanges())
                {
                    MainWindow.main?._mainFrame.Navigate(this);
                    return;
                }

                MainWindow.main?._mainFrame.Navigate(new MethodChooserPage());
            }
        }

        public void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            this.Refresh();
        }

        // Whenever a selectable action is changed, we need to check if the next button should
        // be enabled (when at least one action is selected)
        private void DelShortcuts_Checked(object sender, RoutedEventArgs e)
        {
            // Checked fires only when a box changes from unchecked to checked, so each box
            // contributes at most one Guid, and a single Remove in the matching Unchecked handler
            // is enough.
            selectedActions.Add((Guid)DelShortcuts.Tag);
            Helper.EnableNextButton();
            if (MainWindow.main != null)
                MainWindow.main.IsDirty = true;
        }

        private void DelShortcuts_Unchecked(object sender, RoutedEventArgs e)
        {
            // Any single uncheck leaves check-all mode and shows Check all again, even while other
            // boxes are still ticked.
            UnCheckAll = false;
            CheckAll.Visibility = System.Windows.Visibility.Visible;
            UncheckAll.Visibility = System.Windows.Visibility.Hidden;
            
            selectedActions.Remove((Guid)DelShortcuts.Tag);
            // Next is disabled and the dirty flag cleared only when the last action goes: with
            // DelBin and DelDumps ticked, unticking DelBin leaves a count of 1 and Next stays on,
            // and unticking DelDumps then brings it to 0.
            if (selectedActions.Count == 0)
            {
                Helper.DisableNextButton();
                if (MainWindow.main != null)
                    MainWindow.main.IsDirty = false;
            }
        }
        private void DelTemp_Checked(object sender, RoutedEventArgs e)
        {
            // Same pattern as DelShortcuts_Checked: record the Guid, allow Next, mark the window
            // changed.
            selectedActions.Add((Guid)DelTemp.Tag);
            Helper.EnableNextButton();
            if (MainWindow.main != null)
                MainWindow.main.IsDirty = true;

        }

        /// <summary>
        /// Like the other Unchecked handlers, this one leaves the check-all state.
        /// </summary>
        private void DelTemp_Unchecked(object sender, RoutedEventArgs e)
        {
            UnCheckAll = false;
            CheckAll.Visibility = System.Windows.Visibility.Visible;
            UncheckAll.Visibility = System.Windows.Visibility.Hidden;

            // Remove takes out one matching Guid; if that Guid is absent, nothing changes and the
            // count check below still runs.
            selectedActions.Remove((Guid)DelTemp.Tag);
            if (selectedActions.Count == 0)
            {
                Helper.DisableNextButton();
                if (MainWindow.main != null)
                    MainWindow.main.IsDirty = false;
            }
        }
        private void DelImageCache_Checked(object sender, RoutedEventArgs e)
        {
            // Enabling Next again when it is already on is harmless, so this runs on every tick
            // without checking the count.
            selectedActions.Add((Guid)DelImageCache.Tag);
            Helper.EnableNextButton();
            if (MainWindow.main != null)
                MainWindow.main.IsDirty = true;
        }

        private void DelImageCache_Unchecked(object sender, RoutedEventArgs e)
        {
            UnCheckAll = false;
            CheckAll.Visibility = System.Windows.Visibility.Visible;
            UncheckAll.Visibility = System.Windows.Visibility.Hidden;
            
            // Same removal and empty-list check as the other Unchecked handlers, keyed by this
            // box's Tag.
            selectedActions.Remove((Guid)DelImageCache.Tag);
            if (selectedActions.Count == 0)
            {
                Helper.DisableNextButton();
                if (MainWindow.main != null)
                    MainWindow.main.IsDirty = false;
            }
        }
        private void DelBin_Checked(object sender, RoutedEventArgs e)
        {

            selectedActions.Add((Guid)DelBin.Tag);
            Helper.EnableNextButton();
            if (MainWindow.main != null)
                MainWindow.main.IsDirty = true;
        }

        private void DelBin_Unchecked(object sender, RoutedEventArgs e)
        {
            UnCheckAll = false;
            CheckAll.Visibility = System.Windows.Visibility.Visible;
            UncheckAll.Visibility = System.Windows.Visibility.Hidden;
            
            // Removes only this box's Guid, so other selected actions stay queued for
            // ApplyChanges.
            selectedActions.Remove((Guid)DelBin.Tag);
            if (selectedActions.Count == 0)
            {
                Helper.DisableNextButton();
                if (MainWindow.main != null)
                    MainWindow.main.IsDirty = false;
            }
        }
        private void DelDumps_Checked(object sender, RoutedEventArgs e)
        {

            selectedActions.Add((Guid)DelDumps.Tag);
            Helper.EnableNextButton();
            if (MainWindow.main != null)
                MainWindow.main.IsDirty = true;
        }

        private void DelDumps_Unchecked(object sender, RoutedEventArgs e)
        {
            UnCheckAll = false;
            CheckAll.Visibility = System.Windows.Visibility.Visible;
            UncheckAll.Visibility = System.Windows.Visibility.Hidden;
            
            // When the dumps box is the last one ticked, the count reaches 0 here and Next is
            // disabled.
            selectedActions.Remove((Guid)DelDumps.Tag);
            if (selectedActions.Count == 0)
            {
                Helper.DisableNextButton();
                if (MainWindow.main != null)
                    MainWindow.main.IsDirty = false;
            }
        }
        private void DelChkDisk_Checked(object sender, RoutedEventArgs e)
        {

            selectedActions.Add((Guid)DelChkDisk.Tag);
            Helper.EnableNextButton();
            if (MainWindow.main != null)
                MainWindow.main.IsDirty = true;
        }

        private void DelChkDisk_Unchecked(object sender, RoutedEventArgs e)
        {
            UnCheckAll = false;
            CheckAll.Visibility = System.Windows.Visibility.Visible;
            UncheckAll.Visibility = System.Windows.Visibility.Hidden;
            
            // The count is checked after removal, so unticking the only ticked box disables Next
            // at once.
            selectedActions.Remove((Guid)DelChkDisk.Tag);
            if (selectedActions.Count == 0)
            {
                Helper.DisableNextButton();
                if (MainWindow.main != null)
                    MainWindow.main.IsDirty = false;
            }
        }
        private void DelFTP_Checked(object sender, RoutedEventArgs e)
        {

            selectedActions.Add((Guid)DelFTP.Tag);
            Helper.EnableNextButton();
            if (MainWindow.main != null)
                MainWindow.main.IsDirty = true;
        }

        private void DelFTP_Unchecked(object sender, RoutedEventArgs e)
        {
            UnCheckAll = false;
            CheckAll.Visibility = System.Windows.Visibility.Visible;
            UncheckAll.Visibility = System.Windows.Visibility.Hidden;
            
            // Same removal and zero-count check as the other handlers, keyed by the FTP box's Tag.
            selectedActions.Remove((Guid)DelFTP.Tag);
            if (selectedActions.Count == 0)
            {
                Helper.DisableNextButton();
                if (MainWindow.main != null)
                    MainWindow.main.IsDirty = false;
            }
        }
        private void DelAdobe_Checked(object sender, RoutedEventArgs e)
        {
            selectedActions.Add((Guid)DelAdobe.Tag);
            Helper.EnableNextButton();
            if (MainWindow.main != null)
                MainWindow.main.IsDirty = true;
        }

        private void DelAdobe_Unchecked(object sender, RoutedEventArgs e)
        {
            UnCheckAll = false;
            CheckAll.Visibility = System.Windows.Visibility.Visible;
            UncheckAll.Visibility = System.Windows.Visibility.Hidden;
            
            // Like every Unchecked handler, this runs both on a direct uncheck and on each box
            // cleared by UncheckAll_Click.
            selectedActions.Remove((Guid)DelAdobe.Tag);
            if (selectedActions.Count == 0)
            {
                Helper.DisableNextButton();
                if (MainWindow.main != null)
                    MainWindow.main.IsDirty = false;
            }
        }

        private void CheckAll_Click(object sender, RoutedEventArgs e)
        {
            // The buttons are swapped first; the Checked handlers that follow do not touch button
            // visibility.
            CheckAll.Visibility = System.Windows.Visibility.Hidden;
            UncheckAll.Visibility = System.Windows.Visibility.Visible;

            // Each assignment that changes a box raises its Checked handler, which adds the Guid
            // and enables Next; boxes already ticked raise nothing and are not added twice.
            DelShortcuts.IsChecked = true;
            DelTemp.IsChecked = true;
            DelImageCache.IsChecked = true;
            DelBin.IsChecked = true;
            DelDumps.IsChecked = true;
            DelChkDisk.IsChecked = true;
            DelFTP.IsChecked = true;
            DelAdobe.IsChecked = true;
            // Set last, so the next Uncheck all click clears the boxes at once instead of only
            // arming the flag.
            UnCheckAll = true;
        }

        private void UncheckAll_Click(object sender, RoutedEventArgs e)
        {
            // With the flag down, the first click only arms it and a second click is needed to
            // clear the boxes.
            if (UnCheckAll == false)
            {
                UnCheckAll = true;
                return;
            }
            // Each box that was ticked raises its Unchecked handler, which removes its Guid and
            // sets UnCheckAll back to false, so the flag ends down after a clearing click.
            DelShortcuts.IsChecked = false;
            DelTemp.IsChecked = false;
            DelImageCache.IsChecked = false;
            DelBin.IsChecked = false;
            DelDumps.IsChecked = false;
            DelChkDisk.IsChecked = false;
            DelFTP.IsChecked = false;
            DelAdobe.IsChecked = false;

            // Restated after the handlers have run, so the end state is the same even if no box
            // was ticked and no handler fired.
            CheckAll.Visibility = System.Windows.Visibility.Visible;
            UncheckAll.Visibility = System.Windows.Visibility.Hidden;
            // Leaves the list empty even if it still held Guids that no handler removed.
            selectedActions.Clear();
            Helper.DisableNextButton();
            if (MainWindow.main != null)
                MainWindow.main.IsDirty = false;
        }
    }
}
