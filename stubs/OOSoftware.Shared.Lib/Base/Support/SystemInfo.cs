// Stand-in for the maker's shared UI library (OOSoftware.Shared.Lib): SystemInfo.
// Hands on to Environment.OSVersion and RuntimeInformation, and on Windows to the registry
// key HKLM\SOFTWARE\Microsoft\Windows NT\CurrentVersion (ProductName, DisplayVersion or
// ReleaseId, UBR). Codename is the public name of the Windows 10/11 release with that build
// number, empty for any other build.
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace OOSoftware.Shared.Lib.Base.Support
{
    public static class SystemInfo
    {
        private const string CurrentVersionKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        public static int Major => Environment.OSVersion.Version.Major;

        public static int Minor => Environment.OSVersion.Version.Minor;

        public static int Build => Environment.OSVersion.Version.Build;

        /// <summary>Update build revision (the number after the build); 0 where the registry has none.</summary>
        public static int UBR => ReadCurrentVersion("UBR") is int ubr ? ubr : 0;

        public static string ProductName
        {
            get
            {
                if (ReadCurrentVersion("ProductName") is string name && name.Length > 0)
                {
                    // Windows 11 still writes "Windows 10" into this value.
                    return Build >= 22000 ? name.Replace("Windows 10", "Windows 11") : name;
                }
                return RuntimeInformation.OSDescription;
            }
        }

        /// <summary>The feature-update name (e.g. 23H2); empty where the registry has none.</summary>
        public static string ReleaseId
        {
            get
            {
                if (ReadCurrentVersion("DisplayVersion") is string display && display.Length > 0)
                    return display;
                if (ReadCurrentVersion("ReleaseId") is string release && release.Length > 0)
                    return release;
                return string.Empty;
            }
        }

        public static string Codename
        {
            get
            {
                if (!OperatingSystem.IsWindows() || Major != 10)
                    return string.Empty;
                switch (Build)
                {
                    case 10240: return "Threshold 1";
                    case 10586: return "Threshold 2";
                    case 14393: return "Redstone 1";
                    case 15063: return "Redstone 2";
                    case 16299: return "Redstone 3";
                    case 17134: return "Redstone 4";
                    case 17763: return "Redstone 5";
                    case 18362: return "19H1";
                    case 18363: return "19H2";
                    case 19041: return "20H1";
                    case 19042: return "20H2";
                    case 19043: return "21H1";
                    case 19044: return "21H2";
                    case 19045: return "22H2";
                    case 22000: return "Sun Valley";
                    case 22621: return "Sun Valley 2";
                    case 22631: return "Sun Valley 3";
                    case 26100: return "Hudson Valley";
                    default: return string.Empty;
                }
            }
        }

        public static string ProcessorArchitectureText
        {
            get
            {
                switch (RuntimeInformation.OSArchitecture)
                {
                    case Architecture.X64: return "x64";
                    case Architecture.X86: return "x86";
                    case Architecture.Arm64: return "ARM64";
                    case Architecture.Arm: return "ARM";
                    default: return RuntimeInformation.OSArchitecture.ToString();
                }
            }
        }

        public static bool Is64BitOperatingSystem => Environment.Is64BitOperatingSystem;

        private static object ReadCurrentVersion(string name)
        {
            if (!OperatingSystem.IsWindows())
                return null;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(CurrentVersionKey))
            {
                return key?.GetValue(name);
            }
        }
    }
}
