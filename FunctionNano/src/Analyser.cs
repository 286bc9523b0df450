/*
 * Runs a background scan for leftover files that the cleaning tasks would remove. With
 * administrator rights it also finds files on each drive that were deleted without secure erasure,
 * and it builds an XML report as it goes. StartAnalysis resets the shared static result, report
 * and worker, then starts the worker. DoWork walks the drives and task lists, while the native
 * unerase scan calls back into UneraseCallBack to add found files and progress ticks. On
 * completion the result is graded against configured limits, the report is saved and cached,
 * matching tasks are queued for deletion, and AnalyserFinishedWorking fires; cancelling sets the
 * shared state to AnalysisWasAborted, which the loops check between steps.
 */
using System.IO;
using FunctionNano.Config;
using SafeEraseResources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Threading;
using FunctionNative;

namespace FunctionNano
{
    /// <summary>
    /// All analysis state lives in static fields, so only one analysis can be in progress per
    /// process. Both events are static and are raised with a null sender.
    /// </summary>
    public class Analyser
    {
        #region Properties

        /// <summary>
        /// StartAnalysis copies these options into _startParameter for the worker thread to read.
        /// The unsafe-deleted scan runs only when AnalyseSettingForUnsafeDeletedFiles carries both
        /// the enabled and the set-true flag, the free-space scan setting is on and the user is an
        /// administrator.
        /// </summary>
        public struct AnalyserParameter
        {
            public bool AnalyseForUndeletedInternetFiles;
            public bool AnalyseForUndeletedWindowsAndAppFiles;
            public SettingClass.AnalyseUnerasedFilesSettingState AnalyseSettingForUnsafeDeletedFiles;
            public bool AutomaticSaveReport;
            public NativeMethods.ESafeEraseMethode CleanMethod;
            public bool DoCleanAfterAnalyse;
            public string SaveReportFolder;
        }

        /// <summary>
        /// Negative values describe runs without a graded result; 0 to 4 are the grades
        /// GetAnalyserState picks from the configured limits. A default-initialised value of this
        /// enum is WarningLevelZero, because that member is zero.
        /// </summary>
        public enum AnalyserState
        {
            SafeEraseSinceLastAnalysis = -4,
            AnalysisOptionsChanged = -3,
            AnalysisWasAborted = -2,
            NoAnalysisTakenPlace = -1,
            WarningLevelZero = 0,
            WarningLevelOne = 1,
            WarningLevelTwo = 2,
            WarningLevelThree = 3,
            WarningLevelFour = 4
        }

        /// <summary>
        /// Copied from SettingClass.CurrentCulture once, in the static constructor. The worker,
        /// progress, completion and callback handlers each apply it to their current thread, so
        /// resource strings format in that culture.
        /// </summary>
        private static readonly CultureInfo CurrentCulture;

        /// <summary>
        /// Maps a task Id to a path substring. Objects of that task whose ObjectPath contains the
        /// substring are skipped by SearchObjectsOfTaskNotDeleted and are never counted or
        /// reported. The lookup is by exact Guid, so only the listed tasks are filtered.
        /// </summary>
        private static readonly Dictionary<Guid, string> IgnoreObjectsWhileScanning = new Dictionary
            <Guid, string>
            {
                {new Guid("{F2451503-CF67-401c-B6EB-1B933781939A}"), "index.dat"},
                // Internet Explorer - TemporaryInternetFiles
                {new Guid("{512FFC26-3417-496a-9D04-9E7BCD20DE09}"), "index.dat"},
                // Internet Explorer - InternetHistory
                {new Guid("{ce1a1a48-1109-4852-9b63-d1be6ae07df9}"), "index.dat"},
                // Internet Explorer - InternetHistoryLow 
                {new Guid("{2D10D36F-61EC-4250-B048-D30F404314BC}"), "FXSAPIDebugLogFile"}
            };

        #region Events

        // Define the event.
        public static event AnalyserReportingProgress AnalyserReportingProgress;

        /// <summary>
        /// Copies the delegate to a local before invoking, so a subscriber removed on another
        /// thread cannot cause a null call. The sender is null because the event is static.
        /// </summary>
        static void InvokeAnalyserReportingProgress(AnalyserProgressEventArgs e)
        {
            var handler = AnalyserReportingProgress;
            handler?.Invoke(null, e);
        }

        public static event AnalyserFinishedWorking AnalyserFinishedWorking;

        /// <summary>
        /// Called from RunWorkerCompleted, or directly by CancelAnalyzeProcess when no worker
        /// exists, with the same null-sender pattern.
        /// </summary>
        static void InvokeAnalyserFinishedWorking(AnalyserFinishedEventArgs e)
        {
            var handler = AnalyserFinishedWorking;
            handler?.Invoke(null, e);
        }

        #endregion

        /// <summary>
        /// Carries a percentage that _bgWorker_ProgressChanged has already capped at 100.
        /// ScanProgress stays null when the worker reported without a user state.
        /// </summary>
        public class AnalyserProgressEventArgs : EventArgs
        {
            public AnalyserProgressEventArgs(int progressInPercent, AnalyserScanProgress scanProgress)
            {
                ProgressInPercent = progressInPercent;
                ScanProgress = scanProgress;
            }

            public AnalyserProgressEventArgs(int progressInPercent)
            {
                ProgressInPercent = progressInPercent;
            }

            public AnalyserScanProgress ScanProgress { get; set; }

            public int ProgressInPercent { get; set; }
        }

        /// <summary>
        /// Describes the text and identity of the item being scanned. Each constructor fills either
        /// CurrentObjectGUID (task scans) or CurrentObjectName (drive scans); the other keeps its
        /// default of Guid.Empty or null, so consumers must check which one is set.
        /// </summary>
        public class AnalyserScanProgress
        {
            public string CurrentCaption;
            public Guid CurrentObjectGUID;
            public string CurrentTaskText;
            public string CurrentObjectName;

            internal AnalyserScanProgress(string currentTaskText, string currentCaption, Guid currentObjectGUID)
            {
                CurrentCaption = currentCaption;
                CurrentTaskText = currentTaskText;
                CurrentObjectGUID = currentObjectGUID;
            }

            internal AnalyserScanProgress(string currentTaskText, string currentCaption, string currentObjectName)
            {
                CurrentCaption = currentCaption;
                CurrentTaskText = currentTaskText;
                CurrentObjectName = currentObjectName;
            }
        }

