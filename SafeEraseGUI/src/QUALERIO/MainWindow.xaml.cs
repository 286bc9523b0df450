/*
 * Hosts a frame whose current page drives a wizard-style flow, and routes the window's buttons,
 * keys and toolbar to that page. The constructor picks the first page from the run mode: Windows
 * PE, the command line, or a delete list file found on a fixed drive. Most button handlers look up
 * a method by name on the current page through reflection and call it. Leaving a page consults
 * shared state (IsDirty and FunctionNano.TasksToExecute) and may ask before discarding pending
 * work. The theme is reapplied through ResDictSwitch and registered callbacks, and the window
 * placement is restored when the handle exists and saved on closing.
 */
#region ++++++++++++++++++++++++++++ using +++++++++++++++++++++++++++
using Microsoft.WindowsAPICodePack.Dialogs;

using QUALERIO.Services;
using QUALERIO.Support;

using OOSoftware.Shared.Lib.Controls.MetroWindow.Extensions;
using OOSoftware.Shared.Lib.UI.Support;

using SafeEraseGUI;
using SafeEraseGUI.UI.Controls.Main;
using SafeEraseGUI.UI.Controls.Support;
using SafeEraseGUI.UI.Dialogs;

using SafeEraseResources.Config;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

#endregion
namespace QUALERIO
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Found by reflection in the constructor. If the field does not exist it stays null and
        /// EnsureStandardPopupAlignment changes nothing.
        /// </summary>
        private static FieldInfo? _menuDropAlignmentField;



        /// <summary>
        /// Points to the last constructed instance. Static code and other handlers reach the window
        /// through it.
        /// </summary>
        public static MainWindow? main;
        public static string ProductName => Globals.ProductName;
        /// <summary>
        /// Created on the first ToggleResourceSheme call and reused afterwards, so the colour
        /// dictionary base URI is bound only once.
        /// </summary>
        private ResDictSwitch? ResDictSwitch;

        #region +++Datafields+++

        /// <summary>
        /// When true, FinishButton_Click closes the window instead of navigating. Window_Loaded
        /// sets it to false for a file-shredder start with no queued tasks.
        /// </summary>
        public bool CloseMeWhenFinishClicked
        {
            get;
            set;
        }
        /// <summary>
        /// Together with a non-empty FunctionNano.TasksToExecute, this makes Back, Info and Update
        /// ask before throwing away pending work.
        /// </summary>
        public bool IsDirty { get; set; }
        public bool WarningAlreadyShown { get; set; } = false;

        public int objects { get; set; }
        public long amount { get; set; }
        public DateTime lastFileSearch { get; set; }
        #endregion

        #region +++Constructor+++
        public MainWindow()
        {
            // Assigned first, so code reached from the rest of the constructor can already use
            // MainWindow.main.
            main = this;

            using WaitCursor wc = new();

            InitializeComponent();
            Application.Current.MainWindow = this;

            // Looked up once. EnsureStandardPopupAlignment writes to it now and again on every
            // later system parameter change.
            _menuDropAlignmentField = typeof(SystemParameters).GetField("_menuDropAlignment", BindingFlags.NonPublic | BindingFlags.Static);
            EnsureStandardPopupAlignment();
            // Later system setting changes reapply both the popup alignment and the theme, through
            // SystemParameters_StaticPropertyChanged.
            SystemParameters.StaticPropertyChanged += SystemParameters_StaticPropertyChanged;

            // Applies the light or dark dictionaries before any page is shown.
            ToggleResourceSheme();

            // Both start at -1 and lastFileSearch starts at construction time.
            objects = -1;
            amount = -1;
            lastFileSearch = DateTime.Now;

            // Register QuestionEvent
            FunctionNano.MessageChannel.QuestionEvent += QuestionEvent_Occurred;

            // Outside PE the first page is chosen like this. A file-shredder start with no queued
            // tasks opens DelFilesPage. Otherwise silent mode opens MethodChooserPage. Otherwise
            // StartPage opens.
            if (!FunctionNano.Helper.AmIPE())
            {
                if (FunctionNano.Config.CommandLineArgs.StartedFromFileShredder && FunctionNano.TasksToExecute.Count == 0)
                {
                    _ = _mainFrame.Navigate(new DelFilesPage());
                }
                else if (FunctionNano.Config.CommandLineArgs.StartInSilentMode)
                {
                    _ = _mainFrame.Navigate(new MethodChooserPage());
                }
                else
                {
                    _ = _mainFrame.Navigate(new StartPage());
                }

                // The first region on a legacy bus becomes the reports folder and the log target
                // for both engine logs. The break keeps only that first match.
                if (FunctionNano.Helper.AmIBlueCon())
                {

                    foreach (FunctionNano.XmlFileSystemObject item in FunctionNano.PartitionModel.GetPartitionCollection(false, !FunctionNano.SettingClass.ShowUnpartitionedAreas))
                    {

                        if (item.ObjectType == FunctionNano.XmlFileSystemObjectType.Region && item.BusType == FunctionNano.XmlBusType.ebtLegacy)
                        {
                            FunctionNano.SettingClass.ReportsFolder = item.ObjectMnemonicName;
                            FunctionNano.ServiceInterface.SetLogging(true, item.ObjectMnemonicName);
                            FunctionNano.ServiceInterface.InitDiskImageBaseLog2(item.ObjectMnemonicName);
                            FunctionNano.ServiceInterface.InitQUALERIOEngineLog2(item.ObjectMnemonicName);
                            break;
                        }
                    }
                }
            }
            else
            {
                // Every return in this branch leaves the constructor early, so the TotalErase
                // reset at the end runs only when no list file was found.
                var PEDeleteList = string.Empty;
                // In PE each drive is checked in turn. The first existing list file decides the
                // outcome, because every path inside the File.Exists branch returns.
                foreach (var d in DriveInfo.GetDrives())
                {
                    if (d.DriveType == DriveType.Fixed)
                    {
                        PEDeleteList = d.Name + "\\PEDeleteList" + FunctionNano.Constants.DeleteListExtention();
                    }
                    if (File.Exists(PEDeleteList))
                    {
                        // A failed load only logs the failure and returns, so no page has been
                        // navigated to at this point.
                        if (!FunctionNano.ActionSerializable.LoadDeleteListFromFile(PEDeleteList))
                        {
                            FunctionNano.ServiceInterface.WriteToLog("Loading deletelist failed");
                            return;
                        }

                        else
                        {
                            // PEStartPage is shown before the reports folder is chosen. When the
                            // loaded list does not ask for a report, no folder or log setup
                            // happens.
                            _ = _mainFrame.Navigate(new Pages.PEStartPage());
                            if (!FunctionNano.ActionSerializable.SaveReport)
                            {
                                return;
                            }

                            // Same legacy-region selection as in the non-PE branch. It returns at
                            // the first match.
                            foreach (FunctionNano.XmlFileSystemObject item in FunctionNano.PartitionModel.GetPartitionCollection(false, !FunctionNano.SettingClass.ShowUnpartitionedAreas))
                                {

                                    if (item.ObjectType == FunctionNano.XmlFileSystemObjectType.Region && item.BusType == FunctionNano.XmlBusType.ebtLegacy)
                                    {
                                        
                                        FunctionNano.SettingClass.ReportsFolder = item.ObjectMnemonicName;
                                        FunctionNano.ServiceInterface.SetLogging(true, item.ObjectMnemonicName);
                                        FunctionNano.ServiceInterface.InitDiskImageBaseLog2(item.ObjectMnemonicName);
                                        FunctionNano.ServiceInterface.InitQUALERIOEngineLog2(item.ObjectMnemonicName);
                                        return;
                                    }
                                }
                            return;
                        }
                    }
                }
                // Reached only when no drive had a delete list file, so the normal StartPage is
                // used instead.
                FunctionNano.ServiceInterface.WriteToLog("Deletelist could not be found or loaded");
                _ = _mainFrame.Navigate(new StartPage());
            }

            // A delete list loaded in PE sets TotalErase itself, so its returns above skip this.
            FunctionNano.SettingClass.TotalErase = false;
        }





        /// <summary>
        /// Any static SystemParameters change re-runs both steps, whichever property actually
        /// changed.
        /// </summary>
        private void SystemParameters_StaticPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            EnsureStandardPopupAlignment();
            ToggleResourceSheme();
        }

        /// <summary>
        /// When the system reports right-aligned menu drop, the cached private value is forced back
        /// to false, so menus and popups open in standard alignment. It does nothing when the value
        /// is already false or the field was not found.
        /// </summary>
        private static void EnsureStandardPopupAlignment()
        {
            if (SystemParameters.MenuDropAlignment)
            {
                if (_menuDropAlignmentField is not null)
                {
                    _menuDropAlignmentField.SetValue(null, false);
                }
            }
        }
        #endregion
        #region +++Eventhandler+++

        #region ++Window Events++
        /// <summary>
        /// Runs after the constructor, once the window is loaded. It wires the toolbar, sets the
        /// title, then appends the administrator suffix, so the suffix follows the product name.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            using WaitCursor wc = new();
            Init_Toolbar();

            Helper.LoadWindowButtonsAndTitle(this, true);

            if (main is not null)
            {
                main.Title = Globals.ProductName;
                main.TaskBarInfo.Description = Globals.ProductName;
            }

            if (FunctionNano.Helper.IsStartedAsAdministrator)
            {
                Title += " " + SafeEraseResources.Strings.MainWindow_Title_Suffix_Administrator;
            }

            // Without the service the status bar shows compatibility mode. A separate text is used
            // when the service start is disabled.
            if (!FunctionNano.ServiceInterface.useService)
            {
                StatusBarControl.SetStatus(FunctionNano.ServiceInterface.IsServiceStartDisabled ? SafeEraseResources.Strings.Status_CompatMode_ServiceDisabled : SafeEraseResources.Strings.Status_CompatMode);
            }

            // A file-shredder start that has no queued tasks never closes the window on Finish.
            if (FunctionNano.Config.CommandLineArgs.StartedFromFileShredder && FunctionNano.TasksToExecute.Count == 0)
            {
                CloseMeWhenFinishClicked = false;
            }
        }
        #endregion

        #region ++Buttons++
        /// <summary>
        /// Like Next, DelNow and Abort, this finds a public method by name on the current page. If
        /// the page has no such method, the click does nothing.
        /// </summary>
        internal void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            _mainFrame.Content.GetType().GetMethod("SaveReport")?.Invoke(_mainFrame.Content, new object[] { });
        }
        public void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // With no journal entry, Back resets everything: it navigates to StartPage, clears
            // queued tasks and resets the command-line arguments.
            if (!_mainFrame.CanGoBack)
            {
                _ = _mainFrame.Navigate(new StartPage());
                FunctionNano.TasksToExecute.Clear();
                FunctionNano.Config.CommandLineArgs.ResetArgs();
                return;
            }   

            // First() has the entry ensured above; a missing second entry reads as null below.
            IEnumerable<JournalEntry> backtrack = _mainFrame.BackStack.OfType<JournalEntry>();

            // Back is ignored while a TotalEraseDialog is open, or when the sender is the button
            // named SecurityFormBackButton.
            if (Application.Current.Windows.OfType<TotalEraseDialog>().Any() || (((sender as Button)?.Name == "SecurityFormBackButton")))
            {
                return;
            }
            else if ((IsDirty || FunctionNano.TasksToExecute.Count != 0) && backtrack.First().Name == "StartPage")
            {
                // Pending work with StartPage directly behind triggers a question. Null (dialog
                // dismissed) keeps the page, Yes discards the work, and No falls out of the chain
                // without navigating.
                var result = new CustomMessageWindow(SafeEraseResources.Strings.ApplyChangesWithoutDeletionListQuestion, false, true).ShowDialog();

                if (result == null)
                {
                    return;
                }
                else if (result.Value)
                {


                    // The page is identified by a substring of its ToString text rather than by a
                    // type check.
                    if (_mainFrame.Content.ToString().Contains("ScanPage"))
                    {
                        FunctionNano.Analyser.CancelAnalyzeProcess();
                        // The cached report file is deleted only if all of these hold: a report
                        // exists, ScanPage was not told to keep it, automatic saving is off, and
                        // the analysis was not aborted.
                        if (FunctionNano.Analyser.cachedReport != null && !ScanPage.keepReport && !FunctionNano.SettingClass.AutomaticSaveReports)
                        {
                            if (FunctionNano.Analyser._currentAnalyserResult.State != FunctionNano.Analyser.AnalyserState.AnalysisWasAborted)
                            {
                                File.Delete(FunctionNano.SettingClass.ReportsFolder + "\\" + FunctionNano.Analyser.cachedReport.FileNameOfReport);
                            }
                        }
                    }
                    else if (_mainFrame.Content.ToString().Contains("DelFilesPage") || _mainFrame.Content.ToString().Contains("ReportPage"))
                    {
                        // DelFilesPage and ReportPage expose cancelBGWorker, which stops their
                        // background work before leaving.
                        _mainFrame.Content.GetType().GetMethod("cancelBGWorker")?.Invoke(_mainFrame.Content, new object[] { });

                    }
                    // Leaving for StartPage also clears IsDirty, the task list and TotalErase, so
                    // the next flow starts empty.
                    _ = _mainFrame.Navigate(new StartPage());
                    IsDirty = false;
                    FunctionNano.TasksToExecute.Clear();
                    FunctionNano.SettingClass.TotalErase = false;
                    return;
                }
            }
            else if ((IsDirty || FunctionNano.TasksToExecute.Count != 0) && backtrack.First().Name == "DelDrivesPage")
            {
                
                    // With pending work and DelDrivesPage behind, a fresh DelDrivesPage is
                    // navigated to instead of going back in the journal, and no question is asked.
                    _ = _mainFrame.Navigate(new DelDrivesPage());
                
                return;
            }
            else if ((IsDirty || FunctionNano.TasksToExecute.Count != 0) && backtrack.First().Name == "DelFreeSpacePage")
            {
                
                    _ = _mainFrame.Navigate(new DelFreeSpacePage());
                
                return;
            }
            // Go to StartPage
            else if (backtrack.First().Name == "MethodChooserPage" && (backtrack.ElementAtOrDefault(1)?.Name == "DelDrivesPage" || backtrack.ElementAtOrDefault(1)?.Name == "DelFreeSpacePage"))
            {
                // MethodChooserPage reached from DelDrivesPage or DelFreeSpacePage.
                // ElementAtOrDefault(1) gives null when there is no second entry, so that case
                // does not match.
                var result = new CustomMessageWindow(SafeEraseResources.Strings.ApplyChangesWithoutDeletionListQuestion, false, true).ShowDialog();

                // Only an explicit No keeps the current page. A dismissed dialog has no value and
                // still continues to StartPage below.
                if (result.HasValue)
                {

                    if (result.Value)
                    {
                        if (_mainFrame.Content.ToString().Contains("DelFilesPage") || _mainFrame.Content.ToString().Contains("ReportPage"))
                        {
                            _mainFrame.Content.GetType().GetMethod("cancelBGWorker")?.Invoke(_mainFrame.Content, new object[] { });
                        }
                        _ = _mainFrame.Navigate(new StartPage());
                        IsDirty = false;
                        FunctionNano.TasksToExecute.Clear();
                        FunctionNano.SettingClass.TotalErase = false;
                    }
                    else
                    {
                        return;
                    }
                }
                _ = _mainFrame.Navigate(new StartPage());
                // StartPage.clearHistory runs after the new StartPage is navigated to.
                StartPage.clearHistory();
                return;
            }
            else if (backtrack.First().Name == "MethodChooserPage" && backtrack.ElementAtOrDefault(1)?.Name == "ScanPage")
            {
                // The ScanPage variant does the same report cleanup as the StartPage case, but
                // leaves TotalErase unchanged.
                var result = new CustomMessageWindow(SafeEraseResources.Strings.ApplyChangesWithoutDeletionListQuestion, false, true).ShowDialog();

                if (result.HasValue)
                {

                    if (result.Value)
                    {
                        FunctionNano.Analyser.CancelAnalyzeProcess();
                        if (FunctionNano.Analyser.cachedReport != null && !ScanPage.keepReport && !FunctionNano.SettingClass.AutomaticSaveReports)
                        {
                            if (FunctionNano.Analyser._currentAnalyserResult.State != FunctionNano.Analyser.AnalyserState.AnalysisWasAborted)
                            {
                                File.Delete(FunctionNano.SettingClass.ReportsFolder + "\\" + FunctionNano.Analyser.cachedReport.FileNameOfReport);
                            }
                        }
                        _ = _mainFrame.Navigate(new StartPage());
                        IsDirty = false;
                        FunctionNano.TasksToExecute.Clear();
                    }
                    else
                    {
                        return;
                    }
                }
                _ = _mainFrame.Navigate(new StartPage());
                StartPage.clearHistory();
                return;

            }
            else
            {
                // Every other case is an ordinary journal back step.
                _mainFrame.NavigationService.GoBack();
            }
        }
        public void NextButton_Click(object sender, RoutedEventArgs e)
        {
            _mainFrame.Content.GetType().GetMethod("Next_clicked")?.Invoke(_mainFrame.Content, new object[] { });
        }
        public void FinishButton_Click(object sender, RoutedEventArgs e)
        {
            // The cases are checked in order: closing first, then the guard for open dialogs, then
            // navigation to StartPage, then the PE shutdown question.
            if (main?.CloseMeWhenFinishClicked ?? false)
            {
                main.Close();
                return;
            }
            else if (
                Application.Current.Windows.OfType<TotalEraseDialog>().Any() &&
                Application.Current.Windows.OfType<CustomMessageWindow>().Any())
            {
                // Finish is ignored while a TotalEraseDialog and a CustomMessageWindow are both
                // open.
                return;
            }
            else if (((_mainFrame.Content.ToString().Contains("LastPage") && !FunctionNano.Helper.AmIPE())
                || _mainFrame.Content.ToString().Contains("ReportPage")
                || _mainFrame.Content.ToString().Contains("UpdateAboutPage")))
            {
                // Outside PE, LastPage returns to StartPage, as do ReportPage and UpdateAboutPage.
                _ = _mainFrame.Navigate(new StartPage());
            }
            else if (_mainFrame.Content.ToString().Contains("LastPage") && FunctionNano.Helper.AmIPE())
            {
                var dialog = new CustomMessageWindow(SafeEraseResources.Strings.ShutDownNowQuestion, false, true);
                _ = dialog.ShowDialog();

                if (dialog.DialogResult.GetValueOrDefault())
                {
                    // In PE, a confirmed shutdown runs wpeutil, waits for it to exit, then closes
                    // the window. Cancelling leaves everything as it is.
                    Process.Start("wpeutil.exe", "shutdown")?.WaitForExit();
                    main?.Close();
                }
            }
            return;
        }
        public void DelNowButton_Click(object sender, RoutedEventArgs e)
        {
            FunctionNano.ServiceInterface.WriteToLog("DelNowButton_Click");
            _mainFrame.Content.GetType().GetMethod("DelNowButton_Click")?.Invoke(_mainFrame.Content, new object[] { });
        }
        public void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            // HelpTopicId is read as a static property (null target). A page without it passes a
            // null topic.
            SeHelp.ShowHelp((int?)_mainFrame.Content.GetType().GetProperty("HelpTopicId")?.GetValue(null, null));
        }
        internal void InfoButton_Click(object sender, RoutedEventArgs e)
        {
            // With pending work, Yes clears IsDirty and the task list before the dialog opens.
            // Null or No returns without opening it.
            if (main is not null && (main.IsDirty || FunctionNano.TasksToExecute.Count != 0))
            {
                var result = new CustomMessageWindow(SafeEraseResources.Strings.ApplyChangesWithoutDeletionListQuestion, false, true).ShowDialog();
                if (result == null)
                {
                    return;
                }
                else if (result.Value)
                {
                    main.IsDirty = false;
                    FunctionNano.TasksToExecute.Clear();
                    _ = new AboutDialog().ShowDialog();
                }


                return;
            }
            _ = new AboutDialog().ShowDialog();
        }
        internal void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            // Asks the same question as InfoButton_Click, but a Yes opens the dialog without
            // clearing IsDirty or the task list.
            if (main is not null && (main.IsDirty || FunctionNano.TasksToExecute.Count != 0))
            {
                var result = new CustomMessageWindow(SafeEraseResources.Strings.ApplyChangesWithoutDeletionListQuestion, false, true).ShowDialog();
                if (result == null)
                {
                    return;
                }
                else if (result.Value)
                {
                    
                        _ = new AboutDialog().ShowDialog();
                    
                }


                return;
            }
            _ = new AboutDialog().ShowDialog();
        }

        public void AbortButton_Click(object sender, RoutedEventArgs e)
        {
            // On LastPage, Abort calls the page's Stop method, with log lines around the call.
            // Otherwise in PE it offers a shutdown, and elsewhere it does nothing.
            if (main?._mainFrame.Content.ToString().Contains("LastPage") is true)
            {
                FunctionNano.ServiceInterface.WriteToLog("AbortButton_Click start");
                _mainFrame.Content.GetType().GetMethod("Stop")?.Invoke(_mainFrame.Content, new object[] { });
                FunctionNano.ServiceInterface.WriteToLog("AbortButton_Click end");
            }
            else if (FunctionNano.Helper.AmIPE())
            {
                var dialog = new CustomMessageWindow(SafeEraseResources.Strings.ShutDownNowQuestion, false, true);
                _ = dialog.ShowDialog();

                if (dialog.DialogResult.GetValueOrDefault())
                {
                    Process.Start("wpeutil.exe", "shutdown")?.WaitForExit();
                    main?.Close();
                }
            }
        }


        #endregion

        #region ++Keyboard Events++
        /// <summary>
        /// Each key is tested separately. F5 passes sender and e, so the page's RefreshButton_Click
        /// must take those two arguments.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                HelpButton_Click(sender, e);
            }
            if (e.Key == Key.F5)
            {
                _mainFrame.Content.GetType().GetMethod("RefreshButton_Click")?.Invoke(_mainFrame.Content, new object[] { sender, e });
            }
            if (e.Key == Key.A && Keyboard.Modifiers == ModifierKeys.Control)
            {
                // Ctrl+A and Space act only on DelFilesPage and ReportPage, calling their
                // SelectAll and Delete methods.
                if (_mainFrame.Content.ToString().Contains("DelFilesPage") || _mainFrame.Content.ToString().Contains("ReportPage"))
                {
                    _mainFrame.Content.GetType().GetMethod("SelectAll")?.Invoke(_mainFrame.Content, new object[] { });
                }
            }
            if (e.Key == Key.Space)
            {
                if (_mainFrame.Content.ToString().Contains("DelFilesPage") || _mainFrame.Content.ToString().Contains("ReportPage"))
                {
                    _mainFrame.Content.GetType().GetMethod("Delete")?.Invoke(_mainFrame.Content, new object[] { });
                }
            }
        }
        #endregion

        #region ++Support++
        private void QuestionEvent_Occurred(object sender, FunctionNano.MessageChannel.QuestionEventArgs e)
        {
            // Questions raised on another thread are re-raised on the UI thread. Dispatcher.Invoke
            // blocks the raising thread until the dialog closes.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new System.Action(() =>
                {
                    QuestionEvent_Occurred(sender, e);
                }));
                return;
            }

            ThreeButtonMessageBox messageBox =
                new(e.QuestionParameters);
            _ = messageBox.ShowDialog();

        }

        private void Window_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // The menu is collapsed rather than the event cancelled, so it opens hidden.
            ContextMenu? target = (e.Source as FrameworkElement)?.ContextMenu;

            if (target is not null)
            {
                target.Visibility = Visibility.Collapsed;
            }

        }

  #endregion
        #region ToggleResourceSheme
        /// <summary>
        /// Callbacks are kept in a static list for the whole application. A delegate equal to one
        /// already added is skipped, and nothing ever removes entries.
        /// </summary>
        public static void AddToggleResourceShemeCallback(Action func)
        {
            if (!ToggleResourceShemeCallbackList.Contains(func))
            {
                ToggleResourceShemeCallbackList.Add(func);
            }
        }

        private static readonly List<Action> ToggleResourceShemeCallbackList = new();

        private static void ExecuteToggleResourceShemeCallback()
        {
            foreach (var item in ToggleResourceShemeCallbackList)
            {
                item.Invoke();
            }
        }

        public void ToggleResourceSheme()
        {
            try
            {
                // The switcher is created on first use with the base URI of the colour
                // dictionaries.
                ResDictSwitch ??= new(this, @"pack://application:,,,/SafeEraseGUI;component/Dictionaries/Colors/");

                // Callbacks run only when ToggleResourceSheme reports a change, and any exception
                // is swallowed.
                if (ResDictSwitch.ToggleResourceSheme(false, IsDarkMode))
                {
                    ExecuteToggleResourceShemeCallback();
                }
            }
            catch { } //Applicaton might be shutting down
        }

        /// <summary>
        /// AppViewMode 0 follows the system setting and 2 forces dark. Any other value, such as 1,
        /// gives light.
        /// </summary>
        public static bool IsDarkMode =>
            FunctionNano.SettingClass.AppViewMode switch
            {
                0 => ResDictSwitch.IsDarkModeOnSystemEnabled,
                2 => true,
                _ => false,
            };
        #endregion ToggleResourceSheme

        public enum MainView
        {
            Start
        }

        public MainView SelectedView
        {
            get;
            private set;
        }

        #region Toolbar

        /// <summary>
        /// The toolbar holds these callbacks and calls back into this window.
        /// </summary>
        private void Init_Toolbar()
        {
            ToolbarControl.OpenAboutDialogCallback = OpenAboutDialog;

            ToolbarControl.OpenSettingsDialogCallback = OpenSettingsDialog;
            ToolbarControl.OpenReportsCallback = OpenReports;
        }

        public void ShowToolbarForStartPage()
        {
            ToolbarControl.ShowHeading(true);
            // The heading is always shown, but the controls are hidden in PE.
            ToolbarControl.ShowControls(!FunctionNano.Helper.AmIPE());
        }

        private void OpenSettingsDialog()
        {
            // Blocks the UI thread in 100 ms steps under a wait cursor until
            // FunctionNano.AppLogic.creatingInstances becomes false.
            using (WaitCursor wc = new())
            {
                while (FunctionNano.AppLogic.creatingInstances)
                {
                    Thread.Sleep(100);
                }
            }

            FunctionNano.ServiceInterface.WriteToLog("Go to Settings");
            FunctionNano.TasksToExecute.Clear();
            var dlg = new SettingsDialog();

            // Only an OK result is acted on. A language change re-initialises the culture and
            // restarts the application, while a view mode change only re-themes.
            if (dlg.ShowDialog().GetValueOrDefault())
            {
                if (dlg.LanguageChanged)
                {
                    FunctionNano.AppLogic.InitCulture();
                    ((App)Application.Current).RestartApp();
                }
                else if (dlg.AppViewModeChanged)
                {
                    ToggleResourceSheme();
                }
            }
        }

        private void OpenAboutDialog()
        {
            FunctionNano.ServiceInterface.WriteToLog("Go to Update");
            FunctionNano.TasksToExecute.Clear();
            _ = new AboutDialog().ShowDialog();
        }

        private void OpenReports()
        {
            FunctionNano.ServiceInterface.WriteToLog("Go to Report");
            FunctionNano.TasksToExecute.Clear();
            // Like the About path, this drops any queued tasks first.
            _mainFrame.NavigationService.Navigate(new ReportPage());
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // These helpers need the native window handle, which exists from this point on.
            MaximizeWindow.Initialize(this);
            SingleInstance.Initialize(this);
            SnapLayout.Initialize(this);

            var windowPosition = FunctionNano.SettingClass.WindowPosition;

            // An empty saved placement leaves the default size and position.
            if (!string.IsNullOrEmpty(windowPosition))
            {
                this.SetPlacement(windowPosition, false);
            }
        }

        /// <summary>
        /// The placement is saved on every close, including closes done from code.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            SaveWindowPosition();
        }
        private void SaveWindowPosition()
        {
            FunctionNano.SettingClass.WindowPosition = this.GetPlacement();
        }
        #endregion
        #endregion Toolbar



    }
}
