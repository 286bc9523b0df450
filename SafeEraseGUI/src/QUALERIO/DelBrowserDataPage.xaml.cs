/*
 * Lets the user choose which browsers and which kinds of browsing data to erase, then turns those
 * choices into engine tasks. On load, ShowToDeleteBrowser groups the child tasks of
 * DeleteInternetFiles by browser name and version, and it shows, labels or disables one checkbox
 * per browser family. The Checked and Unchecked handlers of each category checkbox add or remove
 * fixed task ids in selectedActions for each browser box that is checked and enabled.
 * Browser_CheckedChanged rebuilds that set whenever a browser box changes. Next_clicked calls
 * ApplyChanges, which copies the matching child tasks into TasksToExecute, and then opens
 * MethodChooserPage. MainWindow.main.IsDirty and the Next button are kept in step with whether
 * anything is selected.
 */
using FunctionNano;
using SafeEraseResources;
using OOSoftware.Shared.Lib.UI.Support;
using SafeEraseGUI.UI.Controls.Main;
using SafeEraseGUI.UI.Controls.Support;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Input;
using Config = SafeEraseResources.Config;

namespace QUALERIO
{
    /// <summary>
    /// Interaction logic for DelBrowserDataPage.xaml
    /// </summary>
    public partial class DelBrowserDataPage : Page
    {
        /// <summary>
        /// Ids of the engine child tasks chosen so far, which ApplyChanges matches against
        /// BaseTask.Id. A Collection allows repeated ids, and each Remove call takes out only one
        /// occurrence.
        /// </summary>
        private Collection<Guid> selectedActions = new Collection<Guid>();
        /// <summary>
        /// Assigned in the constructor, so it refers to the most recently constructed page.
        /// </summary>
        public static DelBrowserDataPage page;

        public string notSupportedWarning;

        public DelBrowserDataPage()
        {
            page = this;
            InitializeComponent();
            selectedActions.Clear();
        }

        public static int HelpTopicId
        {
            get { return 3; }
        }

        /// <summary>
        /// Fills the toolbar and labels, builds the browser checkboxes and then resets
        /// TasksToExecute, all under a wait cursor that is restored when the using block ends.
        /// </summary>
        private void Page_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            using (new WaitCursor())
            {
                // An ArgumentOutOfRangeException thrown anywhere in this setup is swallowed. The
                // setup steps after the one that threw are skipped, but the TasksToExecute reset
                // below still runs.
                try
                {
                    ToolbarControl.SetTitle(Strings.Del_Browserdata);
                    ToolbarControl.SetExplanation(StringHelper.CreateExplanation(Strings.DescBrowser,
                        new string[] { Strings.DescBrowser1, Strings.DescBrowser2, Strings.DescChooseMethod +
                        Strings.DescChooseMethodOrGoBack }));
                    ToolbarControl.ShowControls(false);
                    ToDeleteBrowser.Text = Strings.ToDeleteBrowser;
                    ToDeleteObjects.Text = Strings.ToDeleteObjects;
                    ShowToDeleteBrowser();
                }
                catch (ArgumentOutOfRangeException)
                {
                }

                // This runs after ShowToDeleteBrowser on purpose: that method reads
                // TasksToExecute.Count to decide whether to restore the saved checkbox states, so
                // clearing the list first would make every visit look fresh. A non-empty list
                // means the page is being shown again after a selection was queued. The window is
                // therefore flagged dirty and the queued tasks are dropped; ApplyChanges fills the
                // list again.
                if (TasksToExecute.Count != 0)
                {
                    if (MainWindow.main != null)
                        MainWindow.main.IsDirty = true;
                    TasksToExecute.Clear();
                }
            }

        }

