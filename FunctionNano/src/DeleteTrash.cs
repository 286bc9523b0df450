/*
 * Wipes, or in analysis mode only lists, the current user's recycle bin through the service
 * engine, then turns each engine callback into progress events and report rows. StartProcessing
 * resets the static run state, registers DelFileCallback as the service's list callback and calls
 * ProcessTrash. The engine then reports through DelFileCallback, which raises
 * DeleteTrashChangedState for status and progress and InsertItemsIntoReport for per-item results.
 * Because the state is static, one run at a time is assumed. The callback returns 0 to stop and 1
 * to continue.
 */
using System;
using System.Globalization;
using System.Security.Principal;
using System.Threading;
using FunctionNative;
using SafeEraseResources;

namespace FunctionNano
{
    class DeleteTrash
    {
        internal static event EventHandler<ExecutionEventArgs> DeleteTrashChangedState;
        /// <summary>
        /// Read once, when the class is first used, so the starting thread and every callback
        /// thread resolve localized strings in the same culture.
        /// </summary>
        private static readonly CultureInfo CurrentCulture = SettingClass.CurrentCulture;
        private static bool _analyseOnly;
        /// <summary>
        /// Makes a graceful stop return 0 to the engine only once; later callbacks are handled
        /// normally.
        /// </summary>
        private static bool _stopProcessingSent;
        /// <summary>
        /// Holds the last non-empty item name, so prepare-step callbacks that arrive without a name
        /// can still show one.
        /// </summary>
        private static string _cachedObjectName;

        internal static event EventHandler<InsertItemsIntoReportEventArgs> InsertItemsIntoReport;

        internal static void StartProcessing(NativeMethods.ESafeEraseMethode engineMethod, bool analyzeOnly)
        {
            Thread.CurrentThread.CurrentUICulture = CurrentCulture;
            _analyseOnly = analyzeOnly;
            _cachedObjectName = string.Empty;
            _stopProcessingSent = false; //reset it

            string theCurrentUserSid = ManagedMethods.GetSIDOfCurrentUser();
            ServiceInterface.WriteToLog("SID: " + theCurrentUserSid);

            // Must be set before ProcessTrash, because the engine reports every step through this
            // callback.
            ServiceInterface._listCallback = DelFileCallback;
            // The last argument is the inverse of the solid-erase setting.
            ServiceInterface.ProcessTrash(theCurrentUserSid, engineMethod, analyzeOnly, !SettingClass.UseSolid);
            // An analysis or a stopped run leaves the bin as it is: emptying it would delete items
            // that were not wiped.
            if (analyzeOnly || MessageChannel.StopProcessingRequested) return;
            ServiceInterface.WriteToLog("Successfully processed trash. Use now EmptyRecycleBin function of windows to reset desktop icon.");
            NativeMethods.SHEmptyRecycleBin(IntPtr.Zero, null, NativeTypes.RecycleFlag.SHERB_NOCONFIRMATION | NativeTypes.RecycleFlag.SHERB_NOSOUND);
            ServiceInterface.WriteToLog("Resetted Desktop icon of recycle bin");
        }

