/*
 * Confirms a total erase, or a boot-drive erase when constructed with false, by making the user
 * retype a random six-character code. Window_Loaded shows the code, reveals the external-drive
 * check box when USB drives exist, and syncs that box with DriveList. ApplyChanges, run by Finish,
 * checks the typed code and decides whether the total-erase report is saved. It asks for extra
 * confirmation when the box is checked or no USB drive exists, then closes with a true result.
 */
using FunctionNano;
using System;
using System.Windows;
using System.Windows.Controls;
using QUALERIO.Services;
using OOSoftware.Shared.Lib.UI.Dialogs;
using SafeEraseResources;
using OOSoftware.Shared.Lib.UI.Support;
using SafeEraseResources.Config;
using Window = System.Windows.Window;

namespace QUALERIO
{
    /// <summary>
    /// Interaction logic for TotalEraseDialog.xaml
    /// </summary>
    public partial class TotalEraseDialog : Window
    {
        public static TotalEraseDialog? TEF;

        public static bool _isTotalErase;

        bool USBExists = false;

        string _captcha;

        bool UpdateDelExternal;

        public TotalEraseDialog(bool isTotalErase)
        {
            InitializeComponent();
            TEF = this;
            _isTotalErase = isTotalErase;
            Random dice = new ();
            // Next(1000, 9999) yields 1000 to 9998, then two letters go in at indexes 1 and 3:
            // digits 4821 with letters QZ become 4Q821, then 4Q8Z21.
            _captcha = dice.Next(1000, 9999).ToString();
            string randomString = RandomString(2);
            _captcha = _captcha.Insert(1, randomString.Substring(0, 1));
            _captcha = _captcha.Insert(3, randomString.Substring(1, 1));
            CenteredWindow.Set(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (FunctionNano.Helper.AmIBlueCon())
            {
                HelpButton.Visibility = Visibility.Collapsed;
            }
            CaptchaCode.Text = _captcha;
            USBExists = false;
            if (DriveList.drives?.USBDrivesExist ?? false)
            {
                USBExists = true;
                chkDelExternal.Visibility = Visibility.Visible;
                chkDelExternal.IsEnabled = true;
                // Raised while the box is set from DriveList, so the Checked and Unchecked
                // handlers do not call SelectUSBDrives back.
                UpdateDelExternal = true;
                chkDelExternal.IsChecked = DriveList.drives?.USBDrivesSelected;
                UpdateDelExternal = false;
            }

            if (!_isTotalErase)
            {
                TitleText.Text = Strings.BootDriveForEraseSelectedWarningCaption;
                InfoText.SetFormattedText(Strings.BootDriveForEraseSelectedWarning);
            } else
                chkDelExternal.Visibility = Visibility.Visible;

        }

        public void ApplyChanges()
        {
            // The input is upper-cased, so lower-case letters match; the shown code holds only
            // digits and capitals.
            if (CaptchaCode.Text != CaptchaInput.Text.ToUpper())
            {
                // A wrong code brings up a new code built the same way, clears the input and
                // disables Finish until the user types again.
                new CustomMessageWindow(Strings.invalidCaptcha, false, false).Show();
                Random dice = new();
                string captcha = dice.Next(1000, 9999).ToString();
                string randomString = RandomString(2);
                captcha = captcha.Insert(1, randomString.Substring(0, 1));
                captcha = captcha.Insert(3, randomString.Substring(1, 1));
                CaptchaCode.Text = captcha;
                CaptchaInput.Clear();
                FinishButton.IsEnabled = false;
                return;
            }
            // The report is saved only when the external-drive box is explicitly unchecked; a null
            // state counts as not saving.
            DiskErase.Instance.EngineTask.SaveTotalEraseReport = chkDelExternal.IsChecked == false;

            // Deleting the USB drives, or having none, triggers a Yes/No warning whose text
            // depends on which case applies.
            if (chkDelExternal.IsChecked == true
                || !USBExists)
            {
                var result = MessageBoxEx.Show(
                    !USBExists ? Strings.NoReportWarning_NoExternalDrive : Strings.NoReportWarning_USBSelectedForDeletion
                    , Strings.Title_TotalErase, MessageBoxButton.YesNo, MessageBoxImage.Question);

                // Any answer but Yes returns to the dialog with the input cleared and Finish
                // disabled.
                if (result != MessageBoxResult.Yes)
                {
                    CaptchaInput.Clear();
                    FinishButton.IsEnabled = false;
                    return;
                }

                DiskErase.Instance.EngineTask.SaveTotalEraseReport = false;
            }
            DialogResult = true;
            Close();
        }


        private static string RandomString(int size)
        {
            System.Text.StringBuilder buffer = new();
            Random rng = new ();
            for (int i = 0; i < size; i++)
            {
                // 26 * NextDouble() + 65 floors to 65 through 90, the ASCII codes for A to Z.
                char c = Convert.ToChar(Convert.ToInt32(Math.Floor(26 * rng.NextDouble() + 65)));
                buffer.Append(c);
            }
            return buffer.ToString().ToUpper();
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            SeHelp.ShowHelp(10);
        }

        private void chkDelExternal_Checked(object sender, RoutedEventArgs e)
        {
            // A user click selects or deselects the USB drives in DriveList; the flag skips this
            // during the update in Window_Loaded.
            if (!UpdateDelExternal)
                DriveList.drives?.SelectUSBDrives(true);
        }

        private void chkDelExternal_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!UpdateDelExternal)
                DriveList.drives?.SelectUSBDrives(false);
        }

        public void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            this.Refresh();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown modally also closes it.
            DialogResult = false;
        }

        private void FinishButton_Click(object sender, RoutedEventArgs e)
        {
            ApplyChanges();
        }

        private void CaptchaInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (FinishButton.IsEnabled) return;
            FinishButton.IsEnabled = true;
        }
    }
}