        /// <summary>
        /// Walks the engine child tasks once and splits them into runs of consecutive tasks that
        /// share ProgramName and DisplayProgramVersion, then maps each run onto the checkbox for
        /// its browser family. Tasks of one browser and version must be adjacent: a run seen again
        /// later is added again, and Dictionary.Add throws if all three key fields match. Example
        /// with tasks (A,1,supported), (A,1,supported), (B,2,unsupported): the first task only
        /// opens group A, the third task closes A with two tasks and opens B, and the final Add
        /// stores B with an empty list.
        /// </summary>
        private void ShowToDeleteBrowser()
        {
            List<BaseTask> childTasks = DeleteInternetFiles.Instance.EngineTask.ChildTasks;


            // Browser is a struct, so each browserGroups.Add stores a copy of browser. Changing browser
            // afterwards starts the next group without altering keys already stored.
            var browser = new Browser()
            {
                Name = string.Empty,
                DisplayVersion = string.Empty,
                InstalledProgramMajorVersionIsSupported = false
            };

            var browserGroups = new Dictionary<Browser, List<BaseTask>>();
            var list = new List<BaseTask>();
            foreach (var child in childTasks)
            {


                // A change in either the name or the version closes the current group.
                bool nameChanged = !child.ProgramName.Equals(browser.Name);
                bool versionChanged = !child.DisplayProgramVersion.Equals(browser.DisplayVersion);
                if (nameChanged || versionChanged)
                {
                    // The initial empty-name key is never stored, so the first child only opens a
                    // group.
                    if (browser.Name != string.Empty)
                        browserGroups.Add(browser, list);

                    list = new List<BaseTask>();
                }

                // The key is overwritten for every child, so a group's support flag ends up as the
                // flag of its last child.
                browser.DisplayVersion = child.DisplayProgramVersion;
                browser.Name = child.ProgramName;
                browser.InstalledProgramMajorVersionIsSupported = child.InstalledProgramMajorVersionIsSupported;

                // Only tasks of a supported major version are collected. Unsupported groups still
                // get a key, so their checkbox can be shown but disabled.
                if (browser.InstalledProgramMajorVersionIsSupported)
                {
                    list.Add(child);
                }

            }

            // Stores the last open group, which the loop never closes. With no child tasks, this
            // stores the initial key with an empty list.
            browserGroups.Add(browser, list);


            // Each group is matched by substring against the browser name constants. A group that
            // matches none of them changes no checkbox and is only logged.
            foreach (KeyValuePair<Browser, List<BaseTask>> pair in browserGroups)
            {
                if (pair.Key.Name.Contains(FunctionNano.Config.GlobalsBrowser.BrowserGoogleChromeName))
                {
                    DelChrome.Visibility = System.Windows.Visibility.Visible;

                    // Saved settings restore the checked state only when no tasks are queued or
                    // the window is not dirty. When MainWindow.main is null, the lifted comparison
                    // with false yields false, so only the first test can pass.
                    if (TasksToExecute.Count == 0 || MainWindow.main?.IsDirty == false)
                    {
                        DelChrome.IsChecked = SettingClass.DelChrome;
                    }

                    DelChrome.Content = pair.Key.Name;

                    // The label is wrapped in the NotSupported format and the box is disabled.
                    // Every Checked handler skips disabled boxes, so no task ids are ever added
                    // for this browser.
                    if (!pair.Key.InstalledProgramMajorVersionIsSupported)
                    {
                        DelChrome.Content = string.Format(Strings.NotSupported, DelChrome.Content);
                        DelChrome.IsEnabled = false;
                    }
                }

                // This test runs once per group: while DelChrome has no Content, it is hidden and
                // unchecked, and a later matching group in this loop makes it visible again.
                if (DelChrome.Content == null)
                {
                    DelChrome.IsChecked = false;
                    DelChrome.Visibility = System.Windows.Visibility.Collapsed;
                }

                if (pair.Key.Name.Contains(FunctionNano.Config.GlobalsBrowser.BrowserMozillaFirefoxName))
                {
                    DelFirefox.Visibility = System.Windows.Visibility.Visible;

                    if (TasksToExecute.Count == 0 || MainWindow.main?.IsDirty == false)
                    {
                        DelFirefox.IsChecked = SettingClass.DelFirefox;
                    }

                    DelFirefox.Content = pair.Key.Name;

                    if (!pair.Key.InstalledProgramMajorVersionIsSupported)
                    {
                        DelFirefox.Content = string.Format(Strings.NotSupported, DelFirefox.Content);
                        DelFirefox.IsEnabled = false;
                    }
                }

                // Same rule as for DelChrome: the box stays collapsed and unchecked until a
                // matching group gives it Content.
                if (DelFirefox.Content == null)
                {
                    DelFirefox.IsChecked = false;
                    DelFirefox.Visibility = System.Windows.Visibility.Collapsed;
                }

                // Either of two name constants selects DelEdge. If groups match both constants,
                // the later group sets the label.
                if (pair.Key.Name.Contains(FunctionNano.Config.GlobalsBrowser.BrowserInternetExplorerName) || pair.Key.Name.Contains(FunctionNano.Config.GlobalsBrowser.BrowserMicrosoftEdgeName))
                {
                    DelEdge.Visibility = System.Windows.Visibility.Visible;

                    if (TasksToExecute.Count == 0 || MainWindow.main?.IsDirty == false)
                    {
                        DelEdge.IsChecked = SettingClass.DelEdge;
                    }

                    DelEdge.Content = pair.Key.Name;

                    if (!pair.Key.InstalledProgramMajorVersionIsSupported)
                    {
                        DelEdge.Content = string.Format(Strings.NotSupported, DelEdge.Content);
                        DelEdge.IsEnabled = false;
                    }
                }

                // Writes one log line per group, with its name, version and support state.
                ServiceInterface.WriteToLog("DelBrowserDataPage: add " + pair.Key.Name + " "
                    + pair.Key.DisplayVersion + " " +
                    (pair.Key.InstalledProgramMajorVersionIsSupported ? "supported" : "not supported"));

            }

            // Visibility is read after the loop, so any box the loop never touched keeps the
            // visibility it had before this method ran.
            bool isFirefoxHidden = DelFirefox.Visibility != System.Windows.Visibility.Visible;
            bool isChromeHidden = DelChrome.Visibility != System.Windows.Visibility.Visible;
            bool isEdgeHidden = DelEdge.Visibility != System.Windows.Visibility.Visible;



            // When no browser box is visible, an error naming the product is shown, the case is
            // logged, and the frame goes back to the previous page.
            if (isFirefoxHidden && isChromeHidden && isEdgeHidden)
            {
                ErrorForm errorForm = new(string.Format(Strings.NoSupportedBrowser, Config.Globals.ProductName));
                errorForm.Show();
                ServiceInterface.WriteToLog("No supported Browser found");
                MainWindow.main?._mainFrame.GoBack();
            }

        }