        /// <summary>
        /// Selects which result list AddObjectToAnalyserResult appends to, and which task type a
        /// new report section gets.
        /// </summary>
        private enum AnalyserSearchType
        {
            InternetFiles,
            WindowsFiles
        }

        /// <summary>
        /// Represents one finding: the object's name plus a Region object whose ObjectMnemonicName
        /// holds the drive root that AddObjectToAnalyserResult derived, such as C:\.
        /// </summary>
        public class FileSearchResultClass
        {
            public string FoundFileName;
            public XmlFileSystemObject FoundOnRegion;

            internal FileSearchResultClass(string foundFileName, XmlFileSystemObject foundOnRegion)
            {
                FoundFileName = foundFileName;
                FoundOnRegion = foundOnRegion;
            }
        }

        /// <summary>
        /// Result of an analyser file search.
        /// </summary>
        public struct AnalyserFileSearchResult
        {
            /// <summary>
            /// The _grouped s s d regions where cannot be deleted
            /// </summary>
            private List<XmlFileSystemObject> _groupedSSDRegionsWhereCannotBeDeleted;

            /// <summary>
            /// The _grouped regions of not properly deleted files
            /// </summary>
            private List<XmlFileSystemObject> _groupedRegionsOfNotProperlyDeletedFiles;

            /// <summary>
            /// Both lists are null in a default value of the struct. StartAnalysis assigns them,
            /// and AtLeastOneItemFound and ResultDisplayString read Count without a null check, so
            /// the lists must be set before those members are used.
            /// </summary>
            public List<FileSearchResultClass> FoundInternetFiles;
            /// <summary>
            /// Summed over all scanned drives from the list the callback fills; for example, 12
            /// files on one drive and 3 on another give 15.
            /// </summary>
            public ulong FoundNotProperlyDeletedFilesCount;
            public List<FileSearchResultClass> FoundWindowsFiles;

            /// <summary>
            /// Gets the grouped regions of not properly deleted files.
            /// </summary>
            /// <value>
            /// The grouped regions of not properply deleted files.
            /// </value>
            public List<XmlFileSystemObject> GroupedRegionsOfNotProperlyDeletedFiles
            {
                // Creates the backing list on first access. Because this is a struct, the new list
                // is kept only when the getter runs on a variable such as the static
                // _currentAnalyserResult; on a copy, the list is lost together with the copy.
                get
                {
                    if (_groupedRegionsOfNotProperlyDeletedFiles == null)
                    {
                        _groupedRegionsOfNotProperlyDeletedFiles = new List<XmlFileSystemObject>();
                    }

                    return _groupedRegionsOfNotProperlyDeletedFiles;
                }
            }

            /// <summary>
            /// Gets if at last one file is found.
            /// </summary>
            /// <value>
            /// <c>true</c> if [at least one item found]; otherwise, <c>false</c>.
            /// </value>
            public bool AtLeastOneItemFound => !(FoundInternetFiles.Count == 0 && FoundWindowsFiles.Count == 0) ||
                                               FoundNotProperlyDeletedFilesCount != 0;

            /// <summary>
            /// Gets the grouped S S d regions where cannot be deleted.
            /// </summary>
            /// <value>
            /// The grouped S S d regions where cannot be deleted.
            /// </value>
            public List<XmlFileSystemObject> GroupedSSDRegionsWhereCannotBeDeleted
            {
                // Uses the same lazy creation as the other grouped list, so AdditionalErrorMessage
                // gets an empty list when nothing was added.
                get
                {
                    if (_groupedSSDRegionsWhereCannotBeDeleted == null)
                    {
                        _groupedSSDRegionsWhereCannotBeDeleted = new List<XmlFileSystemObject>();
                    }

                    return _groupedSSDRegionsWhereCannotBeDeleted;
                }
            }

            /// <summary>
            /// StartAnalysis sets this to NoAnalysisTakenPlace, CancelAnalyzeProcess sets it to
            /// AnalysisWasAborted, and RunWorkerCompleted sets it to a graded level. The worker
            /// loops poll it to stop early.
            /// </summary>
            public AnalyserState State { get; set; }

            /// <summary>
            /// Joins region names with commas, preferring ObjectMnemonicName and falling back to
            /// ObjectName. Two regions named C: and D: give "C:,D:" in the plural format, and one
            /// region uses the singular format. An empty list gives an empty string, which
            /// RunWorkerCompleted copies into the report.
            /// </summary>
            public string AdditionalErrorMessage
            {
                get
                {
                    var returnValue = string.Empty;
                    var regionList = string.Empty;

                    foreach (var fileSystemObject in GroupedSSDRegionsWhereCannotBeDeleted)
                    {
                        if (string.IsNullOrEmpty(fileSystemObject.ObjectMnemonicName))
                        {
                            regionList = regionList + fileSystemObject.ObjectName + ",";
                        }
                        else
                        {
                            regionList = regionList + fileSystemObject.ObjectMnemonicName + ",";
                        }
                    }

                    // Removes the comma left after the last name; with no regions the empty string
                    // is unchanged.
                    regionList = regionList.TrimEnd(',');

                    if (GroupedSSDRegionsWhereCannotBeDeleted.Count == 1)
                    {
                        returnValue = string.Format(Strings.FilesOnRegionCannotBeDeletedBecausDoesNotSupportTrim,
                            regionList);
                    }
                    else if (GroupedSSDRegionsWhereCannotBeDeleted.Count > 1)
                    {
                        returnValue = string.Format(Strings.FilesOnRegionsCannotBeDeletedBecausDoesNotSupportTrim,
                            regionList);
                    }

                    return returnValue;
                }
            }

            /// <summary>
            /// Checks run in a fixed order. An abort wins over any findings, findings win over
            /// NoAnalysisTakenPlace, and only then is the no-problems text returned.
            /// </summary>
            public string ResultDisplayString
            {
                get
                {
                    if (State == AnalyserState.AnalysisWasAborted)
                    {
                        return Strings.AnalysisAborted;
                    }
                    if (AtLeastOneItemFound)
                    {
                        // Adds the three counts as ulong, because the unsafe-deleted count is
                        // already ulong. For example, 3 internet, 2 Windows and 1234
                        // unsafe-deleted files give 1239, formatted with the current culture's
                        // group separator as 1,239.
                        ulong countOfFindings = 0;
                        countOfFindings += Convert.ToUInt64(FoundInternetFiles.Count);
                        countOfFindings += Convert.ToUInt64(FoundWindowsFiles.Count);
                        countOfFindings += FoundNotProperlyDeletedFilesCount;

                        // The OEM flag only chooses which format string is used; both receive the
                        // same formatted count.
                        return
                            String.Format(
                                SafeEraseResources.Config.Globals.IsOEMVersion
                                    ? Strings.AnalysisFoundProblems_OEM
                                    : Strings.AnalysisFoundProblems,
                                countOfFindings.ToString("#,##0"));
                    }
                    if (State == AnalyserState.NoAnalysisTakenPlace)
                    {
                        return Strings.NoAnalysisHasTakenPlace;
                    }

                    return Strings.AnalysisFoundNoProblems;
                }
            }

