/*
 * Shows the application settings, fills its controls from SettingClass when the window loads,
 * keeps the free-space scan box consistent with the erase options while the user edits, and writes
 * every value back on OK. If the logging box was changed while the service is in use, OK first
 * asks for confirmation, then a BackgroundWorker switches service logging and restarts the
 * service. Only after a successful restart are the settings saved and the dialog closed. The
 * UpdatingSettings flag makes SettingsChanged ignore events raised while LoadSettings fills the
 * controls. AppViewModeChanged and LanguageChanged tell the caller, after closing, whether those
 * two settings were stored with a new value.
 */
using FunctionNano;
using QUALERIO.Services;
using OOSoftware.Shared.Lib.UI.Controls;
using OOSoftware.Shared.Lib.UI.Dialogs;
using OOSoftware.Shared.Lib.UI.Support;
using SafeEraseResources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SafeEraseGUI.UI.Dialogs;

/// <summary>
/// Interaction logic for SettingsDialog.xaml
/// </summary>
public partial class SettingsDialog : Window
{
    /// <summary>
    /// Set only by SaveSettings, when the selected view mode differs from the stored one; never
    /// reset back to false.
    /// </summary>
    public bool AppViewModeChanged { get; private set; }
    public bool LanguageChanged { get; private set; }

    /// <summary>
    /// Topic id handed to SeHelp.ShowHelp by the toolbar help button.
    /// </summary>
    private static int HelpTopicId => 8;


    /// <summary>
    /// True for the whole of LoadSettings, so change events fired by setting IsChecked or
    /// SelectedIndex there do not run OptionsChangeLogic twice or act on half-filled controls.
    /// </summary>
    private bool UpdatingSettings = false;
    /// <summary>
    /// Runs the logging switch and service restart off the UI thread; its two handlers are attached
    /// in the constructor.
    /// </summary>
    private BackgroundWorker BackgroundWorkerRestartService = new BackgroundWorker();
    /// <summary>
    /// Written by the worker thread in DoWork and read in RunWorkerCompleted; stays false unless
    /// App.RestartService reports success.
    /// </summary>
    private bool RestartServiceSuccess = false;

