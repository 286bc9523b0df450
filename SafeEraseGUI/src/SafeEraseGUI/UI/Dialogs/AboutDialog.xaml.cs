using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using FunctionNano;
using FunctionNative;
using QUALERIO;
using QUALERIO.Services;
using OOSoftware.Shared.Lib.Base.Support;
using OOSoftware.Shared.Lib.UI.Dialogs;
using OOSoftware.Shared.Lib.UI.Support;
using SafeEraseResources;

namespace SafeEraseGUI.UI.Dialogs
{
    /// <summary>
    /// Interaktionslogik für AboutDialog.xaml
    /// </summary>
    public partial class AboutDialog : Window
    {
        /// <summary>
        /// These static flags are written by the static StartOOLUThread on the worker thread and
        /// read by setTB once the worker completes, so every instance of the dialog shares the
        /// result of the most recent check.
        /// </summary>
        public static bool updateAvailable;
        public static bool upgradeAvailable;
        public static bool bothAvailable;
        public static bool success;

        public bool ShowRegWizard { get; private set; }

        public Action RevokeLicenseCallback { get; set; }

        public static int HelpTopicId => 13;

        public AboutDialog()
        {
            InitializeComponent();
            CenteredWindow.Set(this);
            // Runs after InitializeComponent because it writes to the named XAML controls, which
            // exist only once the markup has loaded.
            Init_About();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult also ends a modal ShowDialog call and hands it true as its
            // return value.
            DialogResult = true;
            Close();
        }

        private void Init_About()
        {
            Version.Text = Config.ProductInfo.VersionString;
            Copyright.Text = Copyright.Text.Replace("#COPYRIGHT#", Config.ProductInfo.Copyright);

            if (FunctionNano.Helper.AmIBlueCon())
            {
                VisitUs.Visibility = Visibility.Hidden;
            }

            // The system details are filled first because UpdateLicense can end in an application
            // shutdown.
            UpdateSysInfoInAbout();
            UpdateLicense();
        }

        private void Hyperlink_RequestNavigate_EULA(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            e.Handled = true;
        }

        private void Hyperlink_RequestNavigate_Homepage(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            Browser.OpenBrowser(Config.ProductURI.HomeURI);
            e.Handled = true;
        }

        private void About_LicenseRevoke_Click(object sender, RoutedEventArgs e)
        {
        }

        private void UpdateSysInfoInAbout()
        {
            string.Format(CultureInfo.InvariantCulture, Strings.SysInfo_WindowsVersion, SystemInfo.Major, SystemInfo.Minor, SystemInfo.Build);

            WindowsVersion_Edition.Text = SystemInfo.ProductName;

            // An empty ReleaseId hides both the label and the value; Hidden keeps their layout
            // space, so the row stays blank instead of collapsing.
            if (string.IsNullOrEmpty(SystemInfo.ReleaseId))
            {
                WindowsVersion_Version_Label.Visibility = Visibility.Hidden;
                WindowsVersion_Version.Visibility = Visibility.Hidden;
            }
            else
            {
                WindowsVersion_Version.Text = SystemInfo.ReleaseId;
            }

            // The build and UBR are joined with a dot, so a build of 19045 and a UBR of 3803 give
            // "19045.3803"; the invariant culture keeps group separators out.
            WindowsVersion_OSBuild.Text = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", SystemInfo.Build, SystemInfo.UBR);

            if (string.IsNullOrEmpty(SystemInfo.Codename))
            {
                WindowsVersion_Codename_Label.Visibility = Visibility.Hidden;
                WindowsVersion_Codename.Visibility = Visibility.Hidden;
            }
            else
            {
                WindowsVersion_Codename.Text = SystemInfo.Codename;
            }

            // Gives "<bitness text>, <architecture text>", with the bitness text chosen from
            // Is64BitOperatingSystem.
            WindowsVersion_SystemType.Text = string.Format(CultureInfo.InvariantCulture, "{0}, {1}", SystemInfo.Is64BitOperatingSystem ? Strings.SystemInfo_OS_64bit : Strings.SystemInfo_OS_32bit, SystemInfo.ProcessorArchitectureText);
        }