            /// <summary>
            /// Adds the region with not secure deleted files.
            /// </summary>
            /// <param name="regionToAdd">The region to add.</param>
            internal void AddRegionWithNotSecureDeletedFiles(XmlFileSystemObject regionToAdd)
            {
                // Adds each drive or region once: an existing entry that Equals the new one
                // prevents a duplicate. This is called on the static _currentAnalyserResult, so
                // the list created here is kept.
                if (_groupedRegionsOfNotProperlyDeletedFiles == null)
                {
                    _groupedRegionsOfNotProperlyDeletedFiles = new List<XmlFileSystemObject>();
                }

                if (_groupedRegionsOfNotProperlyDeletedFiles.Find(q => q.Equals(regionToAdd)) == null)
                {
                    _groupedRegionsOfNotProperlyDeletedFiles.Add(regionToAdd);
                }
            }
        }

        public class AnalyserFinishedEventArgs : EventArgs
        {
            /// <summary>
            /// Result receives a copy of the struct. The lists inside are references shared with
            /// _currentAnalyserResult, so later list changes stay visible through Result, but later
            /// changes to State or the count do not.
            /// </summary>
            public AnalyserFinishedEventArgs(AnalyserFileSearchResult res)
            {
                Result = res;
            }

            public AnalyserFileSearchResult Result { get; set; }
        }

        #endregion Properties

        #region Fields

        /// <summary>
        /// Holds the drives and regions returned by GetDrivesAndRegions at the start of each DoWork
        /// run; it is replaced on every run.
        /// </summary>
        private static List<XmlFileSystemObject> _allDisks;

        // Backgroundworker
        private static BackgroundWorker _bgWorker;

        // class for communicating in the main thread
        public static AnalyserFileSearchResult _currentAnalyserResult;

        /// <summary>
        /// Holds the display name of the drive being scanned, which UneraseCallBack reads for its
        /// progress text. It is the UnnamedDisk text when the region has no volume letter.
        /// </summary>
        private static string _currentAnalyzeDriveForUnerase;

        /// <summary>
        /// Set to 0 at the start of DoWork and passed to every task-scan progress report.
        /// </summary>
        private static int _currentProgressInPercent;

        /// <summary>
        /// Shared between DoWork and UneraseCallBack. DoWork creates a fresh list before each drive
        /// scan, the callback appends one formatted line per found file, and DoWork reads the count
        /// after UneraseAnalyze returns.
        /// </summary>
        private static List<string> _foundAnalyserFiles;

        /// <summary>
        /// Holds the report for the current run. StartAnalysis creates it, and on completion it is
        /// saved, cached and set to null, so it is usable only while a run is in progress.
        /// </summary>
        private static XmlAnalyserReport _report;

        /// <summary>
        /// Holds a struct copy of the caller's options, so later changes to the caller's value do
        /// not affect a running analysis.
        /// </summary>
        private static AnalyserParameter _startParameter;

        #endregion Fields

        /// <summary>
        /// Holds the last completed report, set by CacheReport after the report is written to disk.
        /// It outlives _report, and RunWorkerCompleted uses its file name to delete the saved file
        /// of an aborted run.
        /// </summary>
        public static XmlAnalyserReport cachedReport;


        #region constructors

        /// <summary>
        /// Runs once before the class is first used, so the native unerase callback is registered
        /// and the culture captured before StartAnalysis can start a scan.
        /// </summary>
        static Analyser()
        {
            CurrentCulture = SettingClass.CurrentCulture;
            ServiceInterface._uneraseCallback = UneraseCallBack;
        }

        #endregion

        #region Start Analysis

        /// <summary>
        /// Starts the analysis.
        /// </summary>
        /// <param name="startParameter">The start parameter.</param>
        public static void StartAnalysis(AnalyserParameter startParameter)
        {
            // Resets the result, the worker and the report, then starts the worker, in that order,
            // because DoWork reads all three. A second call while a run is active replaces the
            // objects the first run uses. If any step throws, the exception is logged and
            // rethrown, and the worker is not started when an earlier step failed.
            try
            {
                // Setup Class for calling Application
                _currentAnalyserResult = new AnalyserFileSearchResult
                {
                    FoundInternetFiles = new List<FileSearchResultClass>(),
                    FoundNotProperlyDeletedFilesCount = 0,
                    FoundWindowsFiles = new List<FileSearchResultClass>(),
                    State = AnalyserState.NoAnalysisTakenPlace
                };

                ServiceInterface.SetUpdateInterval(100);

                // Creates a new worker for each run, with progress reporting and cancellation
                // enabled. The handlers are attached before RunWorkerAsync, so no event can be
                // missed.
                _bgWorker = new BackgroundWorker
                {
                    WorkerReportsProgress = true,
                    WorkerSupportsCancellation = true
                };
                _bgWorker.ProgressChanged += _bgWorker_ProgressChanged;
                _bgWorker.RunWorkerCompleted += _bgWorker_RunWorkerCompleted;
                _bgWorker.DoWork += _bgWorker_DoWork;

                // The report starts with no tasks and Success status; the worker appends tasks,
                // and CancelAnalyzeProcess may switch the status to Aborted. On Windows the user
                // name comes from the current Windows identity; elsewhere it comes from the
                // environment.
                _report = new XmlAnalyserReport
                {
                    Username = OperatingSystem.IsWindows() ? WindowsIdentity.GetCurrent().Name : Environment.UserName,
                    DeleteMethod = Strings.Analysis,
                    DeleteMethodBriefDescription = string.Empty,
                    ProductName = Constants.ProductName,
                    ProductVersion = Constants.AssemblyFileVersion,
                    XmlAnalyserReportTask = new XmlAnalyserReportTask[0],
                    StartTime = DateTime.Now.ToString(),
                    Status = XmlAnalyserReportStatus.Success,
                    ShowLocationAndSignature = SettingClass.ShowLocationAndSignatureOnReports,
                    ComputerName = Environment.MachineName
                };

                _startParameter = startParameter;

                ServiceInterface.WriteToLog(
                    $"AnalyserParameters: {Environment.NewLine}AnalyseForUndeletedInternetFiles {startParameter.AnalyseForUndeletedInternetFiles.ToString()}{Environment.NewLine}AnalyseForUndeletedWindowsAndAppFiles {startParameter.AnalyseForUndeletedWindowsAndAppFiles.ToString()}{Environment.NewLine}AnalyseSettingForUnsafeDeletedFiles {startParameter.AnalyseSettingForUnsafeDeletedFiles.ToString()}{Environment.NewLine}DoCleanAfterAnalyse {startParameter.DoCleanAfterAnalyse.ToString()}{Environment.NewLine}CleanMethod {startParameter.CleanMethod.ToString()}{Environment.NewLine}");

                // Returns immediately. The scan continues on a pool thread, and results arrive
                // only through the two static events.
                _bgWorker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                Helper.LogException(ex);
                throw;
            }
        }


