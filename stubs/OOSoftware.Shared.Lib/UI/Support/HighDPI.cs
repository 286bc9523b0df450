// Stand-in for the maker's shared UI library (OOSoftware.Shared.Lib): HighDPI.
// Hands on to WPF's VisualTreeHelper.GetDpi (the main window's DPI), or, when that can't be
// read here (no application, another thread), to user32 GetDpiForSystem on Windows.
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;

namespace OOSoftware.Shared.Lib.UI.Support
{
    public static class HighDPI
    {
        private const double StandardDpi = 96.0;

        /// <summary>True when the display runs at more than 96 dpi (more than 100 % scaling).</summary>
        public static bool IsHighDPI => GetDpi() > StandardDpi;

        private static double GetDpi()
        {
            Application app = Application.Current;
            if (app != null && app.Dispatcher.CheckAccess() && app.MainWindow != null)
                return VisualTreeHelper.GetDpi(app.MainWindow).PixelsPerInchX;

            if (OperatingSystem.IsWindowsVersionAtLeast(10, 0, 14393))
            {
                uint dpi = GetDpiForSystem();
                if (dpi > 0)
                    return dpi;
            }
            return StandardDpi;
        }

        [DllImport("user32.dll")]
        private static extern uint GetDpiForSystem();
    }
}
