/*
 * Connects a native secure-move engine to the managed UI. StartProcessing registers
 * SecureMoveCallback with ServiceInterface and calls MoveFiles. The engine then reports progress
 * through that callback, which turns each report into ExecutionEventArgs raised on
 * SecureMoveChangedState, and turns each finished or failed item into a report row through
 * InsertItemsIntoReport. The static constructor registers PromptCallback, so existing, read-only
 * and system-file conflicts become Yes / Yes all / No questions on MessageChannel. Both callbacks
 * set the thread's UI culture to the stored one before they build localized text.
 */
using System;
using System.Globalization;
using System.Threading;
using FunctionNative;
using SafeEraseResources;
using NativeMethods = FunctionNative.NativeMethods;

namespace FunctionNano
{
	internal class SecureMove
	{
		#region Variables

		/// <summary>
		/// Read once in the static constructor, so later changes to SettingClass.CurrentCulture are
		/// not picked up here.
		/// </summary>
		private static readonly CultureInfo CurrentCulture;

		/// <summary>
		/// Set when a non-immediate stop has been answered with Stop once, and reset by
		/// StartProcessing for each run.
		/// </summary>
		private static bool _stopProcessingSent;

		#endregion Variables

		#region Constructor

		static SecureMove()
		{
			CurrentCulture = SettingClass.CurrentCulture;

			// Type initialization runs before the first use of any static member, so the prompt
			// callback is in place before StartProcessing starts the engine.
			ServiceInterface._userPrompt = PromptCallback;
		}

		#endregion Constructor

		#region Events

		internal static event EventHandler<ExecutionEventArgs> SecureMoveChangedState;
		internal static event EventHandler<InsertItemsIntoReportEventArgs> InsertItemsIntoReport;

		#endregion Events

		internal static NativeMethods.ESafeErasePromptAnswer PromptCallback(NativeMethods.PROMPT_CALLBACK args)
		{
			if (!Equals(Thread.CurrentThread.CurrentUICulture, CurrentCulture))
			{
				Thread.CurrentThread.CurrentUICulture = CurrentCulture;
			}

			// Only these three reasons lead to a question, and any other reason falls through to
			// Abort.
			if ((args.iPromptReason == NativeMethods.ESafeErasePrompt.FileExisting) ||
				(args.iPromptReason == NativeMethods.ESafeErasePrompt.ReadOnly) ||
				(args.iPromptReason == NativeMethods.ESafeErasePrompt.SystemFile))
			{
				// If nobody listens for questions, the conflicting item is skipped without asking.
				if (MessageChannel.QuestionEventListenersExist)
				{
					string questionMessageText = string.Empty;
					switch (args.iPromptReason)
					{
						case NativeMethods.ESafeErasePrompt.FileExisting:
							questionMessageText = string.Format(Strings.SecureMoveFileExisting, args.szFilepath) + @" " + Strings.SecureMoveContinue;
							break;
						case NativeMethods.ESafeErasePrompt.ReadOnly:
							questionMessageText = string.Format(Strings.SecureMoveReadonly, args.szFilepath) + @" " + Strings.SecureMoveContinue;
							break;
						case NativeMethods.ESafeErasePrompt.SystemFile:
							questionMessageText = string.Format(Strings.SecureMoveSystemFile, args.szFilepath) + @" " + Strings.SecureMoveContinue;
							break;
					}
					// Yes all uses Strings.OK as its result, which is how the checks below tell it
					// apart from Yes.
					MessageChannel.QuestionEventArgs q = new MessageChannel.QuestionEventArgs
						{
							QuestionParameters =
							{
								Caption = Strings.SecureMoveFiles,
								MessageText = questionMessageText,
								ButtonLeftText = Strings.Yes,
								ButtonLeftResult = Strings.Yes,
								ButtonLeftResultChar = Strings.YesAbbreviation[0],
								ButtonMiddleText = Strings.YesAll,
								ButtonMiddleResult = Strings.OK,
								ButtonMiddleResultChar = Strings.YesAllAbbreviation[0],
								ButtonRightText = Strings.No,
								ButtonRightResult = Strings.No,
								ButtonRightResultChar = Strings.NoAbbreviation[0],
								MessageIcon = MessageChannel.EIcon.Question,
								DefaultDialogResult = Strings.Yes
							}
						};

					MessageChannel.SendQuestionEvent(q, true);

					if (MessageChannel.PressedButtonResult == Strings.Yes)
					{
						return NativeMethods.ESafeErasePromptAnswer.Overwrite;
					}
					if (MessageChannel.PressedButtonResult == Strings.OK)
					{
						return NativeMethods.ESafeErasePromptAnswer.OverwriteAll;
					}
					if (MessageChannel.PressedButtonResult == Strings.No)
					{
						return NativeMethods.ESafeErasePromptAnswer.Skip;
					}
				}
				else
				{
					return NativeMethods.ESafeErasePromptAnswer.Skip;
				}
			}

			// Also reached when the pressed result matches none of the three button results.
			return NativeMethods.ESafeErasePromptAnswer.Abort;
		}

