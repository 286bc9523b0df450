/*
 * Logs an error message framed by hash markers when constructed, then shows it in an OK-only error
 * box titled with the product name; ShowDialog and Show report true once it closes.
 */
using FunctionNano;
using OOSoftware.Shared.Lib.UI.Dialogs;
using SafeEraseResources.Config;
using System.Windows;

namespace QUALERIO
{
    public class ErrorForm
    {

        public bool? DialogResult { get; set; }

        string Message = string.Empty;

        public ErrorForm(string message)
        {
            this.Message = message;
            try
            {
                ServiceInterface.WriteToLog("############  Error occurred: "+message +"###############");
            }
            catch { }
        }

        public bool? ShowDialog()
        {
            MessageBoxEx.Show(Message, Globals.ProductName ?? string.Empty, MessageBoxButton.OK, MessageBoxImage.Error);
            // Set to true however the box was dismissed.
            DialogResult = true;
            return DialogResult;
        }

        public void Show()
        {
            ShowDialog();
        }

    }
}