        /// <summary>
        /// return true if all changes applied sucessfull; otherwise <c>false</c>
        /// </summary>
        /// <returns></returns>
        public bool ApplyChanges()
        {
            using (new WaitCursor())
            {
                string errorMessage = string.Empty;

                // Walks ChildTasks in engine order, so tasks are queued in that order rather than
                // in the order they were selected. Each child is queued at most once, even if its
                // id is in selectedActions more than once. TasksToExecute is not cleared here;
                // Page_Loaded clears it when the page is shown again.
                foreach (BaseTask task in DeleteInternetFiles.Instance.EngineTask.ChildTasks)
                {
                    if (selectedActions.Contains(task.Id))
                    {
                        TasksToExecute.Add(task);
                    }
                }

                if (!string.IsNullOrEmpty(errorMessage))
                {
                    ErrorForm errorForm = new(errorMessage);
                    errorForm.Show();
                }

                // Clears the dirty flag once the selection has been handed to TasksToExecute.
                if (MainWindow.main != null)
                    MainWindow.main.IsDirty = false;

                return true;
            }
        }

        /// <summary>
        /// Queues the selected tasks and opens a new MethodChooserPage. If ApplyChanges returns
        /// false, the frame navigates back to this same page instead.
        /// </summary>
        public void Next_clicked()
        {
            if (ApplyChanges())
            {
                using (new WaitCursor())
                {
                    MainWindow.main?._mainFrame.Navigate(new MethodChooserPage());
                }
            }
            else
            {
                MainWindow.main?._mainFrame.Navigate(this);
            }
        }

        /// <summary>
        /// Adds this category's task ids for each browser box that is both checked and enabled.
        /// Browser_CheckedChanged also calls this handler directly, which is why it first re-reads
        /// its own box instead of relying on the event.
        /// </summary>
        private void DelHistory_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so == false matches only an explicit false; an
            // indeterminate null state passes through.
            if (DelHistory.IsChecked == false)
            {
                return;
            }

            // With no browser box checked there is nothing to erase, so Next is disabled and the
            // dirty flag cleared before any id is added.
            if (DelChrome.IsChecked == false && DelEdge.IsChecked == false && DelFirefox.IsChecked == false)
            {
                Helper.DisableNextButton();
                if (MainWindow.main != null)
                    MainWindow.main.IsDirty = false;
                return;
            }

