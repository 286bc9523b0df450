/*
 * Confirmation dialog that guards an erase with a six-character code the user must retype. The
 * constructor builds the code from four digits with two capital letters spliced in. Window_Loaded
 * shows the code and adapts the texts and the external-drive checkbox to the erase kind and to
 * whether USB drives exist. The checkbox selects or clears every USB drive grid in the drive list.
 * ApplyChanges, run by the finish button, either issues a new code after a mismatch or records
 * whether the total erase report is saved and closes with a true DialogResult.
 */
using FunctionNano;
using SafeEraseResources;
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace QUALERIO
{
    public partial class SecurityForm : Window
    {
        #region Ctor / Dtor.
        /// <summary>
        /// Static references to the most recently constructed form and its erase kind.
        /// </summary>
        public static SecurityForm TEF;
        public static bool _isTotalErase;
        bool USBExists = false;
        string _captcha;

        public SecurityForm(bool isTotalErase)
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            InitializeComponent();
            TEF = this;
            _isTotalErase = isTotalErase;
            var random = new Random();
            // Next(1000, 9999) yields 1000 to 9998, always four digits. With digits 4821 and
            // letters QK, the insert at index 1 gives 4Q821 and the insert at index 3 gives
            // 4Q8K21.
            _captcha = random.Next(1000, 9999).ToString();
            string captchaLetters = RandomString(2);
            _captcha = _captcha.Insert(1, captchaLetters.Substring(0, 1));
            _captcha = _captcha.Insert(3, captchaLetters.Substring(1, 1));

            try
            {
                Owner = MainWindow.main;
            }
            catch
            {
                Topmost = true;
            }
        }

        void Window_Loaded(object? sender, RoutedEventArgs e)
        {
            Helper.LoadWindowButtonsAndTitle(this, false);
            var p = Helper.GetPos(this);
            try
            {
                Top = p.X;
                Left = p.Y;
            }
            catch { }
            Height = 800;
            CaptchaCode.Text = _captcha;
            USBExists = false;
            // The checkbox is enabled only when the drive list reports USB drives; a missing drive
            // list counts as none.
            if (DriveList.drives?.USBDrivesExist ?? false)
            {
                USBExists = true;
                chkDelExternal.IsEnabled = true;

            }
            // A partial erase swaps in the boot drive warning texts; only a total erase shows the
            // external-drive checkbox.
            if (!_isTotalErase)
            {
                TitleText.Text = Strings.BootDriveForEraseSelectedWarningCaption;
                InfoText.Text = Strings.BootDriveForEraseSelectedWarning;

            }
            else
            {
                chkDelExternal.Visibility = Visibility.Visible;
            }
            Mouse.OverrideCursor = null;
        }

        public void ApplyChanges()
        {

            // The code holds only digits and capitals, so upper-casing the input makes the check
            // ignore letter case.
            if (CaptchaCode.Text != CaptchaInput.Text.ToUpper())
            {
                new CustomMessageWindow(SafeEraseResources.Strings.invalidCaptcha, false, false).Show();
                var random = new Random();
                var captcha = random.Next(1000, 9999).ToString();
                string captchaLetters = RandomString(2);
                captcha = captcha.Insert(1, captchaLetters.Substring(0, 1));
                captcha = captcha.Insert(3, captchaLetters.Substring(1, 1));
                CaptchaCode.Text = captcha;
                CaptchaInput.Clear();
                // Clearing the input can raise TextChanged, which re-enables the button, so the
                // disabling must come after the clear.
                FinishButton.IsEnabled = false;
                return;
            }
            else
            {
                // Warns that no report is kept when external drives are erased too or no USB drive
                // exists.
                if ((chkDelExternal.IsChecked ?? false) || !USBExists)
                {
                    new ErrorForm(Strings.NoReportWarning).ShowDialog();
                }                
                // Only an unchecked box saves the report; checked or null does not.
                DiskErase.Instance.EngineTask.SaveTotalEraseReport = chkDelExternal.IsChecked == false;

                DialogResult = true;
                Close();
            }
        }



        /// <summary>
        ///  Generate a random string of capital letters
        /// </summary>
        private static string RandomString(int size)
		{
			var builder = new StringBuilder();
			var random = new Random();
			for (var i = 0; i < size; i++)
			{

				// NextDouble lies in [0, 1), so the code is 65 to 90, 'A' to 'Z'; for 0.5 it is
				// floor(78) = 78, 'N'.
				var ch = Convert.ToChar(Convert.ToInt32(Math.Floor(26 * random.NextDouble() + 65)));
				builder.Append(ch);
			}

			return builder.ToString().ToUpper();
		}
        #endregion

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
			Services.SeHelp.ShowHelp(10);
		}

        private void chkDelExternal_Checked(object sender, RoutedEventArgs e)
        {
            try
            {

                var grids = Helper.GetVisualChildCollection<DataGrid>(DriveList.drives);
                if (grids != null)
                {
                    foreach (DataGrid g in grids)
                    {
                        // Each grid is classified by its first row; a grid without rows is skipped.
                        if (g != null && g.Items.Count > 0)
                        {
                            var p = (SafeEraseGUI.UI.Controls.Support.DiskPartition)g.Items[0];

                            // A grid whose first partition sits on a USB bus has all its rows
                            // selected, taking in the whole drive.
                            if (p.Item != null && p.Item.BusType == XmlBusType.ebtBusTypeUsb)
                            {
                                g.SelectAll();
                            }
                        }
                    }
                    // Checking the box also re-enables finishing once some code has been typed.
                    if (CaptchaInput.Text != "")
                    {
                        FinishButton.IsEnabled = true;
                    }

                }
            }
            catch { }
        }

        private void chkDelExternal_Unchecked(object sender, RoutedEventArgs e)
        {
            // As in the checked handler, a grid without rows is skipped.
            var grids = Helper.GetVisualChildCollection<DataGrid>(DriveList.drives);
            if (grids == null) return;

            foreach (DataGrid g in grids)
            {
                if (g != null && g.Items.Count > 0)
                {
                    var p = (SafeEraseGUI.UI.Controls.Support.DiskPartition)g.Items[0];

                    if (p.Item != null && p.Item.BusType == XmlBusType.ebtBusTypeUsb)
                    {
                        g.UnselectAll();
                    }
                }
            }
        }


        public void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            this.Refresh();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // When the form was opened with ShowDialog, setting DialogResult closes it and reports
            // a cancel.
            DialogResult = false;
        }

        private void FinishButton_Click(object sender, RoutedEventArgs e)
        {
            ApplyChanges();
        }

        private void CaptchaInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any edit re-enables the finish button after a failed attempt.
            if (FinishButton.IsEnabled == false)
                FinishButton.IsEnabled = true;
        }
    }
}
