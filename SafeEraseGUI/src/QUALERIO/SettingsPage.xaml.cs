/*
 * Keeps a WPF settings page in step with the static SettingClass store. Page_Loaded copies stored
 * values into check boxes and combo boxes, and each Checked, Unchecked or SelectionChanged handler
 * writes one value back as the user edits it. The three free-space erase options also feed
 * FreeSpaceWipingTask.Parameter and run OptionsChangeLogic, which decides whether the free-space
 * scan box is usable and which hint to show. Toggling logging asks for confirmation. It then uses
 * a BackgroundWorker to push the log settings to ServiceInterface and run a helper executable that
 * restarts the service, while an overlay covers the disabled page. When AmIBlueCon is true, only
 * the professional tab is shown and the standard-tab settings are not loaded.
 */
using FunctionNano;
using FunctionNano.Config;
using static FunctionNano.Constants;
using FunctionNative;
using OOSoftware.Shared.Lib.UI.Support;
using SafeEraseGUI.UI.Controls.Main;
using SafeEraseResources;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cursors = System.Windows.Input.Cursors;
using Cursor = System.Windows.Input.Cursor;
using TabControl = System.Windows.Controls.TabControl;
using TabItem = System.Windows.Controls.TabItem;
using System.ComponentModel;
using QUALERIO;

namespace QUALERIO
{
public partial class SettingsPage : Page
{
    /// <summary>
    /// The worker field is created by its initializer before this body runs, so its handlers can be
    /// attached here before InitializeComponent builds the controls.
    /// </summary>
    public SettingsPage()
    {
        backgroundWorkerRestartService.WorkerSupportsCancellation = true;
        backgroundWorkerRestartService.DoWork += new DoWorkEventHandler(backgroundWorkerRestartService_DoWork);
        backgroundWorkerRestartService.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorkerRestartService_RunWorkerCompleted);
        InitializeComponent();
    }
    public static int HelpTopicId { get { return 8; } }
    /// <summary>
    /// Initialize the remove method setting items.
    /// </summary>
    void InitMethodList()
    {
        // Adds six TMethod entries in a fixed order. Page_Loaded then selects the one whose Method
        // equals SettingClass.StdMethod; if none equals it, the combo box is left with no
        // selection.
        TMethod m = new TMethod(NativeMethods.ESafeEraseMethode.GutmannMethod);
        this.SetStandardMethod.Items.Add(m);

        m = new TMethod(NativeMethods.ESafeEraseMethode.GostMethod);
        this.SetStandardMethod.Items.Add(m);

        m = new TMethod(NativeMethods.ESafeEraseMethode.Zeroes);
        this.SetStandardMethod.Items.Add(m);

        m = new TMethod(NativeMethods.ESafeEraseMethode.SecureMethod);
        this.SetStandardMethod.Items.Add(m);

        m = new TMethod(NativeMethods.ESafeEraseMethode.FastMethodNoVerify);
        this.SetStandardMethod.Items.Add(m);

        m = new TMethod(NativeMethods.ESafeEraseMethode.FastMethod);
        this.SetStandardMethod.Items.Add(m);
        return;
    }