            // The DelEdge branch of this category adds two ids, and DelHistory_Unchecked removes
            // both of them together.
            if (DelEdge.IsChecked == true && DelEdge.IsEnabled)
            {
                selectedActions.Add(new Guid("F2451503-CF67-401c-B6EB-1B933781939A"));
                selectedActions.Add(new Guid("68C8094D-92B2-4664-9328-D733016DA2AB"));
            }

            if (DelFirefox.IsChecked == true && DelFirefox.IsEnabled)
            {
                selectedActions.Add(new Guid("5114AE58-3E65-45c5-BE99-41CB93D631F8"));
            }

            if (DelChrome.IsChecked == true && DelChrome.IsEnabled)
            {
                selectedActions.Add(new Guid("AF431905-235A-4337-9175-ED96F73A6BDB"));
            }

            // Reached only when at least one browser box is checked.
            Helper.EnableNextButton();
            if (MainWindow.main != null)
                MainWindow.main.IsDirty = true;
        }

        /// <summary>
        /// Removes this category's ids for each browser box that is still checked and enabled, and
        /// shows CheckAll again because not every category is selected any more. Clearing
        /// UnCheckAll means the next UncheckAll click only re-arms the flag.
        /// </summary>
        private void DelHistory_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            UnCheckAll = false;
            CheckAll.Visibility = System.Windows.Visibility.Visible;
            UncheckAll.Visibility = System.Windows.Visibility.Collapsed;

            if (DelEdge.IsChecked == true && DelEdge.IsEnabled)
            {
                selectedActions.Remove(new Guid("F2451503-CF67-401c-B6EB-1B933781939A"));
                selectedActions.Remove(new Guid("68C8094D-92B2-4664-9328-D733016DA2AB"));
            }

            if (DelFirefox.IsChecked == true && DelFirefox.IsEnabled)
            {
                selectedActions.Remove(new Guid("5114AE58-3E65-45c5-BE99-41CB93D631F8"));
            }

            if (DelChrome.IsChecked == true && DelChrome.IsEnabled)
            {
                selectedActions.Remove(new Guid("AF431905-235A-4337-9175-ED96F73A6BDB"));
            }

            // Next stays enabled while ids from any other category remain.
            if (selectedActions.Count == 0)
            {
                Helper.DisableNextButton();
                if (MainWindow.main != null)
                    MainWindow.main.IsDirty = false;
            }
        }

        /// <summary>
        /// Same steps as DelHistory_Checked, adding one download-history id per checked and enabled
        /// browser box.
        /// </summary>
        private void DelDownloadHistory_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (DelDownloadHistory.IsChecked == false)
            {
                return;
            }

            if (DelChrome.IsChecked == false && DelEdge.IsChecked == false && DelFirefox.IsChecked == false)
            {
                Helper.DisableNextButton();
                if (MainWindow.main != null)
                    MainWindow.main.IsDirty = false;
                return;
            }

            if (DelEdge.IsChecked == true && DelEdge.IsEnabled)
            {
                selectedActions.Add(new Guid("452BA196-319E-4AE4-BB10-CB1118838062"));
            }

            if (DelFirefox.IsChecked == true && DelFirefox.IsEnabled)
            {
                selectedActions.Add(new Guid("375760D8-9BBC-4697-9CA4-E28777FEE656"));
            }

            if (DelChrome.IsChecked == true && DelChrome.IsEnabled)
            {
                selectedActions.Add(new Guid("53aa5d82-1204-4d1b-b640-13a11f6096ba"));
            }

            Helper.EnableNextButton();
            if (MainWindow.main != null)
                MainWindow.main.IsDirty = true;
        }

        /// <summary>
        /// Mirrors DelDownloadHistory_Checked, removing the same ids and restoring the CheckAll
        /// button.
        /// </summary>
        private void DelDownloadHistory_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            UnCheckAll = false;
            CheckAll.Visibility = System.Windows.Visibility.Visible;
            UncheckAll.Visibility = System.Windows.Visibility.Collapsed;

            if (DelEdge.IsChecked == true && DelEdge.IsEnabled)
            {
                selectedActions.Remove(new Guid("452BA196-319E-4AE4-BB10-CB1118838062"));
            }

            if (DelFirefox.IsChecked == true && DelFirefox.IsEnabled)
            {
                selectedActions.Remove(new Guid("375760D8-9BBC-4697-9CA4-E28777FEE656"));
            }

            if (DelChrome.IsChecked == true && DelChrome.IsEnabled)
            {
                selectedActions.Remove(new Guid("53aa5d82-1204-4d1b-b640-13a11f6096ba"));
            }

            // An empty set disables Next and clears the dirty flag. Ids left by other categories
            // keep Next enabled.
            if (selectedActions.Count == 0)
            {
                Helper.DisableNextButton();
                if (MainWindow.main != null)
                    MainWindow.main.IsDirty = false;
            }
        }

        /// <summary>
        /// Same steps as DelHistory_Checked, adding one cookie id per checked and enabled browser
        /// box.
        /// </summary>
        private void DelCookies_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (DelCookies.IsChecked == false)
            {
                return;
            }

            if (DelChrome.IsChecked == false && DelEdge.IsChecked == false && DelFirefox.IsChecked == false)
            {
                Helper.DisableNextButton();
                if (MainWindow.main != null)
                    MainWindow.main.IsDirty = false;
                return;
            }

            if (DelEdge.IsChecked == true && DelEdge.IsEnabled)
            {
                selectedActions.Add(new Guid("512FFC26-3417-496a-9D04-9E7BCD20DE09"));
            }

            if (DelFirefox.IsChecked == true && DelFirefox.IsEnabled)
            {
                selectedActions.Add(new Guid("45232718-1422-4edf-83BC-A431C6C8AE34"));
            }

            if (DelChrome.IsChecked == true && DelChrome.IsEnabled)
            {
                selectedActions.Add(new Guid("3FA42A6B-496E-41c9-ABF4-BA5CDCCF5093"));
            }

            Helper.EnableNextButton();
            if (MainWindow.main != null)
                MainWindow.main.IsDirty = true;
        }

        /// <summary>
        /// Mirrors DelCookies_Checked and removes the same three ids.
        /// </summary>
        private void DelCookies_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            UnCheckAll = false;
            CheckAll.Visibility = System.Windows.Visibility.Visible;
            UncheckAll.Visibility = System.Windows.Visibility.Collapsed;

            if (DelEdge.IsChecked == true && DelEdge.IsEnabled)
            {
                selectedActions.Remove(new Guid("512FFC26-3417-496a-9D04-9E7BCD20DE09"));
            }

            if (DelFirefox.IsChecked == true && DelFirefox.IsEnabled)
            {
                selectedActions.Remove(new Guid("45232718-1422-4edf-83BC-A431C6C8AE34"));
            }

            if (DelChrome.IsChecked == true && DelChrome.IsEnabled)
            {
                selectedActions.Remove(new Guid("3FA42A6B-496E-41c9-ABF4-BA5CDCCF5093"));
            }

            if (selectedActions.Count == 0)
            {
                Helper.DisableNextButton();
                if (MainWindow.main != null)
                    MainWindow.main.IsDirty = false;
            }
        }

        /// <summary>
        /// Same steps as DelHistory_Checked, adding one cache id per checked and enabled browser
        /// box.
        /// </summary>
        private void DelCache_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (DelCache.IsChecked == false)
            {
                return;
            }

            if (DelChrome.IsChecked == false && DelEdge.IsChecked == false && DelFirefox.IsChecked == false)
            {
                Helper.DisableNextButton();
                if (MainWindow.main != null)
                    MainWindow.main.IsDirty = false;
                return;
            }

            if (DelEdge.IsChecked == true && DelEdge.IsEnabled)
            {
                selectedActions.Add(new Guid("CE1A1A48-1109-4852-9B63-D1BE6AE07DF9"));
            }

            if (DelFirefox.IsChecked == true && DelFirefox.IsEnabled)
            {
                selectedActions.Add(new Guid("6B1D499B-CB60-4f23-A5DD-AC8CA0630AB3"));
            }

            if (DelChrome.IsChecked == true && DelChrome.IsEnabled)
            {
                selectedActions.Add(new Guid("1EEDD796-26D4-4f08-9170-968BAFFBE85A"));
            }

            Helper.EnableNextButton();
            if (MainWindow.main != null)
                MainWindow.main.IsDirty = true;
        }

        /// <summary>
        /// Mirrors DelCache_Checked and removes the same three ids.
        /// </summary>
        private void DelCache_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            UnCheckAll = false;
            CheckAll.Visibility = System.Windows.Visibility.Visible;
            UncheckAll.Visibility = System.Windows.Visibility.Collapsed;

            if (DelEdge.IsChecked == true && DelEdge.IsEnabled)
            {
                selectedActions.Remove(new Guid("CE1A1A48-1109-4852-9B63-D1BE6AE07DF9"));
            }

            if (DelFirefox.IsChecked == true && DelFirefox.IsEnabled)
            {
                selectedActions.Remove(new Guid("6B1D499B-CB60-4f23-A5DD-AC8CA0630AB3"));
            }

            if (DelChrome.IsChecked == true && DelChrome.IsEnabled)
            {
                selectedActions.Remove(new Guid("1EEDD796-26D4-4f08-9170-968BAFFBE85A"));
            }

            if (selectedActions.Count == 0)
            {
                Helper.DisableNextButton();
                if (MainWindow.main != null)
                    MainWindow.main.IsDirty = false;
            }
        }

        /// <summary>
        /// Same steps as DelHistory_Checked, adding one password id per checked and enabled browser
        /// box.
        /// </summary>
        private void DelPasswords_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (DelPasswords.IsChecked == false)
            {
                return;
            }

            if (DelChrome.IsChecked == false && DelEdge.IsChecked == false && DelFirefox.IsChecked == false)
            {
                Helper.DisableNextButton();
                if (MainWindow.main != null)
                    MainWindow.main.IsDirty = false;
                return;
            }

            if (DelEdge.IsChecked == true && DelEdge.IsEnabled)
            {
                selectedActions.Add(new Guid("DE666B05-ED4B-4bea-A16A-50B3B6A3ADC3"));
            }

            if (DelFirefox.IsChecked == true && DelFirefox.IsEnabled)
            {
                selectedActions.Add(new Guid("4FC76DA0-6A89-4a3e-83C4-D4DF05DE22BF"));
            }

            if (DelChrome.IsChecked == true && DelChrome.IsEnabled)
            {
                selectedActions.Add(new Guid("B3D6ACA9-81E2-4aa1-9EEB-D6555A93457B"));
            }

            Helper.EnableNextButton();
            if (MainWindow.main != null)
                MainWindow.main.IsDirty = true;
        }

        /// <summary>
        /// Mirrors DelPasswords_Checked and removes the same three ids.
        /// </summary>
        private void DelPasswords_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            UnCheckAll = false;
            CheckAll.Visibility = System.Windows.Visibility.Visible;
            UncheckAll.Visibility = System.Windows.Visibility.Collapsed;

            if (DelEdge.IsChecked == true && DelEdge.IsEnabled)
            {
                selectedActions.Remove(new Guid("DE666B05-ED4B-4bea-A16A-50B3B6A3ADC3"));
            }

            if (DelFirefox.IsChecked == true && DelFirefox.IsEnabled)
            {
                selectedActions.Remove(new Guid("4FC76DA0-6A89-4a3e-83C4-D4DF05DE22BF"));
            }

            if (DelChrome.IsChecked == true && DelChrome.IsEnabled)
            {
                selectedActions.Remove(new Guid("B3D6ACA9-81E2-4aa1-9EEB-D6555A93457B"));
            }

            if (selectedActions.Count == 0)
            {
                Helper.DisableNextButton();
                if (MainWindow.main != null)
                    MainWindow.main.IsDirty = false;
            }
        }

        /// <summary>
        /// Its guards differ from the other Checked handlers. An unchecked own box disables Next
        /// and clears the dirty flag, while the case with no browser box checked returns without
        /// touching Next or the flag.
        /// </summary>
        private void DelBookmarks_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (DelBookmarks.IsChecked == false)
            {
                Helper.DisableNextButton();
                if (MainWindow.main != null)
                    MainWindow.main.IsDirty = false;
                return;
            }

            if (DelChrome.IsChecked == false && DelEdge.IsChecked == false && DelFirefox.IsChecked == false)
            {
                return;
            }

            if (DelEdge.IsChecked == true && DelEdge.IsEnabled)
            {
                selectedActions.Add(new Guid("0914DC01-88C1-4821-80C2-9E4BBF1C3363"));
            }

            if (DelFirefox.IsChecked == true && DelFirefox.IsEnabled)
            {
                selectedActions.Add(new Guid("DD9D585D-18FE-4BEA-9EDB-1FB004A82417"));
            }

            if (DelChrome.IsChecked == true && DelChrome.IsEnabled)
            {
                selectedActions.Add(new Guid("A39BFB92-6A82-43f2-9F9E-8A8052BA29DA"));
            }

            Helper.EnableNextButton();
            if (MainWindow.main != null)
                MainWindow.main.IsDirty = true;
        }

        /// <summary>
        /// Mirrors DelBookmarks_Checked and removes the same three ids.
        /// </summary>
        private void DelBookmarks_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            UnCheckAll = false;
            CheckAll.Visibility = System.Windows.Visibility.Visible;
            UncheckAll.Visibility = System.Windows.Visibility.Collapsed;

            if (DelEdge.IsChecked == true && DelEdge.IsEnabled)
            {
                selectedActions.Remove(new Guid("0914DC01-88C1-4821-80C2-9E4BBF1C3363"));
            }

            if (DelFirefox.IsChecked == true && DelFirefox.IsEnabled)
            {
                selectedActions.Remove(new Guid("DD9D585D-18FE-4BEA-9EDB-1FB004A82417"));
            }

            if (DelChrome.IsChecked == true && DelChrome.IsEnabled)
            {
                selectedActions.Remove(new Guid("A39BFB92-6A82-43f2-9F9E-8A8052BA29DA"));
            }

            if (selectedActions.Count == 0)
            {
                Helper.DisableNextButton();
                if (MainWindow.main != null)
                    MainWindow.main.IsDirty = false;
            }
        }

        /// <summary>
        /// Rebuilds selectedActions from scratch whenever a browser box changes, because the ids
        /// depend on which browsers are checked and enabled. The set is cleared, and each checked
        /// category's Checked handler runs again in a fixed order. If no category is checked, the
        /// set stays empty and the Next button keeps its current state.
        /// </summary>
        private void Browser_CheckedChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            selectedActions.Clear();
            if (DelHistory.IsChecked == true) DelHistory_Checked(sender, e);
            if (DelDownloadHistory.IsChecked == true) DelDownloadHistory_Checked(sender, e);
            if (DelCookies.IsChecked == true) DelCookies_Checked(sender, e);
            if (DelCache.IsChecked == true) DelCache_Checked(sender, e);
            if (DelPasswords.IsChecked == true) DelPasswords_Checked(sender, e);
            if (DelBookmarks.IsChecked == true) DelBookmarks_Checked(sender, e);
        }

        /// <summary>
        /// Setting a box to true raises its Checked handler only if the box was not already true,
        /// so ids are added once for each newly checked category. UnCheckAll is set last, which
        /// arms the next UncheckAll click to clear everything.
        /// </summary>
        private void CheckAll_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            CheckAll.Visibility = System.Windows.Visibility.Collapsed;
            UncheckAll.Visibility = System.Windows.Visibility.Visible;
            DelHistory.IsChecked = true;
            DelDownloadHistory.IsChecked = true;
            DelCookies.IsChecked = true;
            DelCache.IsChecked = true;
            DelPasswords.IsChecked = true;
            DelBookmarks.IsChecked = true;
            UnCheckAll = true;
        }


        /// <summary>
        /// Arms UncheckAll_Click: set to true by CheckAll_Click and by an unarmed UncheckAll click,
        /// and set to false whenever any category is unchecked.
        /// </summary>
        private bool UnCheckAll = false;

        /// <summary>
        /// When armed, unchecks every category. Each change runs its Unchecked handler, which
        /// clears the flag and swaps the buttons. selectedActions is then cleared, so no id is left
        /// whatever those handlers removed. When not armed, the click only arms the flag, so a
        /// second click is needed.
        /// </summary>
        private void UncheckAll_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (UnCheckAll)
            {
                DelHistory.IsChecked = false;
                DelDownloadHistory.IsChecked = false;
                DelCookies.IsChecked = false;
                DelCache.IsChecked = false;
                DelPasswords.IsChecked = false;
                DelBookmarks.IsChecked = false;
                CheckAll.Visibility = System.Windows.Visibility.Visible;
                UncheckAll.Visibility = System.Windows.Visibility.Collapsed;
                selectedActions.Clear();
                Helper.DisableNextButton();
                if (MainWindow.main != null)
                    MainWindow.main.IsDirty = false;
            }
            else
            {
                UnCheckAll = true;
            }


        }


        public void RefreshButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Refresh();
        }

        /// <summary>
        /// Grouping key used in ShowToDeleteBrowser. As a struct without its own Equals, it is
        /// compared by the dictionary on all three field values.
        /// </summary>
        private struct Browser
        {
            public string Name;
            public string DisplayVersion;
            public bool InstalledProgramMajorVersionIsSupported;
        }
    }
}
