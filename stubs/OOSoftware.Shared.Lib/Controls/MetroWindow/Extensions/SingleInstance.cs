// Stand-in for the maker's shared UI library (OOSoftware.Shared.Lib): SingleInstance.
// Stands for the window's part in "only one copy of the program runs". In this program the
// rest of that is done elsewhere: FunctionNano's AppLogic.CheckForPreviousInstance holds the
// single-instance mutex, and a second start brings the running copy forward through its
// process's main window handle (ShowOtherInstance: IsIconic / ShowWindowAsync /
// SetForegroundWindow) and then ends. That needs nothing from the running window, so
// Initialize has nothing to register.
using System;
using System.Windows;

namespace OOSoftware.Shared.Lib.Controls.MetroWindow.Extensions
{
    public static class SingleInstance
    {
        public static void Initialize(Window window)
        {
            ArgumentNullException.ThrowIfNull(window);
            // Nothing to do here: see the comment at the top of the file.
        }
    }
}