		/// <summary>
		/// The stop flag is reset before the empty check, so an empty or null path list still
		/// clears it but never registers the callback or calls the engine.
		/// </summary>
		internal static void StartProcessing(NativeMethods.ESafeEraseMethode engineMethod, string fileFoldersSplitted, string targetForMove)
		{
			Thread.CurrentThread.CurrentUICulture = CurrentCulture;
			_stopProcessingSent = false;

			if (string.IsNullOrEmpty(fileFoldersSplitted))
			{
				return;
			}

			ServiceInterface._listMoveCallback = SecureMoveCallback;
			ServiceInterface.MoveFiles(fileFoldersSplitted, targetForMove, engineMethod, !SettingClass.UseSolid);
		}

		private static int SecureMoveCallback(NativeMethods._LISTMOVE_CALLBACK args)
		{
			if (!Equals(Thread.CurrentThread.CurrentUICulture, CurrentCulture))
			{
				Thread.CurrentThread.CurrentUICulture = CurrentCulture;
			}

			// An immediate stop returns Stop on every callback. A non-immediate stop returns Stop
			// only on the first callback after the request, and later callbacks go on to report
			// progress.
			if (MessageChannel.StopProcessingRequested)
			{
				if (MessageChannel.ImmediateStopRequested)
				{
					return (int)NativeMethods.ESafeMoveControl.Stop;
				}

				if (!MessageChannel.ImmediateStopRequested && !_stopProcessingSent)
				{
					_stopProcessingSent = true;
					return (int)NativeMethods.ESafeMoveControl.Stop;
				}
			}
			
			// Built on every callback, and Result is false whenever the engine reports an error.
			// For example, iTimeRemain of 90 becomes a TimeSpan of 00:01:30 before it is
			// formatted.
			ExecutionEventArgs stateChangedArgs = new ExecutionEventArgs(SecureMoveTask.Instance)
			{
				Result = !args.bIsErrorOccurred,
				RemainingTime = Helper.GetFormatedTimeString(new TimeSpan(0, 0, 0, (int)args.iTimeRemain)),
				ProgressInPercent = args.iProgress,
				ObjectName = args.szItemDoneName,
				TotalBytesToDo = args.llTotalBytesA
			};

			// Both counters at zero means there is no pass information. For example, 2 and 3 is
			// shown through Strings.NOfM as pass 2 of 3.
			if ((args.iPassCurr == 0) && (args.iPassTotal == 0))
			{
				stateChangedArgs.Pass = string.Empty;
			}
			else
			{
				stateChangedArgs.Pass = string.Format(Strings.NOfM, args.iPassCurr, args.iPassTotal);
			}

			if ((args.iItemCurr == 0) && (args.iItemTotal == 0))
			{
				stateChangedArgs.Itemcount = string.Empty;
			}
			else
			{
				// The counts are formatted with group separators, so 12345 of 20000 shows as
				// 12,345 of 20,000 in a culture that groups with commas.
				stateChangedArgs.Itemcount = string.Format(Strings.NOfM, args.iItemCurr.ToString("#,##0"), args.iItemTotal.ToString("#,##0"));
			}

			// Step changes for time calculation or header marking only report a status and return,
			// so the error and item checks below are skipped for these callbacks.
			if (args.bIsStepChange)
			{
				if (args.eProcessStep.HasFlag(NativeMethods.EProcessingStep.ePsCalculateTime))
				{
					stateChangedArgs.Status = Strings.CalculatingRemainingTime;
					SecureMoveChangedState(null, stateChangedArgs);
					return (int)NativeMethods.ESafeMoveControl.Continue;
				}
				if (args.eProcessStep.HasFlag(NativeMethods.EProcessingStep.ePsMarkHdrs))
				{
					stateChangedArgs.Status = Strings.DeletingObjects;
					SecureMoveChangedState(null, stateChangedArgs);
					return (int)NativeMethods.ESafeMoveControl.Continue;
				}
			}

			if (args.bIsErrorOccurred)
			{
				// Codes with both the 0x20000000 and 0x40000000 bits set go through
				// GetUserDefinedErrorMessage, and all other codes get the Win32 message text.
				if ((args.dwWin32Error & 0x60000000u) == 0x60000000u)
				{
					stateChangedArgs.ErrMsg = ManagedMethods.GetUserDefinedErrorMessage(args.dwWin32Error);
				}
				else
				{
					stateChangedArgs.ErrMsg = ManagedMethods.GetWin32ErrMsg(args.dwWin32Error);
				}

				stateChangedArgs.ExecutionFinished = true;
				stateChangedArgs.DatagridViewLogRowMessage = stateChangedArgs.ObjectName + " " + stateChangedArgs.ErrMsg;

				if (InsertItemsIntoReport != null)
				{
					InsertItemsIntoReportEventArgs e = new InsertItemsIntoReportEventArgs(args.szItemDoneName, args.llItemDoneSize, stateChangedArgs.ErrMsg);
					InsertItemsIntoReport(null, e);
				}
				SecureMoveChangedState(null, stateChangedArgs);
				// An error on one item does not stop the engine, because the callback still
				// returns Continue.
				return (int)NativeMethods.ESafeMoveControl.Continue;
			}

			// There is no return here, so the step checks below can also raise an event for the
			// same callback.
			if (args.bIsItemDone)
			{
				stateChangedArgs.Status = Strings.DeletingObjects;
				SecureMoveChangedState(null, stateChangedArgs);

				if (InsertItemsIntoReport != null)
				{
					InsertItemsIntoReportEventArgs e = new InsertItemsIntoReportEventArgs(args.szItemDoneName, args.llItemDoneSize, Strings.SecureMoved);
					InsertItemsIntoReport(null, e);
				}
			}

			if (args.eProcessStep.HasFlag(NativeMethods.EProcessingStep.ePrepareOneToDo))
			{
				stateChangedArgs.DatagridViewLogRowMessage = string.Format(Strings.DeletingObject, args.szItemDoneName);
				SecureMoveChangedState(null, stateChangedArgs);
				return (int)NativeMethods.ESafeMoveControl.Continue;
			}
			
			// Progress, result and remaining time are overridden so the final state shows as
			// complete whatever the engine last reported.
			if (args.eProcessStep.HasFlag(NativeMethods.EProcessingStep.ePsIsFinished))
			{
				stateChangedArgs.ProgressInPercent = 100;
				stateChangedArgs.Result = true;
				stateChangedArgs.RemainingTime = "";
				stateChangedArgs.DatagridViewLogRowMessage = Strings.FilesDeleted;
				SecureMoveChangedState(null, stateChangedArgs);
				return (int)NativeMethods.ESafeMoveControl.Continue;
			}

			if (args.eProcessStep.HasFlag(NativeMethods.EProcessingStep.ePsSearch))
			{
				stateChangedArgs.Status = Strings.CalculatingObjectCount;
				stateChangedArgs.DatagridViewLogRowMessage = string.Empty;
				SecureMoveChangedState(null, stateChangedArgs);
				return (int)NativeMethods.ESafeMoveControl.Continue;
			}

			// Any report that matches none of the checks above raises no event.
			return (int)NativeMethods.ESafeMoveControl.Continue;
		}
	}
}