        /// <summary>
        /// Handles the DoWork event of the _bgWorker control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DoWorkEventArgs" /> instance containing the event data.</param>
        private static void _bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread in three phases: unsafe-deleted files per drive, then
            // internet task leftovers, then Windows and app task leftovers. The start options can
            // turn each phase off, and an abort seen at any check returns early, leaving the
            // completion handler to grade and save what was gathered. Exceptions are logged and
            // rethrown; the worker then hands them to RunWorkerCompleted as its Error.
            try
            {
                ServiceInterface.WriteToLog("Analysis started");
                // The pool thread's culture may differ from the stored one, so the stored culture
                // is applied before any resource string is formatted.
                if (Thread.CurrentThread.CurrentUICulture != CurrentCulture)
                {
                    Thread.CurrentThread.CurrentUICulture = CurrentCulture;
                    ServiceInterface.WriteToLog("Thread Culture started");
                }

                // A cancel made between StartAnalysis and the worker thread starting stops the run
                // before any drive is listed.
                if (_currentAnalyserResult.State == AnalyserState.AnalysisWasAborted)
                {
                    ServiceInterface.WriteToLog("AnalysisWasAborted");
                    return;
                }
                ServiceInterface.WriteToLog("Try to get Drives and regions");
                _allDisks = ManagedMethods.GetDrivesAndRegions(true, true, true, false);
                ServiceInterface.WriteToLog($"Get {_allDisks.Count} drives and regions");

                _currentProgressInPercent = 0;

                // All four conditions must hold. For example, if both setting flags are present
                // but the user is not an administrator, the drive phase is skipped and the else
                // branch only logs settings.
                if (_startParameter.AnalyseSettingForUnsafeDeletedFiles
                        .HasFlag(
                            SettingClass.AnalyseUnerasedFilesSettingState.ANALYSE_SCAN_ENABLED) &&
                    _startParameter.AnalyseSettingForUnsafeDeletedFiles
                        .HasFlag(
                            SettingClass.AnalyseUnerasedFilesSettingState.ANALYSE_SCAN_IS_SET_TRUE) &&
                    SettingClass.ScanFreeSpace &&
                    Helper.UserIsAdministrator
                ) // If we do not have admin rights, do not try to erase unnormal
                {
                    ServiceInterface.WriteToLog("Start AnalyseUnerasedFiles");
                    // Analyse files which are not deticated with erase
                    if (_currentAnalyserResult.State == AnalyserState.AnalysisWasAborted)
                    {
                        ServiceInterface.WriteToLog("AnalysisWasAborted");
                        return;
                    }

                    // Each drive or region is scanned in turn. Boot image, RAM disk and disabled
                    // entries are skipped and add nothing to the count or the report.
                    foreach (var driveOrRegion in _allDisks)
                    {
                        // Boot image is able to be analysed with uneraze but we do not want that
                        if (driveOrRegion.ObjectName == "X:\\(Boot)" || driveOrRegion.ObjectName.Contains("Microsoft Corporation RamDisk"))
                        {
                            continue;
                        }

                        if (_currentAnalyserResult.State == AnalyserState.AnalysisWasAborted)
                        {
                            ServiceInterface.WriteToLog("AnalysisWasAborted");
                            return;
                        }

                        if (driveOrRegion.ObjectIsDisabled)
                            continue;

                        // For example, a region with volume letter D: is shown as D:, and one with
                        // an empty letter is shown with the UnnamedDisk text.
                        _currentAnalyzeDriveForUnerase = string.IsNullOrEmpty(driveOrRegion.VolumeLetter)
                            ? Strings.UnnamedDisk
                            : driveOrRegion.VolumeLetter;

                        ServiceInterface.WriteToLog("Start " + _currentAnalyzeDriveForUnerase);

                        var message = string.Format(Strings.DriveIsBeingSearched, _currentAnalyzeDriveForUnerase);
                        // Reports 0 percent at the start of each drive; the callback then reports
                        // that drive's own percentage.
                        _bgWorker.ReportProgress(0,
                            new AnalyserScanProgress(message, Strings.AnalyseInProgress, driveOrRegion.ObjectName));

                        //seting up class to get results from
                        if (_foundAnalyserFiles != null)
                        {
                            _foundAnalyserFiles = null;
                        }

                        // A fresh list for each drive keeps the count read below limited to this
                        // drive.
                        _foundAnalyserFiles = new List<string>();

                        // The native scan reports progress and found files through
                        // UneraseCallBack, which the static constructor registered. The list is
                        // read only after this call has returned.
                        ServiceInterface.UneraseAnalyze((uint)driveOrRegion.DiskId, (uint) driveOrRegion.RegionNumber);

                        //If result contains records, add them to results
                        if (_foundAnalyserFiles.Count > 0)
                        {
                            // Only drives with findings get a report section, which is headed with
                            // the drive name and lists every collected line. Their region is also
                            // grouped for free-space wiping in CleanToDeleteList.
                            _report.InsertNewReportTask(
                                string.Format(Strings.UnsafeDeletedFilesFoundOnDrive, _currentAnalyzeDriveForUnerase),
                                string.Empty,
                                XmlAnalyserReportTaskType.UnsafeDeletedFiles);
                            _report.InsertNewReportTaskObject(_foundAnalyserFiles);

                            _currentAnalyserResult.AddRegionWithNotSecureDeletedFiles(driveOrRegion);
                        }
                        // Adds zero for clean drives, so the total covers every scanned drive.
                        _currentAnalyserResult.FoundNotProperlyDeletedFilesCount +=
                            (ulong) _foundAnalyserFiles.Count;
                    }
                    ServiceInterface.WriteToLog("End AnalyseUnerasedFiles");
                }
                else
                {
                    ServiceInterface.WriteToLog(
                        $"AnalyseUnerasedFiles not performed. EraseFreeSpace is {SettingClass.EraseFreeSpace.ToString()}, EraseMFT is {SettingClass.EraseMFT.ToString()}, EraseClusterTips is {SettingClass.EraseClusterTips.ToString()}, UserIsAdministrator is {Helper.UserIsAdministrator.ToString()}");
                }

                if (_startParameter.AnalyseForUndeletedInternetFiles)
                {
                    ServiceInterface.WriteToLog("Start AnalyseForUndeletedInternetFiles");
                    // Analyse Files from Internet
                    foreach (var task in DeleteInternetFilesTask.Instance.ChildTasks)
                    {
                        if (_currentAnalyserResult.State == AnalyserState.AnalysisWasAborted)
                        {
                            ServiceInterface.WriteToLog("AnalysisWasAborted");
                            return;
                        }

                        if (task.IgnoreId == BaseTask.IgnoreID.PasswordAndFormularFiles)
                        {
                            ServiceInterface.WriteToLog("Password and Formularfiles ignored");
                            continue;
                        }
                        if (task.IgnoreId == BaseTask.IgnoreID.Favorites)
                        {
                            ServiceInterface.WriteToLog("Favorites ignored");
                            continue;
                        }
                        if (
                            (!SettingClass.DelChrome &&
                             task.ProgramName.Contains(GlobalsBrowser.BrowserGoogleChromeName)) ||
                            (!SettingClass.DelFirefox &&
                             task.ProgramName.Contains(GlobalsBrowser.BrowserMozillaFirefoxName)) ||
                            (!SettingClass.DelEdge &&
                             task.ProgramName.Contains(GlobalsBrowser.BrowserInternetExplorerName)) ||
                            !task.InstalledProgramMajorVersionIsSupported)
                        {
                            ServiceInterface.WriteToLog(task.ProgramName + "  ignored");
                            continue;
                        }

                        ServiceInterface.WriteToLog("Start " + task.Description);
                        // Task scans report with the task's Guid, so CurrentObjectName stays null
                        // in these progress objects.
                        var progress = new AnalyserScanProgress(Strings.SearchForInternetFiles,
                            Strings.AnalyseInProgress,
                            task.Id);
                        _bgWorker.ReportProgress(_currentProgressInPercent, progress);

                        // The search mutates the static _currentAnalyserResult directly; its
                        // returned copy is not assigned back, so a cancel set meanwhile stays.
                        SearchObjectsOfTaskNotDeleted(task,
                            AnalyserSearchType.InternetFiles,
                            Strings.SearchForInternetFiles);
                    }
                    ServiceInterface.WriteToLog("End AnalyseForUndeletedInternetFiles");
                }

                if (_startParameter.AnalyseForUndeletedWindowsAndAppFiles)
                {
                    ServiceInterface.WriteToLog("Start AnalyseForUndeletedWindowsAndAppFiles");
                    // Analyse Windows and App-Files
                    foreach (var task in DeleteWindowsAndAppFilesTask.Instance.ChildTasks)
                    {
                        if (_currentAnalyserResult.State == AnalyserState.AnalysisWasAborted)
                        {
                            ServiceInterface.WriteToLog("AnalysisWasAborted");
                            return;
                        }
                        ServiceInterface.WriteToLog($"Start {task.Description}");
                        var progress = new AnalyserScanProgress(Strings.SearchForWindowsFiles,
                            Strings.AnalyseInProgress,
                            task.Id);
                        _bgWorker.ReportProgress(_currentProgressInPercent, progress);

                        SearchObjectsOfTaskNotDeleted(task, AnalyserSearchType.WindowsFiles,
                            Strings.SearchForWindowsFiles);
                    }
                    ServiceInterface.WriteToLog("End AnalyseForUndeletedWindowsAndAppFiles");
                }
                
                ServiceInterface.WriteToLog("Analyse Ended");
            }
            catch (Exception ex)
            {
                Helper.LogException(ex);
                throw;
            }
            ;
        }