    /// <summary>
    /// Logic linked to options.
    /// </summary>
    void OptionsChangeLogic()
    {
        // IsChecked is a nullable bool, so an indeterminate (null) box does not equal false and
        // counts as on. Example: only DelMFT off takes the middle branch, where the scan box
        // follows the admin check and the warning is visible. All three on takes the last branch,
        // where the warning is collapsed.
        if (this.DelMFT.IsChecked == false && this.DelClusterTips.IsChecked == false && this.DelFreeSpace.IsChecked == false)
        {
            // Unchecking here raises ScanFreeSpace_Unchecked, which stores false in ScanFreeSpace
            // and calls this method once more; the second pass takes the same branch and makes no
            // further change. The stored choice is put back, so re-enabling a wipe restores it.
            bool scanFreeSpace = SettingClass.ScanFreeSpace;
            this.ScanFreeSpace.IsChecked = false;
            SettingClass.ScanFreeSpace = scanFreeSpace;
            this.ScanFreeSpace.IsEnabled = false;
            this.FreeSpaceHint.Text = Strings.NoFreeSpaceScanWarningAllDisabled;
            this.FreeSpaceWarning.Visibility = System.Windows.Visibility.Visible;
        }
        else if (this.DelMFT.IsChecked == false || this.DelClusterTips.IsChecked == false || this.DelFreeSpace.IsChecked == false)
        {
            // The box is set back from the stored value so a re-enabled scan shows the user's last
            // choice. Only administrators may change it.
            this.ScanFreeSpace.IsChecked = SettingClass.ScanFreeSpace;
            this.ScanFreeSpace.IsEnabled = FunctionNano.Helper.UserIsAdministrator;
            this.FreeSpaceHint.Text = FunctionNano.Helper.UserIsAdministrator ? Strings.ScanFreeSpaceHint : Strings.NoFreeSpaceScanWarningAdmin;
            this.FreeSpaceWarning.Visibility = System.Windows.Visibility.Visible;
        }
        else
        {
            // Same settings as the middle branch; only the warning visibility differs, so changes
            // to one branch usually belong in the other too.
            this.ScanFreeSpace.IsChecked = SettingClass.ScanFreeSpace;
            this.ScanFreeSpace.IsEnabled = FunctionNano.Helper.UserIsAdministrator;
            this.FreeSpaceHint.Text = FunctionNano.Helper.UserIsAdministrator ? Strings.ScanFreeSpaceHint : Strings.NoFreeSpaceScanWarningAdmin;
            this.FreeSpaceWarning.Visibility = System.Windows.Visibility.Collapsed;
        }
    }


    private void Page_Loaded(object sender, RoutedEventArgs e)
    {
        // Everything inside the using block runs while the WaitCursor object is alive, and it is
        // disposed at the block's end even if a step throws.
        using (new WaitCursor())
        {
            ToolbarControl.SetTitle(Strings.Settings);
            ToolbarControl.SetExplanation(Strings.DescSettings);
            ToolbarControl.ShowControls(false);

            // When this block is skipped, the standard-tab boxes are not filled from SettingClass
            // and LoggingChangedFromUser stays false, so both Logging handlers do nothing.
            if (!FunctionNano.Helper.AmIBlueCon())
            {
                this.AutoUpdate.IsChecked = SettingClass.StartLiveUpdateOnStart;
                this.TrayMinimize.IsChecked = SettingClass.MinimizedToTray;

                this.AutoClose.IsChecked = SettingClass.AutomaticClose;

                this.AutoSave.IsChecked = SettingClass.AutomaticSaveReports;
                this.Anonymize.IsChecked = SettingClass.AnonymizeReports;
                this.Sign.IsChecked = SettingClass.ShowLocationAndSignatureOnReports;
                this.Max10000Files.IsChecked = SettingClass.Max10000Files;

                this.DelBrowserdata.IsChecked = SettingClass.AnalyseBrowserData;
                this.DelTempWinData.IsChecked = SettingClass.AnalyseTempWinData;

                // Assigning IsChecked raises Logging_Checked or Logging_Unchecked when the value
                // changes. Clearing the flag first lets that handler skip the dialog and the
                // restart, and setting it back re-arms the handler for the user's clicks.
                this.LoggingChangedFromUser = false;
                this.Logging.IsChecked = SettingClass.LogGui;
                this.LoggingChangedFromUser = true;

                // Sets the browser boxes from SettingClass, then disables those whose browser was
                // not found.
                this.PrepareBrowserToDelete();

                if (!FunctionNano.Helper.UserIsAdministrator)
                {
                    // For non-administrators the box is disabled here; OptionsChangeLogic further
                    // down keeps it so.
                    this.ScanFreeSpace.IsEnabled = false;
                    this.FreeSpaceHint.Text = Strings.NoFreeSpaceScanWarningAdmin;
                }

                // The items must exist before the loop below looks for the stored method.
                this.InitMethodList();

                //set standard method.
                foreach (TMethod item in this.SetStandardMethod.Items)
                {
                    // The loop does not stop at a match, so if several items matched, the last one
                    // would stay selected.
                    if (item.Method == SettingClass.StdMethod)
                    {
                        this.SetStandardMethod.SelectedItem = item;
                    }
                }

                //Set unlock drive settings
                this.SetUnlockDrive.ItemsSource = new List<System.Windows.Controls.ComboBoxItem>()
                {
                    new System.Windows.Controls.ComboBoxItem()
                    {
                        Content=Strings.Ask,
                        Name="AlwaysAsk"
                    },
                    new System.Windows.Controls.ComboBoxItem()
                    {
                        Content= Strings.Ignore,
                        Name= "AlwaysIgnore"
                    },
                    new System.Windows.Controls.ComboBoxItem()
                    {
                        Content= Strings.Unlock,
                        Name= "AlwaysUnlock"
                    }
                };

                //set selected item
                foreach (System.Windows.Controls.ComboBoxItem item in this.SetUnlockDrive.Items)
                {
                    // A stored value that equals no Name leaves the combo box without a selection.
                    if (item.Name == SettingClass.CbLockVolume)
                    {
                        this.SetUnlockDrive.SelectedItem = item;
                    }
                }
            }
            else
            {
                // Hides the tab headers and the standard tab and selects the professional tab,
                // leaving the user no way back to the hidden one.
                ControlBase.HideTabControlHeader(this.TabControl);
                this.Tab_Standard.Visibility = System.Windows.Visibility.Collapsed;
                this.Tab_Standard.IsEnabled = false;

                this.TabControl.SelectedItem = this.Tab_Pro;
            }

            // The professional settings from here on are loaded in both cases.
            this.UseSolid.IsChecked = SettingClass.UseSolid;

            // These assignments raise the matching Checked or Unchecked handler when a value
            // changes, and that handler also copies the value into FreeSpaceWipingTask.Parameter.
            // OptionsChangeLogic is still called explicitly, because a box already in the stored
            // state raises no event.
            this.DelFreeSpace.IsChecked = SettingClass.EraseFreeSpace;
            this.DelClusterTips.IsChecked = SettingClass.EraseClusterTips;
            this.DelMFT.IsChecked = SettingClass.EraseMFT;

            OptionsChangeLogic();

            // The warning is set here as well as in the UseSolid handlers, because an unchanged
            // box raises no event and the warning would otherwise keep its earlier state.
            if (this.UseSolid.IsChecked.Value)
            {
                this.SolidWarning.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                this.SolidWarning.Visibility = System.Windows.Visibility.Visible;
            }

            this.Refresh();
        }
    }

