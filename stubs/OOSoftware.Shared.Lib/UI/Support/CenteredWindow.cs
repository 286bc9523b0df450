// Stand-in for the maker's shared UI library (OOSoftware.Shared.Lib): CenteredWindow.
// Hands on to WPF's Window.WindowStartupLocation: centred on the owner when the window has
// one, otherwise on the screen.
using System;
using System.Windows;

namespace OOSoftware.Shared.Lib.UI.Support
{
    public static class CenteredWindow
    {
        public static void Set(Window window)
        {
            ArgumentNullException.ThrowIfNull(window);
            window.WindowStartupLocation = window.Owner != null
                ? WindowStartupLocation.CenterOwner
                : WindowStartupLocation.CenterScreen;
        }
    }
}
