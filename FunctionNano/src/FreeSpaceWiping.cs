/*
 * Wipes free space, cluster tips and file-system records per disk by handing each target volume to
 * a native erase routine and turning its progress callbacks into UI state events and report rows.
 * StartProcessing stores the task's full target list and a fresh stop list in static fields,
 * groups the targets by disk, and starts one worker per disk. Each worker's Start walks its own
 * group and calls ServiceInterface.EraseFreespace for every object. The native side then reports
 * back through FreeSpaceWipingCallback and asks about locked volumes through PromptCallback, both
 * of which read the shared static state. That state must therefore be set before any worker
 * starts.
 */
using FunctionNative;
using SafeEraseResources;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using static FunctionNative.NativeMethods;

namespace FunctionNano
{
    /// <summary>
    /// Class is used to perform data wiping in a specified disk area. ONly free space, cluster tips or MFT records will be wiped
    /// </summary>
    public class FreeSpaceWiping : IWorkerItem
    {
        #region fields

        /// <summary>
        /// Read once when the type is initialized, so later changes to SettingClass.CurrentCulture
        /// are not picked up here; used to align the UI culture of every thread that runs the
        /// callbacks.
        /// </summary>
        private static readonly CultureInfo CurrentCulture = SettingClass.CurrentCulture;

        /// <summary>
        /// Holds the task's whole target list, not one disk group, so the callback lookup can
        /// resolve any disk and region reported by any worker.
        /// </summary>
        private static IEnumerable<XmlFileSystemObject> _targetObjects;

        /// <summary>
        /// Per-instance settings passed unchanged to FreeSpaceEraseOnObjects when the worker
        /// starts.
        /// </summary>
        private readonly bool _analyseOnly;
        private readonly ESafeEraseMethode _eraseMethod;

        //store the XmlFileSystemObjects wich will be processed, grouped by disk
        private readonly IEnumerable<XmlFileSystemObject> _objectToDelete;

        /// <summary>
        /// Disk ids that have already been sent a stop reply; shared by all worker threads and
        /// guarded by locking on the list itself.
        /// </summary>
        private static List<int> _stopProcessingSentToDisk;

        /// <summary>
        /// Builds one worker for one disk's group of targets.
        /// </summary>
        internal FreeSpaceWiping(IEnumerable<XmlFileSystemObject> objectToDelete, ESafeEraseMethode eraseMethod, bool analyseOnly)
        {
            _objectToDelete = objectToDelete;
            _eraseMethod = eraseMethod;
            _analyseOnly = analyseOnly;

            // Every instance assigns the same two static methods, so the last constructed worker
            // leaves the callbacks unchanged in effect.
            ServiceInterface._freespaceWipingCallback = FreeSpaceWipingCallback;
            ServiceInterface._userPrompt = PromptCallback;
        }

        #endregion fields

        #region internal API

        /// <summary>
        /// Worker entry point; runs the erase loop for this instance's disk group with the settings
        /// captured at construction.
        /// </summary>
        public void Start()
        {
            FreeSpaceEraseOnObjects(_objectToDelete, _eraseMethod, _analyseOnly);
        }

        #endregion internal API

        #region public API

        /// <summary>
        /// Raised with a null sender once per handled progress callback, carrying the progress,
        /// status and log text for the UI.
        /// </summary>
        internal static event EventHandler<ExecutionEventArgs> FreeSpaceWipingChangedState;

        /// <summary>
        /// Raised with a null sender for each report row: object name, byte count, result text and
        /// disk id.
        /// </summary>
        internal static event EventHandler<InsertItemsIntoReportEventArgs> InsertItemsIntoReport;

