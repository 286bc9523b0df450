// Stand-in for the maker's shared UI library (OOSoftware.Shared.Lib): IconHelper.
// Hands on to the Windows shell: shell32 SHGetFileInfo gives the icon, WPF's
// Imaging.CreateBitmapSourceFromHIcon makes an ImageSource of it, user32 DestroyIcon frees
// it. Away from Windows, or when the shell has no icon, the result is null.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace OOSoftware.Shared.Lib.UI.Support.Icons
{
    public static class IconHelper
    {
        private const uint SHGFI_ICON = 0x000000100;
        private const uint SHGFI_LARGEICON = 0x000000000;
        private const uint SHGFI_SMALLICON = 0x000000001;
        private const uint SHGFI_OPENICON = 0x000000002;
        private const uint SHGFI_USEFILEATTRIBUTES = 0x000000010;
        private const uint FILE_ATTRIBUTE_DIRECTORY = 0x00000010;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;

        /// <summary>The shell's icon for the file; for a path that doesn't exist, the icon of its extension.</summary>
        public static ImageSource FindIconForFilename(string fileName, IconReader.IconSize size)
        {
            if (string.IsNullOrEmpty(fileName))
                return null;
            uint flags = SizeFlag(size);
            if (!File.Exists(fileName))
                flags |= SHGFI_USEFILEATTRIBUTES;
            return GetIcon(fileName, FILE_ATTRIBUTE_NORMAL, flags);
        }

        /// <summary>The shell's icon for the folder; <paramref name="open"/> asks for the open-folder icon.</summary>
        public static ImageSource FindIconForFolder(string folderName, IconReader.IconSize size, bool open)
        {
            if (string.IsNullOrEmpty(folderName))
                return null;
            uint flags = SizeFlag(size);
            if (open)
                flags |= SHGFI_OPENICON;
            if (!Directory.Exists(folderName))
                flags |= SHGFI_USEFILEATTRIBUTES;
            return GetIcon(folderName, FILE_ATTRIBUTE_DIRECTORY, flags);
        }

        /// <summary>The shell's small icon for a plain file.</summary>
        public static ImageSource GetDefaultFileIcon()
        {
            return GetIcon("file", FILE_ATTRIBUTE_NORMAL, SHGFI_SMALLICON | SHGFI_USEFILEATTRIBUTES);
        }

        /// <summary>The shell's small icon for a closed folder.</summary>
        public static ImageSource GetDefaultFolderIcon()
        {
            return GetIcon("folder", FILE_ATTRIBUTE_DIRECTORY, SHGFI_SMALLICON | SHGFI_USEFILEATTRIBUTES);
        }

        private static uint SizeFlag(IconReader.IconSize size)
        {
            return size == IconReader.IconSize.Small ? SHGFI_SMALLICON : SHGFI_LARGEICON;
        }

        private static ImageSource GetIcon(string path, uint attributes, uint flags)
        {
            if (!OperatingSystem.IsWindows())
                return null;

            var info = new SHFILEINFO();
            IntPtr result = SHGetFileInfo(path, attributes, ref info, (uint)Marshal.SizeOf<SHFILEINFO>(), flags | SHGFI_ICON);
            if (result == IntPtr.Zero || info.hIcon == IntPtr.Zero)
                return null;

            try
            {
                BitmapSource source = Imaging.CreateBitmapSourceFromHIcon(info.hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                source.Freeze();
                return source;
            }
            finally
            {
                DestroyIcon(info.hIcon);
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DestroyIcon(IntPtr hIcon);
    }
}
