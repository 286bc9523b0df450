/*
 * Securely erases files and folders through the native service and reports progress for it, with
 * extra clean-up steps for the built-in browser's data. StartProcessing stores the task, the
 * analysis flag and the stop and name state in static fields, then hands the list to
 * ServiceInterface.RunList with DelFileCallback installed as the list callback. The service calls
 * DelFileCallback repeatedly, and it turns each call into ExecutionEventArgs for the
 * FileFoldersWipingChangedState event and into report rows for InsertItemsIntoReport. After the
 * list, a real run (not analysis) also runs the clean-up that matches the task's Id. Because all
 * state is static, only one run at a time can be tracked correctly.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Management;
using System.Globalization;
using FunctionNative;
using static FunctionNative.NativeMethods;
using SafeEraseResources;

namespace FunctionNano
{
    internal class FileFoldersWiping
    {
        /// <summary>
        /// Used both at the start of a run and inside the callback, so localized strings resolve in
        /// the configured culture.
        /// </summary>
        private static readonly CultureInfo CurrentCulture = SettingClass.CurrentCulture;
        /// <summary>
        /// Set by StartProcessing; when true, the callback reports found items as deletable instead
        /// of deleted.
        /// </summary>
        private static bool _analyseOnly;
        /// <summary>
        /// Lets a non-immediate stop request return 0 to the service once only; reset at the start
        /// of each run.
        /// </summary>
        private static bool _stopProcessingSent;
        /// <summary>
        /// Last non-empty item name seen by the callback, reused when a later prepare step arrives
        /// without a name.
        /// </summary>
        private static string _cachedObjectName;
        /// <summary>
        /// Task attached to every progress event the callback raises.
        /// </summary>
        private static BaseTask _task;
        /// <summary>
        /// Shared by every lock lookup in this class; each lookup replaces the list.
        /// </summary>
        private static List<string> lockingProcesses;

        /// <summary>
        /// Carries status, progress and per-object log lines. It is raised without a null check in
        /// most places, so a subscriber must be attached before a run starts.
        /// </summary>
        internal static event EventHandler<ExecutionEventArgs> FileFoldersWipingChangedState;

        /// <summary>
        /// Carries one report row per object: its name, its size and a result text.
        /// </summary>
        internal static event EventHandler<InsertItemsIntoReportEventArgs> InsertItemsIntoReport;

        /// <summary>
        /// Erases one path with the configured default method, in erase mode rather than analysis.
        /// It never returns false: it either returns true or logs the exception and rethrows it. It
        /// does not reset the static state, so the callback reports against the task and flags left
        /// by the last StartProcessing call.
        /// </summary>
        internal static bool SecureDeleteFile(string path)
        {
            try
            {
                ESafeEraseMethode deleteMethod = SettingClass.StdMethod;
                // The callback must be installed before RunList, because the service reports
                // through it while the list runs.
                ServiceInterface._listCallback = DelFileCallback;
                ServiceInterface.RunList(path, deleteMethod, false, !SettingClass.UseSolid);
                return true;
            }
            catch (Exception ex)
            {
                Helper.LogException(ex);
                throw;
            }
        }

        /// <summary>
        /// Runs one task. The static state is reset first because DelFileCallback reads it during
        /// RunList. An empty or null list skips the erase, but a real run still does the Id-based
        /// clean-up afterwards.
        /// </summary>
        internal static void StartProcessing(ESafeEraseMethode method, bool analyzeOnly, string fileFoldersSplitted, BaseTask taskToDo)
        {
            Thread.CurrentThread.CurrentUICulture = CurrentCulture;
            _task = taskToDo;
            _analyseOnly = analyzeOnly;
            _cachedObjectName = string.Empty;
            _stopProcessingSent = false;
            // The last RunList argument is the inverse of SettingClass.UseSolid.
            if (!String.IsNullOrEmpty(fileFoldersSplitted))
            {
                ServiceInterface._listCallback = DelFileCallback;
                ServiceInterface.RunList(fileFoldersSplitted, method, analyzeOnly, !SettingClass.UseSolid);
            }
            // In analysis mode nothing below runs, so the database and browser clean-up only
            // happens on a real run.
            if (!analyzeOnly)
            {
                //cleaning ie

                #region browsing history
                if (taskToDo.Id == new Guid("{F2451503-CF67-401c-B6EB-1B933781939A}"))
                {
                    // Builds the path of WebCacheV01.dat under the local application data folder
                    // and deletes its history entries. A result of 0 is success.
                    String basePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    String relative = @"\Microsoft\Windows\WebCache\WebCacheV01.dat";
                    String webCachePath = basePath + relative;
                    Int32 result = ServiceInterface.DelFromWebcacheV01(webCachePath, "history");
                    if (result == 0)
                    {
                        // Success produces a report row marked securely deleted, then a state
                        // event with Result true.
                        var inserItemsIntoReport = new InsertItemsIntoReportEventArgs(webCachePath, 0, Strings.SecurelyDeleted);
                        InsertItemsIntoReport(null, inserItemsIntoReport);
                        FileFoldersWipingChangedState(null, new ExecutionEventArgs(taskToDo) { Result = result == 0, ObjectName = webCachePath, DatagridViewLogRowMessage = String.Format(Strings.DeletingObject, webCachePath) });
                    }
                    else if (result == IEHelper.JetErrFileAccessDenied)
                    {
                        // Builds "LockedBy " followed by each locking process. With more than one
                        // process, each name is followed by "; ", so A and B give "LockedBy A; B;
                        // ". One process gives "LockedBy A", and none leaves "LockedBy ".
                        string errmsg = Strings.LockedBy + " ";
                        lockingProcesses = ServiceInterface.WhoIsLocking(webCachePath);
                        lockingProcesses.ForEach(e =>
                        {
                            errmsg += e;
                            if (lockingProcesses.Count > 1) errmsg += "; ";
                        });
                        // In this branch result is the access-denied code, so succeeded is always
                        // false here.
                        bool succeeded = result == 0;
                        ServiceInterface.WriteToLog("res ist " + succeeded.ToString());
                        FileFoldersWipingChangedState(null, new ExecutionEventArgs(taskToDo) { Result = succeeded, ObjectName = webCachePath, DatagridViewLogRowMessage = webCachePath + " " + errmsg, ErrMsg = errmsg });
                        var inserItemsIntoReport = new InsertItemsIntoReportEventArgs(webCachePath, 0, errmsg);
                        InsertItemsIntoReport(null, inserItemsIntoReport);
                    }
                    else
                    {
                        // Any other nonzero result is reported as a database error, with Result
                        // false.
                        var inserItemsIntoReport = new InsertItemsIntoReportEventArgs(webCachePath, 0, Strings.DatabaseError);
                        InsertItemsIntoReport(null, inserItemsIntoReport);
                        FileFoldersWipingChangedState(null, new ExecutionEventArgs(taskToDo) { Result = result == 0, ObjectName = webCachePath, DatagridViewLogRowMessage = webCachePath + " " + Strings.DatabaseError, ErrMsg = Strings.DatabaseError });
                    }
                    // Runs whether or not the database deletion succeeded.
                    IEHelper.CleanUpIEBrowsingHistory();
                }
                #endregion browsing history
                #region downloads
                // This starts a separate if/else-if chain from the history block. Each Id is
                // compared against its own GUID, so at most one of the download, form, cookie and
                // cache branches runs.
                if (taskToDo.Id == new Guid("{452BA196-319E-4AE4-BB10-CB1118838062}"))
                    IEHelper.CleanUpIEDownloads();
                #endregion downloads
                #region forms
                else if (taskToDo.Id == new Guid("{de666b05-ed4b-4bea-a16a-50b3b6a3adc3}"))
                {
                    // The false argument is passed to CleanUpIEPasswords before the form data is
                    // cleaned.
                    IEHelper.CleanUpIEPasswords(false);
                    IEHelper.CleanUpIEFormData();
                }
                #endregion forms
                #region cookies
                else if (taskToDo.Id == new Guid("{512FFC26-3417-496a-9D04-9E7BCD20DE09}"))
                {
                    String basePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    String relative = @"\Microsoft\Windows\WebCache\WebCacheV01.dat";
                    String webCachePath = String.Format(@"{0}{1}", basePath, relative);
                    // Same three-way result handling as the history branch, but for the "cookies"
                    // entries of the same database file, with the raw result also written to the
                    // log.
                    Int32 result = ServiceInterface.DelFromWebcacheV01(webCachePath, "cookies");
                    ServiceInterface.WriteToLog("result ist " + result.ToString());
                    if (result == 0)
                    {
                        var inserItemsIntoReport = new InsertItemsIntoReportEventArgs(webCachePath, 0, Strings.SecurelyDeleted);
                        InsertItemsIntoReport(null, inserItemsIntoReport);
                        FileFoldersWipingChangedState(null, new ExecutionEventArgs(taskToDo) { Result = result == 0, ObjectName = webCachePath, DatagridViewLogRowMessage = String.Format(Strings.DeletingObject, webCachePath) });
                    }
                    else if (result == IEHelper.JetErrFileAccessDenied)
                    {
                        string errmsg = Strings.LockedBy + " ";
                        lockingProcesses = ServiceInterface.WhoIsLocking(webCachePath);
                        lockingProcesses.ForEach(e =>
                        {
                            errmsg += e;
                            if (lockingProcesses.Count > 1) errmsg += "; ";
                        });
                        FileFoldersWipingChangedState(null, new ExecutionEventArgs(taskToDo) { Result = result == 0, ObjectName = webCachePath, DatagridViewLogRowMessage = webCachePath + " " + errmsg, ErrMsg = errmsg });
                        var inserItemsIntoReport = new InsertItemsIntoReportEventArgs(webCachePath, 0, errmsg);
                        InsertItemsIntoReport(null, inserItemsIntoReport);
                    }
                    else
                    {
                        var inserItemsIntoReport = new InsertItemsIntoReportEventArgs(webCachePath, 0, Strings.DatabaseError);
                        InsertItemsIntoReport(null, inserItemsIntoReport);
                        FileFoldersWipingChangedState(null, new ExecutionEventArgs(taskToDo) { Result = result == 0, ObjectName = webCachePath, DatagridViewLogRowMessage = webCachePath + " " + Strings.DatabaseError, ErrMsg = Strings.DatabaseError });
                    }
                    // Runs after the database step, whatever its result.
                    IEHelper.CleanUpIECookies();
                }
                #endregion cookies
                #region internet cache
                else if (taskToDo.Id == new Guid("{CE1A1A48-1109-4852-9B63-D1BE6AE07DF9}"))
                {
                    String basePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    String relative = @"\Microsoft\Windows\WebCache\WebCacheV01.dat";
                    String webCachePath = String.Format(@"{0}{1}", basePath, relative);
                    // Same handling again for the "cache" entries, followed by the temporary file
                    // clean-up.
                    Int32 result = ServiceInterface.DelFromWebcacheV01(webCachePath, "cache");
                    if (result == 0)
                    {
                        var inserItemsIntoReport = new InsertItemsIntoReportEventArgs(webCachePath, 0, Strings.SecurelyDeleted);
                        InsertItemsIntoReport(null, inserItemsIntoReport);
                        FileFoldersWipingChangedState(null, new ExecutionEventArgs(taskToDo) { Result = result == 0, ObjectName = webCachePath, DatagridViewLogRowMessage = String.Format(Strings.DeletingObject, webCachePath) });
                    }
                    else if (result == IEHelper.JetErrFileAccessDenied)
                    {
                        string errmsg = Strings.LockedBy + " ";
                        lockingProcesses = ServiceInterface.WhoIsLocking(webCachePath);
                        lockingProcesses.ForEach(e =>
                        {
                            errmsg += e;
                            if (lockingProcesses.Count > 1) errmsg += "; ";
                        });
                        FileFoldersWipingChangedState(null, new ExecutionEventArgs(taskToDo) { Result = result == 0, ObjectName = webCachePath, DatagridViewLogRowMessage = webCachePath + " " + errmsg, ErrMsg = errmsg });
                        var inserItemsIntoReport = new InsertItemsIntoReportEventArgs(webCachePath, 0, errmsg);
                        InsertItemsIntoReport(null, inserItemsIntoReport);
                    }
                    else
                    {
                        var inserItemsIntoReport = new InsertItemsIntoReportEventArgs(webCachePath, 0, Strings.DatabaseError);
                        InsertItemsIntoReport(null, inserItemsIntoReport);
                        FileFoldersWipingChangedState(null, new ExecutionEventArgs(taskToDo) { Result = result == 0, ObjectName = webCachePath, DatagridViewLogRowMessage = webCachePath + " " + Strings.DatabaseError, ErrMsg = Strings.DatabaseError });
                    }
                    IEHelper.CleanUpIETempFiles();
                }
                #endregion internet cache
            }
        }

      

        /// <summary>
        /// Called by the service for each progress step. Returning 0 signals a stop and returning 1
        /// lets it go on. A stop check comes first, then step-change notices, then a progress
        /// object, then one branch chosen in a fixed order: error, found in analysis, erase, done,
        /// finished, prepare, search.
        /// </summary>
        private static int DelFileCallback(ServiceInterface.ListEventArgs listEventArgs)
        {
            ExecutionEventArgs myProgress;
            // Resets the UI culture only when it differs from the configured one.
            if(Thread.CurrentThread.CurrentUICulture != CurrentCulture)
                Thread.CurrentThread.CurrentUICulture = CurrentCulture;
            // An immediate stop returns 0 on every call. A normal stop returns 0 only on the first
            // call after the request; later calls fall through and are handled as usual.
            if (MessageChannel.StopProcessingRequested)
            {
                if (MessageChannel.ImmediateStopRequested)
                    return 0;
                else if (MessageChannel.ImmediateStopRequested == false && _stopProcessingSent == false)
                {
                    _stopProcessingSent = true;
                    return 0;
                }
            }
            // Cancel-only polls return right after the stop check, without raising any events.
            if (listEventArgs.checkForCancelOnly)
                return 1;
            // Step changes raise status-only events but still go on to build and route a progress
            // object below.
            if (listEventArgs.isStepChange)
            {
                if (listEventArgs.processStep.HasFlag(EProcessingStep.ePsCalculateTime)) //geschätzte verbleibende Zeit
                {
                    var stepArgs = new ExecutionEventArgs(_task) { Status = Strings.CalculatingRemainingTime, Result = true };
                    FileFoldersWipingChangedState(null, stepArgs);
                }
                if (listEventArgs.processStep.HasFlag(EProcessingStep.ePsMarkHdrs))
                {
                    var stepArgs = new ExecutionEventArgs(_task) { Status = Strings.DeletingObjects, Result = true };
                    FileFoldersWipingChangedState(null, stepArgs);
                }
            }
            myProgress = new ExecutionEventArgs(_task) { Result = !listEventArgs.isErrorOccured };
            // timeRemain is taken as seconds, so 125 is shown as 2 minutes 5 seconds.
            var ts = new TimeSpan(0, 0, 0, listEventArgs.timeRemain);
            myProgress.RemainingTime = Helper.GetFormatedTimeString(ts);
            // When both counters are 0 the pass text is blank; otherwise current and total are put
            // into the NOfM pattern, such as pass 2 of 3.
            if (listEventArgs.passCurrent == 0 && listEventArgs.passTotal == 0)
                myProgress.Pass = string.Empty;
            else
                myProgress.Pass = String.Format(Strings.NOfM, listEventArgs.passCurrent, listEventArgs.passTotal);
            // The item counts get group separators, so 12345 of 20000 shows as 12,345 of 20,000
            // with a comma-grouping culture.
            if (listEventArgs.itemCurrent == 0 && listEventArgs.itemTotal == 0)
                myProgress.Itemcount = string.Empty;
            else
                myProgress.Itemcount = String.Format(Strings.NOfM, listEventArgs.itemCurrent.ToString("#,##0"), listEventArgs.itemTotal.ToString("#,##0"));
            myProgress.ProgressInPercent = listEventArgs.progress;
            myProgress.ObjectName = listEventArgs.itemName;
            myProgress.Status = Strings.DeletingObjects;
            myProgress.TotalBytesToDo = listEventArgs.totalBytesA;
            // Only non-empty names are cached, so a blank update never clears the remembered name.
            if (!String.IsNullOrEmpty(myProgress.ObjectName))
                _cachedObjectName = myProgress.ObjectName;
            // An error counts only when the service also supplies a nonzero code. The event marks
            // execution finished, yet the callback still returns 1.
            if (listEventArgs.isErrorOccured && listEventArgs.win32Error != 0)
            {
                myProgress.ExecutionFinished = true;
                // Codes with both of these mask bits set get messages from
                // GetUserDefinedErrorMessage instead of the Win32 text.
                if ((listEventArgs.win32Error & 0x60000000) == 0x60000000)
                    myProgress.ErrMsg = ManagedMethods.GetUserDefinedErrorMessage(listEventArgs.win32Error);
                else if (listEventArgs.win32Error == 32)
                {
                    // Error 32 lists the locking processes in the same "; " format used above. If
                    // none are found, the message still equals the bare prefix, and the generic
                    // Win32 text is used instead.
                    myProgress.ErrMsg = Strings.LockedBy + " ";
                    lockingProcesses = ServiceInterface.WhoIsLocking(myProgress.ObjectName);
                    lockingProcesses.ForEach(e =>
                    {
                        myProgress.ErrMsg += e;
                        if(lockingProcesses.Count > 1) myProgress.ErrMsg += "; ";
                    });
                    if (myProgress.ErrMsg == Strings.LockedBy + " ")
                        myProgress.ErrMsg = ManagedMethods.GetWin32ErrMsg(listEventArgs.win32Error);
                }
                else
                    myProgress.ErrMsg = ManagedMethods.GetWin32ErrMsg(listEventArgs.win32Error);
                myProgress.DatagridViewLogRowMessage = myProgress.ObjectName + " " + myProgress.ErrMsg;
                // Report rows are added only when a subscriber exists, but the state event below
                // is raised unconditionally.
                if (InsertItemsIntoReport != null)
                {
                    var insertItemsIntoReport = new InsertItemsIntoReportEventArgs(myProgress.ObjectName, listEventArgs.itemDoneSize, myProgress.ErrMsg);
                    InsertItemsIntoReport(null, insertItemsIntoReport);
                }
                FileFoldersWipingChangedState(null, myProgress);
                return 1;
            }
            else if (listEventArgs.isItemFound && _analyseOnly)
            {
                if (InsertItemsIntoReport != null)
                {
                    var insertItemsIntoReport = new InsertItemsIntoReportEventArgs(myProgress.ObjectName, listEventArgs.itemDoneSize, Strings.CanSecurelyDeleted);
                    InsertItemsIntoReport(null, insertItemsIntoReport);
                }
                myProgress.DatagridViewLogRowMessage = String.Format(Strings.DeletingObject, myProgress.ObjectName);
                FileFoldersWipingChangedState(null, myProgress);
                return 1;
            }
            else if (listEventArgs.isItemErase)
            {
                myProgress.DatagridViewLogRowMessage = String.Format(Strings.DeletingObject, myProgress.ObjectName);
                FileFoldersWipingChangedState(null, myProgress);
                return 1;
            }
            else if (listEventArgs.isItemDone)
            {
                if (InsertItemsIntoReport != null)
                {
                    var insertItemsIntoReport = new InsertItemsIntoReportEventArgs(myProgress.ObjectName, listEventArgs.itemDoneSize, Strings.SecurelyDeleted);
                    InsertItemsIntoReport(null, insertItemsIntoReport);
                }
                return 1;
            }
            // The step flags are checked only when no item branch above has returned. Finished
            // forces 100 percent and clears the time and log text.
            if (listEventArgs.processStep.HasFlag(EProcessingStep.ePsIsFinished))
            {
                myProgress.ProgressInPercent = 100;
                myProgress.Result = true;
                myProgress.RemainingTime = "";
                myProgress.DatagridViewLogRowMessage = "";
                FileFoldersWipingChangedState(null, myProgress);
                return 1;
            }
            // A prepare step may arrive without a name; the cached name keeps the log line from
            // being blank.
            if (listEventArgs.processStep.HasFlag(EProcessingStep.ePrepareOneToDo))
            {
                if (String.IsNullOrEmpty(myProgress.ObjectName))
                    myProgress.ObjectName = _cachedObjectName;
                myProgress.DatagridViewLogRowMessage = String.Format(Strings.DeletingObject, myProgress.ObjectName);
                FileFoldersWipingChangedState(null, myProgress);
                return 1;
            }
            // While searching, the status says objects are being counted and the log line stays
            // empty.
            if (listEventArgs.processStep.HasFlag(EProcessingStep.ePsSearch))
            {
                myProgress.Status = Strings.CalculatingObjectCount;
                myProgress.DatagridViewLogRowMessage = String.Empty;
                FileFoldersWipingChangedState(null, myProgress);
                return 1;
            }
            // Any other notice is consumed without raising an event.
            return 1;
        }

    }
}
