// Stand-in for the maker's shared UI library (OOSoftware.Shared.Lib): WindowPlacement.
// Hands on to user32 GetWindowPlacement / SetWindowPlacement. The WINDOWPLACEMENT is kept
// as a plain list of ten whole numbers separated by ';' (invariant culture):
//   flags;showCmd;minX;minY;maxX;maxY;normalLeft;normalTop;normalRight;normalBottom
// The GUI stores that string in SettingClass.WindowPosition (MainWindowEx.GetPlacement /
// SetPlacement). Away from Windows, or with no window handle, nothing is read or set.
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace OOSoftware.Shared.Lib.UI.Support
{
    public static class WindowPlacement
    {
        private const int SW_SHOWNORMAL = 1;
        private const int SW_SHOWMINIMIZED = 2;
        private const char Separator = ';';
        private const int FieldCount = 10;

        /// <summary>
        /// Applies a list made by <see cref="GetPlacementList"/> to the window. A list that is
        /// empty or not in that form is ignored. A window saved minimized comes back normal,
        /// unless <paramref name="minimize"/> asks for it to be shown minimized.
        /// </summary>
        public static void SetPlacementList(IntPtr hwnd, string list, bool minimize)
        {
            if (!OperatingSystem.IsWindows() || hwnd == IntPtr.Zero || string.IsNullOrWhiteSpace(list))
                return;

            string[] parts = list.Split(Separator);
            if (parts.Length != FieldCount)
                return;

            int[] v = new int[FieldCount];
            for (int i = 0; i < FieldCount; i++)
            {
                if (!int.TryParse(parts[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out v[i]))
                    return;
            }

            var placement = new WINDOWPLACEMENT
            {
                length = Marshal.SizeOf<WINDOWPLACEMENT>(),
                flags = v[0],
                showCmd = v[1],
                ptMinPosition = new POINT { X = v[2], Y = v[3] },
                ptMaxPosition = new POINT { X = v[4], Y = v[5] },
                rcNormalPosition = new RECT { Left = v[6], Top = v[7], Right = v[8], Bottom = v[9] }
            };

            if (minimize)
                placement.showCmd = SW_SHOWMINIMIZED;
            else if (placement.showCmd == SW_SHOWMINIMIZED)
                placement.showCmd = SW_SHOWNORMAL;

            SetWindowPlacement(hwnd, ref placement);
        }

        /// <summary>The window's placement as a list of numbers, or null when it can't be read.</summary>
        public static string GetPlacementList(IntPtr hwnd)
        {
            if (!OperatingSystem.IsWindows() || hwnd == IntPtr.Zero)
                return null;

            var placement = new WINDOWPLACEMENT { length = Marshal.SizeOf<WINDOWPLACEMENT>() };
            if (!GetWindowPlacement(hwnd, ref placement))
                return null;

            int[] v =
            {
                placement.flags, placement.showCmd,
                placement.ptMinPosition.X, placement.ptMinPosition.Y,
                placement.ptMaxPosition.X, placement.ptMaxPosition.Y,
                placement.rcNormalPosition.Left, placement.rcNormalPosition.Top,
                placement.rcNormalPosition.Right, placement.rcNormalPosition.Bottom
            };
            string[] parts = new string[FieldCount];
            for (int i = 0; i < FieldCount; i++)
                parts[i] = v[i].ToString(CultureInfo.InvariantCulture);
            return string.Join(Separator, parts);
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int X;
            public int Y;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WINDOWPLACEMENT
        {
            public int length;
            public int flags;
            public int showCmd;
            public POINT ptMinPosition;
            public POINT ptMaxPosition;
            public RECT rcNormalPosition;
        }

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);
    }
}