    /// <summary>
    /// Activate or deactivate browser delete options.
    /// </summary>
    void PrepareBrowserToDelete()
    {
        bool chrome = false;
        bool firefox = false;
        bool edge = false;

        this.DelEdge.IsChecked = SettingClass.DelEdge;
        this.DelChrome.IsChecked = SettingClass.DelChrome;
        this.DelFirefox.IsChecked = SettingClass.DelFirefox;

        // A browser counts as present only if some child task reports it installed and its
        // ProgramName contains that browser's name. The Edge box covers both Internet Explorer and
        // Edge, so either one enables it.
        foreach (BaseTask browser in DeleteInternetFiles.Instance.EngineTask.ChildTasks)
        {
            if (browser.ProgramIsInstalled && browser.ProgramName.ToString().Contains(Globals.BrowserGoogleChromeName))
            { chrome = true; }
            if (browser.ProgramIsInstalled && browser.ProgramName.ToString().Contains(Globals.BrowserMozillaFirefoxName))
            { firefox = true; }
            if (browser.ProgramIsInstalled && (browser.ProgramName.ToString().Contains(Globals.BrowserInternetExplorerName) || browser.ProgramName.ToString().Contains(Globals.BrowserMicrosoftEdgeName)))
            { edge = true; }
        }

        if (!chrome)
        {
            // NotInstalled is used as a format string with the box's current label as its
            // argument. The box still carries the checked state read from SettingClass above, but
            // once disabled the user cannot change it.
            this.DelChrome.Content = string.Format(Strings.NotInstalled, this.DelChrome.Content);
            this.DelChrome.IsEnabled = false;
        }

        if (!firefox)
        {
            this.DelFirefox.Content = string.Format(Strings.NotInstalled, this.DelFirefox.Content);
            this.DelFirefox.IsEnabled = false;
        }

        if (!edge)
        {
            this.DelEdge.Content = string.Format(Strings.NotInstalled, this.DelEdge.Content);
            this.DelEdge.IsEnabled = false;
        }
        return;
    }

