using System;
using System.Diagnostics;
using System.IO;

namespace FunctionNano
{
    /// <summary>
    /// Clears the data of Internet Explorer (and of the old Edge, which shares its WebCache) the
    /// way Windows' own "Delete browsing history" does, through InetCpl.cpl.
    /// </summary>
    public static class IEHelper
    {
        // The kinds of data ClearMyTracksByProcess clears.
        private const int History = 1;
        private const int Cookies = 2;
        private const int TemporaryInternetFiles = 8;
        private const int FormData = 16;
        private const int Passwords = 32;
        private const int PreserveFavoritesData = 8192;
        private const int DownloadHistory = 16384;

        // What the WebCache database answers when it is missing or held by another process.
        private const int JetErrFileNotFound = -1811;
        internal const int JetErrFileAccessDenied = -1032;

        public static int DelHistoryFromWebCacheV01(string path, Func<string, bool> log)
        {
            return DelFromWebCacheV01(path, History, log);
        }

        public static int DelCacheFromWebCacheV01(string path, Func<string, bool> log)
        {
            return DelFromWebCacheV01(path, TemporaryInternetFiles, log);
        }

        public static int DelCookiesFromWebCacheV01(string path, Func<string, bool> log)
        {
            return DelFromWebCacheV01(path, Cookies, log);
        }

        /// <summary>
        /// 0 when the entries of that kind were removed from the WebCache database at path.
        /// </summary>
        private static int DelFromWebCacheV01(string path, int kind, Func<string, bool> log)
        {
            if (!File.Exists(path))
            {
                log("WebCache not found: " + path);
                return JetErrFileNotFound;
            }
            try
            {
                using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                }
            }
            catch (IOException)
            {
                log("WebCache is in use: " + path);
                return JetErrFileAccessDenied;
            }
            return ClearMyTracks(kind);
        }

        public static void CleanUpIEBrowsingHistory()
        {
            ClearMyTracks(History);
        }

        public static void CleanUpIEDownloads()
        {
            ClearMyTracks(DownloadHistory);
        }

        /// <param name="keepFavoritesData">keep the passwords of the sites in the favorites</param>
        public static void CleanUpIEPasswords(bool keepFavoritesData)
        {
            ClearMyTracks(Passwords | (keepFavoritesData ? PreserveFavoritesData : 0));
        }

        public static void CleanUpIEFormData()
        {
            ClearMyTracks(FormData);
        }

        public static void CleanUpIECookies()
        {
            ClearMyTracks(Cookies);
        }

        public static void CleanUpIETempFiles()
        {
            ClearMyTracks(TemporaryInternetFiles);
        }

        /// <summary>
        /// The exit code of "RunDll32.exe InetCpl.cpl,ClearMyTracksByProcess kind"; 1 where there
        /// is no Windows.
        /// </summary>
        private static int ClearMyTracks(int kind)
        {
            if (!OperatingSystem.IsWindows()) return 1;
            try
            {
                using Process process = Process.Start(new ProcessStartInfo("RunDll32.exe", "InetCpl.cpl,ClearMyTracksByProcess " + kind) { CreateNoWindow = true, UseShellExecute = false });
                process.WaitForExit();
                return process.ExitCode;
            }
            catch (Exception ex)
            {
                Helper.LogException(ex);
                return 1;
            }
        }
    }
}
