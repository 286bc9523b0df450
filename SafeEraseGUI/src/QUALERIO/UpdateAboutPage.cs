/*
 * Shows the program version, license state and update status, and starts the update, upgrade and
 * about actions. The constructor sets a wait cursor, and Page_Loaded fills in the license and
 * version text and clears that cursor. Page_Loaded then starts a BackgroundWorker whose DoWork
 * handler writes static result flags; its completion handler calls setTB on the UI thread, which
 * turns those flags into a message and a button. Under BlueCon or PE the update controls are
 * hidden and no check runs. The license-missing dialog and its restart-or-close outcome appear
 * both at load and after RegisterNow_Click.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using FunctionNano;
using System.Diagnostics;
using System.Reflection;
using SafeEraseResources;

namespace QUALERIO
{
    /// <summary>
    /// Interaction logic for UpdateAboutPage.xaml
    /// </summary>
    public partial class UpdateAboutPage : Page
    {
        public static int HelpTopicId => 13;

        /// <summary>
        /// These four flags are written by StartMELREVOThread on a worker thread and read by setTB
        /// once the worker completes. They are static, so they are shared by every page instance,
        /// and each later check overwrites them.
        /// </summary>
        public static bool updateAvailable;
        public static bool upgradeAvailable;
        public static bool bothAvailable;
        public static bool success;

        public UpdateAboutPage()
        {
            // The wait cursor stays set until Page_Loaded clears it. If Page_Loaded
            // throws before that point, the cursor stays as Wait.
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            InitializeComponent();
        }

        /// <summary>
        /// Runs in this order: header and title, license text or dialog, version text, cursor
        /// reset, then the update check. Execution goes on to the version line after the license
        /// dialog in every branch.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only ArgumentOutOfRangeException is swallowed here; any other exception leaves
                // this handler.
                Helper.ShowTopPanel();
                Helper.SetTitleTB(SafeEraseResources.Strings.Update_Info);
            }
            catch (ArgumentOutOfRangeException)
            {
                // ignore it
            }
            // There are three license states: trial, registered (pbCanContinue), or neither, and
            // the last one raises the restart-or-close dialog.
            if (FunctionNano.Constants.RegistrationData.pbIsTrial) 
            {
                RegisterNowButton.Visibility = Visibility.Visible;
                // The parts are joined directly, so with 12 days left the text reads TrialVersion
                // + "12" + " " + DaysLeft.
                RegisteredTB.Text = SafeEraseResources.Strings.TrialVersion + FunctionNano.Constants.RegistrationData.lbTrialDaysLeft + " " + SafeEraseResources.Strings.DaysLeft;
            }
            else
            {
                if (FunctionNano.Constants.RegistrationData.pbCanContinue)
                {
                    ShowInfoButton.Visibility = Visibility.Visible;
                    RegisteredTB.Text = String.Format(SafeEraseResources.Strings.Registered, MainWindow.ProductName);
                }
                else
                {
                    // The left button is blanked so that only two choices remain, and the default
                    // result is NoRestart.
                    ThreeButtonMessageBox msgbox = new ThreeButtonMessageBox(new MessageChannel.QuestionParameter
                    {
                        Caption = SafeEraseResources.Strings.ExecutionAbortQuestionCaption,
                        MessageText = SafeEraseResources.Strings.NoLicenseWarning,
                        ButtonRightText = SafeEraseResources.Strings.NoRestart,
                        ButtonRightResult = SafeEraseResources.Strings.NoRestart,
                        ButtonMiddleText = SafeEraseResources.Strings.RestartNow,
                        ButtonMiddleResult = SafeEraseResources.Strings.RestartNow,
                        ButtonLeftText = "",
                        ButtonLeftResult = "",
                        MessageIcon = MessageChannel.EIcon.Question,
                        DefaultDialogResult = SafeEraseResources.Strings.NoRestart
                    });
                    msgbox.ShowDialog();
                    // The pressed button's result string is compared with the localized strings.
                    // RestartNow launches the executable again and shuts this instance down;
                    // NoRestart and any other result close the main window.
                    switch (MessageChannel.PressedButtonResult)
                    {
                        case string text when text == SafeEraseResources.Strings.RestartNow:
                            Process.Start(Application.ResourceAssembly.Location);
                            Application.Current.Shutdown();
                            break;
                        case string text when text == SafeEraseResources.Strings.NoRestart:
                            MainWindow.main?.Close();
                            break;
                        default:
                            MainWindow.main?.Close();
                            break;
                    }
                }
            }
            CurrentVersionTB.Text = "Version " + new Version(Constants.AssemblyFileVersion).ToString();
            // Queued mouse input is discarded before the wait cursor from the constructor is
            // released.
            FunctionNano.Helper.FlushMouseMessages();
            Mouse.OverrideCursor = null;

            if (!FunctionNano.Helper.AmIBlueCon() && !FunctionNano.Helper.AmIPE())
            {
                BackgroundWorker backgroundWorkerMELREVO = new BackgroundWorker()
                {
                    WorkerReportsProgress = true,
                };
                backgroundWorkerMELREVO.DoWork += new DoWorkEventHandler(StartMELREVOThread);
                // RunWorkerCompleted is raised on the thread that called RunWorkerAsync, which
                // here is the UI thread, so setTB can touch controls.
                backgroundWorkerMELREVO.RunWorkerCompleted += new RunWorkerCompletedEventHandler(MELREVOThreadCompleted);
                backgroundWorkerMELREVO.RunWorkerAsync();
            }
            else
            {
                UpdatesAvailableTB.Visibility = Visibility.Hidden;
                CheckForUpdatesButton.Visibility = Visibility.Hidden;
                CheckForUpdatesButton.Refresh();
                UpdatesAvailableTB.Refresh();
            }            
        }
        /// <summary>
        /// Runs on a thread-pool thread and only sets the static fields; it touches no controls. It
        /// passes 1 and true to CheckForUpdates, while the button handler passes 0 and false.
        /// </summary>
        public static void StartMELREVOThread(Object sender, DoWorkEventArgs e)
        {
            ServiceInterface.WriteToLog("starte Prüfung nach Updates in Backgroundworker");
            success = ManagedMethods.CheckForUpdates(1, true, out updateAvailable, out upgradeAvailable, out bothAvailable);
            ServiceInterface.WriteToLog(String.Format("Prüfung nach Updates ergab {0} für updateAvilable und {1} für upgradeAvailable", updateAvailable, upgradeAvailable));
        }
        /// <summary>
        /// The worker has finished writing the flags by the time this runs, so setTB reads final
        /// values.
        /// </summary>
        public void MELREVOThreadCompleted(Object sender, RunWorkerCompletedEventArgs e)
        {
            ServiceInterface.WriteToLog("beende Prüfung nach Updates in Backgroundworker");
            setTB();
        }

        /// <summary>
        /// Checks run in order and the first match returns. A failed check shows an error and
        /// leaves the controls unchanged. updateAvailable wins over the upgrade flags. For example,
        /// update=false, upgrade=true and both=true hits the upgrade-only branch, so the
        /// bothAvailable branch is reached only when upgradeAvailable is false. If no branch
        /// matches, the controls keep their XAML state.
        /// </summary>
        public void setTB()
        {
            if (!success)
            {
                var errorForm = new ErrorForm(Strings.UpdateFailed);  
                errorForm.ShowDialog();
                return;
            }
            if (success && updateAvailable)
            {
                UpdatesAvailableTB.Text = Strings.UpdateAvailable;
                CheckForUpdatesButton.Visibility = Visibility.Visible;
                CheckForUpdatesButton.Refresh();
                UpdatesAvailableTB.Refresh();
                return;
            }
            if (success && !updateAvailable && !upgradeAvailable && !bothAvailable)
            {
                // SetCurrentValue replaces the text without removing any binding on TextProperty.
                UpdatesAvailableTB.SetCurrentValue(TextBlock.TextProperty, Strings.NoUpdateAvailable);
                CheckForUpdatesButton.Visibility = Visibility.Hidden;
                CheckForUpdatesButton.Refresh();
                UpdatesAvailableTB.Refresh();
                return;
            }
            if (success && !updateAvailable && upgradeAvailable)
            {
                UpdatesAvailableTB.Text = Strings.NoUpdateAvailableButUpgrade;
                CheckForUpdatesButton.Content = Strings.DoUpgrade;
                CheckForUpdatesButton.Visibility = Visibility.Visible;
                CheckForUpdatesButton.Refresh();
                UpdatesAvailableTB.Refresh();
                return;
            }
            if (success && bothAvailable)
            {
                UpdatesAvailableTB.Text = Strings.UpdateAndUpgradeAvailable;
                CheckForUpdatesButton.Content = Strings.ChooseUpdateOrUpgrade;
                CheckForUpdatesButton.Visibility = Visibility.Visible;
                CheckForUpdatesButton.Refresh();
                UpdatesAvailableTB.Refresh();
                return;
            }
        }
        /// <summary>
        /// Re-runs the registration check and then re-applies the same three license states as
        /// Page_Loaded. This time the register button is hidden once registered, and the info
        /// button is shown only outside BlueCon.
        /// </summary>
        private void RegisterNow_Click(object sender, RoutedEventArgs e)
        {
            ServiceInterface.WriteToLog("starte regwizard da registernow clicked");
            QUALERIO.Services.ProgramInitAndShutdown.CheckRegistration();
            if (FunctionNano.Constants.RegistrationData.pbIsTrial)
            {
                RegisterNowButton.Visibility = Visibility.Visible;
                RegisteredTB.Text = SafeEraseResources.Strings.TrialVersion + FunctionNano.Constants.RegistrationData.lbTrialDaysLeft + " " + SafeEraseResources.Strings.DaysLeft;
            }
            else
            {
                if (FunctionNano.Constants.RegistrationData.pbCanContinue)
                {
                    if (!FunctionNano.Helper.AmIBlueCon())
                    {
                        ShowInfoButton.Visibility = Visibility.Visible;
                    }
                    RegisterNowButton.Visibility = Visibility.Hidden;
                    RegisteredTB.Text = String.Format(SafeEraseResources.Strings.Registered, MainWindow.ProductName);
                }
                else
                {
                    ThreeButtonMessageBox msgbox = new ThreeButtonMessageBox(new MessageChannel.QuestionParameter
                    {
                        Caption = SafeEraseResources.Strings.ExecutionAbortQuestionCaption,
                        MessageText = SafeEraseResources.Strings.NoLicenseWarning,
                        ButtonRightText = SafeEraseResources.Strings.NoRestart,
                        ButtonRightResult = SafeEraseResources.Strings.NoRestart,
                        ButtonMiddleText = SafeEraseResources.Strings.RestartNow,
                        ButtonMiddleResult = SafeEraseResources.Strings.RestartNow,
                        ButtonLeftText = "",
                        ButtonLeftResult = "",
                        MessageIcon = MessageChannel.EIcon.Question,
                        DefaultDialogResult = SafeEraseResources.Strings.NoRestart
                    });
                    msgbox.ShowDialog();
                    switch (MessageChannel.PressedButtonResult)
                    {
                        case string text when text == SafeEraseResources.Strings.RestartNow:
                            Process.Start(Application.ResourceAssembly.Location);
                            Application.Current.Shutdown();
                            break;
                        case string text when text == SafeEraseResources.Strings.NoRestart:
                            MainWindow.main?.Close();
                            break;
                        default:
                            MainWindow.main?.Close();
                            break;
                    }
                }
            }
        }
        public void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            this.Refresh();
        }

        /// <summary>
        /// Launches the OOSEA executable from the program's folder with "/ABOUT
        /// &lt;ProductName&gt;" and blocks the UI thread until it exits. Exit code 1 is logged as
        /// aborted; any other code is logged as success.
        /// </summary>
        private void ShowInfoButton_Click(object sender, RoutedEventArgs e)
        {
            ServiceInterface.WriteToLog("showabout");
            try
            {
                string appDirectory = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // GetDirectoryName returns null for a root path, and the exception thrown then is
                // caught below and only logged.
                if (appDirectory == null)
                {
                    throw new System.IO.FileNotFoundException(appDirectory);
                }
                var path = System.IO.Path.Combine(appDirectory, SafeEraseResources.Config.Globals.OOSEAExecutableName);
                var args = "/ABOUT " + MainWindow.ProductName;
                var oosea = new Process
                {
                    StartInfo =
                    {
                        FileName = path,
                        UseShellExecute = true,
                        Arguments = args
                    }
                };
                oosea.Start();
                oosea.WaitForExit();
                if (oosea.ExitCode == 1)
                {
                    ServiceInterface.WriteToLog("About was aborted.");
                }
                else
                {
                    ServiceInterface.WriteToLog("About ends successfully.");
                }
            }
            catch (Exception ex)
            {
                // The same fixed message is logged for every exception, followed by the exception
                // itself. A cancelled UAC prompt makes Start throw a Win32Exception.
                ServiceInterface.WriteToLog("User try to start with UAC and no Administration rights.");
                FunctionNano.Helper.LogException(ex);
            }
        }
        private void CheckForUpdatesButton_Click(object sender, RoutedEventArgs e)
        {
            ServiceInterface.WriteToLog("starte MELREVO");
            // Runs synchronously on the UI thread. The availability outputs are discarded, and
            // only failure is reported to the user.
            bool success = ManagedMethods.CheckForUpdates(0, false, out _, out _, out _);
            if (!success)
            {
                var errorForm = new ErrorForm(Strings.UpdateFailed);
                errorForm.ShowDialog();
            }
        }
        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Shell execution lets the URI open in its default handler, and marking the event
            // handled stops the Hyperlink from navigating itself.
            Process.Start(new ProcessStartInfo(e.Uri.ToString()) { UseShellExecute = true });
            e.Handled = true;
        }

        private void Hyperlink_MouseEnter(object sender, MouseEventArgs e)
        {
            // The override applies application-wide until MouseLeave sets it back to null.
            Mouse.OverrideCursor = Cursors.Hand;
        }

        private void Hyperlink_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }
    }
}
