// Stand-in for the maker's shared UI library (OOSoftware.Shared.Lib): MessageBoxEx.
// Hands on to System.Windows.MessageBox.Show.
using System.Windows;

namespace OOSoftware.Shared.Lib.UI.Dialogs
{
    public static class MessageBoxEx
    {
        public static MessageBoxResult Show(string text, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return MessageBox.Show(text, caption, button, icon);
        }
    }
}