        private void UpdateLicense()
        {
            // The WaitCursor object is disposed at the end of the using block, so the wait cursor
            // covers only the license branch.
            using (new WaitCursor())
            {
                // The trial check comes first, so the trial text appears even when pbCanContinue
                // is also true.
                if (Constants.RegistrationData.pbIsTrial)
                {
                    RegisterNowButton.Visibility = Visibility.Visible;
                    About_LicenseType.Text = Strings.TrialVersion + " " + Constants.RegistrationData.lbTrialDaysLeft + " " + Strings.DaysLeft;
                }
                else if (Constants.RegistrationData.pbCanContinue)
                {
                    ShowInfoButton.Visibility = Visibility.Visible;
                    About_LicenseType.Text = string.Format(Strings.Registered, SafeEraseResources.Config.Globals.ProductName);
                }
                else
                {
                    // When there is neither a trial nor a license that can continue, the user sees
                    // a warning and the application is asked to shut down.
                    MessageBoxEx.Show(Strings.NoLicenseWarning, Strings.ExecutionAbortQuestionCaption, MessageBoxButton.OK, MessageBoxImage.Hand);
                    Application.Current.Shutdown();
                }
            }

            if (!FunctionNano.Helper.AmIBlueCon() && !FunctionNano.Helper.AmIPE())
            {
                // The worker is created on the UI thread, so RunWorkerCompleted is raised back on
                // that thread and setTB may touch the controls.
                var worker = new BackgroundWorker() { WorkerReportsProgress = true };
                worker.DoWork += StartOOLUThread;
                worker.RunWorkerCompleted += OOLUThreadCompleted;
                worker.RunWorkerAsync();
            }
            else
            {
                About_UpdatesAvailable.Visibility = Visibility.Hidden;
                CheckForUpdatesButton.Visibility = Visibility.Hidden;
                CheckForUpdatesButton.Refresh();
                About_UpdatesAvailable.Refresh();
            }
        }

        /// <summary>
        /// Runs on the worker thread and has no instance, which is why it touches no controls and
        /// stores its results only in the static fields.
        /// </summary>
        public static void StartOOLUThread(object sender, DoWorkEventArgs e)
        {
            ServiceInterface.WriteToLog("starte Prüfung nach Updates in Backgroundworker");
            // The return value lands in success, and setTB checks it before any of the flags.
            success = ManagedMethods.CheckForUpdates(1, true, out updateAvailable, out upgradeAvailable, out bothAvailable);
            ServiceInterface.WriteToLog($"Prüfung nach Updates ergab {updateAvailable} für updateAvilable und {upgradeAvailable} für upgradeAvailable");
        }

        public void  OOLUThreadCompleted(object? sender, RunWorkerCompletedEventArgs e)
        {
            ServiceInterface.WriteToLog("beende Prüfung nach Updates in Backgroundworker");
            setTB();
        }

        /// <summary>
        /// Branch order decides the text. A failure wins over everything; updateAvailable wins over
        /// the upgrade flags. With updateAvailable false, a true upgradeAvailable picks the upgrade
        /// branch before bothAvailable is looked at. So only a true bothAvailable with the other
        /// two false reaches the last branch.
        /// </summary>
        public void setTB()
        {
            if (!success)
            {
                About_UpdatesAvailable.Text = Strings.UpdateFailed;
            }
            else if (success && updateAvailable)
            {
                About_UpdatesAvailable.Text = Strings.UpdateAvailable;
                CheckForUpdatesButton.Visibility = Visibility.Visible;
                CheckForUpdatesButton.Refresh();
                About_UpdatesAvailable.Refresh();
            }
            else if (success && !updateAvailable && !upgradeAvailable && !bothAvailable)
            {
                // SetCurrentValue changes the text without replacing any binding or style value
                // set on the property.
                About_UpdatesAvailable.SetCurrentValue(TextBlock.TextProperty, Strings.NoUpdateAvailable);
                CheckForUpdatesButton.Visibility = Visibility.Hidden;
                CheckForUpdatesButton.Refresh();
                About_UpdatesAvailable.Refresh();
            }
            else if (success && !updateAvailable && upgradeAvailable)
            {
                About_UpdatesAvailable.Text = Strings.NoUpdateAvailableButUpgrade;
                // The same button is reused, and only its caption changes to offer the upgrade.
                CheckForUpdatesButton.Content = Strings.DoUpgrade;
                CheckForUpdatesButton.Visibility = Visibility.Visible;
                CheckForUpdatesButton.Refresh();
                About_UpdatesAvailable.Refresh();
            }
            else if (success && bothAvailable)
            {
                About_UpdatesAvailable.Text = Strings.UpdateAndUpgradeAvailable;
                CheckForUpdatesButton.Content = Strings.ChooseUpdateOrUpgrade;
                CheckForUpdatesButton.Visibility = Visibility.Visible;
                CheckForUpdatesButton.Refresh();
                About_UpdatesAvailable.Refresh();
            }
        }

