// Stand-in for the native erase engine "FunctionNative" and for the Windows API calls it wraps
// (kernel32 SetThreadExecutionState, user32 IsIconic/ShowWindowAsync/SetForegroundWindow,
// shell32 SHEmptyRecycleBin).
//
// The real engine is a native DLL that can't be had. This managed class keeps its entry points,
// types and callback protocol, and does the work at stand-in scale:
//  - RunList / ProcessTrash / MoveFiles overwrite, rename and delete the real files they are
//    given (ListEngine.cs);
//  - disks and regions are image files and folders named by a device table
//    (SAFEERASE_DEVICE_TABLE, see DeviceTable.cs); EraseDisk / EraseRegion / EraseFreespace /
//    UneraseAnalyze work on those only (DiskEngine.cs). No real disk or partition is ever opened.
//  - Windows calls go to Windows where it runs and do nothing elsewhere.
//  - Licensing always refuses; the update check and About box are plain (no network).
//
// Callback protocol: every report is a struct marshalled with Marshal.StructureToPtr into
// AllocHGlobal memory; the callback gets the pointer (it reads it with Marshal.PtrToStructure);
// afterwards the engine calls Marshal.DestroyStructure and frees the memory. A callback result
// of 0 stops the run, any other value continues.

using System;
using System.Runtime.InteropServices;

namespace FunctionNative
{
    /// <summary>Entry points, enums, callback structs and the callback delegate of the engine.</summary>
    public static class NativeMethods
    {
        #region delegate and enums

        /// <summary>
        /// Engine callback: gets a pointer to one of the callback structs below (or to a
        /// PROMPT_CALLBACK for the prompt handler). Returns 0 to stop, anything else to go on;
        /// the prompt handler returns an ESafeErasePromptAnswer.
        /// </summary>
        public delegate int EngineCallback(IntPtr param0);

        /// <summary>Overwrite methods. Passes: 1, 1, 3, 6, 7, 35 (see WipeMethods in EngineCore.cs).</summary>
        public enum ESafeEraseMethode
        {
            Zeroes = 0,
            FastMethodNoVerify = 1,
            FastMethod = 2,
            SecureMethod = 3,
            GostMethod = 4,
            GutmannMethod = 6
        }

        /// <summary>
        /// Processing steps; each a distinct bit (callers test with HasFlag). The first five are
        /// the steps of a list run (RunList, ProcessTrash, MoveFiles), the rest those of a
        /// free-space run (EraseFreespace).
        /// </summary>
        [Flags]
        public enum EProcessingStep : long
        {
            /// <summary>Counting the items of the list.</summary>
            ePsSearch = 1L << 0,
            /// <summary>Estimating the time.</summary>
            ePsCalculateTime = 1L << 1,
            /// <summary>Starting to overwrite and delete.</summary>
            ePsMarkHdrs = 1L << 2,
            /// <summary>Working on one item.</summary>
            ePrepareOneToDo = 1L << 3,
            /// <summary>The run is finished.</summary>
            ePsIsFinished = 1L << 4,

            eClusterTipFilesEnumerationStart = 1L << 5,
            eDeleteClusterTipFilesStart = 1L << 6,
            eDeleteClusterTipFile = 1L << 7,
            eDeleteClusterTipFilesEnd = 1L << 8,
            eEnumFreeFileSystemRecordsStart = 1L << 9,
            eEraseFatRecordsStart = 1L << 10,
            eEraseFatRecordsZero = 1L << 11,
            eEraseFatRecordsStop = 1L << 12,
            eEnumMftRecords = 1L << 13,
            eEraseMftRecordsStart = 1L << 14,
            eEraseMftRecordsZero = 1L << 15,
            eEraseMftRecordsStop = 1L << 16,
            eFreeClusterSearchStart = 1L << 17,
            eEraseFreeClusterStart = 1L << 18,
            eEraseFreeClusterZero = 1L << 19,
            eEraseFreeClusterStop = 1L << 20,
            eEraseFreeSpaceComplete = 1L << 21
        }

        /// <summary>Why the engine asks (PROMPT_CALLBACK.iPromptReason).</summary>
        public enum ESafeErasePrompt
        {
            /// <summary>A region in use must be locked/taken offline (iDiskId, iRegionId).</summary>
            eSafeErasePromptLockVolume = 0,
            /// <summary>MoveFiles: the target file exists (szFilepath = the target file).</summary>
            FileExisting = 1,
            /// <summary>MoveFiles: the source file is read-only (szFilepath = the source file).</summary>
            ReadOnly = 2,
            /// <summary>MoveFiles: the source file is a system file (Windows only).</summary>
            SystemFile = 3
        }

