/*
 * Wraps a warning message box: the constructor logs the message, and ShowDialog shows it under the
 * product name with OK or Yes/No buttons, turning Yes into true and No into false.
 */
using FunctionNano;
using OOSoftware.Shared.Lib.UI.Dialogs;
using SafeEraseResources.Config;
using System.Windows;

namespace QUALERIO
{
    public class CustomMessageWindow
    {

        bool YesNoButton;

        public bool? DialogResult { get; set; }

        string Message = string.Empty;

        public CustomMessageWindow(string message, bool a, bool yesNoButton)
        {
            this.Message = message; YesNoButton = yesNoButton;
            // Any exception from logging is swallowed, so a failed log write does not stop the
            // warning.
            try
            {
                ServiceInterface.WriteToLog("Warning: " + message);
            }
            catch { }
        }

        public bool? ShowDialog()
        {
            var uiButton = YesNoButton ? MessageBoxButton.YesNo : MessageBoxButton.OK;
            var result = MessageBoxEx.Show(Message, Globals.ProductName ?? string.Empty, uiButton, MessageBoxImage.Warning);

            if (YesNoButton)
                DialogResult = result == MessageBoxResult.Yes;
            // With only an OK button, DialogResult is not touched, so it stays null unless a
            // caller set it.
            return DialogResult;
        }

        public void Show()
        {
            ShowDialog();
        }

    }
}