        //entry point to perform freespace wiping
        public static void StartProcessing(BaseTask task, ESafeEraseMethode engineMethod, bool analyzeOnly)
        {
            // Must be set before any worker starts, because the callbacks read _targetObjects
            // and _stopProcessingSentToDisk and would fail on null.
            _targetObjects = task.PredefinedAndUserTargetObjects;
            // A new list per run, so stop replies recorded in an earlier run do not affect this
            // one.
            _stopProcessingSentToDisk = new List<int>();
            Thread.CurrentThread.CurrentUICulture = CurrentCulture;
            // An empty target list ends the run here, after the shared fields have been reset but
            // before any worker exists.
            if (task.PredefinedAndUserTargetObjects.Count() == 0) return;

            // The dictionary key is the disk id; each value becomes the object list of exactly one
            // worker, so disks are processed in parallel and the objects of one disk in order.
            Dictionary<int, List<XmlFileSystemObject>> objectList = Controller.GroupXmlFileSystemObjectsByDisk(task.PredefinedAndUserTargetObjects);

            var workerObjects = new List<IWorkerItem>();

            foreach (var fileSystemObjectGroupedByDiskId in objectList)
                workerObjects.Add(new FreeSpaceWiping(fileSystemObjectGroupedByDiskId.Value, engineMethod, analyzeOnly));

            // Constants.GetMaxActionPossibleOneTime() limits how many disk workers run at the same
            // time.
            Workermanager.StartExecution(Constants.GetMaxActionPossibleOneTime(), workerObjects);
        }

