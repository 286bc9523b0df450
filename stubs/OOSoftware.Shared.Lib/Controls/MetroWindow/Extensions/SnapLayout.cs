// Stand-in for the maker's shared UI library (OOSoftware.Shared.Lib): SnapLayout.
// Stands for Windows 11's snap-layout flyout on the maximize button, which a window with
// custom chrome must answer for (hit-testing its own maximize button as HTMAXBUTTON). The
// GUI's windows keep the standard title bar, whose maximize button Windows already serves,
// so this is a no-op.
using System;
using System.Windows;

namespace OOSoftware.Shared.Lib.Controls.MetroWindow.Extensions
{
    public static class SnapLayout
    {
        public static void Initialize(Window window)
        {
            ArgumentNullException.ThrowIfNull(window);
            // No-op: see the comment at the top of the file.
        }
    }
}