        /// <summary>Answers of the prompt handler (its int result is cast to this).</summary>
        public enum ESafeErasePromptAnswer
        {
            eSafeErasePromptAnswerTakeOfflineAndContinue = 0,
            eSafeErasePromptAnswerCancelProcessing = 1,
            eSafeErasePromptAnswerRetry = 2,
            eSafeErasePromptAnswerCancelAll = 3,
            Overwrite = 4,
            OverwriteAll = 5,
            Skip = 6,
            Abort = 7
        }

        /// <summary>Result of the move callback.</summary>
        public enum ESafeMoveControl
        {
            Stop = 0,
            Continue = 1
        }

        #endregion

        #region callback structs

        /// <summary>Report of RunList and ProcessTrash.</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct LISTEARSE_CALLBACK
        {
            public long llItemDoneSize;
            public EProcessingStep eProcessStep;
            public uint dwWin32Error;
            public int iPassCurr;
            public int iPassTotal;
            public int iItemCurr;
            public int iItemTotal;
            public int iProgress;
            public bool bIsItemFound;
            public bool bIsItemDone;
            public bool bIsErrorOccurred;
            public bool bCheckForCancelOnly;
            public bool bIsItemErase;
            public bool bIsStepChange;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string szItemName;
            public int iTimeRemain;
            public long llTotalBytesA;
        }

        /// <summary>Report of MoveFiles.</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct _LISTMOVE_CALLBACK
        {
            public bool bIsErrorOccurred;
            public bool bIsStepChange;
            public bool bIsItemDone;
            public EProcessingStep eProcessStep;
            public uint dwWin32Error;
            public uint iTimeRemain;
            public int iProgress;
            public int iPassCurr;
            public int iPassTotal;
            public int iItemCurr;
            public int iItemTotal;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string szItemDoneName;
            public long llItemDoneSize;
            public long llTotalBytesA;
        }

        /// <summary>Report of EraseDisk and EraseRegion.</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct _DISKEARSE_CALLBACK
        {
            public int iDiskId;
            public int iRegionId;
            public bool bIsErrorOccurred;
            public bool bDone;
            public int iProgress;
            public int iTimeRemain;
            public int iPassCurr;
            public int iPassTotal;
            public long llSectorCurr;
            public long llSectorTotal;
            public long llTotalBytesA;
            public uint dwWin32Error;
            public uint dwSeError;
        }

        /// <summary>Report of EraseFreespace. Its flags are int (0/1), unlike the list structs.</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct FREESPACEWIPING_CALLBACK
        {
            public uint dwWin32Error;
            public uint dwSeError;
            public int iProgress;
            public int iPassCurr;
            public int iPassTotal;
            public int iDiskId;
            public int iRegionId;
            public EProcessingStep eProcessStep;
            public int bIsStepChange;
            public int iTimeRemain;
            public int bCheckForCancelOnly;
            public int bIsErrorOccurred;
            public long llFSRecordTotal;
            public long llClusterTipFileCurr;
            public long llClusterTipFileTotal;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string szClusterTipFileName;
            public long llFreeClsuterTotalBytesE;
            public long llFreeFSRecordCurr;
            public long llFreeFSRecordTotal;
            public long llFreeFSTotalBytesE;
            public long llFreeSpaceClusterCurr;
            public long llFreeSpaceClusterTotal;
            public long llTotalBytesA;
            public long llTotalBytesE;
        }

        /// <summary>Report of UneraseAnalyze. szFilename null = a progress tick.</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct ANALYZE_CALLBACK
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string szFilename;
            public int iProgress;
            public ulong ullFoundCount;
        }

        /// <summary>What the engine asks the prompt handler (see SetPromptCallback).</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct PROMPT_CALLBACK
        {
            public ESafeErasePrompt iPromptReason;
            public int iDiskId;
            public int iRegionId;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string szFilepath;
        }

        /// <summary>Parameters of EraseFreespace (passed by ref, not marshalled).</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct _ERASEFREESPACE_PARAM
        {
            public ESafeEraseMethode sem;
            public uint dwDiskId;
            public uint dwRegionNumber;
            public bool bAnalyzeOnly;
            public bool bIsDoClusterTips;
            public bool bIsDoFreeSpace;
            public bool bIsDoFsRecords;
            public EngineCallback cb;
        }

