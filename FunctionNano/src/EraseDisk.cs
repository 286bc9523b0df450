/*
 * Erases whole disks and partition regions through a native engine and passes the engine's
 * progress and lock-volume prompts on to the UI and the report. StartProcessing copies the task's
 * targets into a shared static list and splits them into offline-deletable objects, which need a
 * reboot, and online ones. It builds one worker item per disk for the online objects and one extra
 * worker for all offline objects, then hands them to the worker manager. When a worker runs, Start
 * asks the engine to erase each of its objects. The engine then calls DiskEraseCallBack for
 * progress and DiskErasePromptCallback for lock prompts, and both map disk and region ids back
 * through the shared list, so StartProcessing must fill that list before any erase starts.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading;
using FunctionNative;
using SafeEraseResources;

namespace FunctionNano
{
    /// <summary>
    /// Each instance is one unit of work: a batch of disks or regions that share an erase method
    /// and an analyse-only flag.
    /// </summary>
    public class EraseDisk : IWorkerItem
    {
        /// <summary>
        /// Read once when the type is initialised; StartProcessing and the progress callback both
        /// reapply it as the thread's UI culture so that resource strings match the settings.
        /// </summary>
        readonly static CultureInfo CurrentCulture = SettingClass.CurrentCulture;
        /// <summary>
        /// Ids of disks that have already been sent a stop answer (0) after a normal stop request.
        /// It is recreated by each StartProcessing run and is also the lock object in
        /// DiskEraseCallBack.
        /// </summary>
        private static List<int> _stopProcessingSentToDisk;
        private readonly bool _analyseOnly;
        private readonly NativeMethods.ESafeEraseMethode _eraseMethod;
        private readonly IEnumerable<XmlFileSystemObject> _objectsToDelete;
        /// <summary>
        /// Copy of the task's targets, shared by all workers; the callbacks look up engine disk and
        /// region ids here.
        /// </summary>
        private static List<XmlFileSystemObject> _targetObjects;
        private enum DeletableObjectsToGet
        {
            Onlinedeletable,
            Offlinedeletable
        }

        /// <summary>
        /// Every instance assigns the same two static methods to ServiceInterface, so the order in
        /// which workers are built does not change which handlers the engine calls.
        /// </summary>
        private EraseDisk(IEnumerable<XmlFileSystemObject> objectToDelete, NativeMethods.ESafeEraseMethode eraseMethod, bool analyseOnly)
        {
            _objectsToDelete = objectToDelete;
            _eraseMethod = eraseMethod;
            _analyseOnly = analyseOnly;

            ServiceInterface._userPrompt = DiskErasePromptCallback;
            ServiceInterface._eraseDiskCallback = DiskEraseCallBack;
        }

        public void Start()
        {
            DeleteObject(_objectsToDelete, _eraseMethod, _analyseOnly);
        }

        internal static event EventHandler<ExecutionEventArgs> DiskEraseChangedState;

        internal static event EventHandler<InsertItemsIntoReportEventArgs> InsertItemsIntoReport;

        /// <summary>
        /// For the offline kind, a region is kept as it is, but any other object is replaced by the
        /// first offline-deletable region of its disk, or dropped if there is none. For the online
        /// kind, objects pass through unchanged. Each object lands in exactly one of the two
        /// results, because the two tests are complements.
        /// </summary>
        private static Collection<XmlFileSystemObject> GetDeleteableObjects(IEnumerable<XmlFileSystemObject> objectsToGetFrom, DeletableObjectsToGet objectTypeToGet)
        {
            Collection<XmlFileSystemObject> foundObjectList = new Collection<XmlFileSystemObject>();

            foreach (XmlFileSystemObject obj in objectsToGetFrom)
            {
                if (objectTypeToGet == DeletableObjectsToGet.Offlinedeletable && IsOfflineDeletable(obj))
                {
                    if (obj.ObjectType == XmlFileSystemObjectType.Region)
                    {
                        foundObjectList.Add(obj);
                    }
                    else
                    {
                        List<XmlFileSystemObject> regions = ManagedMethods.GetOfflineDeletableRegionsOfDisk(obj.DiskId);
                        if (regions.Count > 0) foundObjectList.Add(regions[0]);
                    }
                }

                if (objectTypeToGet == DeletableObjectsToGet.Onlinedeletable && !IsOfflineDeletable(obj))
                {
                    foundObjectList.Add(obj);
                }
            }
            return foundObjectList;
        }

        /// <summary>
        /// True when the object is flagged as destructible only offline, or when it is a disk with
        /// at least one region of which at least one is offline-deletable. A disk with no regions
        /// therefore counts as online.
        /// </summary>
        private static bool IsOfflineDeletable(XmlFileSystemObject obj)
        {
            if (obj.IsOnlyDestructableOffline) return true;

            //if the selected object is a disk which has volume partitions on it, in this way 
            //because empty disks had no regions

            var isOfflineDeleteableDisk = obj.ObjectType == XmlFileSystemObjectType.Disk;
            var hasDiskRegions = ManagedMethods.GetRegionsOfDisk(obj.DiskId).Count > 0;
            var hasOfflineDeleteableRegion = ManagedMethods.GetOfflineDeletableRegionsOfDisk(obj.DiskId).Count > 0;

            if (isOfflineDeleteableDisk && hasDiskRegions && hasOfflineDeleteableRegion) return true;
            return false;
        }

        /// <summary>
        /// Returns the first entry whose disk and region ids both match; failing that, the first
        /// entry on that disk whose region id is -1; otherwise null. Example: for disk 2, region 5
        /// and entries (2,-1),(2,3), no exact match exists, so (2,-1) is returned. Debug builds
        /// assert on both fallbacks.
        /// </summary>
        private static XmlFileSystemObject GetXmlFileSystemObjectByDiskIdAndRegionId(int diskId, int regionId)
        {
            XmlFileSystemObject diskEntry = null;
            foreach (XmlFileSystemObject xml in _targetObjects)
            {
                var isDiskMatching = xml.DiskId == diskId;
                var isRegionMatching = xml.RegionId == regionId;

                if (!isDiskMatching) continue;
                if (isRegionMatching)
                {
                    return xml;
                }

                //some events deliver the regionId = -1 at initialize events, e.g. usb devices. Controller.takes
                //this into account. This can cause unkown regionIds, but still the right disk and the first
                //xmlFilesystem object should be returned.
                if (xml.RegionId == -1 && diskEntry == null)
                {
                    diskEntry = xml;
                }
            }
            if (diskEntry != null)
            {
                Debug.Assert(false, "unkown regionId. If USB device all right.");
                return diskEntry;
            }
            Debug.Assert(false, "unkown diskId or regionId");
            return null;
        }
        
        /// <summary>
        /// Runs on a worker item and erases its objects one after another. Objects that are neither
        /// a disk nor a region are skipped.
        /// </summary>
        private static void DeleteObject(IEnumerable<XmlFileSystemObject> objectsToDelete, NativeMethods.ESafeEraseMethode methode, bool analyzeOnly)
        {
            // Now the real erasing happens
            foreach (XmlFileSystemObject obj in objectsToDelete)
            {
                string path = String.Empty;

                // If we delete from offline deleteable disk, then use special report
                path = IsOfflineDeletable(obj) ? XmlReport.CreateFullReportNameWithPath(path) : SettingClass.ReportsFolder;

                uint diskId = (uint)obj.DiskId;
                // The region is passed to the engine by RegionNumber, while callbacks are matched
                // by RegionId.
                uint regionId= (uint)obj.RegionNumber;

                switch (obj.ObjectType)
                {
                    case XmlFileSystemObjectType.Disk:
                        // The last argument is the negation of the UseSolid setting.
                        ServiceInterface.EraseDisk(diskId, methode, analyzeOnly, !SettingClass.UseSolid);
                        break;
                    case XmlFileSystemObjectType.Region:
                        ServiceInterface.EraseRegion(diskId, regionId, methode, analyzeOnly, path, !SettingClass.UseSolid);
                        break;
                }
            }
        }

        /// <summary>
        /// Entry point for a disk erase task; the objects are first split, then queued, then the
        /// reboot question follows.
        /// </summary>
        internal static void StartProcessing(BaseTask task, NativeMethods.ESafeEraseMethode engineMethod, bool analyzeOnly)
        {

            _targetObjects = new List<XmlFileSystemObject>(task.PredefinedAndUserTargetObjects);
            // Both calls query the native layer for disk objects, so every target is checked
            // twice.
            Collection<XmlFileSystemObject> offlineDeletableObjects = GetDeleteableObjects(_targetObjects, DeletableObjectsToGet.Offlinedeletable);
            Collection<XmlFileSystemObject> onlineDeletableObjects = GetDeleteableObjects(_targetObjects, DeletableObjectsToGet.Onlinedeletable);

            //Group the Regions by disk as needed by multithreading
            Dictionary<int, List<XmlFileSystemObject>> dictionary = Controller.GroupXmlFileSystemObjectsByDisk(onlineDeletableObjects);

            // Sets the calling thread's UI culture to the configured one.
            Thread.CurrentThread.CurrentUICulture = CurrentCulture;
            // Must be reset before the workers start, because the progress callback locks on it
            // and adds to it.
            _stopProcessingSentToDisk = new List<int>();

            List<IWorkerItem> workItems = new List<IWorkerItem>();
            // One worker per disk, so disks can be erased in parallel while the regions of one
            // disk run in order.
            foreach (KeyValuePair<int, List<XmlFileSystemObject>> kvPair in dictionary) workItems.Add(new EraseDisk(kvPair.Value, engineMethod, analyzeOnly));

            // add offline object as one execution element to avoid multithreading conflicts
            if (offlineDeletableObjects.Count > 0) workItems.Add(new EraseDisk(offlineDeletableObjects, engineMethod, analyzeOnly));

            // The number of workers run at once is capped by
            // Constants.GetMaxActionPossibleOneTime.
            Workermanager.StartExecution(Constants.GetMaxActionPossibleOneTime(), workItems);

            // if user deletes offline objects then reboot machine is needed, so show message
            if (offlineDeletableObjects.Count > 0) ShowRebootWarning();
        }

        /// <summary>
        /// Asks for a reboot only if a question listener exists; a Yes answer calls DoExitWin(6),
        /// and any other answer does nothing. The left button gets empty text and an empty result.
        /// </summary>
        private static void ShowRebootWarning()
        {
            if (MessageChannel.QuestionEventListenersExist)
            {
                var args = new MessageChannel.QuestionEventArgs();
                args.QuestionParameters.Caption = Strings.ConfirmRestartCaption;
                args.QuestionParameters.MessageText = Strings.DriveIsBootOrSystemRestartNeeded;
                args.QuestionParameters.ButtonRightText = Strings.No;
                args.QuestionParameters.ButtonRightResult = Strings.No;
                args.QuestionParameters.ButtonRightResultChar = Strings.NoAbbreviation[0];
                args.QuestionParameters.ButtonMiddleText = Strings.Yes;
                args.QuestionParameters.ButtonMiddleResult = Strings.Yes;
                args.QuestionParameters.ButtonMiddleResultChar = Strings.YesAbbreviation[0];
                args.QuestionParameters.ButtonLeftText = String.Empty;
                args.QuestionParameters.ButtonLeftResult = String.Empty;
                args.QuestionParameters.MessageIcon = MessageChannel.EIcon.Question;
                args.QuestionParameters.DefaultDialogResult = Strings.Yes;

                MessageChannel.SendQuestionEvent(args, true);

                if (MessageChannel.PressedButtonResult == Strings.Yes) ManagedMethods.DoExitWin(6);
            }
        }

        /// <summary>
        /// Written by SetCbLockVolume while the lock question is showing.
        /// </summary>
        static bool rememberDecision = false;
        /// <summary>
        /// The remember flag is cleared first, then set again during SendQuestionEvent through
        /// SetCbLockVolume. It must be read only after the question returns; disks erased in
        /// parallel therefore ask one after the other.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private static NativeMethods.ESafeErasePromptAnswer DiskErasePromptCallback(NativeMethods.PROMPT_CALLBACK args)
        {
            rememberDecision = false;
            // Only lock-volume prompts are handled; any other prompt reason answers CancelAll.
            if (args.iPromptReason == NativeMethods.ESafeErasePrompt.eSafeErasePromptLockVolume)
            {
                // Without a question listener the answer is CancelProcessing, whatever the
                // CbLockVolume setting is.
                if (MessageChannel.QuestionEventListenersExist)
                {
                    XmlFileSystemObject obj = GetXmlFileSystemObjectByDiskIdAndRegionId(args.iDiskId, args.iRegionId);

                    var messageText = String.Format(Strings.DismountVolumeText, obj.ObjectName);
                    var questionArgs = new MessageChannel.QuestionEventArgs();
                    questionArgs.QuestionParameters.Caption = Strings.UnlockDrive;
                    questionArgs.QuestionParameters.MessageText = messageText;
                    questionArgs.QuestionParameters.ButtonRightText = Strings.Unlock;
                    questionArgs.QuestionParameters.ButtonRightResult = Strings.Yes;
                    questionArgs.QuestionParameters.ButtonRightResultChar = Strings.UnlockAbbreviation[0];
                    questionArgs.QuestionParameters.ButtonMiddleText = Strings.Retry;
                    questionArgs.QuestionParameters.ButtonMiddleResult = Strings.Retry;
                    questionArgs.QuestionParameters.ButtonMiddleResultChar = Strings.RetryAbbreviation[0];
                    questionArgs.QuestionParameters.ButtonLeftText = Strings.Ignore;
                    questionArgs.QuestionParameters.ButtonLeftResult = Strings.Ignore;
                    questionArgs.QuestionParameters.ButtonLeftResultChar = Strings.IgnoreAbbreviation[0];
                    questionArgs.QuestionParameters.MessageIcon = MessageChannel.EIcon.Question;
                    questionArgs.QuestionParameters.DefaultDialogResult = Strings.Yes;
                    questionArgs.QuestionParameters.ShowRememberchk = true;

                    // AlwaysAsk shows the dialog, AlwaysUnlock takes the volume offline,
                    // AlwaysIgnore cancels, and any other value answers Retry without asking.
                    if (SettingClass.CbLockVolume == "AlwaysAsk")
                    {
                        MessageChannel.SendQuestionEvent(questionArgs, true);
                        // With the remember box checked, Unlock stores AlwaysUnlock and Ignore
                        // stores AlwaysIgnore, so later prompts skip the dialog; Retry keeps
                        // AlwaysAsk. A result matching no button cancels.
                        if (rememberDecision) 
                        {
                            if (MessageChannel.PressedButtonResult == Strings.Yes)
                            {
                                SettingClass.CbLockVolume = "AlwaysUnlock";
                                return NativeMethods.ESafeErasePromptAnswer.eSafeErasePromptAnswerTakeOfflineAndContinue;
                            }
                            else if (MessageChannel.PressedButtonResult == Strings.Ignore)
                            {
                                SettingClass.CbLockVolume = "AlwaysIgnore";
                                return NativeMethods.ESafeErasePromptAnswer.eSafeErasePromptAnswerCancelProcessing;
                            }
                            else if (MessageChannel.PressedButtonResult == Strings.Retry)
                            {
                                SettingClass.CbLockVolume = "AlwaysAsk";
                                return NativeMethods.ESafeErasePromptAnswer.eSafeErasePromptAnswerRetry;
                            }
                            else return NativeMethods.ESafeErasePromptAnswer.eSafeErasePromptAnswerCancelProcessing;
                        }
                        else 
                        {
                            // Same mapping as above, but the setting is left unchanged.
                            if (MessageChannel.PressedButtonResult == Strings.Yes) return NativeMethods.ESafeErasePromptAnswer.eSafeErasePromptAnswerTakeOfflineAndContinue;
                            else if (MessageChannel.PressedButtonResult == Strings.Ignore) return NativeMethods.ESafeErasePromptAnswer.eSafeErasePromptAnswerCancelProcessing;
                            else if (MessageChannel.PressedButtonResult == Strings.Retry) return NativeMethods.ESafeErasePromptAnswer.eSafeErasePromptAnswerRetry;
                            else return NativeMethods.ESafeErasePromptAnswer.eSafeErasePromptAnswerCancelProcessing;
                        }
                    }
                    else if (SettingClass.CbLockVolume == "AlwaysUnlock")
                    {
                        return NativeMethods.ESafeErasePromptAnswer.eSafeErasePromptAnswerTakeOfflineAndContinue;                        
                    }
                    else if (SettingClass.CbLockVolume == "AlwaysIgnore")
                    {
                        return NativeMethods.ESafeErasePromptAnswer.eSafeErasePromptAnswerCancelProcessing;
                    }
                    else
                    {
                        return NativeMethods.ESafeErasePromptAnswer.eSafeErasePromptAnswerRetry;
                    }
                }
                else return NativeMethods.ESafeErasePromptAnswer.eSafeErasePromptAnswerCancelProcessing;

            }
            else return NativeMethods.ESafeErasePromptAnswer.eSafeErasePromptAnswerCancelAll;
        }

        /// <summary>
        /// Records the state of the remember checkbox for the prompt that is currently open.
        /// </summary>
        public static void SetCbLockVolume(bool remember)
        {
            rememberDecision = remember;
        }

        /// <summary>
        /// Progress handler for the engine. It returns 0 to answer a stop request and 1 in every
        /// other case, including errors.
        /// </summary>
        private static int DiskEraseCallBack(NativeMethods._DISKEARSE_CALLBACK args)
        {
            // The thread this runs on may not have the configured culture yet, so it is set before
            // any resource string is read.
            if (Thread.CurrentThread.CurrentUICulture != CurrentCulture) Thread.CurrentThread.CurrentUICulture = CurrentCulture;

            if (MessageChannel.StopProcessingRequested)
            {
                // On an immediate stop, every callback answers 0.
                if (MessageChannel.ImmediateStopRequested) return 0;
                lock (_stopProcessingSentToDisk)
                {
                    // On a normal stop, only the first callback per disk answers 0. The immediate
                    // flag is checked again inside the lock because it may have changed while
                    // waiting, and later callbacks for that disk fall through and keep reporting.
                    if (!MessageChannel.ImmediateStopRequested && !_stopProcessingSentToDisk.Contains(args.iDiskId))
                    {
                        _stopProcessingSentToDisk.Add(args.iDiskId);
                        return 0;
                    }
                }
            }

            XmlFileSystemObject obj = GetXmlFileSystemObjectByDiskIdAndRegionId(args.iDiskId, args.iRegionId);

            string driveNumber = String.Empty;
            // Only whole disks get the " (Disk n)" suffix in the displayed name.
            if (obj.ObjectType == XmlFileSystemObjectType.Disk) driveNumber = " (Disk " + obj.DriveNumber + ")";

            // Result starts as the inverse of the error flag. Sector counts use group separators,
            // for example 1234567 shows as 1,234,567 under an English culture, and the remaining
            // time is given in seconds.
            var eArgs = new ExecutionEventArgs(DiskEraseTask.Instance)
            {
                Result = !args.bIsErrorOccurred,
                ProgressInPercent = args.iProgress,
                NameOfFileSystemObject = Strings.Sectors,
                ObjectName = obj.ObjectName + driveNumber,
                TotalBytesToDo = args.llTotalBytesA,
                DiskId = args.iDiskId,
                Itemcount = String.Format(Strings.NOfM, args.llSectorCurr.ToString("#,##0"), args.llSectorTotal.ToString("#,##0")),
                RemainingTime = Helper.GetFormatedTimeString(new TimeSpan(0, 0, 0, args.iTimeRemain))
            };

            // When both pass numbers are 0, the pass column stays blank.
            if (args.iPassCurr == 0 && args.iPassTotal == 0) eArgs.Pass = String.Empty;
            else eArgs.Pass = String.Format(Strings.NOfM, args.iPassCurr, args.iPassTotal);

            // An error ends the item. It is written to the report and to the UI, and the method
            // returns 1 without reaching the progress branches below.
            if (args.bIsErrorOccurred)
            {
                //if user aborted the process set just the warning so, that EnumExecutionState enables user 
                //to handle the situation properly.
                if ((args.dwWin32Error == 0) && (args.dwSeError == 0)) eArgs.Result = true;
                eArgs.ExecutionFinished = true;
                eArgs.ErrMsg = ManagedMethods.GetWin32ErrMsg(args.dwWin32Error);

                eArgs.DatagridViewLogRowMessage = eArgs.ErrMsg;

                // Insert message into report
                string nameAndSerialnumber = eArgs.ObjectName + " (" + obj.SerialNumber + ")";
                var e = new InsertItemsIntoReportEventArgs(nameAndSerialnumber, 0, eArgs.ErrMsg, args.iDiskId);
                InsertItemsIntoReport(null, e);
                DiskEraseChangedState(null, eArgs);

                return 1;
            }

            bool WholeDisk = obj.ObjectType == XmlFileSystemObjectType.Disk;

            // On completion, Status first holds the formatted "erased" text, which becomes the log
            // row. It is then replaced by the name plus size for the status column, and progress
            // is forced to 100.
            if (args.bDone)
            {
                eArgs.Status = WholeDisk ? Strings.DiskErased : Strings.RegionErased;
                eArgs.Status = String.Format(eArgs.Status, eArgs.ObjectName);

                eArgs.DatagridViewLogRowMessage = eArgs.Status;
                eArgs.Status = eArgs.ObjectName + " (" + obj.ReadableSizeString + ")";

                // Finish task
                eArgs.ExecutionFinished = true;
                eArgs.ProgressInPercent = 100;
                eArgs.RemainingTime = String.Empty;

                // When ErrMsg is empty, the report line falls back to SecurelyDeleted.
                string message = eArgs.ErrMsg;
                if (String.IsNullOrEmpty(message)) message = Strings.SecurelyDeleted;

                // Insert message into report
                string nameAndSerialnumber = eArgs.Status + " (" + obj.SerialNumber + ")";
                var e = new InsertItemsIntoReportEventArgs(nameAndSerialnumber, 0, message, args.iDiskId);
                InsertItemsIntoReport(null, e);
            }
            else
            {
                // While erasing, the status shows the kind of object being erased followed by its
                // name, and the item stays unfinished.
                eArgs.Status = WholeDisk ? Strings.ErasingDisk : Strings.ErasingPartition;
                eArgs.Status = eArgs.Status + " " + eArgs.ObjectName;

                eArgs.DatagridViewLogRowMessage = eArgs.Status;
                eArgs.ExecutionFinished = false;
            }

            // Raised for both completion and progress; error events were already raised above.
            DiskEraseChangedState(null, eArgs);
            return 1;
        }
    }
}
