// Stand-in for the maker's shared UI library (OOSoftware.Shared.Lib): MaximizeWindow.
// In the maker's library this stands for "a double-click on the title area maximizes or
// restores the window", which a window with custom chrome must wire itself. The GUI's windows
// keep the standard Windows title bar, whose double-click already does this, so Initialize
// has nothing to add.
using System;
using System.Windows;

namespace OOSoftware.Shared.Lib.Controls.MetroWindow.Extensions
{
    public static class MaximizeWindow
    {
        public static void Initialize(Window window)
        {
            ArgumentNullException.ThrowIfNull(window);
            // Standard window chrome already toggles maximize on a title-bar double-click.
        }
    }
}
