/*
 * Runs a queue of erase tasks on a BackgroundWorker through one shared static Controller instance,
 * builds an XmlReport along the way, and turns worker progress into EngineProgressMessage and
 * EngineFinished events. Start stores the run settings in static fields and starts the worker.
 * DoWork dequeues tasks, and ProcessTask hands each one to the matching engine classes, whose
 * events come back through ReportProgress. bgWorker_ProgressChanged turns each report into an
 * EngineProgress and updates the report status and the per-task error count. RunWorkerCompleted
 * removes temporary folders, ends the run as finished or canceled, and may save the report; a
 * cancel travels through MessageChannel flags as well as the worker's own cancel request.
 */
namespace FunctionNano
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Security.Claims;
    using System.Security.Principal;
    using System.Threading;
    using FunctionNative;
    using SafeEraseResources;
    using SafeEraseResources.Config;

    /// <summary>
    /// Derives from Component so that InitializeComponent can create the BackgroundWorker. The
    /// static members all delegate to Instance, so an object built through a public constructor
    /// gets its own worker, which the static API does not use.
    /// </summary>
    public class Controller : System.ComponentModel.Component
    {
        /// <summary>
        /// The maximal number of errors that should be logged on the file system and to the report
        /// </summary>
        private const int MaximumErrorCount = 1000;

        private static readonly System.Globalization.CultureInfo
            CurrentCulture = SettingClass.CurrentCulture; //Aktuelle Culutre

        /// <summary>
        /// The single object behind Start, CancelOperation, IsBusy and AllTaksFinished; its
        /// constructor wires the worker events, so it is ready as soon as the type is first used.
        /// </summary>
        private static readonly Controller Instance = new Controller();

        /// <summary>
        /// Die momentan aktuellen Fehlermeldungen
        /// </summary>
        public static Collection<string> ErrorMessages = new Collection<string>();

        /// <summary>
        /// DoWork sets this to false when it begins, and only SendEngineFinishedSuccessfully or
        /// SendEngineCanceled set it back to true, so it stays false until the completion events
        /// have been sent.
        /// </summary>
        public bool AllTasksFinished = true;

        private System.ComponentModel.BackgroundWorker bgWorker;

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Each StartProcessing call fills a new queue, and DoWork drains it one task at a time;
        /// tasks left in it when the loop stops are replaced at the next start.
        /// </summary>
        private static Queue<BaseTask> _tasksToDo;

        #region ======================================================= Private Fields

        /// <summary>
        /// These run settings are written by StartProcessing before the worker starts and read on
        /// the worker thread and in the completion handlers; they keep their values until the next
        /// start.
        /// </summary>
        private static bool _autoSaveReportAfterExecution;

        private static NativeMethods.ESafeEraseMethode _engineMethod;

        /// <summary>
        /// Counts failed progress reports for the current task. ProcessTask resets it at each task
        /// start and bgWorker_ProgressChanged increments it; once it passes MaximumErrorCount,
        /// Task_InsertItemsIntoReport stops adding objects to the report.
        /// </summary>
        private static int _errorCount;

        private static bool _onlyAnalyze;

        private static bool _isSolidErase;

        //Der Basisreport

        private static XmlReport _report;

        private static string _saveReportFolder;

        #endregion

        #region ======================================================= Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Controller" /> class.
        /// </summary>
        public Controller()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Controller" /> class.
        /// </summary>
        /// <param name="container">The container.</param>
        public Controller(System.ComponentModel.IContainer container)
        {
            //
            // Erforderlich für die Unterstützung des Windows.Forms-Klassenkompositions-Designers
            //
            container.Add(this);
            InitializeComponent();
        }

        #endregion

        /// <summary>
        /// Wurden alle Tasks bearbeitet?
        /// </summary>
        /// <value>
        ///   <c>true</c> if [all taks finished]; otherwise, <c>false</c>.
        /// </value>
        public static bool AllTaksFinished
        {
            // A static view of Instance.AllTasksFinished, which is true before any run.
            get { return Instance.AllTasksFinished; }
        }

        /// <summary>
        /// Ist der Controller im Einsatz?
        /// </summary>
        /// <value><c>true</c> if this instance is busy; otherwise, <c>false</c>.</value>
        public static bool IsBusy
        {
            // Mirrors the worker's IsBusy, which stays true until RunWorkerCompleted has been
            // raised.
            get { return Instance.bgWorker.IsBusy; }
        }

        #region ======================================================= Public Methods

        /// <param name="isSolidErase">gibt an, ob die Methode "Volume Erase" ausgeführt werden soll (CryptoErase)</param>
        private void StartProcessing(IEnumerable<BaseTask> tasksToDo, NativeMethods.ESafeEraseMethode method,
            bool onlyAnalyze, bool autoSaveReportAfterExecution, string reportSaveFolder, bool isAutoClean,
            bool isSolidErase)
        {
            // Asks Windows to keep the system awake (ES_SYSTEM_REQUIRED) until the flag is cleared
            // with ES_CONTINUOUS alone in SendEngineFinishedSuccessfully or SendEngineCanceled.
            NativeMethods.SetThreadExecutionState(NativeTypes.EXECUTION_STATE.ES_CONTINUOUS |
                                                  NativeTypes.EXECUTION_STATE.ES_SYSTEM_REQUIRED);
            // All settings are written before RunWorkerAsync because DoWork and the handlers read
            // them from static fields, not from worker arguments.
            _autoSaveReportAfterExecution = autoSaveReportAfterExecution;
            _saveReportFolder = reportSaveFolder;
            _isSolidErase = isSolidErase;
            _engineMethod = method;
            _onlyAnalyze = onlyAnalyze;

            // The tasks are copied into a new queue, so later changes to the caller's collection
            // do not affect this run.
            _tasksToDo = new Queue<BaseTask>(tasksToDo);

            //nulling special lists and flags
            ErrorMessages = new Collection<string>();
            // Both stop flags are cleared so that a cancel from the previous run does not end this
            // one at once; DoWork tests StopProcessingRequested before each task.
            MessageChannel.StopProcessingRequested = false;
            MessageChannel.ImmediateStopRequested = false;


            // A new report is built for each run. DeleteMethod shows the solid-erase name when
            // isSolidErase is set, while the brief description always comes from the method. The
            // WorkStarted report later overwrites StartTime.
            _report = new XmlReport
            {
                Username = OperatingSystem.IsWindows() ? WindowsIdentity.GetCurrent().Name : Environment.UserName,
                DeleteMethod =
                    _isSolidErase
                        ? Strings.Method_SolidErase
                        : Constants.MethodTranslations[method],
                DeleteMethodBriefDescription = Constants.MethodBriefDescriptions[method],
                ProductName = Constants.ProductName,
                ProductVersion = Constants.AssemblyFileVersion,
                XmlReportTask = new XmlReportTask[] { },
                StartTime = DateTime.Now.ToString(),
                Status = XmlReportStatus.Success,
                ShowLocationAndSignature = SettingClass.ShowLocationAndSignatureOnReports,
                IsAutoClean = isAutoClean,
                ComputerName = Environment.MachineName
            };

            // Analyze-only runs carry a warning text in the report.
            if (onlyAnalyze)
                _report.AnalyzeOnlyWarning = Strings.AnalyseOnlyWarning;


            ServiceInterface.WriteToLog("bgWorker.Run");

            // Starts DoWork on a pool thread. RunWorkerAsync throws InvalidOperationException if
            // the worker is still running, so this must only be called while IsBusy is false.
            bgWorker.RunWorkerAsync();
        }

        #endregion

        #region ======================================================= Private/Protected Methods

        /// <summary>
        /// The static entry point forwards to the shared instance, which copies tasksToDo into its
        /// own queue.
        /// </summary>
        public static void Start(Collection<BaseTask> tasksToDo, NativeMethods.ESafeEraseMethode method,
            bool onlyAnalyze, bool autoSaveReportAfterExecution, string reportSaveFolder, bool isAutoClean,
            bool isSolidErase)
        {
            Instance.StartProcessing(tasksToDo, method, onlyAnalyze, autoSaveReportAfterExecution, reportSaveFolder,
                isAutoClean, isSolidErase);
        }

        /// <summary>
        /// bei jedem
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bgWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // A pool thread does not take the UI culture, so it is set here for localized strings
            // produced while tasks run.
            Thread.CurrentThread.CurrentUICulture = SettingClass.CurrentCulture;

            // Reporting WorkStarted makes bgWorker_ProgressChanged log the chosen method and reset
            // the report start time.
            AllTasksFinished = false;
            bgWorker.ReportProgress(0, new WorkProgress(WorkState.WorkStarted));

            ServiceInterface.SetUpdateInterval(250);

            // The loop ends once the queue is empty or a stop was requested. The flag is only
            // tested between tasks, so the loop itself never interrupts a task that is already
            // running.
            while (_tasksToDo.Count > 0 && !MessageChannel.StopProcessingRequested)
            {
                // While MessageChannel asks to wait, the loop polls every 500 ms without
                // dequeuing, which pauses the run between tasks.
                if (MessageChannel.CheckIfWaitForContinue())
                    Thread.Sleep(500);
                else
                {
                    System.ComponentModel.BackgroundWorker worker = sender as System.ComponentModel.BackgroundWorker;
                    // CancelAsync sets CancellationPending; setting e.Cancel makes
                    // RunWorkerCompleted see Cancelled as true.
                    if (worker != null && worker.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }

                    // An exception from one task is logged and the loop moves on to the next, so
                    // one failing task does not end the run; no TaskFinished report is sent for
                    // the failed task.
                    try
                    {
                        ProcessTask(_tasksToDo.Dequeue());
                    }
                    catch (Exception ex)
                    {
                        Helper.LogException(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Loads the function assembly from the folder of the executing assembly. For each type
        /// derived from BaseTask, it calls the static getter of the property named by
        /// Globals.InstanceProperty, so the code in each getter runs once up front.
        /// </summary>
        public static void InitAllTasks()
        {
            var binaryFolder = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);


            var binaryPath = System.IO.Path.Combine(binaryFolder, Globals.SafeEraseFunctionDll);

            // LoadFrom is outside the try, so a missing or unloadable file throws to the caller
            // instead of being logged.
            var assembly = System.Reflection.Assembly.LoadFrom(binaryPath);

            try
            {
                // One try covers the whole loop. If GetTypes fails, a type lacks the property
                // (GetProperty returns null) or a getter throws, the remaining types are skipped
                // and only the error is logged.
                var types = assembly.GetTypes();
                for (var i = 0; i < types.Length; i++)
                {
                    if (!types[i].IsSubclassOf(typeof(BaseTask)))
                        continue;

                    var property = types[i].GetProperty(Globals.InstanceProperty);

                    // Invoking with a null target works only for a static getter; an instance
                    // property makes Invoke throw, and the catch logs it.
                    property.GetGetMethod().Invoke(null, null);
                }
            }
            catch (Exception ex)
            {
                Helper.LogException(ex);
                ServiceInterface.WriteToLog(ex.Source);
                ServiceInterface.WriteToLog(ex.Message);
                // Exceptions thrown inside an invoked getter arrive wrapped in a
                // TargetInvocationException, so the full inner exception is logged as well.
                if (ex.InnerException != null)
                    ServiceInterface.WriteToLog(ex.InnerException.ToString());
            }
        }

        /// <summary>
        /// Runs one task through every engine that applies to it and surrounds the work with
        /// NewTask, CalculatingObjects and TaskFinished reports.
        /// </summary>
        private void ProcessTask(BaseTask task)
        {
            // The error count is per task: bgWorker_ProgressChanged adds this task's failed
            // reports to it, and the TaskFinished report below carries the total.
            _errorCount = 0;

            // The report task is added before any engine runs, so the objects that
            // Task_InsertItemsIntoReport adds land under it.
            _report.InsertNewReportTask(task);
            bgWorker.ReportProgress(0, new WorkProgress(task, WorkState.NewTask));
            bgWorker.ReportProgress(0, new WorkProgress(task, WorkState.CalculatingObjects));

            // Resolves the task's targets and keeps only folders, files and registry keys, in the
            // string form the engines take. A null or empty result skips the file and folder
            // engines below, except for the four ids checked afterwards.
            var safeEraseEngineObjects = XmlFileSystemObject.CreateListForSafeEraseEngine(task.ResolveTargetObjects(),
                new[]
                {
                    XmlFileSystemObjectType.Folder, XmlFileSystemObjectType.File, XmlFileSystemObjectType.RegistryKey
                });
            if (task.SqLiteModifikationObjects != null)
            {
                if (task.SqLiteModifikationObjects.Count > 0)
                {
                    // Each engine exposes static events, so the handlers are attached just for the
                    // call and removed afterwards; otherwise every later task would add another
                    // subscription and the same reports would arrive several times.
                    SqLiteDBDelete.ChangedState += Task_ReportProgress;
                    SqLiteDBDelete.InsertItemsIntoReport += Task_InsertItemsIntoReport;
                    SqLiteDBDelete.DoProcessing(_onlyAnalyze, task);
                    SqLiteDBDelete.ChangedState -= Task_ReportProgress;
                    SqLiteDBDelete.InsertItemsIntoReport -= Task_InsertItemsIntoReport;
                }
            }

            if (!string.IsNullOrEmpty(safeEraseEngineObjects))
            {
                //It the Task is SecureMove-Task than deal with this task as an exception
                if (task is SecureMoveTask)
                {
                    SecureMove.SecureMoveChangedState += Task_ReportProgress;
                    SecureMove.InsertItemsIntoReport += Task_InsertItemsIntoReport;
                    // SecureMove gets the task's TargetForFileMove as destination and, unlike
                    // FileFoldersWiping, no analyze-only flag.
                    SecureMove.StartProcessing(_engineMethod, safeEraseEngineObjects, task.TargetForFileMove);
                    SecureMove.SecureMoveChangedState -= Task_ReportProgress;
                    SecureMove.InsertItemsIntoReport -= Task_InsertItemsIntoReport;
                }
                else
                {
                    FileFoldersWiping.FileFoldersWipingChangedState += Task_ReportProgress;
                    FileFoldersWiping.InsertItemsIntoReport += Task_InsertItemsIntoReport;
                    FileFoldersWiping.StartProcessing(_engineMethod, _onlyAnalyze, safeEraseEngineObjects, task);
                    FileFoldersWiping.FileFoldersWipingChangedState -= Task_ReportProgress;
                    FileFoldersWiping.InsertItemsIntoReport -= Task_InsertItemsIntoReport;
                }
            }
            else if (task.Id == new Guid("{F2451503-CF67-401c-B6EB-1B933781939A}")
                     || task.Id == new Guid("{de666b05-ed4b-4bea-a16a-50b3b6a3adc3}") ||
                     task.Id == new Guid("{512FFC26-3417-496a-9D04-9E7BCD20DE09}") ||
                     task.Id == new Guid("{CE1A1A48-1109-4852-9B63-D1BE6AE07DF9}"))
            {
                // For these four fixed task ids, FileFoldersWiping is called even though the
                // object list is empty, and the task itself is passed along.
                FileFoldersWiping.FileFoldersWipingChangedState += Task_ReportProgress;
                FileFoldersWiping.InsertItemsIntoReport += Task_InsertItemsIntoReport;
                FileFoldersWiping.StartProcessing(_engineMethod, _onlyAnalyze, safeEraseEngineObjects, task);
                FileFoldersWiping.FileFoldersWipingChangedState -= Task_ReportProgress;
                FileFoldersWiping.InsertItemsIntoReport -= Task_InsertItemsIntoReport;
            }


            // These type checks are separate ifs, not else branches, so one task may go through
            // the file engines above and also through the recycle bin, free space or disk engines.
            if (task is DeleteRecyclerTask)
            {
                DeleteTrash.DeleteTrashChangedState += Task_ReportProgress;
                DeleteTrash.InsertItemsIntoReport += Task_InsertItemsIntoReport;
                DeleteTrash.StartProcessing(_engineMethod, _onlyAnalyze);
                DeleteTrash.DeleteTrashChangedState -= Task_ReportProgress;
                DeleteTrash.InsertItemsIntoReport -= Task_InsertItemsIntoReport;
            }

            if (task is FreeSpaceWipingTask)
            {
                ServiceInterface.WriteToLog("Task is FreeSpaceWiping");
                FreeSpaceWiping.FreeSpaceWipingChangedState += Task_ReportProgress;
                FreeSpaceWiping.InsertItemsIntoReport += Task_InsertItemsIntoReport;
                FreeSpaceWiping.StartProcessing(task, _engineMethod, _onlyAnalyze);
                FreeSpaceWiping.FreeSpaceWipingChangedState -= Task_ReportProgress;
                FreeSpaceWiping.InsertItemsIntoReport -= Task_InsertItemsIntoReport;
            }

            if (task is DiskEraseTask)
            {
                EraseDisk.DiskEraseChangedState += Task_ReportProgress;
                EraseDisk.InsertItemsIntoReport += Task_InsertItemsIntoReport;
                EraseDisk.StartProcessing(task, _engineMethod, _onlyAnalyze);
                EraseDisk.DiskEraseChangedState -= Task_ReportProgress;
                EraseDisk.InsertItemsIntoReport -= Task_InsertItemsIntoReport;
            }

            // wenn die bar zu schnell aktualisiert wird, bleibt dort der Eintrag stehen - deshalb hier eine kleine verzögerung
            Thread.Sleep(250);

            // Sends 100 percent with the task's final error count; bgWorker_ProgressChanged turns
            // this into a success or error summary and does not count it as another error.
            bgWorker.ReportProgress(100, new WorkProgress(task, WorkState.TaskFinished, _errorCount));
        }

        private void Task_ReportProgress(object sender, ExecutionEventArgs e)
        {
            // Passes the engine's ExecutionEventArgs unchanged as user state, so
            // bgWorker_ProgressChanged takes its ExecutionEventArgs branch; the percent is used
            // only when it is between 1 and 100.
            bgWorker.ReportProgress(e.ProgressInPercent, e);
        }

        /// <summary>
        /// Gruppiert alle XmlFileSystemObjecte nach den zugehörigen Festplatten - Schlüssel des Dictionary liefert die DiskId
        /// </summary>
        /// <param name="objectsToGroup"> Files</param>
        public static Dictionary<int, List<XmlFileSystemObject>> GroupXmlFileSystemObjectsByDisk(
            IEnumerable<XmlFileSystemObject> objectsToGroup)
        {
            //DiskId, XmlFileSystemObject
            Dictionary<int, List<XmlFileSystemObject>> retVal = new Dictionary<int, List<XmlFileSystemObject>>();

            // Example: objects a (DiskId 0), b (1) and c (0) give {0: [a, c], 1: [b]}, with each
            // list in input order; empty input gives an empty dictionary.
            foreach (XmlFileSystemObject file in objectsToGroup)
            {
                if (!retVal.ContainsKey(file.DiskId))
                    retVal.Add(file.DiskId, new List<XmlFileSystemObject>());

                List<XmlFileSystemObject> files;

                // TryGetValue always succeeds here, because the key was added just above if it was
                // missing.
                if (retVal.TryGetValue(file.DiskId, out files))
                    files.Add(file);
            }

            return retVal;
        }

        /// <summary>
        /// Called during an engine run. Once more than MaximumErrorCount failed reports have been
        /// counted for the task, objects are no longer added to the report: with the limit of 1000,
        /// insertion stops when the count reaches 1001.
        /// </summary>
        private static void Task_InsertItemsIntoReport(object sender, InsertItemsIntoReportEventArgs e)
        {
            if (_errorCount > MaximumErrorCount)
                return;

            _report.InsertNewReportTaskObject(e.ObjectName, e.Size, e.DateTime, e.Result, e.IsSubTask, e.DiskId);
        }

        /// <summary>
        /// Raised with a null sender for every translated progress update, including the save and
        /// completion messages.
        /// </summary>
        public static event EngineProgressMessage EngineProgressMessage;

        private static void InvokeEngineProgressMessage(EngineProgressEventArgs.EngineProgress e)
        {
            if (EngineProgressMessage != null)
                EngineProgressMessage(null, new EngineProgressEventArgs(e));
        }

        /// <summary>
        /// Raised with a null sender at the end of a run, on both the success and the cancel path,
        /// after the last EngineProgressMessage.
        /// </summary>
        public static event EngineFinished EngineFinished;

        private static void SendEngineFinished(EngineProgressEventArgs.EngineProgress e)
        {
            if (EngineFinished != null)
                EngineFinished(null, new EngineProgressEventArgs(e));
        }

        /// <summary>
        /// Turns each worker report into an EngineProgress. ExecutionEventArgs from the engines
        /// take the first branch and return early; every other state must be a WorkProgress. The
        /// finally block raises EngineProgressMessage in every case. BackgroundWorker runs this on
        /// the thread that started it when that thread has a synchronization context.
        /// </summary>
        private void bgWorker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            // This handler may run on a thread other than the worker's, so the culture is checked
            // again here.
            if (Thread.CurrentThread.CurrentUICulture != CurrentCulture)
                Thread.CurrentThread.CurrentUICulture = CurrentCulture;

            var progress = new EngineProgressEventArgs.EngineProgress();
            try
            {
                // Only values from 1 to 100 are copied: ReportProgress(100, ...) gives 100, while
                // 0 or 150 leave the default of 0.
                if (e.ProgressPercentage > 0 && e.ProgressPercentage < 101)
                    progress.ProgressInPercent = e.ProgressPercentage;

                // The count is read before this report is judged, so it does not include the
                // current failure.
                progress.ErrorCount = _errorCount;

                var args = e.UserState as ExecutionEventArgs;

                #region ExecutionEventArgs

                if (args != null)
                {
                    if (args.Task != null)
                    {
                        // Example: ProgramName "Editor" and Name "Cache" give "Editor Cache"; with
                        // no ProgramName the result is just "Cache".
                        progress.CurrentTaskName = string.IsNullOrEmpty(args.Task.ProgramName)
                            ? args.Task.Name
                            : args.Task.ProgramName + " " + args.Task.Name;
                        progress.Task = args.Task;
                        // TaskCount is the number of report tasks inserted so far, which is the
                        // position of the running task, not the number of queued tasks.
                        progress.TaskCount = _report.XmlReportTask.Length;
                    }

                    // The object name becomes a prefix of ItemCount: "Files" with Itemcount "12"
                    // gives "Files:12", and with no name ItemCount is just "12".
                    if (!string.IsNullOrEmpty(args.NameOfFileSystemObject))
                        progress.ItemCount = args.NameOfFileSystemObject + ":";

                    // While a cancel is pending, both status texts show the cancellation message
                    // instead of the engine status.
                    progress.CurrentStatus =
                        bgWorker.CancellationPending ? Strings.CancellationPending : args.Status;
                    progress.CurrentStatusParallelProcessing = bgWorker.CancellationPending
                        ? Strings.CancellationPending
                        : progress.CurrentTaskName;
                    progress.CurrentObject = args.ObjectName;
                    progress.ItemCount += args.Itemcount;
                    progress.Pass = args.Pass;
                    progress.TimeLeft = args.RemainingTime;
                    progress.DataAmount = Helper.GetReadableFileSize(args.TotalBytesToDo);
                    progress.DiskId = args.DiskId;

                    progress.DataGridStatusMessage = progress.ItemCount;

                    // The branch order decides which fields are set. An error message copies the
                    // log row and result but leaves TaskExecutionFinished false. A log row or a
                    // status text also copies ExecutionFinished. With none of these, the next grid
                    // row does not start a new row.
                    if (!string.IsNullOrEmpty(args.ErrMsg))
                    {
                        progress.DataGridLogMessage = args.DatagridViewLogRowMessage;
                        progress.Result = args.Result;
                        progress.DataGridNextRowIsNewRow = args.ExecutionFinished;
                    }
                    else if (!string.IsNullOrEmpty(args.DatagridViewLogRowMessage))
                    {
                        if (!string.IsNullOrEmpty(args.DatagridViewLogRowMessage))
                            progress.DataGridLogMessage = args.DatagridViewLogRowMessage;
                        progress.Result = args.Result;
                        progress.DataGridNextRowIsNewRow = args.ExecutionFinished;
                        progress.TaskExecutionFinished = args.ExecutionFinished;
                    }
                    else if (!string.IsNullOrEmpty(args.Status))
                    {
                        if (!string.IsNullOrEmpty(args.DatagridViewLogRowMessage))
                            progress.DataGridLogMessage = args.DatagridViewLogRowMessage;
                        progress.Result = args.Result;
                        progress.DataGridNextRowIsNewRow = args.ExecutionFinished;
                        progress.TaskExecutionFinished = args.ExecutionFinished;
                    }
                    else
                    {
                        progress.DataGridNextRowIsNewRow = false;
                        progress.TaskExecutionFinished = args.ExecutionFinished;
                    }

                    // A failed engine result turns the whole report into a warning and keeps its
                    // log row in ErrorMessages; the finally block also adds one to the error
                    // count.
                    if (!args.Result)
                    {
                        _report.Status = XmlReportStatus.Warning;
                        ErrorMessages.Add(args.DatagridViewLogRowMessage);
                    }

                    // Returning skips the WorkProgress handling below, while the finally block
                    // still runs.
                    return;
                }

                #endregion

                // A direct cast: any user state other than ExecutionEventArgs or WorkProgress
                // throws InvalidCastException here.
                var workerArgs = (WorkProgress) e.UserState;

                #region EngineArgs

                if (workerArgs.Task != null)
                {
                    progress.CurrentTaskName = string.IsNullOrEmpty(workerArgs.Task.ProgramName)
                        ? workerArgs.Task.Name
                        : workerArgs.Task.ProgramName + " " + workerArgs.Task.Name;
                    progress.Task = workerArgs.Task;
                    progress.TaskCount = _report.XmlReportTask.Length;
                    progress.CurrentStatusParallelProcessing = progress.CurrentTaskName;
                }

                // States not listed keep the defaults, such as Result true, so they are not
                // counted as errors.
                switch (workerArgs.ProgressState)
                {
                    case WorkState.CalculatingObjects:
                        progress.CurrentStatus = Strings.CalculatingObjectCount;
                        if (string.IsNullOrEmpty(progress.ItemCount))
                            progress.ItemCount = Strings.ItemCountIsBeingCalculating;
                        break;
                    case WorkState.CancellationPending:
                        progress.CurrentStatusParallelProcessing = Strings.CancellationPending;
                        progress.CurrentStatus = Strings.CancellationPending;
                        break;
                    case WorkState.WorkStarted:
                        progress.CurrentStatus = Strings.Start;
                        // Replaces the start time set in StartProcessing with the moment the
                        // worker actually began.
                        _report.StartTime = DateTime.Now.ToString();
                        // The log message names the solid-erase method when that flag is set, and
                        // the engine method otherwise.
                        if (_isSolidErase)
                            progress.DataGridLogMessage = string.Format(Strings.StartingWorkWithMethod,
                                Strings.Method_SolidErase);
                        else
                            progress.DataGridLogMessage = string.Format(Strings.StartingWorkWithMethod,
                                new Constants.TMethod(_engineMethod));
                        progress.TaskExecutionFinished = true;
                        progress.Result = true;
                        break;
                    case WorkState.NewTask:
                        progress.ItemCount = string.Empty;
                        progress.CurrentStatus = workerArgs.Task.Name;
                        progress.DataGridLogMessage = Strings.StartingNewTask + ": " + progress.CurrentTaskName;
                        progress.DataGridStatusMessage = progress.CurrentTaskName;
                        progress.TaskExecutionFinished = true;
                        progress.Result = true;
                        break;
                    case WorkState.CalculatingTimeStarted:
                        progress.Result = true;
                        progress.CurrentStatus = Strings.CalculatingRemainingTime;
                        progress.TimeLeft = Strings.CalculatingRemainingTime;
                        break;
                    case WorkState.CalculatingTime:
                        progress.Result = true;
                        progress.CurrentStatus = Strings.CalculatingRemainingTime + args.Itemcount;
                        progress.TimeLeft = Strings.CalculatingRemainingTime;
                        break;
                    case WorkState.CalculatingTimeFinished:
                        progress.Result = true;
                        break;
                    case WorkState.TaskFinished:
                        // A stop request marks the task as aborted even without errors. Otherwise
                        // ErrorCountWhenFinished, the count taken at the end of ProcessTask,
                        // selects the text: 3 gives the error text showing 3, and 0 gives the
                        // success text.
                        if (MessageChannel.StopProcessingRequested)
                        {
                            progress.Result = false;
                            progress.CurrentStatus = Strings.TasksWereAborted;
                            progress.CurrentStatusParallelProcessing = Strings.TasksWereAborted;
                        }
                        else
                        {
                            if (workerArgs.ErrorCountWhenFinished > 0)
                            {
                                progress.Result = false;
                                progress.CurrentStatus = string.Format(Strings.TaskFinishedWithErrors,
                                    workerArgs.Task.Name, workerArgs.ErrorCountWhenFinished);
                                progress.CurrentStatusParallelProcessing = progress.CurrentStatus;
                            }
                            else
                            {
                                progress.Result = true;
                                progress.CurrentStatus = string.Format(Strings.TaskFinishedSuccessfully,
                                    workerArgs.Task.Name);
                                progress.CurrentStatusParallelProcessing = progress.CurrentStatus;
                            }
                        }

                        progress.DataGridLogMessage = progress.CurrentStatus;
                        progress.TaskExecutionFinished = true;
                        break;
                    case WorkState.ObjectsAreMissing:
                        // Missing objects turn the report into a warning, add a report object
                        // naming the problem, and count as one error because Result is false.
                        _report.Status = XmlReportStatus.Warning;
                        progress.DataGridLogMessage = Strings.SelectedObjectsMissing;
                        progress.Result = false;
                        _report.InsertNewReportTaskObject(Strings.SelectedObjectsMissing, string.Empty, false);
                        break;
                }

                #endregion
            }
            catch
            {
                throw;
            }
            finally
            {
                var taskFinished = e.UserState as WorkProgress;
                if (taskFinished != null && taskFinished.ProgressState == WorkState.TaskFinished)
                {
                    //don't increase errorcount because object was already processed
                    InvokeEngineProgressMessage(progress);
                }
                else
                {
                    // For every report except TaskFinished, a false Result adds one to the task's
                    // error count before the event is raised.
                    if (!progress.Result)
                        _errorCount++;

                    InvokeEngineProgressMessage(progress);
                }
            }
        }

        /// <summary>
        /// The stop flags are set first, so DoWork stops dequeuing at its next check;
        /// immediateStopAllTasks is only stored in MessageChannel here.
        /// </summary>
        private void Cancel(bool immediateStopAllTasks)
        {
            MessageChannel.ImmediateStopRequested = immediateStopAllTasks;
            MessageChannel.StopProcessingRequested = true;
            if (bgWorker != null)
            {
                // A repeated cancel returns here, so the CancellationPending report is sent once
                // per run, while the flags above are still set again.
                if (bgWorker.CancellationPending) return;
                bgWorker.ReportProgress(0, new WorkProgress(WorkState.CancellationPending));
                bgWorker.CancelAsync();
            }
            else
            {
                // With no worker there is nothing to wait for, so the cancel events are sent at
                // once.
                SendEngineCanceled();
            }
        }

        /// <summary>
        /// A static entry point that forwards to the shared instance; passing true also sets
        /// ImmediateStopRequested.
        /// </summary>
        public static void CancelOperation(bool immediateStopAllTasks)
        {
            Instance.Cancel(immediateStopAllTasks);
        }

        /// <summary>
        /// When the loop ends through StopProcessingRequested, Cancelled is false, so the flag is
        /// checked as well and such runs also take the canceled path. Temporary folders are removed
        /// on both paths before the final events.
        /// </summary>
        private void bgWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (Thread.CurrentThread.CurrentUICulture != CurrentCulture)
                Thread.CurrentThread.CurrentUICulture = CurrentCulture;

            //if save was canceled
            if (e.Cancelled || MessageChannel.StopProcessingRequested)
            {
                CleanTempFiles();
                SendEngineCanceled();
            }
            else
            {
                CleanTempFiles();
                SendEngineFinishedSuccessfully();
            }
        }

        private void CleanTempFiles()
        {
            // Each drive has its own try, so a drive that cannot be listed, such as an empty
            // removable drive, is logged and the other drives are still cleaned.
            foreach (var drive in System.IO.DriveInfo.GetDrives())
            {
                try
                {
                    var root = drive.RootDirectory.ToString();
                    // Only top-level folders on each drive root whose names match OOSERUBBERC* are
                    // found, and each is deleted with all its contents.
                    var dirs = System.IO.Directory.GetDirectories(root, "OOSERUBBERC*",
                        System.IO.SearchOption.TopDirectoryOnly);
                    foreach (var dir in dirs) System.IO.Directory.Delete(dir, true);
                }
                catch (Exception ex)
                {
                    Helper.LogException(ex);
                }
            }
        }

        /// <summary>
        /// Ends a normal run: it totals the report's deleted objects, lets the system sleep again,
        /// saves the report if that was requested, then raises a final progress message and
        /// EngineFinished.
        /// </summary>
        private void SendEngineFinishedSuccessfully()
        {
            var retVal = new EngineProgressEventArgs.EngineProgress();
            AllTasksFinished = true;
            _report.EndTime = DateTime.Now.ToString();
            // Example: a Warning status gives the completion text followed by the translated
            // status in parentheses.
            retVal.CurrentStatus = Strings.AllTasksCompleted + " (" +
                                   XmlReport.ReportStatusTranslations[_report.Status] + ")";
            var itemsToClear = 0;
            long bytesCleared = 0;
            if (_report.XmlReportTask != null)
                foreach (var xmlReportTask in _report.XmlReportTask)
                {
                    if (xmlReportTask.XmlReportDeletedObject == null) continue;

                    // Every listed object counts as an item, but only objects with a size string
                    // add bytes; tasks with 3 and 2 objects give ItemCount "5".
                    itemsToClear += xmlReportTask.XmlReportDeletedObject.Length;

                    foreach (var o in xmlReportTask.XmlReportDeletedObject)
                    {
                        if (string.IsNullOrEmpty(o.ObjectSize)) continue;
                        bytesCleared += Helper.ConvertToBytes(o.ObjectSize);
                    }
                }

            retVal.ItemCount = itemsToClear.ToString();
            retVal.Pass = _report.DeleteMethod;
            retVal.DataAmount = Helper.GetReadableFileSize(bytesCleared);
            retVal.ProgressInPercent = 0;

            NativeMethods.SetThreadExecutionState(NativeTypes.EXECUTION_STATE.ES_CONTINUOUS);
            // SaveReport raises its own progress message about the save on this same object, so
            // the completion text is set only afterwards.
            SaveReport(retVal);
            retVal.DataGridLogMessage = Strings.AllTasksCompleted;
            retVal.Result = true;
            retVal.TaskExecutionFinished = true;
            InvokeEngineProgressMessage(retVal);
            SendEngineFinished(retVal);
        }

        /// <summary>
        /// Does nothing unless autosave was chosen for this run. It sets a success message, swaps
        /// in the failure message if the save returns an empty path or throws, and raises the
        /// result as its own progress event.
        /// </summary>
        private static void SaveReport(EngineProgressEventArgs.EngineProgress retVal)
        {
            if (!_autoSaveReportAfterExecution) return;

            retVal.DataGridLogMessage = Strings.ReportWasAutomaticallySaved;
            retVal.TaskExecutionFinished = true;
            retVal.Result = true;
            try
            {
                // The public overload swallows its own exceptions and returns an empty string, so
                // this catch sees only failures outside it; an empty path means nothing was saved.
                retVal.SavedReportPath = SaveReport(_saveReportFolder);
                if (retVal.SavedReportPath == string.Empty)
                {
                    retVal.Result = false;
                    retVal.DataGridLogMessage = string.Format(Strings.ReportCannotWriteToGivenPath, SettingClass.ReportsFolder);
                }
            }
            catch (Exception ex)
            {
                retVal.Result = false;
                retVal.DataGridLogMessage = string.Format(Strings.ReportCannotWriteToGivenPath, SettingClass.ReportsFolder);
                retVal.TaskExecutionFinished = true;
                Helper.LogException(ex);
            }
            InvokeEngineProgressMessage(retVal);
        }

        /// <summary>
        /// Ends a canceled run. _report is null until the first StartProcessing, so a cancel before
        /// any run still sends both events. The Aborted status is set before SaveReport, so an
        /// auto-saved report records it.
        /// </summary>
        private void SendEngineCanceled()
        {
            var retVal = new EngineProgressEventArgs.EngineProgress();
            AllTasksFinished = true;
            if (_report != null) _report.EndTime = DateTime.Now.ToString();
            retVal.CurrentStatus = Strings.CancelledByUser;
            if (_report != null) _report.Status = XmlReportStatus.Aborted;
            retVal.ProgressInPercent = 0;
            NativeMethods.SetThreadExecutionState(NativeTypes.EXECUTION_STATE.ES_CONTINUOUS);

            SaveReport(retVal);
            retVal.DataGridLogMessage = Strings.CancelledByUser;
            retVal.TaskExecutionFinished = true;
            retVal.Result = true;
            InvokeEngineProgressMessage(retVal);
            SendEngineFinished(retVal);
        }

        /// <summary>
        /// Writes the current report through XmlReport.ToFileSystem and returns the path. It
        /// returns an empty string when no run has created a report yet, when Helper.AmIPE() is
        /// true while SettingClass.ReportsFolder is empty, or when writing throws.
        /// </summary>
        public static string SaveReport(string path)
        {
            if (_report == null)
                return string.Empty;

            try
            {
                if (Helper.AmIPE())
                {
                    if (SettingClass.ReportsFolder == string.Empty)
                        return string.Empty;
                }

                return XmlReport.ToFileSystem(_report, path);
            }
            catch (Exception ex) //es kann z.B. wegen Berechtigungsproblemen das verzeichnis nicht angelegt werden
            {
                Helper.LogException(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Disposes the components container when disposing is true and the container exists, then
        /// disposes the base Component.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region ======================================================= Windows Form Designer generated code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            bgWorker = new System.ComponentModel.BackgroundWorker();

            bgWorker.WorkerReportsProgress = true;
            bgWorker.WorkerSupportsCancellation = true;
            bgWorker.DoWork += bgWorker_DoWork;
            bgWorker.RunWorkerCompleted += bgWorker_RunWorkerCompleted;
            bgWorker.ProgressChanged += bgWorker_ProgressChanged;
        }

        #endregion

        #region ======================================================= Nested type: EngineProgressEventArgs

        /// <summary>
        /// Carries one mutable EngineProgress to EngineProgressMessage and EngineFinished handlers.
        /// </summary>
        public class EngineProgressEventArgs : EventArgs
        {
            public EngineProgressEventArgs(EngineProgress progress)
            {
                Progress = progress;
            }

            public EngineProgress Progress { get; set; }

            #region ======================================================= Nested type: EngineProgress

            public class EngineProgress
            {
                /// <summary>
                /// Strings start empty, so handlers can show or join them without null checks.
                /// Result and DataGridNextRowIsNewRow start true and TaskCount at 1, which is what
                /// a report shows when it sets nothing else.
                /// </summary>
                public EngineProgress()
                {
                    CurrentObject = string.Empty;
                    CurrentStatus = string.Empty;
                    CurrentTaskName = string.Empty;
                    DataAmount = string.Empty;
                    DataGridLogMessage = string.Empty;
                    DataGridStatusMessage = string.Empty;
                    ItemCount = string.Empty;
                    Pass = string.Empty;
                    TimeLeft = string.Empty;
                    TaskCount = 1;
                    SavedReportPath = string.Empty;
                    DiskId = Constants.DISKID_NOT_DEFINED;

                    //Tags
                    DataGridNextRowIsNewRow = true;
                    Result = true;
                    CurrentStatusParallelProcessing = string.Empty;
                }

                public string CurrentObject { get; set; }

                public string CurrentStatus { get; set; }

                public string CurrentStatusParallelProcessing { get; set; }

                public string CurrentTaskName { get; set; }

                public string DataAmount { get; set; }

                public bool DataGridNextRowIsNewRow { get; set; }

                public string DataGridLogMessage { get; set; }

                public string DataGridStatusMessage { get; set; }

                public int ErrorCount { get; set; }

                public int TaskCount { get; set; }

                public string ItemCount { get; set; }

                public string Pass { get; set; }

                public int ProgressInPercent { get; set; }

                public bool Result { get; set; }

                public BaseTask Task { get; set; }

                public bool TaskExecutionFinished { get; set; }

                public string TimeLeft { get; set; }

                public string SavedReportPath { get; set; }

                public int DiskId { get; set; }
            }

            #endregion
        }

        #endregion
    }
}
