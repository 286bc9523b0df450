/*
 * Shows a question with up to three buttons described by a MessageChannel.QuestionParameter and
 * sends the chosen button's result string back through MessageChannel.SendAnswer. The constructor
 * stores the parameter and the window in static fields. Window_Loaded builds the text, icon,
 * buttons and optional remember check box from that parameter. Each click handler logs the result,
 * sends the answer and closes the stored window. Checking the remember box also turns on the
 * lock-volume option in EraseDisk and FreeSpaceWiping.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using FunctionNano;
using QUALERIO.Services;
using OOSoftware.Shared.Lib.UI.Support;
using SafeEraseResources.Config;
using Button = System.Windows.Controls.Button;
using Window = System.Windows.Window;

namespace QUALERIO
{
    /// <summary>
    /// Interaction logic for ThreeButtonMessageBox.xaml
    /// </summary>
    public partial class ThreeButtonMessageBox : Window
    {

        public bool rememberDecision = false;

        /// <summary>
        /// Static, so each new box replaces the previous parameter; Window_Loaded reads it, so the
        /// constructor must run first.
        /// </summary>
        public static MessageChannel.QuestionParameter? _parameter;

        /// <summary>
        /// The window that the click handlers close; it points at the most recently constructed
        /// box.
        /// </summary>
        public static ThreeButtonMessageBox? Box;

        public ThreeButtonMessageBox(MessageChannel.QuestionParameter parameter)

        {
            _parameter = parameter;
            Box = this;
            InitializeComponent();
            CenteredWindow.Set(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Helper.LoadWindowButtonsAndTitle(this, false);
            if (_parameter!.SecondMessageText == null)
            {
                MessageText.SetFormattedText(_parameter.MessageText);
            }
            else
            {
                // A second message, when present, is appended on its own line.
                MessageText.SetFormattedText(_parameter.MessageText + Environment.NewLine + _parameter.SecondMessageText);
            }
            if (_parameter.ShowRememberchk)
            {
                chkRememberDecision.Visibility = Visibility.Visible;
            }
            else
            {
                rememberDecision = false;
            }

            // Right, middle and left texts map to the No, Yes and Other buttons; each button
            // carries its result string in CommandParameter for its click handler.
            SetButton(NoButton, _parameter.ButtonRightText, _parameter.ButtonRightResult);
            SetButton(YesButton, _parameter.ButtonMiddleText, _parameter.ButtonMiddleResult);
            SetButton(OtherButton, _parameter.ButtonLeftText, _parameter.ButtonLeftResult);

            switch (_parameter.MessageIcon)
            {
                case MessageChannel.EIcon.Question:
                    Question.Visibility = Visibility.Visible;
                    break;
                case MessageChannel.EIcon.Error:
                    Error.Visibility = Visibility.Visible;
                    break;
                case MessageChannel.EIcon.Warning:
                    Warning.Visibility = Visibility.Visible;
                    break;
                // Any other icon value falls back to the information icon.
                default:
                    Information.Visibility = Visibility.Visible;
                    break;
            }
        }

        private static void SetButton(Button button, string buttonText, string buttonResult)
        {
            // An empty label hides the button, but its content and result are still assigned.
            if (buttonText == "")
                button.Visibility = Visibility.Collapsed;

            button.Content = buttonText;
            button.CommandParameter = buttonResult;
        }

        private void OtherButton_Click(object sender, EventArgs e)
        {
            ServiceInterface.WriteToLog("Dialogresult is " + OtherButton.CommandParameter.ToString());
            MessageChannel.SendAnswer(OtherButton.CommandParameter.ToString());
            Box?.Close();
        }

        private void NoButton_Click(object sender, EventArgs e)
        {
            ServiceInterface.WriteToLog("Dialogresult is " + NoButton.CommandParameter.ToString());
            MessageChannel.SendAnswer(NoButton.CommandParameter.ToString());
            Box?.Close();
        }

        private void YesButton_Click(object sender, EventArgs e)
        {
            ServiceInterface.WriteToLog("Dialogresult is " + YesButton.CommandParameter.ToString());
            MessageChannel.SendAnswer(YesButton.CommandParameter.ToString());
            Box?.Close();
        }

        private void chkRememberDecision_CheckedChanged(object sender, EventArgs e)
        {
            rememberDecision = chkRememberDecision.IsChecked ?? false;
            // Only checking has an effect; unchecking leaves the lock-volume settings as they are.
            if (!rememberDecision) { return; }
            EraseDisk.SetCbLockVolume(rememberDecision);
            FreeSpaceWiping.SetCbLockVolume(rememberDecision);
        }
    }
}
