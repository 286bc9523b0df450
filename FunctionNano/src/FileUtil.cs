using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace FunctionNano
{
    /// <summary>
    /// Asks the Windows Restart Manager which processes hold a file open.
    /// </summary>
    public static class FileUtil
    {
        private const int RmRebootReasonNone = 0;
        private const int CchRmMaxAppName = 255;
        private const int CchRmMaxSvcName = 63;
        private const int ErrorMoreData = 234;

        [StructLayout(LayoutKind.Sequential)]
        private struct RM_UNIQUE_PROCESS
        {
            public int dwProcessId;
            public System.Runtime.InteropServices.ComTypes.FILETIME ProcessStartTime;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct RM_PROCESS_INFO
        {
            public RM_UNIQUE_PROCESS Process;
            /// <summary>
            /// The +1 leaves room for the terminating null, so the field holds up to 255 characters
            /// in a 256-character buffer.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CchRmMaxAppName + 1)] public string strAppName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CchRmMaxSvcName + 1)] public string strServiceShortName;
            public int ApplicationType;
            public uint AppStatus;
            public uint TSSessionId;
            [MarshalAs(UnmanagedType.Bool)] public bool bRestartable;
        }

        [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
        private static extern int RmStartSession(out uint pSessionHandle, int dwSessionFlags, string strSessionKey);

        [DllImport("rstrtmgr.dll")]
        private static extern int RmEndSession(uint pSessionHandle);

        [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
        private static extern int RmRegisterResources(uint pSessionHandle, uint nFiles, string[] rgsFilenames, uint nApplications, RM_UNIQUE_PROCESS[] rgApplications, uint nServices, string[] rgsServiceNames);

        [DllImport("rstrtmgr.dll")]
        private static extern int RmGetList(uint dwSessionHandle, out uint pnProcInfoNeeded, ref uint pnProcInfo, [In, Out] RM_PROCESS_INFO[] rgAffectedApps, ref uint lpdwRebootReasons);

        /// <summary>
        /// The names of the processes that hold the file; empty when none is found or there is no
        /// Restart Manager.
        /// </summary>
        public static List<string> WhoIsLocking(string path)
        {
            var processes = new List<string>();
            // The Restart Manager exists only on Windows, so other systems get an empty list
            // without any native call.
            if (!OperatingSystem.IsWindows()) return processes;
            // A new key on each call keeps concurrent callers in separate sessions. A failed start
            // returns before the try, because there is then no session to end.
            if (RmStartSession(out uint handle, 0, Guid.NewGuid().ToString()) != 0) return processes;
            try
            {
                if (RmRegisterResources(handle, 1, new[] { path }, 0, null, 0, null) != 0) return processes;
                uint count = 0;
                uint reasons = RmRebootReasonNone;
                RM_PROCESS_INFO[] infos = null;
                int result;
                do
                {
                    // The first pass sends a count of 0 and no array to learn the size.
                    // ErrorMoreData then sizes the array to needed, and the call is repeated until
                    // the list fits.
                    result = RmGetList(handle, out uint needed, ref count, infos, ref reasons);
                    if (result == ErrorMoreData)
                    {
                        infos = new RM_PROCESS_INFO[needed];
                        count = needed;
                    }
                } while (result == ErrorMoreData);
                // A null array here means the first call succeeded with nothing to report, so no
                // process holds the file.
                if (result != 0 || infos == null) return processes;
                // After success, count is the number of entries filled, which may be less than the
                // array length.
                for (int i = 0; i < count; i++)
                {
                    try
                    {
                        processes.Add(Process.GetProcessById(infos[i].Process.dwProcessId).ProcessName);
                    }
                    catch (ArgumentException)
                    {
                        // The process has ended meanwhile.
                    }
                }
            }
            finally
            {
                // Runs on every exit after a successful start, including the early returns inside
                // the try.
                RmEndSession(handle);
            }
            return processes;
        }
    }
}