        // iterate over all XmlFileSystemObjects which represents a disk or volume to process and invoke what type of processing has to be done (Mft, Fat, FreeCluster, ClusterTips)
        private static void FreeSpaceEraseOnObjects(IEnumerable<XmlFileSystemObject> objectsToProcess, ESafeEraseMethode method, bool analyzeOnly)
        {
            // Processes the objects of one disk one after another; each EraseFreespace call covers
            // a single disk and region.
            foreach (var fileSystemObject in objectsToProcess)
            {
                // After a stop request the loop keeps iterating, but every remaining object is
                // skipped without logging or erasing.
                if (MessageChannel.StopProcessingRequested) continue;
                ServiceInterface.WriteToLog($"processing object {fileSystemObject.ObjectName} DnR:{fileSystemObject.DriveNumber} PNR:{fileSystemObject.RegionNumber}");

                // Any one of the three options is enough to call the native routine; each is then
                // passed as its own flag so it can do only the selected parts.
                if ((FreeSpaceWipingTask.Parameter.EraseClusterTips || FreeSpaceWipingTask.Parameter.EraseFreeSpace) || FreeSpaceWipingTask.Parameter.EraseMFTRecords)
                {
                    // Disk and region numbers are cast to uint for the native call; the callback
                    // later reports them back as int diskId and regionId.
                    var diskId = (uint)fileSystemObject.DiskId;
                    var regionId = (uint)fileSystemObject.RegionNumber;
                    bool eraseClusterTips = FreeSpaceWipingTask.Parameter.EraseClusterTips;
                    bool eraseMftItems = FreeSpaceWipingTask.Parameter.EraseMFTRecords;
                    bool eraseFreespace = FreeSpaceWipingTask.Parameter.EraseFreeSpace;
                    var useSolidMode = SettingClass.UseSolid;

                    // The last argument is the negation of SettingClass.UseSolid.
                    ServiceInterface.EraseFreespace(diskId, regionId, analyzeOnly, eraseClusterTips, eraseMftItems, eraseFreespace, method, !useSolidMode);
                }
                else
                {
                    // With no erase option selected, the object gets a report row with size 0 and
                    // the WillBeIgnoredOnClean text instead of being processed.
                    InsertItemsIntoReportEventArgs value = new InsertItemsIntoReportEventArgs(
                        fileSystemObject.ObjectName, 0, Strings.WillBeIgnoredOnClean,
                        fileSystemObject.DiskId);
                    InsertItemsIntoReport(null, value);

                    // The informational hint is only shown when someone listens for questions; the
                    // report row above is written either way.
                    if (MessageChannel.QuestionEventListenersExist)
                    {
                        MessageChannel.QuestionEventArgs questionArgs = new MessageChannel.QuestionEventArgs
                        {
                            QuestionParameters =
                            {
                                Caption = Strings.Hint,
                                MessageText = Strings.SkipFreeSpaceWiping,
                                ButtonRightText = Strings.OK,
                                ButtonRightResult = Strings.OK,
                                MessageIcon = MessageChannel.EIcon.Info,
                                DefaultDialogResult = Strings.OK
                            }
                        };

                        // The question has a single OK button, so its answer is not read.
                        MessageChannel.SendQuestionEvent(questionArgs, true);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the object on the disk with a matching region; failing that, the first object with
        /// RegionId -1 on that disk. Returns null if no object matches, and callers then
        /// dereference the result.
        /// </summary>
        private static XmlFileSystemObject GetXmlFileSystemObjectByDiskIdAndRegionId(int diskId, int regionId)
        {
            // Remembers the first region -1 entry on the disk as a fallback while the loop keeps
            // looking for an exact region match.
            XmlFileSystemObject diskEntry = null;
            foreach (var obj in _targetObjects)
            {
                // An exact match wins over an object with region -1, wherever each one stands.
                if (obj.DiskId != diskId) continue;
                // Example: with targets (disk 2, region -1) and (disk 2, region 1), a lookup for
                // (2, 1) returns the second entry, and a lookup for (2, 5) falls back to the
                // first.
                if (obj.RegionId == regionId) return obj;
                if (obj.RegionId == -1 && diskEntry == null)
                {
                    diskEntry = obj;
                }
            }

            if (diskEntry != null)
            {
                // Debug.Assert only fires in debug builds; release builds return the fallback
                // silently.
                Debug.Assert(false, "unkown regionId. If USB device all right.");
                return diskEntry;
            }
            Debug.Assert(false, "unkown diskId or regionId");
            return null;
        }

        #endregion public API

        #region private API

        /// <summary>
        /// Answers a native progress report: 0 asks for processing to stop, 1 to go on. The path
        /// through it depends on stop flags, the cancel-only check, the error flag and the
        /// processing-step flags, in that order.
        /// </summary>
        private static int FreeSpaceWipingCallback(ServiceInterface.FreespaceWipingEventArgs args)
        {
            // The callback may run on a thread other than the one StartProcessing configured, so
            // the UI culture is set here before any localized Strings are read.
            if (Thread.CurrentThread.CurrentUICulture != CurrentCulture) Thread.CurrentThread.CurrentUICulture = CurrentCulture;
            if (MessageChannel.StopProcessingRequested)
            {
                // An immediate stop answers 0 to every callback on every disk.
                if (MessageChannel.ImmediateStopRequested) return 0; //if processing will be stopped without any further request stop further processing
                // A plain stop answers 0 only once per disk: the first callback for a disk records
                // its id and returns 0. Later callbacks for that disk find the id in the list and
                // fall through to normal handling. Example: stop is requested, disk 3 reports
                // twice; the first call returns 0 and adds 3, and the second proceeds and returns
                // 1.
                lock (_stopProcessingSentToDisk)
                {
                    if (!MessageChannel.ImmediateStopRequested && !_stopProcessingSentToDisk.Contains(args.diskId)) //just stop further processing but if "" was send for the disk, do not stop processing (legacy behavior)
                    {
                        _stopProcessingSentToDisk.Add(args.diskId);
                        return 0;
                    }
                }
            }

            //only a check for cancellation was requested
            if (args.checkForCancelOnly == 1)
                return 1;  //proceed or cancel

            //get original source for current callback
            XmlFileSystemObject xmlFileSystemObject = GetXmlFileSystemObjectByDiskIdAndRegionId(args.diskId, args.regionId);
            // timeRemain is used as seconds and TimeSpan normalizes it; 3725 gives 1 hour, 2
            // minutes and 5 seconds before formatting.
            TimeSpan timeSpan = new TimeSpan(0, 0, 0, args.timeRemain);
            // Result is true only when the native side reports no error; Status comes from
            // GetStatus, and the fields below add step-specific text.
            ExecutionEventArgs eventArgument = new ExecutionEventArgs(FreeSpaceWipingTask.Instance)
            {
                Result = args.isErrorOccurred == 0,
                RemainingTime = Helper.GetFormatedTimeString(timeSpan),
                ProgressInPercent = args.progress,
                Status = GetStatus(args),
                TotalBytesToDo = args.totalBytesA,
                DiskId = args.diskId
            };

            //set current pass and its total
            if (args.passCurrent == 0 && args.passTotal == 0)
                eventArgument.Pass = "";
            else
                eventArgument.Pass = string.Format(Strings.NOfM, args.passCurrent, args.passTotal);

            //if an error occurred process tis code
            if (args.isErrorOccurred > 0)
            {
                // The Win32 code is turned into readable text; the log row includes the
                // cluster-tip file name when there is one, for example "Status: file.txt message",
                // otherwise "Status: message".
                eventArgument.ErrMsg = ManagedMethods.GetWin32ErrMsg(args.win32Error);
                eventArgument.DatagridViewLogRowMessage = !string.IsNullOrEmpty(args.clusterTipFileName) ? eventArgument.Status + ": " + args.clusterTipFileName + " " + eventArgument.ErrMsg : eventArgument.Status + ": " + eventArgument.ErrMsg;

                // The report row is named after the failing file, or after the current status when
                // no file is known.
                var item = string.IsNullOrEmpty(args.clusterTipFileName) ? eventArgument.Status : args.clusterTipFileName;

                InsertItemsIntoReportEventArgs value = new InsertItemsIntoReportEventArgs(
                    item, 0, eventArgument.ErrMsg, args.diskId);
                InsertItemsIntoReport(null, value);

                // An error marks the disk's entry as finished and returns 1 right away, so none of
                // the step blocks below run for this callback.
                eventArgument.ExecutionFinished = true;
                FreeSpaceWipingChangedState(null, eventArgument);
                return 1;
            }

            // Start search for files with cluster tips
            if (args.eProcessStep.HasFlag(EProcessingStep.eClusterTipFilesEnumerationStart))
            {
                // The step blocks below use HasFlag, so one callback can match several of them;
                // later blocks overwrite the log row and object name set by earlier ones.
                eventArgument.DatagridViewLogRowMessage = eventArgument.Status + " " + xmlFileSystemObject.ObjectName;
                eventArgument.DatagridViewLogRowMessage = xmlFileSystemObject.ObjectName + ": " + eventArgument.Status;
            }

            // From here the UI groups the work under Clusters.
            if (args.eProcessStep.HasFlag(EProcessingStep.eDeleteClusterTipFilesStart))
            {
                eventArgument.NameOfFileSystemObject = Strings.Clusters;
                eventArgument.DatagridViewLogRowMessage = eventArgument.Status + " " + xmlFileSystemObject.ObjectName;
            }

            // Each erased cluster-tip file gets its own report row marked SecurelyDeleted when no
            // error text is set, and the item count shows current of total.
            if (args.eProcessStep.HasFlag(EProcessingStep.eDeleteClusterTipFile))
            {
                if (!string.IsNullOrEmpty(args.clusterTipFileName))
                {
                    if (eventArgument.ErrMsg == null) eventArgument.ErrMsg = Strings.SecurelyDeleted;
                    InsertItemsIntoReportEventArgs value = new InsertItemsIntoReportEventArgs(
                        args.clusterTipFileName, 0, eventArgument.ErrMsg, args.diskId);
                    InsertItemsIntoReport(null, value);
                    eventArgument.ObjectName = args.clusterTipFileName;
                }
                eventArgument.DatagridViewLogRowMessage = eventArgument.Status + " " + eventArgument.ObjectName;
                // "#,##0" inserts group separators according to the thread's culture, so 12345 of
                // 67890 shows as "12,345" and "67,890" under an English culture.
                eventArgument.Itemcount = string.Format(Strings.NOfM, args.clusterTipFileCurr.ToString("#,##0"),
                    args.clusterTipFileTotal.ToString("#,##0"));
            }

            // FAT and MFT record erasing both appear under FileSystemRecords in the UI.
            if (args.eProcessStep.HasFlag(EProcessingStep.eEraseFatRecordsStart))
            {
                eventArgument.DatagridViewLogRowMessage = eventArgument.Status + " " + xmlFileSystemObject.ObjectName;
                eventArgument.NameOfFileSystemObject = Strings.FileSystemRecords;
            }

            if (args.eProcessStep.HasFlag(EProcessingStep.eEraseFatRecordsZero))
            {
                eventArgument.DatagridViewLogRowMessage = eventArgument.Status + " " + xmlFileSystemObject.ObjectName;
                // The record counter is only shown once a total is known; with a total of 0 the
                // item count is left unset.
                if (args.freeFSRecordTotal > 0)
                {
                    eventArgument.Itemcount = string.Format(Strings.NOfM,
                        args.freeFSRecordCurr.ToString("#,##0"),
                        args.freeFSRecordTotal.ToString("#,##0"));
                }
            }

            // The end of FAT record erasing adds one summary row with the erased byte count from
            // freeFSTotalBytesE.
            if (args.eProcessStep.HasFlag(EProcessingStep.eEraseFatRecordsStop))
            {
                eventArgument.ObjectName = xmlFileSystemObject.ObjectName;
                eventArgument.DatagridViewLogRowMessage = eventArgument.Status + " " + eventArgument.ObjectName;

                InsertItemsIntoReportEventArgs value = new InsertItemsIntoReportEventArgs(
                    Strings.DeletedFatRecords, args.freeFSTotalBytesE, Strings.SecurelyDeleted,
                    args.diskId);
                InsertItemsIntoReport(null, value);
            }

            // Same handling as the FAT start, applied to MFT records.
            if (args.eProcessStep.HasFlag(EProcessingStep.eEraseMftRecordsStart))
            {
                eventArgument.DatagridViewLogRowMessage = eventArgument.Status + " " + xmlFileSystemObject.ObjectName;
                eventArgument.NameOfFileSystemObject = Strings.FileSystemRecords;
            }

            if (args.eProcessStep.HasFlag(EProcessingStep.eEraseMftRecordsZero))
            {
                eventArgument.DatagridViewLogRowMessage = eventArgument.Status + " " + xmlFileSystemObject.ObjectName;
                eventArgument.ObjectName = xmlFileSystemObject.ObjectName;
                if (args.freeFSRecordTotal > 0)
                {
                    eventArgument.Itemcount = string.Format(Strings.NOfM,
                        args.freeFSRecordCurr.ToString("#,##0"),
                        args.freeFSRecordTotal.ToString("#,##0"));
                }
            }

            // The end of MFT record erasing adds one summary row with freeFSTotalBytesE, like the
            // FAT summary.
            if (args.eProcessStep.HasFlag(EProcessingStep.eEraseMftRecordsStop))
            {
                eventArgument.DatagridViewLogRowMessage = eventArgument.Status + " " + xmlFileSystemObject.ObjectName;
                eventArgument.ObjectName = xmlFileSystemObject.ObjectName;

                InsertItemsIntoReportEventArgs value = new InsertItemsIntoReportEventArgs(
                    Strings.DeletedMFTRecords, args.freeFSTotalBytesE, Strings.SecurelyDeleted,
                    args.diskId);
                InsertItemsIntoReport(null, value);
            }

            // Free-cluster erasing is shown under Clusters, like the cluster-tip work.
            if (args.eProcessStep.HasFlag(EProcessingStep.eEraseFreeClusterStart))
            {
                eventArgument.DatagridViewLogRowMessage = eventArgument.Status + " " + xmlFileSystemObject.ObjectName;
                eventArgument.NameOfFileSystemObject = Strings.Clusters;
            }

            if (args.eProcessStep.HasFlag(EProcessingStep.eEraseFreeClusterZero))
            {
                eventArgument.DatagridViewLogRowMessage = eventArgument.Status + " " + xmlFileSystemObject.ObjectName;
                eventArgument.ObjectName = xmlFileSystemObject.ObjectName;
                if (args.freeSpaceClusterTotal > 0)
                {
                    eventArgument.Itemcount = string.Format(Strings.NOfM,
                        args.freeSpaceClusterCurr.ToString("#,##0"),
                        args.freeSpaceClusterTotal.ToString("#,##0"));
                }
            }

            // Shows the final cluster counter when a total is known.
            if (args.eProcessStep.HasFlag(EProcessingStep.eEraseFreeClusterStop))
            {
                eventArgument.DatagridViewLogRowMessage = eventArgument.Status + " " + xmlFileSystemObject.ObjectName;
                if (args.freeSpaceClusterTotal > 0)
                {
                    eventArgument.Itemcount = string.Format(Strings.NOfM,
                        args.freeSpaceClusterCurr.ToString("#,##0"),
                        args.freeSpaceClusterTotal.ToString("#,##0"));
                }
                // In this method ObjectName is only assigned by the cluster-tip file, FAT stop,
                // MFT zero/stop and free-cluster zero blocks, so this summary row is written only
                // when one of those flags comes in the same callback or ObjectName is already set
                // by the time this block runs.
                if (eventArgument.ObjectName != string.Empty && eventArgument.ObjectName != null)
                {
                    InsertItemsIntoReportEventArgs value = new InsertItemsIntoReportEventArgs(
                        eventArgument.ObjectName, args.freeClusterTotalBytesE, Strings.FreeSpaceErased,
                        args.diskId);
                    InsertItemsIntoReport(null, value);
                }
            }

            // Completion forces 100 percent, marks the entry finished and clears the remaining
            // time whatever the native values were, and adds the volume's summary row with
            // freeClusterTotalBytesE.
            if (args.eProcessStep.HasFlag(EProcessingStep.eEraseFreeSpaceComplete))
            {
                eventArgument.DatagridViewLogRowMessage = eventArgument.Status + " " + xmlFileSystemObject.ObjectName;
                eventArgument.ProgressInPercent = 100;
                eventArgument.ExecutionFinished = true;
                eventArgument.RemainingTime = string.Empty;

                InsertItemsIntoReportEventArgs value = new InsertItemsIntoReportEventArgs(
                    xmlFileSystemObject.ObjectName, args.freeClusterTotalBytesE, Strings.FreeSpaceErased,
                    args.diskId);
                InsertItemsIntoReport(null, value);
            }

            // Every callback that reaches this point, including those that match no step block,
            // sends exactly one state event and asks to continue.
            FreeSpaceWipingChangedState(null, eventArgument);
            return 1;
        }

        /// <summary>
        /// Answers native prompts. Only the lock-volume reason is handled; any other reason returns
        /// CancelAll. Without question listeners, a lock prompt cancels processing for that volume.
        /// </summary>
        private static ESafeErasePromptAnswer PromptCallback(PROMPT_CALLBACK args)
        {
            // Cleared before asking, so only a SetCbLockVolume(true) call made while the question
            // is open turns the answer into a stored setting.
            rememberDecision = false;
            if (args.iPromptReason == ESafeErasePrompt.eSafeErasePromptLockVolume)
            {
                if (MessageChannel.QuestionEventListenersExist)
                {
                    // Uses the same disk and region lookup as the progress callback, including its
                    // fallback to the disk-level region -1 entry.
                    var xmlFso = GetXmlFileSystemObjectByDiskIdAndRegionId(args.iDiskId, args.iRegionId);
                    string messageText = string.Format(Strings.DismountVolumeText, xmlFso.ObjectName);

                    MessageChannel.QuestionEventArgs param = new MessageChannel.QuestionEventArgs
                    {
                        QuestionParameters =
                    {
                        Caption = Strings.UnlockDrive,
                        MessageText = messageText,

                        ButtonRightText = Strings.Unlock,
                        ButtonRightResult = Strings.Yes,
                        ButtonRightResultChar = Strings.UnlockAbbreviation[0],

                        ButtonMiddleText = Strings.Retry,
                        ButtonMiddleResult = Strings.Retry,
                        ButtonMiddleResultChar = Strings.RetryAbbreviation[0],

                        ButtonLeftText = Strings.Ignore,
                        ButtonLeftResult = Strings.Ignore,
                        ButtonLeftResultChar = Strings.IgnoreAbbreviation[0],

                        MessageIcon = MessageChannel.EIcon.Question,
                        DefaultDialogResult = Strings.Yes,

                        ShowRememberchk = true,
                    }
                    };


                    // The stored setting decides whether to ask at all: "AlwaysAsk" shows the
                    // dialog, "AlwaysUnlock" takes the volume offline, "AlwaysIgnore" cancels
                    // processing, and any other value returns Retry.
                    if (SettingClass.CbLockVolume == "AlwaysAsk")
                    {

                        // PressedButtonResult is read directly after SendQuestionEvent returns, so
                        // the answer must be available by then.
                        MessageChannel.SendQuestionEvent(param, true);

                        // With remember set, Unlock is stored as "AlwaysUnlock" and Ignore as
                        // "AlwaysIgnore", while Retry keeps "AlwaysAsk" because a retry cannot be
                        // applied without asking again. Any other result cancels processing and
                        // leaves the setting unchanged.
                        if (rememberDecision)
                        {
                            if (MessageChannel.PressedButtonResult == Strings.Yes)
                            {
                                SettingClass.CbLockVolume = "AlwaysUnlock";
                                return ESafeErasePromptAnswer.eSafeErasePromptAnswerTakeOfflineAndContinue;
                            }
                            else if (MessageChannel.PressedButtonResult == Strings.Ignore)
                            {
                                SettingClass.CbLockVolume = "AlwaysIgnore";
                                return ESafeErasePromptAnswer.eSafeErasePromptAnswerCancelProcessing;
                            }
                            else if (MessageChannel.PressedButtonResult == Strings.Retry)
                            {
                                SettingClass.CbLockVolume = "AlwaysAsk";
                                return ESafeErasePromptAnswer.eSafeErasePromptAnswerRetry;
                            }
                            else
                            {
                                return ESafeErasePromptAnswer.eSafeErasePromptAnswerCancelProcessing;
                            }
                        }
                        else
                        {
                            // Without remember, the same button-to-answer mapping applies but
                            // nothing is stored; an unknown result cancels processing.
                            if (MessageChannel.PressedButtonResult == Strings.Yes) return ESafeErasePromptAnswer.eSafeErasePromptAnswerTakeOfflineAndContinue;
                            if (MessageChannel.PressedButtonResult == Strings.Ignore) return ESafeErasePromptAnswer.eSafeErasePromptAnswerCancelProcessing;
                            if (MessageChannel.PressedButtonResult == Strings.Retry) return ESafeErasePromptAnswer.eSafeErasePromptAnswerRetry;
                            return ESafeErasePromptAnswer.eSafeErasePromptAnswerCancelProcessing;

                        }

                    }
                    else if (SettingClass.CbLockVolume == "AlwaysUnlock")
                    {
                        return ESafeErasePromptAnswer.eSafeErasePromptAnswerTakeOfflineAndContinue;
                    }
                    else if (SettingClass.CbLockVolume == "AlwaysIgnore")
                    {
                        return ESafeErasePromptAnswer.eSafeErasePromptAnswerCancelProcessing;
                    }
                    else
                    {
                        return ESafeErasePromptAnswer.eSafeErasePromptAnswerRetry;
                    }
                }

                return ESafeErasePromptAnswer.eSafeErasePromptAnswerCancelProcessing;
            }
            return ESafeErasePromptAnswer.eSafeErasePromptAnswerCancelAll;
        }

        /// <summary>
        /// Shared by all workers; written by SetCbLockVolume and reset at the start of every
        /// PromptCallback.
        /// </summary>
        private static bool rememberDecision;

        /// <summary>
        /// Lets the code that shows the question report whether the remember checkbox was ticked,
        /// so PromptCallback can store the chosen answer.
        /// </summary>
        public static void SetCbLockVolume(bool remember)
        {
            rememberDecision = remember;

        }

        /// <summary>
        /// Returns the text for the first matching flag in a fixed order, with completion checked
        /// first, so when several flags are set the earlier entry in this list wins. Returns an
        /// empty string when no listed flag matches. The result is also used as the prefix of the
        /// log rows built in the callback.
        /// </summary>
        private static string GetStatus(ServiceInterface.FreespaceWipingEventArgs args)
        {
            if (args.eProcessStep.HasFlag(EProcessingStep.eEraseFreeSpaceComplete))
                return Strings.FreeSpaceErased;
            if (args.eProcessStep.HasFlag(EProcessingStep.eClusterTipFilesEnumerationStart))
                return Strings.EnumeratingClusterTips;
            if (args.eProcessStep.HasFlag(EProcessingStep.eDeleteClusterTipFilesStart))
                return Strings.ClusterTipsEraseStart;
            if (args.eProcessStep.HasFlag(EProcessingStep.eDeleteClusterTipFile))
                return Strings.ErasingClusterTips;
            if (args.eProcessStep.HasFlag(EProcessingStep.eDeleteClusterTipFilesEnd))
                return Strings.FinishedDeletedClusterTips;
            if (args.eProcessStep.HasFlag(EProcessingStep.eEnumFreeFileSystemRecordsStart))
                return Strings.EnumeratingFATRecords;
            if (args.eProcessStep.HasFlag(EProcessingStep.eEraseFatRecordsStart))
                return Strings.FATStart;
            if (args.eProcessStep.HasFlag(EProcessingStep.eEraseFatRecordsZero))
                return Strings.ErasingFATRecords;
            if (args.eProcessStep.HasFlag(EProcessingStep.eEraseFatRecordsStop))
                return Strings.FATEraseComplete;
            if (args.eProcessStep.HasFlag(EProcessingStep.eEnumMftRecords))
                return Strings.EnumeratingMFTRecords;
            if (args.eProcessStep.HasFlag(EProcessingStep.eEraseMftRecordsStart))
                return Strings.MFTStart;
            if (args.eProcessStep.HasFlag(EProcessingStep.eEraseMftRecordsZero))
                return Strings.ErasingMFTRecords;
            if (args.eProcessStep.HasFlag(EProcessingStep.eEraseMftRecordsStop))
                return Strings.MFTEraseComplete;
            if (args.eProcessStep.HasFlag(EProcessingStep.eFreeClusterSearchStart))
                return Strings.EnumeratingFreeSpace;
            if (args.eProcessStep.HasFlag(EProcessingStep.eEraseFreeClusterStart))
                return Strings.FreeSpaceEraseStarted;
            if (args.eProcessStep.HasFlag(EProcessingStep.eEraseFreeClusterZero))
                return Strings.ErasingFreeSpace;
            if (args.eProcessStep.HasFlag(EProcessingStep.eEraseFreeClusterStop))
                return Strings.FreeSpaceErased;

            return string.Empty;
        }

        #endregion private API
    }
}