        /// <summary>
        /// One disk of the device table. Strings are inline (ByValTStr), so the caller's
        /// Marshal.DestroyStructure on the returned pointer frees nothing; the engine keeps the
        /// buffer until the next call on the same thread.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DRIVE_PROPERTY
        {
            public uint dwDiskId;
            public long llSize;
            public uint dwBytesPerSector;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DeviceTable.ShortText)]
            public string szVendor;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DeviceTable.ShortText)]
            public string szProduct;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DeviceTable.ShortText)]
            public string szRevision;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DeviceTable.ShortText)]
            public string szSerialNumber;
            /// <summary>Index into FunctionNano's XmlBusType: 0 Usb, 1 Sd, 2 Mmc, 3 FileBackedVirtual, 4 Legacy, 5 Unknown.</summary>
            public int iBusType;
            /// <summary>Index into FunctionNano's XmlDiskType: 0 HDD, 1 FLOPPY, 2 SSD, 3 Unknown.</summary>
            public int iDiskType;
            public bool bIsSystemDisk;
            public uint dwRegionCount;
        }

        /// <summary>One region (partition) of a disk of the device table. Strings inline as in DRIVE_PROPERTY.</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct REGION_PROPERTY
        {
            public uint dwDiskId;
            public uint dwRegionNumber;
            /// <summary>Byte offset in the disk.</summary>
            public long llOffset;
            public long llSize;
            public long llFreeBytes;
            /// <summary>llOffset / 4096 (the stand-in's cluster size).</summary>
            public long llStartCluster;
            /// <summary>e.g. "E:\" or "".</summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DeviceTable.MnemonicText)]
            public string szMnemonic;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DeviceTable.ShortText)]
            public string szVolumeName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DeviceTable.FileSystemText)]
            public string szFileSystem;
            public bool bIsSystem;
            public bool bIsBoot;
            public bool bIsPageFile;
            public bool bIsUnpartitioned;
        }

        #endregion

        #region engine: lists, trash, move

        /// <summary>
        /// Erases (or, analyse-only, finds) the items of a '|' list as
        /// XmlFileSystemObject.CreateListForSafeEraseEngine builds it. Reports LISTEARSE_CALLBACK.
        /// True when the run went to its end (item errors are reported, not fatal); false when
        /// stopped by the callback or when it could not start (unknown method).
        /// </summary>
        public static bool RunList(string szList, ESafeEraseMethode sem, bool bAnalyzeOnly, EngineCallback cb, bool ignoreSSD)
        {
            return ListEngine.RunList(szList, sem, bAnalyzeOnly, cb, ignoreSSD);
        }

        /// <summary>
        /// RunList over the entries of the user's recycle-bin folders
        /// (&lt;region folder&gt;/$Recycle.Bin/&lt;userSid&gt;/ of every region of the device table).
        /// The recycle-bin folders themselves stay.
        /// </summary>
        public static bool ProcessTrash(string userSid, ESafeEraseMethode sem, bool analyzeOnly, EngineCallback cb, bool ignoreSSD)
        {
            return ListEngine.ProcessTrash(userSid, sem, analyzeOnly, cb, ignoreSSD);
        }

        /// <summary>
        /// Lists the user's recycle bins: with getRecycleBinFolderPerDrive the recycle-bin folders
        /// (one per region that has one), else their entries (files and folders directly inside,
        /// desktop.ini left out). Returns an unmanaged array of currentVolumes LPWStr pointers
        /// (IntPtr.Zero and 0 when there is none); lpRecycleBinContent gets the same pointer.
        /// Free it with FreeTrashFiles(ptr, currentVolumes).
        /// </summary>
        public static IntPtr ListTrashFiles(string userSid, ref IntPtr lpRecycleBinContent, ref uint currentVolumes, bool getRecycleBinFolderPerDrive)
        {
            return ListEngine.ListTrashFiles(userSid, ref lpRecycleBinContent, ref currentVolumes, getRecycleBinFolderPerDrive);
        }

        /// <summary>Frees what ListTrashFiles returned.</summary>
        public static void FreeTrashFiles(IntPtr ptr, uint count)
        {
            ListEngine.FreeTrashFiles(ptr, count);
        }

        /// <summary>
        /// Copies the list's items into szTarget, verifies each copy, then wipes the source like
        /// RunList. Reports _LISTMOVE_CALLBACK; asks the prompt handler (FileExisting, ReadOnly,
        /// SystemFile).
        /// </summary>
        public static bool MoveFiles(string szList, string szTarget, ESafeEraseMethode sem, EngineCallback cb, bool ignoreSSD)
        {
            return ListEngine.MoveFiles(szList, szTarget, sem, cb, ignoreSSD);
        }

        #endregion

        #region engine: disks and regions

        /// <summary>Re-reads the device table.</summary>
        public static void RefreshDrivesIntern()
        {
            DeviceTable.Refresh();
        }

        /// <summary>Number of disks in the device table (0 when SAFEERASE_DEVICE_TABLE is not set).</summary>
        public static uint GetDriveCountIntern()
        {
            return (uint)DeviceTable.Disks.Count;
        }

        /// <summary>Number of regions of the disk (0 for an unknown disk).</summary>
        public static uint GetDriveRegionsCountIntern(uint diskId)
        {
            DiskEntry disk = DeviceTable.Disk(diskId);
            return disk == null ? 0u : (uint)disk.Regions.Count;
        }

        /// <summary>
        /// Properties of disk driveNumber. ptr always points to a DRIVE_PROPERTY owned by the
        /// engine (an empty one when the disk is unknown and false is returned), valid until the
        /// next call of this method on the same thread.
        /// </summary>
        public static bool GetDrivePropertyIntern(uint driveNumber, ref IntPtr ptr)
        {
            return DeviceTable.GetDriveProperty(driveNumber, ref ptr);
        }

        /// <summary>
        /// Properties of the regionIndex-th region (0 .. GetDriveRegionsCountIntern-1, table order)
        /// of the disk. Its dwRegionNumber is the number the other calls take. ptr as in
        /// GetDrivePropertyIntern.
        /// </summary>
        public static bool GetRegionPropertyIntern(uint diskId, uint regionIndex, ref IntPtr ptr)
        {
            return DeviceTable.GetRegionProperty(diskId, regionIndex, ref ptr);
        }

        /// <summary>Overwrites the whole image of the disk pass by pass. Reports _DISKEARSE_CALLBACK (iRegionId -1).</summary>
        public static bool EraseDisk(uint dwDriveId, ESafeEraseMethode sem, bool bAnalyzeOnly, EngineCallback cb, bool ignoreSSD)
        {
            return DiskEngine.EraseDisk(dwDriveId, sem, bAnalyzeOnly, cb, ignoreSSD);
        }

        /// <summary>
        /// Overwrites the region's byte range of the disk image. szReportPath is not used by the
        /// stand-in (the native engine wrote an offline report there).
        /// </summary>
        public static bool EraseRegion(uint dwDriveId, uint dwRegionNumber, ESafeEraseMethode sem, bool bAnalyzeOnly, string szReportPath, EngineCallback cb, bool ignoreSSD)
        {
            return DiskEngine.EraseRegion(dwDriveId, dwRegionNumber, sem, bAnalyzeOnly, cb, ignoreSSD);
        }

        /// <summary>Wipes cluster tips, file-system records and free space of a region's folder. Reports FREESPACEWIPING_CALLBACK.</summary>
        public static bool EraseFreespace(ref _ERASEFREESPACE_PARAM param, bool ignoreSSD)
        {
            return DiskEngine.EraseFreespace(param, ignoreSSD);
        }

        /// <summary>
        /// Scans the region's byte range of the disk image (regionNumber 0xFFFFFFFF: the whole
        /// image) for recoverable file headers at 512-byte boundaries. Reports ANALYZE_CALLBACK.
        /// </summary>
        public static bool UneraseAnalyze(uint driveId, uint regionNumber, EngineCallback cb)
        {
            return DiskEngine.UneraseAnalyze(driveId, regionNumber, cb);
        }

        #endregion

        #region engine: settings

        /// <summary>How many erase actions may run at once: the processor count, at least 1.</summary>
        public static int GetMaxActionPossible()
        {
            return Math.Max(1, Environment.ProcessorCount);
        }

        /// <summary>
        /// Minimum time in milliseconds between progress callbacks. Step changes, items and errors
        /// are always reported. Default 250; negative counts as 0.
        /// </summary>
        public static void SetUpdateInterval(int interval)
        {
            EngineSettings.UpdateInterval = interval;
        }

        /// <summary>Initialises the engine: reads the device table.</summary>
        public static void InitEalIntern()
        {
            DeviceTable.Refresh();
        }

        /// <summary>
        /// Sets the handler the engine asks (lock a region in use; move: target exists, source
        /// read-only or system file). It gets a PROMPT_CALLBACK pointer and returns an
        /// ESafeErasePromptAnswer. Null removes it; without a handler the engine behaves as if
        /// answered eSafeErasePromptAnswerCancelProcessing (lock) or Skip (move).
        /// </summary>
        public static void SetPromptCallback(EngineCallback cb)
        {
            Prompts.SetHandler(cb);
        }

        #endregion

        #region licensing, update, About

        /// <summary>The installed product edition: there is no licence, so no edition (0).</summary>
        public static int GetInstalledProductEdition()
        {
            return Licensing.InstalledEdition();
        }

        /// <summary>
        /// Licence check. Always refuses: pbCanContinue = false, pbIsTrial = false,
        /// lbTrialDaysLeft = 0, returns false. Nothing changes that.
        /// </summary>
        public static bool CheckForRegistrationIntern(bool a, bool b, string productName, ref NativeTypes.REGISTRATIONDATA data)
        {
            return Licensing.CheckForRegistration(ref data);
        }

        /// <summary>Update check without network: no update, no reboot pending, no rights needed; returns false.</summary>
        public static bool CheckForUpdatesIntern(int hours, bool flag, out bool isUpdateAvailable, out bool isPendingReboot, out bool needMoreRights)
        {
            isUpdateAvailable = false;
            isPendingReboot = false;
            needMoreRights = false;
            return false;
        }

        /// <summary>About box: writes the product and version text it is given to the console; returns true.</summary>
        public static bool ShowAboutIntern(string parameters)
        {
            Console.WriteLine(parameters ?? string.Empty);
            return true;
        }

        #endregion

        #region Windows API (Windows only; neutral elsewhere)

        /// <summary>kernel32 SetThreadExecutionState on Windows; elsewhere returns 0.</summary>
        public static NativeTypes.EXECUTION_STATE SetThreadExecutionState(NativeTypes.EXECUTION_STATE esFlags)
        {
            if (!OperatingSystem.IsWindows()) return 0;
            return (NativeTypes.EXECUTION_STATE)Win32.SetThreadExecutionState((uint)esFlags);
        }

        /// <summary>user32 IsIconic on Windows; elsewhere false.</summary>
        public static bool IsIconic(IntPtr hWnd)
        {
            return OperatingSystem.IsWindows() && Win32.IsIconic(hWnd);
        }

        /// <summary>user32 ShowWindowAsync on Windows; elsewhere false.</summary>
        public static bool ShowWindowAsync(IntPtr hWnd, int nCmdShow)
        {
            return OperatingSystem.IsWindows() && Win32.ShowWindowAsync(hWnd, nCmdShow);
        }

        /// <summary>user32 SetForegroundWindow on Windows; elsewhere false.</summary>
        public static bool SetForegroundWindow(IntPtr hWnd)
        {
            return OperatingSystem.IsWindows() && Win32.SetForegroundWindow(hWnd);
        }

        /// <summary>shell32 SHEmptyRecycleBin on Windows (empties the real recycle bin); elsewhere S_OK (0) and nothing is done.</summary>
        public static int SHEmptyRecycleBin(IntPtr hwnd, string pszRootPath, NativeTypes.RecycleFlag dwFlags)
        {
            if (!OperatingSystem.IsWindows()) return 0;
            return Win32.SHEmptyRecycleBin(hwnd, pszRootPath, (uint)dwFlags);
        }

        /// <summary>The Windows functions themselves; only called where OperatingSystem.IsWindows().</summary>
        private static class Win32
        {
            [DllImport("kernel32.dll", SetLastError = true)]
            internal static extern uint SetThreadExecutionState(uint esFlags);

            [DllImport("user32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            internal static extern bool IsIconic(IntPtr hWnd);

            [DllImport("user32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            internal static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

            [DllImport("user32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            internal static extern bool SetForegroundWindow(IntPtr hWnd);

            [DllImport("shell32.dll", CharSet = CharSet.Unicode, EntryPoint = "SHEmptyRecycleBinW")]
            internal static extern int SHEmptyRecycleBin(IntPtr hwnd, string pszRootPath, uint dwFlags);
        }

        #endregion
    }
}
