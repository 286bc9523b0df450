/*
 * Gives the rest of the program static forwarders to the engine's AgentFunctions, the callback
 * delegates and data classes the engine reports through, and a read-only look at the agent service
 * that Windows knows. Each engine method passes its arguments on unchanged and returns
 * AgentFunctions' result as is, so its rules on ids, lists and failures are those of
 * AgentFunctions. The callback fields are static and shared by every caller, so a handler set by
 * one caller replaces the one set by another. The service checks ask Windows afresh on each call
 * and only read the service; nothing here starts or stops it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using FunctionNative;

namespace FunctionNano
{
    /// <summary>
    /// The one door to the erase engine. The engine's agent functions run in this process
    /// (compatibility mode), so every call goes straight to AgentFunctions; the engine reports back
    /// through the callback fields, which the erase classes set before each call.
    /// </summary>
    public static class ServiceInterface
    {
        /// <summary>
        /// Name of the agent service that an installation registers with Windows.
        /// </summary>
        private const string AgentServiceName = "OO SafeEraseAgent";

        /// <summary>
        /// The steps of preparing the recovery image; an InterfaceCallback receives one of them as
        /// its action argument, together with a progress value and a data string.
        /// </summary>
        public enum ServiceAction
        {
            PrepareRecoveryWim,
            MountRecoveryWim,
            CopySafeEraseToRecoveryWim,
            UnmountRecoveryWim,
            RecoveryReady
        }

        /// <summary>
        /// Managed copy of the engine's list erase callback data.
        /// </summary>
        public class ListEventArgs
        {
            public long itemDoneSize;
            public NativeMethods.EProcessingStep processStep;
            public uint win32Error;
            public int passCurrent;
            public int passTotal;
            public int itemCurrent;
            public int itemTotal;
            public int progress;
            public bool isItemFound;
            public bool isItemDone;
            public bool isErrorOccured;
            public bool checkForCancelOnly;
            public bool isItemErase;
            public bool isStepChange;
            public string itemName;
            public int timeRemain;
            public long totalBytesA;
        }

        /// <summary>
        /// Managed copy of the engine's free space wiping callback data (its flags are numbers).
        /// </summary>
        public class FreespaceWipingEventArgs
        {
            public uint win32Error;
            public uint seError;
            public int progress;
            public int passCurrent;
            public int passTotal;
            public int diskId;
            public int regionId;
            public NativeMethods.EProcessingStep eProcessStep;
            /// <summary>
            /// These flags are ints, unlike the bools of ListEventArgs, so they are compared as
            /// numbers rather than tested directly.
            /// </summary>
            public int isStepChange;
            public int timeRemain;
            public int checkForCancelOnly;
            public int isErrorOccurred;
            public long FSRecordTotal;
            public long clusterTipFileCurr;
            public long clusterTipFileTotal;
            public string clusterTipFileName;
            public long freeClusterTotalBytesE;
            public long freeFSRecordCurr;
            public long freeFSRecordTotal;
            public long freeFSTotalBytesE;
            public long freeSpaceClusterCurr;
            public long freeSpaceClusterTotal;
            public long totalBytesA;
            public long totalBytesE;
        }

        /// <summary>
        /// The list and free space handlers take the managed copies declared above, while
        /// UserPrompt, EraseDiskCallback and ListMoveCallback take the native structures as they
        /// are.
        /// </summary>
        public delegate int ListCallback(ListEventArgs args);
        public delegate int UneraseCallback(string filename, int progress, ulong foundFiles);
        public delegate int FreespaceWipingCallback(FreespaceWipingEventArgs args);
        public delegate NativeMethods.ESafeErasePromptAnswer UserPrompt(NativeMethods.PROMPT_CALLBACK args);
        public delegate int EraseDiskCallback(NativeMethods._DISKEARSE_CALLBACK args);
        public delegate int ListMoveCallback(NativeMethods._LISTMOVE_CALLBACK args);
        public delegate int InterfaceCallback(ServiceAction action, int progress, string data);

        /// <summary>
        /// Null until a caller sets them; nothing in this class reads or clears them, so a handler
        /// stays in place after its run until it is replaced.
        /// </summary>
        public static ListCallback _listCallback;
        public static UneraseCallback _uneraseCallback;
        public static FreespaceWipingCallback _freespaceWipingCallback;
        public static UserPrompt _userPrompt;
        public static EraseDiskCallback _eraseDiskCallback;
        public static ListMoveCallback _listMoveCallback;
        public static InterfaceCallback _interfaceCallback;

        /// <summary>
        /// False: no agent service is used, the engine runs in this process.
        /// </summary>
        public static bool useService = false;

        /// <summary>
        /// True when the agent service is installed but its start is disabled.
        /// </summary>
        public static bool IsServiceStartDisabled
        {
            // Looks the service up again on each read, and the ServiceController is disposed when
            // the getter returns.
            get
            {
                using ServiceController agent = GetAgent();
                // A missing service, or a system without Windows, gives false rather than an
                // error.
                return agent != null && agent.StartType == ServiceStartMode.Disabled;
            }
        }

        /// <summary>
        /// True when Windows reports the agent service as running.
        /// </summary>
        public static bool Ping()
        {
            using ServiceController agent = GetAgent();
            // Only the Running state counts; a stopped, paused or starting service gives false, as
            // does a missing one.
            return agent != null && agent.Status == ServiceControllerStatus.Running;
        }

        /// <summary>
        /// Returns the agent's controller or null; the caller owns the returned object and must
        /// dispose it, as both callers do with using.
        /// </summary>
        private static ServiceController GetAgent()
        {
            // Returns before ServiceController is touched on other systems; the callers treat null
            // as no service.
            if (!OperatingSystem.IsWindows()) return null;
            try
            {
                // The == comparison is ordinal and case-sensitive, so the service must be
                // registered under exactly AgentServiceName.
                return ServiceController.GetServices().FirstOrDefault(service => service.ServiceName == AgentServiceName);
            }
            catch (Exception ex)
            {
                // Failures to list the services are logged and then read as no service.
                Helper.LogException(ex);
                return null;
            }
        }

        /// <summary>
        /// Starts the engine and hands it the prompt handler.
        /// </summary>
        public static void InitInterface()
        {
            // Takes no arguments and returns nothing, so whether the engine started cannot be told
            // from this call.
            AgentFunctions.InitEal();
        }

        /// <summary>
        /// Each member below calls the AgentFunctions method of the same name with the same
        /// arguments, adding no checks, catching no exceptions and converting no results.
        /// </summary>
        public static bool WriteToLog(string logEntry) => AgentFunctions.WriteToLog(logEntry);
        public static bool SetLogging(bool guiLog, string logDirectory) => AgentFunctions.SetLogging(guiLog, logDirectory);
        public static bool InitDiskImageBaseLog() => AgentFunctions.InitDiskImageBaseLog();
        public static bool InitQUALERIOEngineLog() => AgentFunctions.InitQUALERIOEngineLog();
        public static bool InitDiskImageBaseLog2(string path) => AgentFunctions.InitDiskImageBaseLog2(path);
        public static bool InitQUALERIOEngineLog2(string path) => AgentFunctions.InitQUALERIOEngineLog2(path);
        public static bool DeInitDiskImageBaseLog() => AgentFunctions.DeInitDiskImageBaseLog();
        public static bool DeInitQUALERIOEngineLog() => AgentFunctions.DeInitQUALERIOEngineLog();
        public static bool SetUpdateInterval(int interval) => AgentFunctions.SetUpdateInterval(interval);
        public static int GetMaxActionsPossible() => AgentFunctions.GetMaxActionsPossible();
        public static bool CopyTempfileToTarget(string tempfile, string target) => AgentFunctions.CopyTempfileToTarget(tempfile, target);
        public static int DelFromWebcacheV01(string path, string toDelete) => AgentFunctions.DelFromWebcacheV01(path, toDelete);
        public static List<string> WhoIsLocking(string path) => AgentFunctions.WhoIsLocking(path);
        /// <summary>
        /// Takes a drive id and a region number, the same pair of ids that EraseFreespace and
        /// EraseRegion take.
        /// </summary>
        public static bool UneraseAnalyze(uint driveId, uint regionNumber) => AgentFunctions.UneraseAnalyze(driveId, regionNumber);
        /// <summary>
        /// ignoreSSD is passed as given; SettingClass.UseSolid is documented as its inverse, so a
        /// caller that follows that setting passes its negation.
        /// </summary>
        public static bool ProcessTrash(string userSid, NativeMethods.ESafeEraseMethode sem, bool analyzeOnly, bool ignoreSSD) => AgentFunctions.ProcessTrash(userSid, sem, analyzeOnly, ignoreSSD);
        public static bool RunList(string szList, NativeMethods.ESafeEraseMethode sem, bool bAnalyzeOnly, bool ignoreSSD) => AgentFunctions.RunList(szList, sem, bAnalyzeOnly, ignoreSSD);
        public static bool MoveFiles(string szList, string szTarget, NativeMethods.ESafeEraseMethode sem, bool ignoreSSD) => AgentFunctions.MoveFiles(szList, szTarget, sem, ignoreSSD);

        /// <summary>
        /// The three bool switches pick the parts of the pass: cluster tips, file system records
        /// and free space; SettingClass.EraseClusterTips, EraseMFT and EraseFreeSpace hold the
        /// matching choices, all true by default.
        /// </summary>
        public static bool EraseFreespace(uint diskId, uint regionNumber, bool analyzeOnly, bool doClusterTips, bool doFsRecords, bool doFreeSpace, NativeMethods.ESafeEraseMethode sem, bool ignoreSSD)
            => AgentFunctions.EraseFreespace(diskId, regionNumber, analyzeOnly, doClusterTips, doFsRecords, doFreeSpace, sem, ignoreSSD);

        /// <summary>
        /// Only the region variant takes a report path; szReportPath is handed on unchanged.
        /// </summary>
        public static bool EraseRegion(uint dwDriveId, uint dwRegionNumber, NativeMethods.ESafeEraseMethode sem, bool bAnalyzeOnly, string szReportPath, bool ignoreSSD)
            => AgentFunctions.EraseRegion(dwDriveId, dwRegionNumber, sem, bAnalyzeOnly, szReportPath, ignoreSSD);

        /// <summary>
        /// Takes the drive id alone, with no region number, unlike EraseRegion.
        /// </summary>
        public static bool EraseDisk(uint dwDriveId, NativeMethods.ESafeEraseMethode sem, bool bAnalyzeOnly, bool ignoreSSD) => AgentFunctions.EraseDisk(dwDriveId, sem, bAnalyzeOnly, ignoreSSD);
        public static bool PrepareBootEnvironment(string productDirectory) => AgentFunctions.PrepareBootEnvironment(productDirectory);
        public static bool CancelBootEnvironmentPrepare() => AgentFunctions.CancelBootEnvironmentPrepare();
        public static long GetMillisecondsForGigabyteDeletion(string tempfile) => AgentFunctions.GetMillisecondsForGigabyteDeletion(tempfile);
    }
}