    public SettingsDialog()
    {
        InitializeComponent();

        // Hidden in the same two modes in which OKButton_Click skips the logging path, so the box
        // cannot be changed where a change would not be acted on.
        if (Helper.AmIBlueCon() || Helper.AmIPE())
            Logging.Visibility = Visibility.Collapsed;

        CenteredWindow.Set(this);

        BackgroundWorkerRestartService.WorkerSupportsCancellation = true;
        // DoWork reconfigures logging and restarts the service; RunWorkerCompleted then saves and
        // closes, or reports the failure.
        BackgroundWorkerRestartService.DoWork += new DoWorkEventHandler(BackgroundWorkerRestartService_DoWork);
        BackgroundWorkerRestartService.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackgroundWorkerRestartService_RunWorkerCompleted);
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        LoadSettings();
    }

    private void OKButton_Click(object sender, RoutedEventArgs e)
    {
        // Marks the click as handled so it does not route further up the element tree.
        e.Handled = true;

        // Logging setting changed
        if ((Logging.IsChecked ?? false) != SettingClass.LogGui && !Helper.AmIBlueCon() && !Helper.AmIPE() && ServiceInterface.useService)
        {
            // Saving and closing are deferred here: HandleLoggingChange only starts the worker,
            // and FinishDialog runs later from RunWorkerCompleted. If the user declines, or the
            // worker is already busy, the dialog stays open with nothing saved. The return value
            // is not used.
            HandleLoggingChange();
        }
        else
        {
            // Logging unchanged, or not applicable in this mode: save and close at once.
            FinishDialog();
        }
    }

    private void FinishDialog()
    {
        // SaveSettings runs before DialogResult is set, because setting DialogResult on a WPF
        // window shown with ShowDialog closes it.
        SaveSettings();
        DialogResult = true;
        Close();
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        // Nothing is written to SettingClass, so every edit made in the dialog is discarded.
        DialogResult = false;
        Close();
    }

    private void SaveSettings()
    {
        // In the Blue container branch these boxes and the browser boxes are never loaded, so
        // their stored values stay as they were.
        if (!Helper.AmIBlueCon())
        {
            SettingClass.StartLiveUpdateOnStart = AutoUpdate.IsChecked ?? false;
            SettingClass.MinimizedToTray = TrayMinimize.IsChecked ?? false;
            SettingClass.AutomaticClose = AutoClose.IsChecked ?? false;
            SettingClass.AutomaticSaveReports = AutoSave.IsChecked ?? false;
            SettingClass.AnonymizeReports = Anonymize.IsChecked ?? false;
            SettingClass.Max10000Files = MaxFiles.IsChecked ?? false;
            SettingClass.AnalyseBrowserData = DelBrowserdata.IsChecked ?? false;
            SettingClass.AnalyseTempWinData = DelTempWinData.IsChecked ?? false;
            SettingClass.LogGui = Logging.IsChecked ?? false;
        }

        // In the Blue container branch InitMethodList is never called, so there is no selection
        // and the stored method is kept.
        if (SetStandardMethod != null && SetStandardMethod.SelectedItem != null)
        {
            SettingClass.StdMethod = ((Constants.TMethod)SetStandardMethod.SelectedItem).Method;
        }

        if (SetUnlockDrive != null && SetUnlockDrive.SelectedItem != null)
        {
            // Stores the item's Name (for example "AlwaysUnlock") rather than its localized
            // Content, so the stored value does not depend on the UI language.
            SettingClass.CbLockVolume = ((ComboBoxItem)SetUnlockDrive.SelectedItem).Name;
        }

        SettingClass.UseSolid = UseSolid.IsChecked ?? false;

        SettingClass.EraseClusterTips = DelClusterTips.IsChecked ?? false;
        // The running task's parameters are updated together with the stored setting, so the next
        // wipe uses the new value without a reload.
        FreeSpaceWipingTask.Parameter.EraseClusterTips = SettingClass.EraseClusterTips;

        SettingClass.EraseMFT = DelMFT.IsChecked ?? false;
        FreeSpaceWipingTask.Parameter.EraseMFTRecords = SettingClass.EraseMFT;

        // A disabled box was not the user's to change, so the stored choice is kept.
        SettingClass.ScanFreeSpace = ScanFreeSpace.IsEnabled ? ScanFreeSpace.IsChecked ?? false : SettingClass.ScanFreeSpace;

        if (!Helper.AmIBlueCon())
        {
            SettingClass.DelEdge = DelEdge.IsChecked ?? false;
            SettingClass.DelChrome = DelChrome.IsChecked ?? false;
            SettingClass.DelFirefox = DelFirefox.IsChecked ?? false;
        }

        SettingClass.EraseFreeSpace = DelFreeSpace.IsChecked ?? false;
        // The stored preference keeps the user's choice, but the task parameter switches
        // free-space erasing on only for administrators.
        FreeSpaceWipingTask.Parameter.EraseFreeSpace = SettingClass.EraseFreeSpace && Helper.UserIsAdministrator;

        // Returns true only if the stored value was changed, so the flag reports real changes and
        // not just a press of OK.
        if (UpdateAppViewMode())
            AppViewModeChanged = true;

        if (UpdateLanguage())
            LanguageChanged = true;
    }

    private void LoadSettings()
    {
        // Cleared again at the end of the method, after OptionsChangeLogic has set the final state
        // of the scan box.
        UpdatingSettings = true; /// Block update of settings during initialisation

        // Shows a wait cursor while the browser detection and list building run; disposing it at
        // the end of the block restores the cursor.
        using (new WaitCursor())
        {

            // First the complete gui
            Settings_Language.SelectedIndex = GetLanguageIndex();
            // The stored integer is used directly as the list index; UpdateAppViewMode maps the
            // index back to the enum on save.
            Settings_AppViewMode.SelectedIndex = SettingClass.AppViewMode;
            // Loaded before the admin check, so for non-administrators the disabled box still
            // shows the stored choice, which SaveSettings then keeps.
            ScanFreeSpace.IsChecked = SettingClass.ScanFreeSpace;

            if (!Helper.AmIBlueCon())

            {
                AutoUpdate.IsChecked = SettingClass.StartLiveUpdateOnStart;
                TrayMinimize.IsChecked = SettingClass.MinimizedToTray;
                AutoClose.IsChecked = SettingClass.AutomaticClose;
                AutoSave.IsChecked = SettingClass.AutomaticSaveReports;
                Anonymize.IsChecked = SettingClass.AnonymizeReports;
                MaxFiles.IsChecked = SettingClass.Max10000Files;
                DelBrowserdata.IsChecked = SettingClass.AnalyseBrowserData;
                DelTempWinData.IsChecked = SettingClass.AnalyseTempWinData;
                Logging.IsChecked = SettingClass.LogGui;

                // Also loads the three browser boxes and disables those whose browser is not
                // found.
                PrepareBrowserToDelete();

                // The disabled state is honoured later: OptionsChangeLogic and SaveSettings both
                // fall back to SettingClass.ScanFreeSpace while the box is disabled.
                if (!Helper.UserIsAdministrator)
                {
                    ScanFreeSpace.IsEnabled = false;
                    AnalysisFreeSpaceWarning.Text = Strings.NoFreeSpaceScanWarningAdmin;
                    AnalysisFreeSpaceWarning.Visibility = Visibility.Visible;
                }

                // Items are appended, so the list relies on LoadSettings running once per dialog,
                // as Window_Loaded does.
                InitMethodList();
                // Selects the entry whose Method equals the stored one; if none matches, nothing
                // is selected and the description text is not filled.
                foreach (Constants.TMethod entry in SetStandardMethod.Items)
                {
                    if (entry.Method == SettingClass.StdMethod)
                        SetStandardMethod.SelectedItem = entry;
                }
                UpdateMethodDescription();

                // Drive unlock
                SetUnlockDrive.ItemsSource = new List<ComboBoxItem>()
                {
                    new ComboBoxItem { Content =  Strings.Ask , Name = "AlwaysAsk" },
                    new ComboBoxItem { Content = Strings.Ignore , Name = "AlwaysIgnore" },
                    new ComboBoxItem { Content = Strings.Unlock, Name = "AlwaysUnlock" },
                };

                // Selects the item whose Name matches the stored string; an unknown stored value
                // leaves the box without a selection, and SaveSettings then keeps it.
                foreach (ComboBoxItem entry in SetUnlockDrive.Items)
                {
                    if (entry.Name == SettingClass.CbLockVolume)
                        SetUnlockDrive.SelectedItem = entry;
                }

            }
            else // Blue container
            {
                // Only the option groups outside these panels stay visible in this mode, and their
                // values are loaded below.
                SettingsLanguagePanel.Visibility = Visibility.Collapsed;
                AdvancedSettings.Visibility = Visibility.Collapsed;
                ReportSettings.Visibility = Visibility.Collapsed;
                AnalysisSettings.Visibility = Visibility.Collapsed;
                DefaultSettings.Visibility = Visibility.Collapsed;
                BrowserSettings.Visibility = Visibility.Collapsed;
                SetUnlockDrivePanel.Visibility = Visibility.Collapsed;
            }

            // These four are loaded in both branches, matching SaveSettings, which writes them
            // back in both branches as well.
            UseSolid.IsChecked = SettingClass.UseSolid;
            DelFreeSpace.IsChecked = SettingClass.EraseFreeSpace;
            DelClusterTips.IsChecked = SettingClass.EraseClusterTips;
            DelMFT.IsChecked = SettingClass.EraseMFT;

            // Sets the scan box from the erase boxes just loaded; UpdatingSettings is still true,
            // so no handler reacts to these changes.
            OptionsChangeLogic();
        }

        // From here on, user edits reach SettingsChanged.
        UpdatingSettings = false;
    }

    private bool UpdateLanguage()
    {
        // Example: stored "fr" gives index 2; if the user picked 3, SetLanguageIndex(3) stores
        // "de" and the method returns true.
        if (GetLanguageIndex() != Settings_Language.SelectedIndex)
        {
            SetLanguageIndex(Settings_Language.SelectedIndex);
            return true;
        }
        return false;
    }

    public int GetLanguageIndex()
    {

        // The empty string and any code not listed both map to index 0. An unlisted stored code is
        // therefore rewritten only if the user picks another entry.
        switch (SettingClass.LanguageString)
        {
            case "":
                return 0;
            case "en":
                return 1;
            case "fr":
                return 2;
            case "de":
                return 3;
            default:
                return 0;
        }
    }

    public void SetLanguageIndex(int index)
    {
        // Index 0 and any index outside 0 to 3, including -1 for no selection, store the empty
        // string.
        switch (index)
        {
            case (0):
                {
                    SettingClass.LanguageString = "";
                    break;
                }
            case (1):
                {
                    SettingClass.LanguageString = "en";
                    break;
                }
            case (2):
                {
                    SettingClass.LanguageString = "fr";
                    break;
                }
            case (3):
                {
                    SettingClass.LanguageString = "de";
                    break;
                }
            default:
                {
                    SettingClass.LanguageString = "";
                    break;
                }
        }
    }

    private bool UpdateAppViewMode()
    {
        // Starts from ComputerTab, so an index outside 0 to 2, such as -1, is treated as index 0.
        // Example: stored 0 and index 2 selected stores TaskMode's value and returns true.
        var checkedViewMode = SettingClass.AppViewModeEnum.ComputerTab;
        switch (Settings_AppViewMode.SelectedIndex)
        {
            case 0:
                checkedViewMode = SettingClass.AppViewModeEnum.ComputerTab;
                break;
            case 1:
                checkedViewMode = SettingClass.AppViewModeEnum.WizardMode;
                break;
            case 2:
                checkedViewMode = SettingClass.AppViewModeEnum.TaskMode;
                break;
        }

        if (SettingClass.AppViewMode != (int)checkedViewMode)
        {
            SettingClass.AppViewMode = (int)checkedViewMode;
            return true;
        }
        return false;
    }

    private void InitMethodList()
    {
        // The order of these calls is the order shown in the combo box.
        SetStandardMethod.Items.Add(new Constants.TMethod(FunctionNative.NativeMethods.ESafeEraseMethode.GutmannMethod));
        SetStandardMethod.Items.Add(new Constants.TMethod(FunctionNative.NativeMethods.ESafeEraseMethode.GostMethod));
        SetStandardMethod.Items.Add(new Constants.TMethod(FunctionNative.NativeMethods.ESafeEraseMethode.Zeroes));
        SetStandardMethod.Items.Add(new Constants.TMethod(FunctionNative.NativeMethods.ESafeEraseMethode.SecureMethod));
        SetStandardMethod.Items.Add(new Constants.TMethod(FunctionNative.NativeMethods.ESafeEraseMethode.FastMethodNoVerify));
        SetStandardMethod.Items.Add(new Constants.TMethod(FunctionNative.NativeMethods.ESafeEraseMethode.FastMethod));
    }

    private void PrepareBrowserToDelete()
    {
        // IEInstalled is set by an installed Internet Explorer or Edge entry and controls only the
        // Edge box.
        bool ChromeInstalled = false, FirefoxInstalled = false, IEInstalled = false;

        // Set Edge first
        DelEdge.IsChecked = SettingClass.DelEdge;

        DelChrome.IsChecked = SettingClass.DelChrome;
        DelFirefox.IsChecked = SettingClass.DelFirefox;
        // Each child task of the browser-data engine task reports whether its program is
        // installed; names are matched as substrings of ProgramName.
        foreach (BaseTask Item in DeleteInternetFiles.Instance.EngineTask.ChildTasks)
        {

            if (Item.ProgramIsInstalled == true)
            {
                if (Item.ProgramName.ToString().Contains(FunctionNano.Config.GlobalsBrowser.BrowserGoogleChromeName))
                {
                    ChromeInstalled = true;
                }
                if (Item.ProgramIsInstalled == true && Item.ProgramName.ToString().Contains(FunctionNano.Config.GlobalsBrowser.BrowserMozillaFirefoxName))
                {
                    FirefoxInstalled = true;
                }
                if (Item.ProgramIsInstalled == true && (Item.ProgramName.ToString().Contains(FunctionNano.Config.GlobalsBrowser.BrowserInternetExplorerName) || Item.ProgramName.ToString().Contains(FunctionNano.Config.GlobalsBrowser.BrowserMicrosoftEdgeName)))
                {
                    IEInstalled = true;
                }
            }
        }
        // Chrome
        if (!ChromeInstalled)
        {
            // Content is formatted into Strings.NotInstalled and the box is disabled. Its
            // IsChecked keeps the stored value, which SaveSettings writes back unchanged.
            DelChrome.Content = string.Format(Strings.NotInstalled, DelChrome.Content);
            DelChrome.IsEnabled = false;
        }
        // Mozilla Browser enable or disable
        if (!FirefoxInstalled)
        {
            DelFirefox.Content = string.Format(Strings.NotInstalled, DelFirefox.Content);
            DelFirefox.IsEnabled = false;

        }
        // Internetexplorer
        if (!IEInstalled)
        {
            DelEdge.Content = string.Format(Strings.NotInstalled, DelEdge.Content);
            DelEdge.IsEnabled = false;
        }
    }
    private void OptionsChangeLogic()
    {
        // If all three are unchecked, scanning is forced off. If any one is checked, it is
        // allowed for administrators. Indeterminate (null) combinations fall through to the last
        // block.
        if (DelMFT.IsChecked == false &&
            DelClusterTips.IsChecked == false &&
            DelFreeSpace.IsChecked == false)
        {
            // We are not going to erase free space or MFT and Cluster Tips. Do not allow scanning
            ScanFreeSpace.IsChecked = false;
            ScanFreeSpace.IsEnabled = false;
            AnalysisFreeSpaceWarning.Visibility = Visibility.Visible;
            return;
        }
        else if (DelMFT.IsChecked == true || DelClusterTips.IsChecked == true || DelFreeSpace.IsChecked == true)
        {
            // This turns an indeterminate (null) state into unchecked; a box that was disabled
            // gets the stored choice back. Only administrators may change it, so for others the
            // box stays disabled and the admin warning stays shown.
            ScanFreeSpace.IsChecked = ScanFreeSpace.IsEnabled ? ScanFreeSpace.IsChecked ?? false : SettingClass.ScanFreeSpace;
            ScanFreeSpace.IsEnabled = Helper.UserIsAdministrator;
            AnalysisFreeSpaceWarning.Visibility = Helper.UserIsAdministrator ? Visibility.Collapsed : Visibility.Visible;
            return;
        }

        ScanFreeSpace.IsChecked = ScanFreeSpace.IsEnabled ? ScanFreeSpace.IsChecked ?? false : SettingClass.ScanFreeSpace;
        ScanFreeSpace.IsEnabled = Helper.UserIsAdministrator;
        AnalysisFreeSpaceWarning.Visibility = Helper.UserIsAdministrator ? Visibility.Collapsed : Visibility.Visible;
    }
    /// <summary>
    /// Keeps the description text in step with the chosen method.
    /// </summary>
    private void SetStandardMethod_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        UpdateMethodDescription();
    }

    /// <summary>
    /// Shared handler for the option boxes: after initialisation every change recomputes the scan
    /// box state and the method description.
    /// </summary>
    private void SettingsChanged(object sender, RoutedEventArgs e)
    {
        // Block during initialisation
        if (UpdatingSettings)
            return;

        OptionsChangeLogic();
        UpdateMethodDescription();
    }

    private void UpdateMethodDescription()
    {
        try
        {
            Constants.TMethod selItem = (Constants.TMethod)SetStandardMethod.SelectedItem;
            // A method without a brief description leaves the previous text in place.
            if (Constants.MethodBriefDescriptions.TryGetValue(selItem.Method, out string Description))
            {
                MethodDescription.Text = Description;
            }
        }
        catch (Exception ex)
        {
            // A missing selection or a failed cast is only logged; the dialog carries on with the
            // old description.
            LogClass.WriteToLog(ex.ToString());
        }
    }

    private bool HandleLoggingChange()
    {

        QUALERIO.CustomMessageWindow Mbox = new QUALERIO.CustomMessageWindow(Strings.ActivateLogging_Message, false, true);

        // Only confirmation starts the restart; otherwise the dialog stays open and the logging
        // box keeps the new state.
        if (Mbox.ShowDialog() == true)
        {
            // A second OK while a restart is running does nothing and returns false.
            if (!BackgroundWorkerRestartService.IsBusy)
            {
                ShowProgress(true);
                // The new choice is saved only after the restart, so the worker gets it here.
                BackgroundWorkerRestartService.RunWorkerAsync(Logging.IsChecked ?? false);
                return true;
            }
            return false;
        }

        return false;
    }

    private void BackgroundWorkerRestartService_DoWork(object sender, DoWorkEventArgs e)
    {
        using (new OOSoftware.Shared.Lib.UI.Support.WaitCursor())
        {
            // The argument is the box's state captured on the UI thread when the worker was
            // started.
            bool logGui = (bool)e.Argument!;
            // The service is switched to the new state, with SettingClass.LogDirectory as its log
            // location, before the component logs are set up or torn down and the service is
            // restarted.
            ServiceInterface.SetLogging(logGui, SettingClass.LogDirectory);
            if (logGui)
            {
                ServiceInterface.InitDiskImageBaseLog();
                ServiceInterface.InitQUALERIOEngineLog();
            }
            else
            {
                ServiceInterface.DeInitDiskImageBaseLog();
                ServiceInterface.DeInitQUALERIOEngineLog();
            }

            // The result is kept in a field for RunWorkerCompleted to read.
            RestartServiceSuccess = App.RestartService();
        }
    }

    private void BackgroundWorkerRestartService_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        // The UI work is queued on the window's dispatcher at Render priority, so the controls are
        // changed on the UI thread.
        Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
        {
            ShowProgress(false);
            if (RestartServiceSuccess == true)
            {
                // On success the new LogGui value is saved together with all other settings, and
                // the dialog closes.
                FinishDialog();
            }
            else
            {
                // On failure nothing is saved and the dialog stays open, so the user can retry
                // with OK or leave with Cancel. The logging changes sent to the service in DoWork
                // are not rolled back.
                MessageBoxEx.Show(Strings.RestartServiceFailed, SafeEraseResources.Config.Globals.ProductName,
                              MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }));
    }
    /// <summary>
    /// While a restart runs, the progress panel is shown and the main grid is disabled and dimmed,
    /// so no setting can be changed mid-restart.
    /// </summary>
    private void ShowProgress(bool value)
    {
        ProgressPanel.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        MainGrid.IsEnabled = !value;
        MainGrid.Opacity = value ? 0.4 : 1;
    }
    private void Toolbar_Help_Click(object sender, RoutedEventArgs e)
    {
        SeHelp.ShowHelp(HelpTopicId);
    }
}