        /// <summary>
        /// Handles the ProgressChanged event of the _bgWorker control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ProgressChangedEventArgs" /> instance containing the event data.</param>
        private static void _bgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // BackgroundWorker raises this on the context captured by RunWorkerAsync, usually the
            // UI thread, so subscribers can update controls. The stored culture is applied here as
            // well.
            if (Thread.CurrentThread.CurrentUICulture != CurrentCulture)
            {
                Thread.CurrentThread.CurrentUICulture = CurrentCulture;
            }

            var percentage = e.ProgressPercentage;
            // The callback passes the native scan's progress straight through, so values above 100
            // are capped; for example, 105 becomes 100. Negative values pass unchanged.
            if (percentage > 100)
            {
                percentage = 100;
            }

            // A report without a user state produces a percentage-only event. A user state of any
            // type other than AnalyserScanProgress produces no event at all.
            if (e.UserState == null)
            {
                InvokeAnalyserReportingProgress(new AnalyserProgressEventArgs(percentage));
            }
            else
            {
                var progressEventArgs = e.UserState as AnalyserScanProgress;
                if (progressEventArgs != null)
                    InvokeAnalyserReportingProgress(new AnalyserProgressEventArgs(percentage, progressEventArgs));
            }
        }

        /// <summary>
        /// Handles the RunWorkerCompleted event of the _bgWorker control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RunWorkerCompletedEventArgs" /> instance containing the event data.</param>
        private static void _bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The finishing steps run in a fixed order: grade the state, save and cache the
            // report, queue tasks for deletion, notify subscribers, then remove an aborted
            // report's file and drop _report. Subscribers therefore already see the queued tasks,
            // and the report file still exists while their handlers run.
            if (Thread.CurrentThread.CurrentUICulture != CurrentCulture)
            {
                Thread.CurrentThread.CurrentUICulture = CurrentCulture;
            }

            _report.EndTime = DateTime.Now.ToString();
            // Copied before the state changes; the text depends only on the grouped SSD regions.
            _report.AdditionalErrorMessage = _currentAnalyserResult.AdditionalErrorMessage;
            // Replaces NoAnalysisTakenPlace or AnalysisWasAborted with the graded level;
            // GetAnalyserState decides when an abort survives grading.
            _currentAnalyserResult.State = GetAnalyserState();

            CacheReport();
            CleanToDeleteList();

            InvokeAnalyserFinishedWorking(new AnalyserFinishedEventArgs(_currentAnalyserResult));

            // CacheReport still writes an aborted report, and this step then deletes it from the
            // reports folder using its FileNameOfReport. cachedReport keeps the object in memory
            // after the file is gone.
            if (cachedReport != null &&
                cachedReport.Status == XmlAnalyserReportStatus.Aborted)
            {
                var reportPath = (SettingClass.ReportsFolder + "\\" + cachedReport.FileNameOfReport);
                System.IO.File.Delete(reportPath);
            }

            // Once _report is null, a later CancelAnalyzeProcess skips the report status update.
            _report = null;
        }

        #endregion Start Analysis

        /// <summary>
        /// Cancels the analyze process.
        /// </summary>
        public static void CancelAnalyzeProcess()
        {
            // Repeated cancels do nothing once the state is AnalysisWasAborted.
            if (_currentAnalyserResult.State == AnalyserState.AnalysisWasAborted)
            {
                return;
            }

            // Only a running analysis, whose state is still NoAnalysisTakenPlace, is cancelled;
            // after completion the state holds a grade and this method does nothing. Setting the
            // state is what stops the loops. CancelAsync only sets CancellationPending, which
            // UneraseCallBack checks during a drive scan.
            if (_currentAnalyserResult.State == AnalyserState.NoAnalysisTakenPlace)
            {
                _currentAnalyserResult.State = AnalyserState.AnalysisWasAborted;

                if (_report != null)
                {
                    _report.Status = XmlAnalyserReportStatus.Aborted;
                }

                if (_bgWorker != null)
                {
                    _bgWorker.CancelAsync();
                }
                else
                {
                    // Without a worker, no completion handler will run, so subscribers are
                    // notified here with the aborted result.
                    InvokeAnalyserFinishedWorking(new AnalyserFinishedEventArgs(_currentAnalyserResult));
                }
            }
        }


        /// <summary>
        /// UneraseCallBacks the specified filename.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="progress">The progress.</param>
        /// <param name="foundFiles">The found files.</param>
        /// <returns></returns>
        private static int UneraseCallBack(string filename, int progress, ulong foundFiles)
        {
            // The native scan calls this method. A null filename means a progress tick; any other
            // value is one found file. It returns 0 while cancellation is pending, without
            // recording anything, and 1 otherwise; the value goes back to the native caller.
            if (Thread.CurrentThread.CurrentUICulture != CurrentCulture)
            {
                Thread.CurrentThread.CurrentUICulture = CurrentCulture;
            }

            if (_bgWorker.CancellationPending)
            {
                return 0;
            }

            if (filename == null)
            {
                // Builds a two-line status: the drive text with the percentage, such as "(42%)",
                // then the number of files found so far with group separators, such as 1,250.
                var report = string.Format(Strings.DriveIsBeingSearched, _currentAnalyzeDriveForUnerase);
                report += $" ({progress}%)";
                report += Environment.NewLine;
                report += string.Format(Strings.FoundFiles, _foundAnalyserFiles.Count.ToString("#,##0"));

                var scanProgress = new AnalyserScanProgress(report, Strings.AnalyseInProgress,
                    _currentAnalyzeDriveForUnerase);
                // The native percentage becomes the worker progress, which the ProgressChanged
                // handler caps at 100.
                _bgWorker.ReportProgress(progress, scanProgress);
            }
            else
            {
               // Each file becomes one preformatted report line. DoWork later counts these lines,
               // so one callback per file means one counted file.
               _foundAnalyserFiles.Add(string.Format(Strings.UnsafeDeletedFile, filename));
             }
            return 1;
        }


        /// <summary>
        /// Searches the objects of task not deleted.
        /// </summary>
        /// <param name="taskToSearch">The task to search.</param>
        /// <param name="searchType">Type of the search.</param>
        /// <param name="reportString">The report string.</param>
        /// <returns></returns>
        private static AnalyserFileSearchResult SearchObjectsOfTaskNotDeleted(BaseTask taskToSearch,
            AnalyserSearchType searchType, string reportString)
        {
            // Records whether this task's report section still has to be written. The section is
            // written just before the first object that passes the ignore filter, so tasks with no
            // remaining objects leave no section.
            var newTaskAdded = true;

            var objectsToSearch = GetObjectsToSearch(taskToSearch);

            foreach (var objectToSearch in objectsToSearch)
            {
                // Abort is checked before and after each step that touches the report or the
                // result, so a cancel stops within one object. The returned struct is a copy;
                // callers rely on the static field instead.
                if (_currentAnalyserResult.State == AnalyserState.AnalysisWasAborted)
                {
                    return _currentAnalyserResult;
                }
                // Ignore filtering applies only to tasks listed in IgnoreObjectsWhileScanning,
                // matching a substring of ObjectPath. For example, any path containing index.dat
                // is skipped for the three tasks mapped to that string.
                if (IgnoreObjectsWhileScanning.ContainsKey(taskToSearch.Id))
                {
                    var ignoreString = IgnoreObjectsWhileScanning[taskToSearch.Id];

                    if (objectToSearch.ObjectPath.Contains(ignoreString))
                    {
                        continue;
                    }
                }

                if (newTaskAdded)
                {
                    if (searchType == AnalyserSearchType.WindowsFiles)
                    {
                        _report.InsertNewReportTask(taskToSearch.NameForAnalyser, taskToSearch.ProgramName,
                            XmlAnalyserReportTaskType.Windows);
                    }
                    else
                    {
                        _report.InsertNewReportTask(taskToSearch.NameForAnalyser, taskToSearch.ProgramName,
                            XmlAnalyserReportTaskType.Internet);
                    }
                    newTaskAdded = false;
                }

                if (_currentAnalyserResult.State == AnalyserState.AnalysisWasAborted)
                {
                    return _currentAnalyserResult;
                }
                // Zur Ausgabe befähigen
                var entryFormat = "";
                // Files and folders are listed by ObjectName in the localised templates, while
                // registry keys use their full ObjectPath in a fixed template. Any type other than
                // File and RegistryKey is reported as a folder.
                switch (objectToSearch.ObjectType)
                {
                    case XmlFileSystemObjectType.File:
                        entryFormat = Strings.TemporaryFile;
                        _report.InsertNewReportTaskObject(String.Format(entryFormat, objectToSearch.ObjectName));
                        break;
                    case XmlFileSystemObjectType.RegistryKey:
                        entryFormat = "Registry Key: {0}";
                        _report.InsertNewReportTaskObject(String.Format(entryFormat, objectToSearch.ObjectPath));
                        break;
                    default:
                        entryFormat = Strings.TemporaryFolder;
                        _report.InsertNewReportTaskObject(String.Format(entryFormat, objectToSearch.ObjectName));
                        break;
                }

                if (_currentAnalyserResult.State == AnalyserState.AnalysisWasAborted)
                {
                    return _currentAnalyserResult;
                }

                // Main
                AddObjectToAnalyserResult(objectToSearch, searchType);

                if (_currentAnalyserResult.State == AnalyserState.AnalysisWasAborted)
                {
                    return _currentAnalyserResult;
                }
                // The progress percent stays at _currentProgressInPercent; only the task identity
                // is refreshed after each object.
                var progress = new AnalyserScanProgress(reportString, Strings.AnalyseInProgress, taskToSearch.Id);
                _bgWorker.ReportProgress(_currentProgressInPercent, progress);
            }
            return _currentAnalyserResult;
        }


        /// <summary>
        /// Gets the objects to search.
        /// </summary>
        /// <param name="taskToSearch">The task to search.</param>
        /// <returns></returns>
        private static List<XmlFileSystemObject> GetObjectsToSearch(BaseTask taskToSearch)
        {
            // Recycle bin tasks list their items with ListTrashFiles, and an existing file gets a
            // File object with its length. If sizing throws, the object is still added without a
            // size. An abort returns only the objects gathered so far.
            var foundObjects = new List<XmlFileSystemObject>();

            if (taskToSearch is DeleteRecyclerTask)
            {
                if (_currentAnalyserResult.State == AnalyserState.AnalysisWasAborted)
                {
                    return foundObjects;
                }
                var recylerItems = ManagedMethods.ListTrashFiles(false);
                if (_currentAnalyserResult.State == AnalyserState.AnalysisWasAborted)
                {
                    return foundObjects;
                }
                foreach (var objectPath in recylerItems)
                {
                    XmlFileSystemObject objectFound;
                    // A path that is not an existing file is sized and typed as a directory.
                    if (File.Exists(objectPath))
                    {
                        try
                        {
                            var filesizeByte = new FileInfo(objectPath).Length;
                            objectFound = new XmlFileSystemObject(objectPath, XmlFileSystemObjectType.File,
                                filesizeByte);
                        }
                        catch
                        {
                            objectFound = new XmlFileSystemObject(objectPath, XmlFileSystemObjectType.File);
                        }
                    }
                    else
                    {
                        try
                        {
                            var filesizeByte = Helper.GetDirectorySize(objectPath, false);
                            objectFound = new XmlFileSystemObject(objectPath, XmlFileSystemObjectType.Folder,
                                filesizeByte);
                        }
                        catch
                        {
                            objectFound = new XmlFileSystemObject(objectPath, XmlFileSystemObjectType.Folder);
                        }
                    }
                    foundObjects.Add(objectFound);
                    if (_currentAnalyserResult.State == AnalyserState.AnalysisWasAborted)
                    {
                        return foundObjects;
                    }
                }
            }
            else
            {
                // Every task other than the recycle bin task supplies its targets through
                // ResolveTargetObjects.
                foundObjects = taskToSearch.ResolveTargetObjects();
            }

            return foundObjects;
        }


        /// <summary>
        /// Adds the object to analyser result.
        /// </summary>
        /// <param name="objectToAdd">The object to add.</param>
        /// <param name="searchType">Type of the search.</param>
        private static void AddObjectToAnalyserResult(XmlFileSystemObject objectToAdd, AnalyserSearchType searchType)
        {
            // Finds the object's drive root so the finding can be grouped by drive; for example,
            // C:\Temp\a.tmp gives C:\. If the path cannot be parsed, the root stays empty and the
            // finding is still added.
            var fsRootDirecotry = string.Empty;

            if (objectToAdd.ObjectType == XmlFileSystemObjectType.File)
            {
                try
                {
                    var fileInfo = new FileInfo(objectToAdd.ObjectPath);
                    // A file whose Directory is null is dropped here. It is then counted in
                    // neither list, even though SearchObjectsOfTaskNotDeleted has already written
                    // its report line.
                    if (fileInfo.Directory == null)
                    {
                        return;
                    }

                    fsRootDirecotry = fileInfo.Directory.Root.Name;
                }
                    // ReSharper disable RedundantEmptyFinallyBlock
                catch (Exception)
                {
                }
                finally
                {
                }
                // ReSharper restore RedundantEmptyFinallyBlock
            }
            else
            {
                // Every non-file type, registry keys included, takes its root from DirectoryInfo;
                // any exception leaves the root empty.
                try
                {
                    var info = new DirectoryInfo(objectToAdd.ObjectPath);
                    fsRootDirecotry = info.Root.Name;
                }
                    // ReSharper disable RedundantEmptyFinallyBlock

                catch (Exception)
                {
                }
                finally
                {
                }
                // ReSharper restore RedundantEmptyFinallyBlock
            }

            // The region object has an empty path and carries only the root, as its mnemonic name.
            var fileSystemObject = new XmlFileSystemObject(string.Empty, XmlFileSystemObjectType.Region)
            {
                ObjectMnemonicName = fsRootDirecotry
            };
            var reportEntry = new FileSearchResultClass(objectToAdd.ObjectName, fileSystemObject);
            // The enum has only these two values, so every entry lands in exactly one list.
            switch (searchType)
            {
                case AnalyserSearchType.InternetFiles:
                    _currentAnalyserResult.FoundInternetFiles.Add(reportEntry);
                    break;
                case AnalyserSearchType.WindowsFiles:
                    _currentAnalyserResult.FoundWindowsFiles.Add(reportEntry);
                    break;
            }
        }


        /// <summary>
        /// Gets the state of the analyser.
        /// </summary>
        /// <returns></returns>
        private static AnalyserState GetAnalyserState()
        {
            // Levels are tried from zero upwards, and the first level whose limits all hold wins;
            // level four is the fallback when none hold. For example, if level zero allows 0
            // Windows files and level one allows 10, a result with 3 Windows files fails level
            // zero and returns WarningLevelOne.
            var analyserStatusLimits = GetAnalyzerStatusLimit();
            if (analyserStatusLimits == null)
            {
                // Missing limits throw before the report is cached or any event fires.
                throw new NullReferenceException("analyserStatusLimits");
            }
            try
            {
                if (IsInLimit(analyserStatusLimits.WarningLevelZero, _currentAnalyserResult))
                {
                    // For levels zero to two, an aborted run keeps AnalysisWasAborted; levels
                    // three and four are returned without that check.
                    if (_currentAnalyserResult.State == AnalyserState.AnalysisWasAborted)
                    {
                        return AnalyserState.AnalysisWasAborted;
                    }
                    return AnalyserState.WarningLevelZero;
                }
                if (IsInLimit(analyserStatusLimits.WarningLevelOne, _currentAnalyserResult))
                {
                    if (_currentAnalyserResult.State == AnalyserState.AnalysisWasAborted)
                    {
                        return AnalyserState.AnalysisWasAborted;
                    }
                    return AnalyserState.WarningLevelOne;
                }
                if (IsInLimit(analyserStatusLimits.WarningLevelTwo, _currentAnalyserResult))
                {
                    if (_currentAnalyserResult.State == AnalyserState.AnalysisWasAborted)
                    {
                        return AnalyserState.AnalysisWasAborted;
                    }
                    return AnalyserState.WarningLevelTwo;
                }
                if (IsInLimit(analyserStatusLimits.WarningLevelThree, _currentAnalyserResult))
                {
                    return AnalyserState.WarningLevelThree;
                }
                if (IsInLimit(analyserStatusLimits.WarningLevelFour, _currentAnalyserResult))
                {
                    return AnalyserState.WarningLevelFour;
                }
                return AnalyserState.WarningLevelFour;
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Determines whether [is in limit] [the specified limit].
        /// </summary>
        /// <param name="limit">The limit.</param>
        /// <param name="result">The result.</param>
        /// <returns>
        /// <c>true</c> if [is in limit] [the specified limit]; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsInLimit(AnalyserStatusLimit limit, AnalyserFileSearchResult result)
        {
            // A threshold of -1 disables that check; any other value is an inclusive maximum. For
            // example, a Windows threshold of 5 passes 5 files and fails 6. All three checks must
            // pass for the level to hold.
            if ((limit.FoundWindowsFilesThreshold != -1) &&
                (result.FoundWindowsFiles.Count > limit.FoundWindowsFilesThreshold))
            {
                return false;
            }
            if ((limit.FoundInternetFilesThreshold != -1) &&
                (result.FoundInternetFiles.Count > limit.FoundInternetFilesThreshold))
            {
                return false;
            }
            // The unsigned count is cast to long before it is compared with the threshold.
            if ((limit.FoundNotProperlyDeletedFilesThreshold != -1) &&
                ((long) result.FoundNotProperlyDeletedFilesCount > limit.FoundNotProperlyDeletedFilesThreshold))
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Cleans to delete list.
        /// </summary>
        private static void CleanToDeleteList()
        {
            // Queues the tasks that the findings belong to, so they appear in the to-delete list:
            // free-space wiping for drives with unsafe-deleted files, the filtered internet tasks,
            // and all Windows and app tasks.
            if (_currentAnalyserResult.FoundNotProperlyDeletedFilesCount != 0)
            {
                // The wiping task's selection is replaced only when Add returns true; otherwise
                // its existing selection is left unchanged.
                if (TasksToExecute.Add(FreeSpaceWipingTask.Instance, true))
                {
                    FreeSpaceWipingTask.Instance.UserSelectedFileSystemObjects.Clear();
                    foreach (var t in _currentAnalyserResult.GroupedRegionsOfNotProperlyDeletedFiles)
                    {
                        // Mirrors the drive-phase skip of the boot image and RAM disk entries.
                        if (t.ObjectName == "X:\\(Boot)" ||
                            t.ObjectName.Contains("Microsoft Corporation RamDisk")) continue;
                        FreeSpaceWipingTask.Instance.UserSelectedFileSystemObjects.Add(t);
                    }
                }
            }

            if (_currentAnalyserResult.FoundInternetFiles.Count > 0)
            {
                // Uses the same filter as DoWork. Once any internet file was found, every task
                // that passes the filter is queued, not only the tasks that had findings.
                foreach (var task in DeleteInternetFilesTask.Instance.ChildTasks)
                {
                    if (task.IgnoreId == BaseTask.IgnoreID.PasswordAndFormularFiles)
                    {
                        continue;
                    }
                    if (task.IgnoreId == BaseTask.IgnoreID.Favorites)
                    {
                        continue;
                    }
                    if (
                        (!SettingClass.DelChrome &&
                         task.ProgramName.Contains(GlobalsBrowser.BrowserGoogleChromeName)) ||
                        (!SettingClass.DelFirefox &&
                         task.ProgramName.Contains(GlobalsBrowser.BrowserMozillaFirefoxName)) ||
                        (!SettingClass.DelEdge &&
                         task.ProgramName.Contains(GlobalsBrowser.BrowserInternetExplorerName)) ||
                        !task.InstalledProgramMajorVersionIsSupported)
                    {
                        continue;
                    }
                    TasksToExecute.Add(task);
                } // Results then will be shown within the to delete list
            }

            if (_currentAnalyserResult.FoundWindowsFiles.Count > 0)
            {
                // Likewise, all Windows and app tasks are queued as soon as at least one Windows
                // file was found.
                foreach (var task in DeleteWindowsAndAppFilesTask.Instance.ChildTasks)
                {
                    TasksToExecute.Add(task);
                } // Results then will be shown within the to delete list
            }
        }

        /// <summary>
        /// Caches the report.
        /// </summary>
        private static void CacheReport()
        {
            // Writes the report to disk before caching it, so cachedReport always refers to a
            // report that was saved. An exception here propagates out of RunWorkerCompleted before
            // the finished event fires.
            XmlAnalyserReport.ToFileSystem(_report);
            cachedReport = _report;
        }

        /// <summary>
        /// Gets the analyzer status limit.
        /// </summary>
        /// <returns></returns>
        public static AnalyserStatusLimits GetAnalyzerStatusLimit()
        {
            // Reads the limits as XML text from the configuration. If reading throws, the error is
            // logged and an empty string is parsed instead; GetAnalyserState throws if the parsed
            // result is null.
            string limitsInXmlFormat;
            try
            {
                limitsInXmlFormat = SafeEraseResources.Config.Globals.AnalyserStatusLimits;
            }
            catch (Exception ex)
            {
                limitsInXmlFormat = "";
                Helper.LogException(ex);
            }

            return AnalyserStatusLimits.ToObject(limitsInXmlFormat);
        }
    }
}