        // ReSharper disable once InconsistentNaming
        private static int DelFileCallback(ServiceInterface.ListEventArgs ptArgs)
        {
            // The engine may call back on a thread whose UI culture differs, so it is set again
            // here.
            if (!(Thread.CurrentThread.CurrentUICulture == CurrentCulture)) Thread.CurrentThread.CurrentUICulture = CurrentCulture;

            if (MessageChannel.StopProcessingRequested) //user pressed Escape
            {
                // An immediate stop returns 0 on every call. A normal stop returns 0 only on the
                // first call after the request, then falls through.
                if (MessageChannel.ImmediateStopRequested)
                    return 0; //stop everything immediately on demand from user

                if (MessageChannel.ImmediateStopRequested == false &&
                    _stopProcessingSent == false)
                {
                    _stopProcessingSent = true;

                    //first cancel the process, don't delete already existing item, just stop
                    return 0;
                }
            }

            // A pure cancel poll carries no progress data, so it continues once the stop checks
            // have passed.
            if (ptArgs.checkForCancelOnly)
            {
                return 1;
            }

            if (ptArgs.isStepChange)
            {
                // Step changes only announce a status here and then fall through, so the same call
                // still produces a normal progress event below.
                if (ptArgs.processStep.HasFlag(NativeMethods.EProcessingStep.ePsCalculateTime))
                {
                    var stepArgs = new ExecutionEventArgs(DeleteRecyclerTask.Instance) { Status = Strings.CalculatingRemainingTime, Result = true };
                    DeleteTrashChangedState(null, stepArgs);
                }

                if (ptArgs.processStep.HasFlag(NativeMethods.EProcessingStep.ePsMarkHdrs))
                {
                    var stepArgs = new ExecutionEventArgs(DeleteRecyclerTask.Instance) { Status = Strings.DeletingObjects, Result = true };
                    DeleteTrashChangedState(null, stepArgs);
                }
            }

            var e = new ExecutionEventArgs(DeleteRecyclerTask.Instance) { Result = !ptArgs.isErrorOccured };


            // timeRemain is in seconds, for example 125 gives 00:02:05.
            var left = new TimeSpan(0, 0, 0, ptArgs.timeRemain);

            e.RemainingTime = Helper.GetFormatedTimeString(left);

            // Zero in both counts means the engine sent no pass information, so the field is left
            // blank.
            if (ptArgs.passCurrent == 0 && ptArgs.passTotal == 0)
                e.Pass = string.Empty;
            else
                e.Pass = string.Format(Strings.NOfM, ptArgs.passCurrent, ptArgs.passTotal);

            if (ptArgs.itemCurrent == 0 && ptArgs.itemTotal == 0)
                e.Itemcount = string.Empty;
            else
                e.Itemcount = string.Format(Strings.NOfM, ptArgs.itemCurrent.ToString("#,##0"), ptArgs.itemTotal.ToString("#,##0"));

            e.ProgressInPercent = ptArgs.progress;
            e.ObjectName = ptArgs.itemName;
            e.Status = Strings.DeletingObjects;
            e.TotalBytesToDo = ptArgs.totalBytesA;

            if (!string.IsNullOrEmpty(e.ObjectName)) _cachedObjectName = e.ObjectName;


            // The checks below run in a fixed order and the first match returns. An error wins
            // over every other flag, and a call that carries several item flags is reported only
            // once.
            if (ptArgs.isErrorOccured) //an issue occurred
            {
                e.ExecutionFinished = true; //there could be more than one step - but after an error is occured we stop

                // Codes with both of these bits set are looked up as user-defined messages; all
                // other codes use the Windows error text.
                if ((ptArgs.win32Error & 0x60000000u) == 0x60000000u)
                    e.ErrMsg = ManagedMethods.GetUserDefinedErrorMessage(ptArgs.win32Error);
                else
                    e.ErrMsg = ManagedMethods.GetWin32ErrMsg(ptArgs.win32Error);

                e.DatagridViewLogRowMessage = e.ObjectName + " " + e.ErrMsg;

                var iie = new InsertItemsIntoReportEventArgs(e.ObjectName, ptArgs.itemDoneSize, e.ErrMsg);
                InsertItemsIntoReport(null, iie);

                DeleteTrashChangedState(null, e);  //inform the caller

                return 1;
            }

            // In analysis mode, found items go into the report as erasable without being wiped.
            if (ptArgs.isItemFound && _analyseOnly)
            {
                e.DatagridViewLogRowMessage = String.Format(Strings.DeletingObject, e.ObjectName);

                var iie = new InsertItemsIntoReportEventArgs(e.ObjectName, ptArgs.itemDoneSize, Strings.CanSecurelyDeleted);
                InsertItemsIntoReport(null, iie);

                DeleteTrashChangedState(null, e);  //inform the caller

                return 1;
            }

            if (ptArgs.isItemErase)
            {
                e.DatagridViewLogRowMessage = String.Format(Strings.DeletingObject, e.ObjectName);
                DeleteTrashChangedState(null, e);  //inform the caller

                return 1;
            }

            if (ptArgs.isItemDone)
            {
                var iie = new InsertItemsIntoReportEventArgs(e.ObjectName, ptArgs.itemDoneSize, Strings.SecurelyDeleted);

                e.DatagridViewLogRowMessage = String.Format(Strings.DeletedObject, e.ObjectName);
                InsertItemsIntoReport(null, iie);
                DeleteTrashChangedState(null, e);  //inform the caller

                return 1;
            }

            if (ptArgs.processStep.HasFlag(NativeMethods.EProcessingStep.ePsSearch))
            {
                e.Status = Strings.CalculatingObjectCount;
                DeleteTrashChangedState(null, e);  //inform the caller

                return 1;
            }

            // The prepare step may come without an item name, so the cached name fills the gap.
            if (ptArgs.processStep.HasFlag(NativeMethods.EProcessingStep.ePrepareOneToDo))
            {
                if (string.IsNullOrEmpty(e.ObjectName)) e.ObjectName = _cachedObjectName;

                e.DatagridViewLogRowMessage = String.Format(Strings.DeletingObject, e.ObjectName);

                DeleteTrashChangedState(null, e);  //inform the caller

                return 1;
            }


            // The finish step forces 100% and clears the remaining time, whatever the engine
            // reported.
            if (ptArgs.processStep.HasFlag(NativeMethods.EProcessingStep.ePsIsFinished))
            {
                e.ProgressInPercent = 100;
                e.Result = true;
                e.RemainingTime = "";

                //final message for the DatagridView
                e.DatagridViewLogRowMessage = Strings.FilesDeleted;

                DeleteTrashChangedState(null, e);  //inform the caller

                return 1;
            }
            
            return 1; //everything else means to continue processing
        }
    }
}