    #region normal events
    public void RefreshButton_Click(object sender, RoutedEventArgs e)
    {
        this.Refresh();
    }

    /// <summary>
    /// Each Checked/Unchecked pair writes true or false into one SettingClass property. WPF raises
    /// these handlers for user clicks and also whenever code changes IsChecked, as Page_Loaded
    /// does.
    /// </summary>
    private void AutoUpdate_Checked(object sender, RoutedEventArgs e)
    {
        SettingClass.StartLiveUpdateOnStart = true;
    }
    private void TrayMinimize_Checked(object sender, RoutedEventArgs e)
    {
        SettingClass.MinimizedToTray = true;
    }

    private void AutoUpdate_Unchecked(object sender, RoutedEventArgs e)
    {
        SettingClass.StartLiveUpdateOnStart = false;
    }

    private void TrayMinimize_Unchecked(object sender, RoutedEventArgs e)
    {
        SettingClass.MinimizedToTray = false;
    }

    private void AutoClose_Checked(object sender, RoutedEventArgs e)
    {
        SettingClass.AutomaticClose = true;
    }

    private void AutoClose_Unchecked(object sender, RoutedEventArgs e)
    {
        SettingClass.AutomaticClose = false;
    }

    private void AutoSave_Checked(object sender, RoutedEventArgs e)
    {
        SettingClass.AutomaticSaveReports = true;
    }
    private void Anonymize_Checked(object sender, RoutedEventArgs e)
    {
        SettingClass.AnonymizeReports = true;
    }
    private void AutoSave_Unchecked(object sender, RoutedEventArgs e)
    {
        SettingClass.AutomaticSaveReports = false;
    }
    private void Anonymize_Unchecked(object sender, RoutedEventArgs e)
    {
        SettingClass.AnonymizeReports = false;
    }
    private void Sign_Checked(object sender, RoutedEventArgs e)
    {
        SettingClass.ShowLocationAndSignatureOnReports = true;
    }

    private void Max10000Files_Checked(object sender, RoutedEventArgs e)
    {
        SettingClass.Max10000Files = true;
    }

    private void Max10000Files_Unchecked(object sender, RoutedEventArgs e)
    {
        SettingClass.Max10000Files = false;
    }

    private void Sign_Unchecked(object sender, RoutedEventArgs e)
    {
        SettingClass.ShowLocationAndSignatureOnReports = false;
    }

    private void DelBrowserdata_Checked(object sender, RoutedEventArgs e)
    {
        SettingClass.AnalyseBrowserData = true;
    }

    private void DelBrowserdata_Unchecked(object sender, RoutedEventArgs e)
    {
        SettingClass.AnalyseBrowserData = false;
    }

    private void DelTempWinData_Checked(object sender, RoutedEventArgs e)
    {
        SettingClass.AnalyseTempWinData = true;
    }

    private void DelTempWinData_Unchecked(object sender, RoutedEventArgs e)
    {
        SettingClass.AnalyseTempWinData = false;
    }

    private void ScanFreeSpace_Checked(object sender, RoutedEventArgs e)
    {
        // Storing first matters, because OptionsChangeLogic reads SettingClass.ScanFreeSpace back
        // when it resets the box.
        SettingClass.ScanFreeSpace = true;
        OptionsChangeLogic();
    }

    private void ScanFreeSpace_Unchecked(object sender, RoutedEventArgs e)
    {
        SettingClass.ScanFreeSpace = false;
        OptionsChangeLogic();
    }

    private void DelChrome_Checked(object sender, RoutedEventArgs e)
    {
        SettingClass.DelChrome = true;
    }

    private void DelChrome_Unchecked(object sender, RoutedEventArgs e)
    {
        SettingClass.DelChrome = false;
    }

    private void DelFirefox_Checked(object sender, RoutedEventArgs e)
    {
        SettingClass.DelFirefox = true;
    }

    private void DelFirefox_Unchecked(object sender, RoutedEventArgs e)
    {
        SettingClass.DelFirefox = false;
    }