        private void RegisterNow_Click(object sender, RoutedEventArgs e)
        {
            ServiceInterface.WriteToLog("starte regwizard da registernow clicked");
            // Reruns the registration check and then reads Constants.RegistrationData again, using
            // the same three branches as UpdateLicense. Here a registered state also hides the
            // register button, and the info button is shown only when AmIBlueCon is false.
            ProgramInitAndShutdown.CheckRegistration();

            if (Constants.RegistrationData.pbIsTrial)
            {
                RegisterNowButton.Visibility = Visibility.Visible;
                About_LicenseType.Text = Strings.TrialVersion + " " + Constants.RegistrationData.lbTrialDaysLeft + " " + Strings.DaysLeft; 
            }
            else if (Constants.RegistrationData.pbCanContinue)
            {
                if (!FunctionNano.Helper.AmIBlueCon())
                {
                    ShowInfoButton.Visibility = Visibility.Visible;
                }
                    
                RegisterNowButton.Visibility = Visibility.Hidden;
                About_LicenseType.Text = string.Format(Strings.Registered, SafeEraseResources.Config.Globals.ProductName);
            }
            else
            {
                MessageBoxEx.Show(Strings.NoLicenseWarning, Strings.ExecutionAbortQuestionCaption, MessageBoxButton.OK, MessageBoxImage.Hand);
                Application.Current.Shutdown();
            }
        }

        // dient nur zum refreshen der elemente
        public void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            this.Refresh();
        }

        private void ShowInfoButton_Click(object sender, RoutedEventArgs e)
        {
            ServiceInterface.WriteToLog("showabout");
            try
            {
                // The executable is looked up in the application's base directory, and the product
                // name is passed after /ABOUT.
                var path = Path.Combine(AppContext.BaseDirectory, SafeEraseResources.Config.Globals.OOSEAExecutableName);
                var argument = "/ABOUT " + SafeEraseResources.Config.Globals.ProductName;

                using var oosea = new System.Diagnostics.Process
                {
                    StartInfo =
                    {
                        FileName = path,
                        UseShellExecute = true,
                        Arguments = argument
                    }
                };

                ServiceInterface.WriteToLog("Start: " + path);
                oosea.Start();

                // WaitForExit blocks the calling UI thread, so the dialog stops responding until
                // the external process ends.
                oosea.WaitForExit();

                // Only exit code 1 is logged as an abort; any other exit code is logged as
                // success.
                if (oosea.ExitCode == 1)
                {
                    ServiceInterface.WriteToLog("About was aborted.");
                    return;
                }

                ServiceInterface.WriteToLog("About ends successfully.");
            }
            catch (Exception ex)
            {
                // Every exception, whatever its cause, is logged with this fixed message and then
                // its details, and none is rethrown.
                ServiceInterface.WriteToLog("User try to start with UAC and no Administration rights.");
                FunctionNano.Helper.LogException(ex);
            }
        }

        private void CheckForUpdatesButton_Click(object sender, RoutedEventArgs e)
        {
            ServiceInterface.WriteToLog("starte OOLU");
            // The out variables are new locals that hide the static fields, so this check changes
            // neither the statics nor setTB's output; only a failed check changes the status text.
            if (!ManagedMethods.CheckForUpdates(0, false, out var updateAvailable, out var upgradeAvailable, out var bothAvailable))
            {
                About_UpdatesAvailable.Text = Strings.UpdateFailed;
            }
        }
    }
}