    private void DelEdge_Checked(object sender, RoutedEventArgs e)
    {
        SettingClass.DelEdge = true;
    }

    private void DelEdge_Unchecked(object sender, RoutedEventArgs e)
    {
        SettingClass.DelEdge = false;
    }

    private void SetStandardMethod_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Stores the enum carried by the selected TMethod; InitMethodList fills the combo box with
        // TMethod items only.
        SettingClass.StdMethod = ((TMethod)this.SetStandardMethod.SelectedItem).Method;

        return;
    }

    private void Logging_Checked(object sender, RoutedEventArgs e)
    {
        // Only user changes reach the dialog, because the flag is false while Page_Loaded sets the
        // box.
        if (this.LoggingChangedFromUser)
        {
            CustomMessageWindow msg = new CustomMessageWindow(Strings.ActivateLogging_Message, false, true);
            bool? res = msg.ShowDialog();
            // The new state is stored whatever the dialog returns; only a true result starts the
            // worker that passes it on to the service.
            SettingClass.LogGui = this.Logging.IsChecked == true;

            if (res.HasValue && res.Value)
            {
                // If a restart is already running, no second one starts and the box is set back to
                // unchecked.
                if (!this.backgroundWorkerRestartService.IsBusy)
                {
                    // The grid stays disabled and the progress overlay visible until
                    // RunWorkerCompleted undoes both.
                    this.mainGrid.IsEnabled = false;
                    this.Progressparent.Visibility = Visibility.Visible;
                    this.backgroundWorkerRestartService.RunWorkerAsync();
                }
                else
                    this.Logging.IsChecked = false;
            }
        }
    }

    private void Logging_Unchecked(object sender, RoutedEventArgs e)
    {
        if (this.LoggingChangedFromUser)
        {
            // Unlike Logging_Checked, the value is stored before the dialog opens; in both
            // handlers it is stored whatever the answer.
            SettingClass.LogGui = this.Logging.IsChecked == true;

            CustomMessageWindow msg = new CustomMessageWindow(Strings.ActivateLogging_Message, false, true);
            bool? res = msg.ShowDialog();

            if (res.HasValue && res.Value)
            {
                if (!this.backgroundWorkerRestartService.IsBusy)
                {
                    this.mainGrid.IsEnabled = false;
                    this.Progressparent.Visibility = Visibility.Visible;
                    this.backgroundWorkerRestartService.RunWorkerAsync();
                }
                else
                    this.Logging.IsChecked = true;
            }    
        }
    }

    /// <summary>
    /// Set only by Page_Loaded, and false until that runs.
    /// </summary>
    public bool LoggingChangedFromUser { get; private set; }



    /// <summary>
    /// One worker serves the page, and the IsBusy checks in the logging handlers keep two restarts
    /// from overlapping.
    /// </summary>
    BackgroundWorker backgroundWorkerRestartService = new BackgroundWorker();
    /// <summary>
    /// Runs on a thread-pool thread, so it touches no WPF control and leaves all UI changes to
    /// RunWorkerCompleted.
    /// </summary>
    private void backgroundWorkerRestartService_DoWork(object sender, DoWorkEventArgs e)
    {
        //First logging settings must be saved
        ServiceInterface.SetLogging(SettingClass.LogGui, SettingClass.LogDirectory);

        //Now the Logging instance is refreshed in QUALERIOEngine
        if (SettingClass.LogGui)
        {
            ServiceInterface.InitDiskImageBaseLog();
            ServiceInterface.InitQUALERIOEngineLog();
        }
        else
        {
            ServiceInterface.DeInitDiskImageBaseLog();
            ServiceInterface.DeInitQUALERIOEngineLog();
        }

        //Now we need to restart QUALERIOService to ensure that the QUALERIO Engine is running with the updated settings.
        Assembly assembly = Assembly.GetExecutingAssembly();
        if (assembly == null)
            return;

        // GetDirectoryName returns null when Location has no directory part. The method then ends
        // without restarting, and RunWorkerCompleted runs with no error.
        string appDirectory = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        if (appDirectory == null)
            return;

        string execString = Path.Combine(appDirectory, SafeEraseResources.Config.Globals.OOSEAExecutableName);

        // Example: with ProductName X the helper receives the argument string "/RESTART X".
        string argString = "/RESTART " + MainWindow.ProductName;
        // The helper executable is expected next to this assembly; a missing file makes Start
        // throw on the worker thread, and the error ends up in RunWorkerCompleted's e.Error.
        using Process oosea = new Process() { StartInfo = { FileName = execString, UseShellExecute = true, Arguments = argString } };
        oosea.Start();
        // Waiting for the helper keeps the worker busy until it exits, so the overlay and the
        // IsBusy guard cover the whole restart.
        oosea.WaitForExit();
    }

    private void backgroundWorkerRestartService_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        // Posted at Render priority, so the overlay is hidden and the grid re-enabled in the next
        // UI pass, even when the worker ended with an exception; that failure is then shown.
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new Action(delegate ()
        {
            this.Progressparent.Visibility = Visibility.Collapsed;
            this.mainGrid.IsEnabled = true;
            if (e.Error != null)
                new ErrorForm(Strings.RestartServiceFailed).Show();
        }));
    }

    private void SetUnlockDrive_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Walks all items and stores the Name of the selected one. With no selection nothing is
        // written and the previous value stays.
        foreach (System.Windows.Controls.ComboBoxItem item in this.SetUnlockDrive.Items)
        {
            if (item.IsSelected)
            {
                SettingClass.CbLockVolume = item.Name;
            }
        }
    }

    private void DelFreeSpace_Checked(object sender, RoutedEventArgs e)
    {
        SettingClass.EraseFreeSpace = true;
        // The setting keeps the user's choice, but the wipe task is told to erase free space only
        // when the user is an administrator.
        FreeSpaceWipingTask.Parameter.EraseFreeSpace = FunctionNano.Helper.UserIsAdministrator;
        OptionsChangeLogic();
    }

    private void DelFreeSpace_Unchecked(object sender, RoutedEventArgs e)
    {
        SettingClass.EraseFreeSpace = false;
        FreeSpaceWipingTask.Parameter.EraseFreeSpace = false;
        OptionsChangeLogic();
    }

    private void DelClusterTips_Checked(object sender, RoutedEventArgs e)
    {
        // Cluster tips and MFT records are passed to the wipe task as chosen, with no
        // administrator check.
        SettingClass.EraseClusterTips = true;
        FreeSpaceWipingTask.Parameter.EraseClusterTips = true;
        OptionsChangeLogic();
    }

    private void DelClusterTips_Unchecked(object sender, RoutedEventArgs e)
    {
        SettingClass.EraseClusterTips = false;
        FreeSpaceWipingTask.Parameter.EraseClusterTips = false;
        OptionsChangeLogic();
    }

    private void DelMFT_Checked(object sender, RoutedEventArgs e)
    {
        SettingClass.EraseMFT = true;
        FreeSpaceWipingTask.Parameter.EraseMFTRecords = true;
        OptionsChangeLogic();
    }

    private void DelMFT_Unchecked(object sender, RoutedEventArgs e)
    {
        SettingClass.EraseMFT = false;
        FreeSpaceWipingTask.Parameter.EraseMFTRecords = false;
        OptionsChangeLogic();
    }

    private void UseSolid_Checked(object sender, RoutedEventArgs e)
    {
        // The warning is visible exactly while solid mode is off, matching what Page_Loaded sets
        // on load.
        this.SolidWarning.Visibility = System.Windows.Visibility.Collapsed;
        SettingClass.UseSolid = true;
    }

    private void UseSolid_Unchecked(object sender, RoutedEventArgs e)
    {
        this.SolidWarning.Visibility = System.Windows.Visibility.Visible;
        SettingClass.UseSolid = false;
    }

    private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // SelectionChanged bubbles, so nested selectors can also raise this handler. Reading the
        // tab control's own SelectedItem keeps the text matched to the current tab, and any tab
        // other than Tab_Standard gets the professional description.
        if (this.TabControl.SelectedItem == this.Tab_Standard)
            ToolbarControl.SetExplanation(Strings.DescSettings);
        else
            ToolbarControl.SetExplanation(Strings.DescProSettings);
    }
    #endregion
}
}
