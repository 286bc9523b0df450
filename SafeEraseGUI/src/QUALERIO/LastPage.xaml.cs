/*
 * Runs the last page of the wizard, which shows one run from start to finish. It either hands the
 * marked tasks to Controller or runs ServiceInterface.PrepareBootEnvironment on a
 * BackgroundWorker, and shows the progress, the outcome, the elapsed time and log rows. The
 * constructor starts a second worker that builds the task-list text, which Page_Loaded waits for
 * before it logs the text and picks a path. Start subscribes to the Controller events, and they
 * are removed when the run finishes or fails to start. The two Controller handlers share
 * LockObject and the child-task counters that StartProcessing fills to work out the overall
 * percentage. The static cancel and shutdown flags are shared with Stop, the checkbox handlers and
 * the finish logic.
 */
namespace QUALERIO
{
  using System;
  using System.ComponentModel;
  using System.Diagnostics;
  using System.IO;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Linq;
  using System.Threading;
  using System.Windows;
  using System.Windows.Controls;

  using FunctionNative;
  using OOSoftware.Shared.Lib.UI.Support;

  using SafeEraseGUI.UI.Controls.Main;

  using SafeEraseResources;
  using SafeEraseResources.Config;

  using FunctionNano;

  /// <summary>
  /// Interaktionslogik für LastPage.xaml
  /// </summary>
  public partial class LastPage : Page
  {
    /// <summary>
    /// Static, so it is shared by every page instance. The constructor and Start reset it to false,
    /// and Stop sets it to true. InterfaceCallback and both completion handlers read it to stop
    /// reporting, to choose the cancelled outcome and to skip the automatic shutdown.
    /// </summary>
    public static bool UserCancelOperation = false;
    /// <summary>
    /// Both Controller handlers take this lock, so a progress message and the finish handler never
    /// update the counters and controls at the same time.
    /// </summary>
    private static readonly object LockObject = new object();
    /// <summary>
    /// Each constructor overwrites this with the newest instance. Stop checks the boot-preparation
    /// worker through it, so Stop sees the worker of the last page created, not necessarily the
    /// page it is called on.
    /// </summary>
    private static LastPage page = new LastPage();

    /// <summary>
    /// Counts progress messages whose Result is false, plus failed report saves.
    /// Controller_EngineFinished compares it with the item count to choose the state icon.
    /// </summary>
    public int errors;

    /// <summary>
    /// Number of children whose Parent is DeleteWindowsAndAppFilesTask. Only StartProcessing adds
    /// to this and the two counters below, so they sum over every call on this instance.
    /// </summary>
    private int childTaskCountWinApp;
    /// <summary>
    /// Number of children whose Parent is DeleteInternetFilesTask.
    /// </summary>
    private int childTaskCountInternet;
    /// <summary>
    /// Children of disk-erase, file-deletion and free-space tasks. It counts one per selected
    /// object, or one per object per enabled sub-step.
    /// </summary>
    private int childTaskCountOther;

    /// <summary>
    /// How many of the three groups (Windows/apps, internet, other) have at least one task, so 0 to
    /// 3. The progress formulas divide by it to split the bar into equal bands.
    /// </summary>
    private int mainTaskCount;
    /// <summary>
    /// The last overall percentage that was worked out. When a message gives a zero divisor it is
    /// not recomputed, so the bar keeps its old value.
    /// </summary>
    private int ProgressPercentageTotal;
    /// <summary>
    /// Zero-based position of the child being processed. It persists across messages, so a message
    /// that matches no object reuses the previous position in the percentage.
    /// </summary>
    private int currentChildTaskNumber;

    /// <summary>
    /// Bound as DataContext. Every log row on the page goes through it.
    /// </summary>
    private readonly LogDataGridViewModel model;

    public static int HelpTopicId
    {
      get { return 14; }
    }

    // backgroundworker
    private readonly BackgroundWorker backgroundWorker = new BackgroundWorker();
    /// <summary>
    /// Built on the task-list worker's thread. Page_Loaded reads it only after taskListBuilt is
    /// set.
    /// </summary>
    private string TaskList;
    /// <summary>
    /// Set once the task-list text is built; Page_Loaded waits for it before reading TaskList.
    /// </summary>
    private readonly ManualResetEventSlim taskListBuilt = new ManualResetEventSlim();

    /// <summary>
    /// Builds TaskList off the UI thread. The constructor starts it straight away, so the text is
    /// usually ready by the time Page_Loaded runs.
    /// </summary>
    private readonly BackgroundWorker backgroundWorkerTaskList = new BackgroundWorker();

    /// <summary>
    /// Static. The checkbox handlers write it, Page_Loaded copies it into the checkbox, and Start
    /// overwrites it with its argument. Controller_EngineFinished reads it to save the report and
    /// to shut down.
    /// </summary>
    public static bool _automaticlShutdownAfterExecution = false;

    /// <summary>
    /// Started in Page_Loaded and stopped in whichever completion handler runs. Its Elapsed value
    /// is formatted into txtTimeLeft.
    /// </summary>
    public Stopwatch duration = new Stopwatch();
    /// <summary>
    /// Written by the boot-preparation worker and read in its completed handler. It stays false
    /// unless PrepareBootEnvironment returned true.
    /// </summary>
    private bool result;

    /// <summary>
    /// Sets page to this instance before anything else can use it. It then wires both workers and
    /// starts the task-list worker, so the summary text is built while the page is still being
    /// shown.
    /// </summary>
    public LastPage()
    {
      this.InitializeComponent();
      page = this;
      this.model = new LogDataGridViewModel();
      DataContext = this.model;

      this.backgroundWorker.WorkerSupportsCancellation = true;
      this.backgroundWorker.DoWork += this.backgroundWorker_DoWork;
      this.backgroundWorker.RunWorkerCompleted += this.BackgroundWorker_RunWorkerCompleted;

      // Clears a cancel flag left over from an earlier page, so this run does not start out
      // looking cancelled.
      UserCancelOperation = false;
      // The separator check in the task-list worker relies on TaskList starting empty.
      this.TaskList = string.Empty;

      this.backgroundWorkerTaskList.WorkerSupportsCancellation = true;
      this.backgroundWorkerTaskList.DoWork += this.backgroundWorkerTaskList_DoWork;
      if (!this.backgroundWorkerTaskList.IsBusy)
      {
        this.backgroundWorkerTaskList.RunWorkerAsync();
      }
    }

    #region events

    /// <summary>
    /// Joins the names of the marked tasks with ", " and puts Strings.RunningTasks and a space in
    /// front, so tasks A and B give RunningTasks + " A, B". The finally sets the event even if the
    /// loop throws, so the Wait in Page_Loaded cannot block forever. In that case TaskList holds
    /// only the names joined so far, without the prefix.
    /// </summary>
    private void backgroundWorkerTaskList_DoWork(object sender, DoWorkEventArgs e)
    {
      try
      {
        foreach (BaseTask task in TasksToExecute.MarkedForExecution)
        {
          // TaskList is empty only before the first name, so every name except the first gets a
          // separator in front.
          if (this.TaskList != string.Empty)
          {
            this.TaskList += ", ";
          }

          this.TaskList += task.Name;
        }

        this.TaskList = Strings.RunningTasks + " " + this.TaskList;
      }
      finally
      {
        this.taskListBuilt.Set();
      }
    }

    /// <summary>
    /// Sets up the toolbar and buttons, starts the stopwatch and blocks the UI thread until the
    /// summary text exists, then logs it. It then chooses between direct processing and boot
    /// preparation. Outside the AmIPE/AmIBlueCon case, every branch except TotalErase returns after
    /// the first marked task. With no marked tasks, nothing is started.
    /// </summary>
    private void Page_Loaded(object sender, RoutedEventArgs e)
    {
      // An ArgumentOutOfRangeException thrown here is swallowed. Setup lines after the one that
      // threw are skipped, but the run still starts.
      try
      {
        ToolbarControl.SetTitle(Strings.ProgressTitle);
        ToolbarControl.SetExplanation(Strings.DescProgress);
        ToolbarControl.ShowControls(false);

        this.FinishButton.Visibility = Visibility.Collapsed;
        this.AbortButton.Visibility = Visibility.Visible;
        this.chkOptions.IsChecked = _automaticlShutdownAfterExecution;
      }
      catch (ArgumentOutOfRangeException)
      {
      }

      // The stopwatch starts before the Wait, so the time spent building the task list counts
      // toward the duration shown.
      this.duration.Start();
      // Blocks the UI thread until the worker signals the event, which its finally always does.
      this.taskListBuilt.Wait();
      this.model.UpdateLogDatagridRow(this.TaskList, true);

      // When either helper returns true, boot preparation is never taken and processing starts
      // directly. Analyze-only comes from the chooser's checkbox, with null counting as false.
      // Solid erase applies when SolidEraseTB is visible or the selected method's Name equals
      // Strings.Method_SolidErase.
      if (FunctionNano.Helper.AmIPE() || FunctionNano.Helper.AmIBlueCon())
      {
        this.chkOptions.Content = Strings.ShutDownNoSave;
        this.StartProcessing(MethodChooserPage.MethodChooser.chkAnalyzeOnly.IsChecked.GetValueOrDefault(), MethodChooserPage.MethodChooser.SolidEraseTB.Visibility == Visibility.Visible || ((Constants.TMethod)MethodChooserPage.MethodChooser.SetCurrentMethod.SelectedItem).Name == Strings.Method_SolidErase);
        return;
      }

      foreach (BaseTask task in TasksToExecute.MarkedForExecution)
      {
        // With TotalErase set, every iteration calls PreparePE. Its IsBusy guard keeps the worker
        // to a single run.
        if (SettingClass.TotalErase)
        {
          this.PreparePE();
        }
        else
        {
          // For a disk-erase first task, the first selected object that sits on a disk with an
          // offline-only partition, or is offline-only itself, switches to boot preparation
          // instead of processing.
          if (task is DiskEraseTask)
          {
            foreach (XmlFileSystemObject f in task.UserSelectedFileSystemObjects)
            {
              if (this.IsSystemDriveContainedOnDisk(f))
              {
                this.PreparePE();
                return;
              }

              if (f.IsOnlyDestructableOffline)
              {
                this.PreparePE();
                return;
              }
            }

            // These are the same two flags the other branches pass inline. The chooser's checkbox
            // being null counts as analyze-only false.
            bool analyseOnly = MethodChooserPage.MethodChooser.chkAnalyzeOnly.IsChecked.GetValueOrDefault();
            bool isSolidErase = MethodChooserPage.MethodChooser.SolidEraseTB.Visibility == Visibility.Visible || ((Constants.TMethod)MethodChooserPage.MethodChooser.SetCurrentMethod.SelectedItem).Name == Strings.Method_SolidErase;

            this.StartProcessing(analyseOnly, isSolidErase);
            return;
          }
          else
          {
            // A first task of any other type starts processing directly. Later marked tasks are
            // not inspected here, because StartProcessing handles the whole collection.
            this.StartProcessing(MethodChooserPage.MethodChooser.chkAnalyzeOnly.IsChecked.GetValueOrDefault(), MethodChooserPage.MethodChooser.SolidEraseTB.Visibility == Visibility.Visible || ((Constants.TMethod)MethodChooserPage.MethodChooser.SetCurrentMethod.SelectedItem).Name == Strings.Method_SolidErase);
            return;
          }
        }
      }
    }

    /// <summary>
    /// For a whole disk, finds the grid whose first row belongs to the same DiskId and returns true
    /// if any of its rows is offline-only. For any other object it returns that object's own
    /// IsOnlyDestructableOffline. Any exception is logged and gives false, so Page_Loaded then
    /// falls through to its remaining checks.
    /// </summary>
    private bool IsSystemDriveContainedOnDisk(XmlFileSystemObject o)
    {
      try
      {
        // check if this drive ist a harddisk. then we need all Drives to Check...
        if (o.ObjectType == XmlFileSystemObjectType.Disk)
        {
          // Each DataGrid found under DriveList.drives is taken to list the partitions of one
          // disk.
          List<DataGrid> grids = Helper.GetVisualChildCollection<DataGrid>(DriveList.drives);

          if (grids != null)
            foreach (DataGrid dataGrid in grids)
            {
              if (dataGrid != null)
              {
                // The first row decides which disk a grid shows. Its Item's DiskId is compared
                // with the object's.
                XmlFileSystemObject firstItem = ((SafeEraseGUI.UI.Controls.Support.DiskPartition)dataGrid.Items[0]).Item;
                if (firstItem != null)
                {
                  if (firstItem.DiskId == o.DiskId)
                  {
                      foreach (var item in dataGrid.Items)
                    {
                      // Rows whose Item is null count as not offline-only because of the
                      // null-conditional comparison with true.
                      if (((SafeEraseGUI.UI.Controls.Support.DiskPartition)item).Item?.IsOnlyDestructableOffline == true)
                      {
                        return true;
                      }
                    }
                  }
                }
              }
            }
        }
        else
        {
          if (o.IsOnlyDestructableOffline)
          {
            return true;
          }
        }

        return false;
      }
      catch (Exception ex)
      {
        FunctionNano.Helper.LogException(ex);
        return false;
      }
    }

    /// <summary>
    /// Starts the boot-preparation worker unless it is already running. On a non-Windows
    /// OperatingSystem nothing starts, and the page stays in its in-progress state.
    /// </summary>
    public void PreparePE()
    {
      if (!this.backgroundWorker.IsBusy)
      {
        if (OperatingSystem.IsWindows())
        {
          this.backgroundWorker.RunWorkerAsync();
        }
      }
    }

    /// <summary>
    /// Can be called from any thread. Each change is posted to the dispatcher at Render priority
    /// instead of touching controls directly. A progress of -1 leaves the bar alone and a null
    /// status leaves the text alone, but a log row is always added. BeginInvoke does not wait, and
    /// the posts run in the order they were queued.
    /// </summary>
    private void StatusUpdate(double progress, string status, string logStatus, bool success)
    {
      if (progress != -1)
      {
        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render,
            new Action(delegate { this.Progress.Value = progress; }));
      }

      if (status != null)
      {
        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render,
            new Action(delegate { this.txtStatus.Text = status; }));
      }

      this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render,
          new Action(delegate { this.model.UpdateLogDatagridRow(logStatus, success); }));
    }
    /// <summary>
    /// Runs on the worker thread. Dispatcher.Invoke waits until the chooser's selected method,
    /// which can only be read on the UI thread, is stored as its ToString text in
    /// SettingClass.MethodForPE, so the value is set before the steps below run. StartProcessing
    /// parses that text back when AmIPE returns true.
    /// </summary>
    private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
    {
      this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new Action(delegate { SettingClass.MethodForPE = MethodChooserPage.MethodChooser.SelectedMethod.ToString(); }));

      ActionSerializable.SaveDeleteList();

      // The bar jumps to 5 before boot preparation begins. InterfaceCallback then raises it in
      // steps of 20.
      this.StatusUpdate(5, Strings.StartPrepareBoot, Strings.StartPrepareBoot, true);

      // The callback is attached only for the duration of PrepareBootEnvironment and detached
      // after it returns, so later service callbacks do not reach this page.
      ServiceInterface._interfaceCallback += this.InterfaceCallback;

      // peparing Boot
      string baseDirectory = AppContext.BaseDirectory;
      // A null base directory or a null folder both leave result false, which the completed
      // handler shows as a failure.
      if (baseDirectory != null)
      {
        // AppContext.BaseDirectory ends with a separator, so DirectoryName gives the directory
        // itself: "C:\App\" becomes "C:\App".
        string folder = new FileInfo(baseDirectory)?.DirectoryName;
        this.result = (folder != null) && ServiceInterface.PrepareBootEnvironment(folder);
      }
      else
      {
        this.result = false;
      }

      ServiceInterface._interfaceCallback -= this.InterfaceCallback;
    }

    /// <summary>
    /// Maps each service action to a fixed bar step: prepare 20, mount 40, copy 60, unmount 80,
    /// ready 100. Each step comes with matching status and log text, and other actions are ignored.
    /// It returns 0 in every case. Once UserCancelOperation is set, it returns before reporting, so
    /// no more progress appears after a cancel. It may run on any thread, so it reports only
    /// through StatusUpdate.
    /// </summary>
    private int InterfaceCallback(ServiceInterface.ServiceAction currentaction, int progress, string data)
    {
      if (UserCancelOperation)
      {
        return 0;
      }

      if (currentaction == ServiceInterface.ServiceAction.PrepareRecoveryWim)
      {
        this.StatusUpdate(20, Strings.PrepareBoot, Strings.PrepareBoot, true);
      }

      if (currentaction == ServiceInterface.ServiceAction.MountRecoveryWim)
      {
        this.StatusUpdate(40, Strings.LoadBoot, Strings.LoadBoot, true);
      }

      if (currentaction == ServiceInterface.ServiceAction.CopySafeEraseToRecoveryWim)
      {
        // The step text is a format string filled with Globals.ProductName. The same text goes to
        // both the status line and the log.
        string s = string.Format(Strings.AddQUALERIO, Globals.ProductName);
        this.StatusUpdate(60, s, s, true);
      }

      if (currentaction == ServiceInterface.ServiceAction.UnmountRecoveryWim)
      {
        this.StatusUpdate(80, Strings.UnloadBoot, Strings.UnloadBoot, true);
      }

      if (currentaction == ServiceInterface.ServiceAction.RecoveryReady)
      {
        this.StatusUpdate(100, Strings.FinishedBoot, Strings.FinishedBoot, true);
      }

      return 0;
    }

    /// <summary>
    /// Everything runs in one dispatcher post because the worker raises this event off the UI
    /// thread. Buttons are swapped, the bar is hidden and the elapsed time is written. A cancel
    /// wins over a true result: success requires result true and no cancel, and only success asks
    /// for a restart.
    /// </summary>
    private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new Action(delegate
          {
            this.FinishButton.Visibility = Visibility.Visible;
            this.chkOptions.Visibility = Visibility.Collapsed;
            this.AbortButton.Visibility = Visibility.Collapsed;
            this.Progress.Visibility = Visibility.Hidden;

            this.duration.Stop();
            TimeSpan t = this.duration.Elapsed;

            // Only units from the largest nonzero one down to seconds are shown. An elapsed
            // 0:02:07 gives " " + duration + " 2 " + Minutes + " 7 " + Seconds, while 1:00:05
            // still shows "0" minutes between hours and seconds.
            if (t.Days != 0)
            {
              this.txtTimeLeft.Text = " " + Strings.duration;
              this.txtTimeLeft.Text = this.txtTimeLeft.Text + " " + t.Days;
              this.txtTimeLeft.Text = this.txtTimeLeft.Text + " " + Strings.Days;
              this.txtTimeLeft.Text = this.txtTimeLeft.Text + " " + t.Hours;
              this.txtTimeLeft.Text = this.txtTimeLeft.Text + " " + Strings.Hours;
              this.txtTimeLeft.Text = this.txtTimeLeft.Text + " " + t.Minutes;
              this.txtTimeLeft.Text = this.txtTimeLeft.Text + " " + Strings.Minutes;
              this.txtTimeLeft.Text = this.txtTimeLeft.Text + " " + t.Seconds;
              this.txtTimeLeft.Text = this.txtTimeLeft.Text + " " + Strings.Seconds;
            }
            else if (t.Hours != 0)
            {
              this.txtTimeLeft.Text = " " + Strings.duration;
              this.txtTimeLeft.Text = this.txtTimeLeft.Text + " " + t.Hours;
              this.txtTimeLeft.Text = this.txtTimeLeft.Text + " " + Strings.Hours;
              this.txtTimeLeft.Text = this.txtTimeLeft.Text + " " + t.Minutes;
              this.txtTimeLeft.Text = this.txtTimeLeft.Text + " " + Strings.Minutes;
              this.txtTimeLeft.Text = this.txtTimeLeft.Text + " " + t.Seconds;
              this.txtTimeLeft.Text = this.txtTimeLeft.Text + " " + Strings.Seconds;
            }
            else if (t.Minutes != 0)
            {
              this.txtTimeLeft.Text = " " + Strings.duration;
              this.txtTimeLeft.Text = this.txtTimeLeft.Text + " " + t.Minutes;
              this.txtTimeLeft.Text = this.txtTimeLeft.Text + " " + Strings.Minutes;
              this.txtTimeLeft.Text = this.txtTimeLeft.Text + " " + t.Seconds;
              this.txtTimeLeft.Text = this.txtTimeLeft.Text + " " + Strings.Seconds;
            }
            else
            {
              this.txtTimeLeft.Text = " " + Strings.duration;
              this.txtTimeLeft.Text = this.txtTimeLeft.Text + " " + t.Seconds;
              this.txtTimeLeft.Text = this.txtTimeLeft.Text + " " + Strings.Seconds;
            }

            // The success path shows the OK icon and Strings.Successful, then offers the restart
            // prompt.
            if (this.result && !UserCancelOperation)
            {
              this.MainStateImageOK.Visibility = Visibility.Visible;
              this.txtStatus.Text = Strings.Successful;
              this.AskForRestart();
            }
            else
            {
              // A failure without a cancel adds a failed PreparingPEFailed row. A cancel shows the
              // warning icon and logs CancelledByUser as a successful row.
              if (!UserCancelOperation)
              {
                this.MainStateImageError.Visibility = Visibility.Visible;
                this.model.UpdateLogDatagridRow(Strings.PreparingPEFailed, false);
                this.txtStatus.Text = Strings.ProcessingFailed;
              }
              else
              {
                this.MainStateImageWarning.Visibility = Visibility.Visible;
                this.txtStatus.Text = Strings.CancelledByUser;
                this.model.UpdateLogDatagridRow(Strings.CancelledByUser, true);
              }
            }
          }));
    }

    /// <summary>
    /// Only a true dialog result restarts. shutdown.exe gets -r to restart, -f to force
    /// applications closed, -t 10 for a ten-second delay and -c for a quoted comment. The quotes
    /// keep a reason with spaces as one argument. A null from Process.Start, which means no new
    /// process was started, is only logged.
    /// </summary>
    private void AskForRestart()
    {
      CustomMessageWindow w = new CustomMessageWindow(Strings.RestartAndStartPEQuestion, false, true);
      if (w.ShowDialog() == true)
      {
        string reason = string.Format(Strings.RestartRequestedByVelmeLio, Globals.ProductName);

        if (Process.Start("shutdown.exe", "-r -f -t 10 -c \"" + reason + "\"") == null)
        {
          ServiceInterface.WriteToLog("unable to shutdown PC");
        }
      }
    }

    #region Start

    /// <summary>
    /// Counts children per group before starting. Disk-erase and file-deletion tasks add one per
    /// selected object. Free-space tasks add objects × enabled sub-steps, where free space counts
    /// only for an administrator: two drives with cluster tips and MFT on add 4. Tasks under the
    /// internet or Windows/apps parents add one each. The counts feed both progress formulas and
    /// the "x of y" text.
    /// </summary>
    public void StartProcessing(bool onlyAnalyze, bool isSolidErase)
    {
      int there_is_a_parent_task_with_children = 0;
      int there_is_a_parent_task_with_children_internet = 0;
      int there_is_a_parent_task_with_children_ws_app = 0;

      foreach (BaseTask task in TasksToExecute.MarkedForExecution)
      {
        if (task is DiskEraseTask || task is DeleteFilesFoldersTask)
        {
          this.childTaskCountOther += task.UserSelectedFileSystemObjects.Count;
          there_is_a_parent_task_with_children = 1;
        }

        if (task is FreeSpaceWipingTask)
        {
          int counter = 0;
          if (SettingClass.EraseClusterTips)
          {
            counter++;
          }

          if (SettingClass.EraseMFT)
          {
            counter++;
          }

          if (SettingClass.EraseFreeSpace && FunctionNano.Helper.UserIsAdministrator)
          {
            counter++;
          }

          this.childTaskCountOther += task.UserSelectedFileSystemObjects.Count * counter;
          there_is_a_parent_task_with_children = 1;
        }

        if (task.Parent is DeleteInternetFilesTask)
        {
          this.childTaskCountInternet++;
          there_is_a_parent_task_with_children_internet = 1;
        }

        if (task.Parent is DeleteWindowsAndAppFilesTask)
        {
          this.childTaskCountWinApp++;
          there_is_a_parent_task_with_children_ws_app = 1;
        }
      }

      // Each flag is 0 or 1, so the sum is the number of non-empty groups. Two internet children
      // plus one disk-erase task give 2.
      this.mainTaskCount = there_is_a_parent_task_with_children_ws_app + there_is_a_parent_task_with_children_internet + there_is_a_parent_task_with_children;

      var Collection = TasksToExecute.MarkedForExecution;
      var IsAutomaticCreatedCollection = TasksToExecute.IsAutomaticCreatedCollection;
      var Method = MethodChooserPage.MethodChooser.SelectedMethod;
      // When AmIPE returns true, the method comes from MethodForPE instead of the chooser. That
      // text is an ESafeEraseMethode member's ToString, so Enum.Parse turns it back into the same
      // member.
      if (FunctionNano.Helper.AmIPE())
      {
        Method = (NativeMethods.ESafeEraseMethode)Enum.Parse(typeof(NativeMethods.ESafeEraseMethode), SettingClass.MethodForPE);
      }
      this.Start(Collection, Method, IsAutomaticCreatedCollection, onlyAnalyze, _automaticlShutdownAfterExecution, isSolidErase);
    }

    /// <summary>
    /// Set by every Start. Controller_EngineFinished keeps TasksToExecute when it is true.
    /// </summary>
    public static bool AnalyseOnly { get; set; }

    /// <summary>
    /// Stores the flags into the statics, clears the cancel flag and subscribes to both Controller
    /// events before Controller.Start, so no event raised during start-up is missed. Only an
    /// ArgumentNullException from Controller.Start is handled here: it is logged, the handlers are
    /// detached and the page shows its error state with the finish button.
    /// </summary>
    public void Start(Collection<BaseTask> actionsToDo, NativeMethods.ESafeEraseMethode method, bool isAutoClean, bool onlyAnalyze, bool automaticlShutdownAfterExecution, bool isSolidErase)
    {
      AnalyseOnly = onlyAnalyze;
      _automaticlShutdownAfterExecution = automaticlShutdownAfterExecution;

      UserCancelOperation = false;

      Controller.EngineProgressMessage += this.Controller_EngineProgressMessage;
      Controller.EngineFinished += this.Controller_EngineFinished;

      // When AutomaticSaveReports is on, Controller.Start is asked to create the report, and
      // Controller_EngineFinished skips its own save logic.
      bool createprotocol = SettingClass.AutomaticSaveReports;

      try
      {
        Controller.Start(actionsToDo, method, onlyAnalyze, createprotocol, string.Empty, isAutoClean, isSolidErase);
      }
      catch (ArgumentNullException e)
      {
        FunctionNano.Helper.LogException(e);
        // No finish event follows, so the handlers added above are removed here.
        Controller.EngineProgressMessage -= this.Controller_EngineProgressMessage;
        Controller.EngineFinished -= this.Controller_EngineFinished;
        this.FinishButton.Visibility = Visibility.Visible;
        this.AbortButton.Visibility = Visibility.Collapsed;
        this.Progress.Visibility = Visibility.Hidden;
        this.MainStateImageError.Visibility = Visibility.Visible;
        this.txtStatus.Text = Strings.EndsWithErrors;
      }
    }

    /// <summary>
    /// Touches WPF controls directly, so it has to run on the UI thread. Under the lock it handles
    /// the report, buttons, icon and duration, then detaches both handlers. It clears the tasks
    /// unless analyse-only, may shut down, and finally either closes the main window or raises
    /// ExecutionFinished.
    /// </summary>
    private void Controller_EngineFinished(object sender, Controller.EngineProgressEventArgs e)
    {
      ServiceInterface.WriteToLog("Controller_EngineFinished start");
      lock (LockObject)
      {
        this.FinishButton.Visibility = Visibility.Visible;
        this.chkOptions.Visibility = Visibility.Collapsed;

        // The overall percentage is set to 100 here, but the bar itself is hidden a few lines
        // below rather than updated.
        this.ProgressPercentageTotal = 100;

        // Runs only when automatic saving is off. AmIPE without a reports folder gets neither a
        // save nor a button. Automatic shutdown, or AmIPE with a folder, saves at once. Any other
        // case shows the Save button for the user.
        if (!SettingClass.AutomaticSaveReports)
        {
          if (FunctionNano.Helper.AmIPE() && SettingClass.ReportsFolder == string.Empty)
          {
            // no savebutton
          }
          else if (_automaticlShutdownAfterExecution || (FunctionNano.Helper.AmIPE() && SettingClass.ReportsFolder != string.Empty))
          {
            this.SaveReport();
          }
          else
          {
            this.SaveButton.Visibility = Visibility.Visible;
          }
        }

        this.AbortButton.Visibility = Visibility.Collapsed;
        this.Progress.Visibility = Visibility.Hidden;

        // TotalErase is reset here for every run, analyse-only or not. It is reset again below
        // when tasks are cleared.
        SettingClass.TotalErase = false;

        // errors is compared as text with the string ItemCount. Three items, three failed messages
        // and Result false give the error icon. Some errors with Result true give the warning
        // icon, and none with Result true give OK. Result false with fewer errors than items shows
        // no icon.
        if (this.errors.ToString() == e.Progress.ItemCount && !e.Progress.Result)
        {
          this.MainStateImageError.Visibility = Visibility.Visible;
        }
        else if (this.errors != 0 && e.Progress.Result)
        {
          this.MainStateImageWarning.Visibility = Visibility.Visible;
        }
        else if (this.errors == 0 && e.Progress.Result)
        {
          this.MainStateImageOK.Visibility = Visibility.Visible;
        }

        this.txtStatus.Text = e.Progress.CurrentStatus;

        this.duration.Stop();
        TimeSpan t = this.duration.Elapsed;

        if (t.Days != 0)
        {
          this.txtTimeLeft.Text = " " + Strings.duration;
          this.txtTimeLeft.Text = this.txtTimeLeft.Text + " " + t.Days;
          this.txtTimeLeft.Text = this.txtTimeLeft.Text + " " + Strings.Days;
          this.txtTimeLeft.Text = this.txtTimeLeft.Text + " " + t.Hours;
          this.txtTimeLeft.Text = this.txtTimeLeft.Text + " " + Strings.Hours;
          this.txtTimeLeft.Text = this.txtTimeLeft.Text + " " + t.Minutes;
          this.txtTimeLeft.Text = this.txtTimeLeft.Text + " " + Strings.Minutes;
          this.txtTimeLeft.Text = this.txtTimeLeft.Text + " " + t.Seconds;
          this.txtTimeLeft.Text = this.txtTimeLeft.Text + " " + Strings.Seconds;
        }
        else if (t.Hours != 0)
        {
          this.txtTimeLeft.Text = " " + Strings.duration;
          this.txtTimeLeft.Text = this.txtTimeLeft.Text + " " + t.Hours;
          this.txtTimeLeft.Text = this.txtTimeLeft.Text + " " + Strings.Hours;
          this.txtTimeLeft.Text = this.txtTimeLeft.Text + " " + t.Minutes;
          this.txtTimeLeft.Text = this.txtTimeLeft.Text + " " + Strings.Minutes;
          this.txtTimeLeft.Text = this.txtTimeLeft.Text + " " + t.Seconds;
          this.txtTimeLeft.Text = this.txtTimeLeft.Text + " " + Strings.Seconds;
        }
        else if (t.Minutes != 0)
        {
          this.txtTimeLeft.Text = " " + Strings.duration;
          this.txtTimeLeft.Text = this.txtTimeLeft.Text + " " + t.Minutes;
          this.txtTimeLeft.Text = this.txtTimeLeft.Text + " " + Strings.Minutes;
          this.txtTimeLeft.Text = this.txtTimeLeft.Text + " " + t.Seconds;
          this.txtTimeLeft.Text = this.txtTimeLeft.Text + " " + Strings.Seconds;
        }
        else
        {
          this.txtTimeLeft.Text = " " + Strings.duration;
          this.txtTimeLeft.Text = this.txtTimeLeft.Text + " " + t.Seconds;
          this.txtTimeLeft.Text = this.txtTimeLeft.Text + " " + Strings.Seconds;
        }

        // Detaches this page so later engine runs do not call into it.
        Controller.EngineProgressMessage -= this.Controller_EngineProgressMessage;
        Controller.EngineFinished -= this.Controller_EngineFinished;

        // Analyse-only runs leave TasksToExecute as it is, so the marked tasks stay available
        // after the run.
        if (!AnalyseOnly)
        {
          TasksToExecute.Clear();

          // deleting config-object
          SettingClass.TotalErase = false;
        }

        // Shuts down only when the option is set and the user did not cancel.
        if (_automaticlShutdownAfterExecution && !UserCancelOperation)
        {
          this.ShutDownComputer();
        }

        // When the main window is flagged and AutomaticClose is on, SaveReport runs here
        // regardless of the branch above and the window closes. ExecutionFinished is not raised in
        // that case.
        if ((MainWindow.main?.CloseMeWhenFinishClicked == true) && SettingClass.AutomaticClose)
        {
          this.SaveReport();

          MainWindow.main.Close();
        }
        else
        {
          this.InvokeExecutionFinished(new EventArgs());
        }
      }
      ServiceInterface.WriteToLog("Controller_EngineFinished end");
    }

    /// <summary>
    /// AmIBlueCon is checked first, so it wins when both helpers return true and wpeutil.exe
    /// shutdown runs. AmIPE alone only closes the main window. Otherwise shutdown.exe powers off
    /// with -s, forced, after ten seconds, with a quoted comment built from the product name.
    /// </summary>
    private void ShutDownComputer()
    {
      if (FunctionNano.Helper.AmIBlueCon())
      {
        Process.Start("wpeutil.exe", "shutdown");
      }
      else if (FunctionNano.Helper.AmIPE())
      {
        MainWindow.main?.Close();
      }
      else
      {
        Process.Start("shutdown.exe", string.Format("-s -f -t 10 -c \"{0}\"", string.Format(Strings.ShutdownRequestedByVelmeLio, Globals.ProductName)));
      }
    }

    /// <summary>
    /// Works out which child is being processed and the overall percentage, then sets status,
    /// remaining-time text and log rows, all under the lock. Automatically created collections go
    /// through getValuesForClean, which also sets the bar. Other collections are handled inline,
    /// and the task reported is picked by TaskCount.
    /// </summary>
    private void Controller_EngineProgressMessage(object sender, Controller.EngineProgressEventArgs e)
    {
      lock (LockObject)
      {
        int countOfTaskInChildren = 0;
        int currentChildTask = 0;
        // getValuesForClean sets the bar and status itself. Only its return value is used here,
        // for the "x of y" text.
        if (TasksToExecute.IsAutomaticCreatedCollection)
        {
          // Automatisch aus den SettingsConfig.cs generiert
          int childTaskForClean = this.getValuesForClean(e);
          if (childTaskForClean > currentChildTask)
          {
            currentChildTask = childTaskForClean;
          }
        }
        else
        {
          // angeklickten parents erstellt
          // TaskCount is 1-based, so the task being reported is at TaskCount - 1 in
          // MarkedForExecution.
          BaseTask task = TasksToExecute.MarkedForExecution[e.Progress.TaskCount - 1];
          // The parent is checked before the task's own type, so a child of either group is
          // numbered by TaskCount - 1 rather than by matching objects.
          BaseTask parent = task.Parent;
          if (parent is DeleteWindowsAndAppFilesTask)
          {
            countOfTaskInChildren = this.childTaskCountWinApp;
            this.currentChildTaskNumber = e.Progress.TaskCount - 1;
            currentChildTask = this.currentChildTaskNumber;
          }
          else if (parent is DeleteInternetFilesTask)
          {
            countOfTaskInChildren = this.childTaskCountInternet;
            this.currentChildTaskNumber = e.Progress.TaskCount - 1;
            currentChildTask = this.currentChildTaskNumber;
          }
          else if (task is DiskEraseTask)
          {
            // The position is the index of the first selected object whose ObjectName occurs in
            // CurrentObject. If none matches, the local stays 0 for the text, while
            // currentChildTaskNumber keeps its previous value for the percentage.
            countOfTaskInChildren = this.childTaskCountOther;
            foreach (XmlFileSystemObject o in task.UserSelectedFileSystemObjects)
            {
              if (e.Progress.CurrentObject.Contains(o.ObjectName))
              {
                this.currentChildTaskNumber = task.UserSelectedFileSystemObjects.IndexOf(o);
                currentChildTask = this.currentChildTaskNumber;
                break;
              }
            }
          }
          else if (task is DeleteFilesFoldersTask)
          {
            if (e.Progress.CurrentObject != null)
            {
              countOfTaskInChildren = this.childTaskCountOther;
              foreach (XmlFileSystemObject o in task.UserSelectedFileSystemObjects)
              {
                // A file matches only when its ObjectPath followed by a backslash occurs in
                // CurrentObject. Any other object matches on its bare ObjectPath.
                if (o.ObjectType == XmlFileSystemObjectType.File)
                {
                  if (e.Progress.CurrentObject.Contains(o.ObjectPath + @"\"))
                  {
                    this.currentChildTaskNumber = task.UserSelectedFileSystemObjects.IndexOf(o);
                    currentChildTask = this.currentChildTaskNumber;
                    break;
                  }
                }
                else
                {
                  if (e.Progress.CurrentObject.Contains(o.ObjectPath))
                  {
                    this.currentChildTaskNumber = task.UserSelectedFileSystemObjects.IndexOf(o);
                    currentChildTask = this.currentChildTaskNumber;
                    break;
                  }
                }
                // Reached only when the type-specific test above did not match, so for a file the
                // bare ObjectPath is accepted here as well.
                if (e.Progress.CurrentObject.Contains(o.ObjectPath))
                {
                  this.currentChildTaskNumber = task.UserSelectedFileSystemObjects.IndexOf(o);
                  currentChildTask = this.currentChildTaskNumber;
                  break;
                }
              }
            }
          }
          else if (task is FreeSpaceWipingTask)
          {
            // The object is found by DiskId. Empty and enumerating statuses leave the position as
            // it was. Each object owns countOfTaskInChildren / Count consecutive slots, and the
            // status text picks the slot within them. With all three sub-steps on, two drives and
            // nothing else counted, the second drive in its MFT step gets 1 + 1 × 3 = 4.
            countOfTaskInChildren = this.childTaskCountOther;
            foreach (XmlFileSystemObject o in task.UserSelectedFileSystemObjects)
            {
              if (e.Progress.DiskId == o.DiskId)
              {
                if ( e.Progress.CurrentStatus != "" &&
                    e.Progress.CurrentStatus != Strings.EnumeratingClusterTips &&
                    e.Progress.CurrentStatus != Strings.EnumeratingFATRecords &&
                    e.Progress.CurrentStatus != Strings.EnumeratingMFTRecords &&
                    e.Progress.CurrentStatus != Strings.EnumeratingFreeSpace)
                {
                  // All three sub-steps: a status containing "Cluster"/"cluster" is slot 0, "MFT"
                  // or "FAT" is slot 1, and anything else is slot 2.
                  if (FreeSpaceWipingTask.Parameter.EraseClusterTips &&
                      FreeSpaceWipingTask.Parameter.EraseMFTRecords &&
                      FreeSpaceWipingTask.Parameter.EraseFreeSpace)
                  {
                    if (e.Progress.CurrentStatus.Contains("Cluster") ||
                        e.Progress.CurrentStatus.Contains("cluster"))
                    {
                      this.currentChildTaskNumber = task.UserSelectedFileSystemObjects.IndexOf(o)* (countOfTaskInChildren / task.UserSelectedFileSystemObjects.Count);
                    }
                    else if (e.Progress.CurrentStatus.Contains("MFT") || e.Progress.CurrentStatus.Contains("FAT"))
                    {
                      this.currentChildTaskNumber =  1 + (task.UserSelectedFileSystemObjects.IndexOf(o) * (countOfTaskInChildren / task.UserSelectedFileSystemObjects.Count));
                    }
                    else
                    {
                      this.currentChildTaskNumber = 2 + (task.UserSelectedFileSystemObjects.IndexOf(o) * (countOfTaskInChildren / task.UserSelectedFileSystemObjects.Count));
                    }
                  }
                  else if (FreeSpaceWipingTask.Parameter.EraseClusterTips &&
                          FreeSpaceWipingTask.Parameter.EraseMFTRecords &&
                          !FreeSpaceWipingTask.Parameter.EraseFreeSpace)
                  {
                    if (e.Progress.CurrentStatus.Contains("Cluster") ||
                        e.Progress.CurrentStatus.Contains("cluster"))
                    {
                      this.currentChildTaskNumber = task.UserSelectedFileSystemObjects.IndexOf(o) * (countOfTaskInChildren / task.UserSelectedFileSystemObjects.Count);
                    }
                    else if (e.Progress.CurrentStatus.Contains("MFT") || e.Progress.CurrentStatus.Contains("FAT"))
                    {
                      this.currentChildTaskNumber = 1 + (task.UserSelectedFileSystemObjects.IndexOf(o) * (countOfTaskInChildren / task.UserSelectedFileSystemObjects.Count));
                    }
                    else
                    {
                      this.currentChildTaskNumber = (task.UserSelectedFileSystemObjects.IndexOf(o) * (countOfTaskInChildren / task.UserSelectedFileSystemObjects.Count));
                    }
                  }
                  else if (FreeSpaceWipingTask.Parameter.EraseClusterTips ||
                          FreeSpaceWipingTask.Parameter.EraseMFTRecords)
                  {
                    if (FreeSpaceWipingTask.Parameter.EraseFreeSpace)
                    {
                      if (e.Progress.CurrentStatus.Contains("Cluster") ||
                          e.Progress.CurrentStatus.Contains("cluster"))
                      {
                        this.currentChildTaskNumber = task.UserSelectedFileSystemObjects.IndexOf(o) * (countOfTaskInChildren / task.UserSelectedFileSystemObjects.Count);
                      }
                      else if (e.Progress.CurrentStatus.Contains("MFT") || e.Progress.CurrentStatus.Contains("FAT"))
                      {
                        this.currentChildTaskNumber = task.UserSelectedFileSystemObjects.IndexOf(o) * (countOfTaskInChildren / task.UserSelectedFileSystemObjects.Count);
                      }
                      else
                      {
                        this.currentChildTaskNumber = 1 + (task.UserSelectedFileSystemObjects.IndexOf(o) * (countOfTaskInChildren / task.UserSelectedFileSystemObjects.Count));
                      }
                    }
                  }
                }
                // Copied even when the status was filtered out, so the previous position is
                // reused. The loop stops at the first object with a matching DiskId.
                currentChildTask = this.currentChildTaskNumber;
                break;
              }
            }
          }
          else
          {
              // Any other task type is numbered by the first selected object whose ObjectName
              // occurs in CurrentObject.
              countOfTaskInChildren = this.childTaskCountOther;
            foreach (XmlFileSystemObject o in task.UserSelectedFileSystemObjects)
            {
              if (e.Progress.CurrentObject.Contains(o.ObjectName))
              {
                this.currentChildTaskNumber = task.UserSelectedFileSystemObjects.IndexOf(o);
                currentChildTask = this.currentChildTaskNumber;
                break;
              }
            }
          }

          // Skips the recomputation when either divisor is zero, which avoids dividing by zero and
          // leaves ProgressPercentageTotal at its last value.
          if ((countOfTaskInChildren != 0 && this.mainTaskCount != 0))
          {
            // The current child's own percentage is scaled into its slot, and the finished
            // children are added. With one group and four children, child 2 at 50% gives 50/1/4 =
            // 12 plus 2 × 25 = 62. A message with 0 or less reuses the bar's current value as the
            // child's percentage. All division is integer division.
            this.ProgressPercentageTotal = (e.Progress.ProgressInPercent > 0 ? e.Progress.ProgressInPercent : (int)this.Progress.Value) / this.mainTaskCount / countOfTaskInChildren + (this.currentChildTaskNumber * (100 / this.mainTaskCount / countOfTaskInChildren));

          }

          this.Progress.Value = this.ProgressPercentageTotal;
          // The bar is never shown below 4 while processing runs.
          if (this.Progress.Value < 4)
          {
            this.Progress.Value = 4;
          }
        }

        this.txtStatus.Text = e.Progress.CurrentTaskName;

        // The position text is Strings.For, then the one-based child number, then Strings.of and
        // the sum of all three counters. Child index 1 of five gives For + "2 " + of + " 5", with
        // no space added after For.
        if (e.Progress.TimeLeft != null)
        {
          string timeLeft = e.Progress.TimeLeft;
          int childTaskNumber = currentChildTask + 1;
          int childTaskTotal = this.childTaskCountWinApp + this.childTaskCountInternet + this.childTaskCountOther;
          string positionText = Strings.For + childTaskNumber.ToString() + " " + Strings.of + " " + childTaskTotal.ToString();

          // A time containing a digit gets Strings.left. Other non-empty text is shown as it is.
          // An empty time shows CalculatingRemainingTime while objects are being deleted, clears
          // the field on Strings.Start, and otherwise shows the status text in the time field.
          if (timeLeft.Any(char.IsDigit))
          {
            this.txtTimeLeft.Text = e.Progress.TimeLeft + " " + Strings.left + positionText;
          }
          else if (timeLeft != string.Empty)
          {
            this.txtTimeLeft.Text = e.Progress.TimeLeft + positionText;
          }
          else if ((e.Progress.CurrentStatus == Strings.DeletingObjects) ||
                   (e.Progress.CurrentStatus == Strings.DeletingObject))
          {
            this.txtTimeLeft.Text = Strings.CalculatingRemainingTime + positionText;
          }
          else if (e.Progress.CurrentStatus == Strings.Start)
          {
            this.txtStatus.Text = e.Progress.CurrentStatus;
            this.txtTimeLeft.Text = string.Empty;
          }
          else
          {
            this.txtTimeLeft.Text = e.Progress.CurrentStatus;
          }
        }

        // Failed messages are always logged. Successful ones are logged only when AmIBlueCon
        // returns false.
        if (!e.Progress.Result || !FunctionNano.Helper.AmIBlueCon())
        {
          this.model.UpdateLogDatagridRow(e.Progress);
        }

        if (!e.Progress.Result)
        {
          this.errors++;
        }
      }
    }

    /// <summary>
    /// Chooses one of four setting combinations, then finds the reported task at TaskCount - 1. It
    /// sets the group size, the position inside the group (startvalue) and the number of bands
    /// before it (artType), then sets the bar and status. With three groups, four internet and two
    /// other children, internet task 4 at 50% gives startvalue 1 and artType 1, and 50/3/4 + 1 ×
    /// (100/3/4) + 1 × (100/3) = 4 + 8 + 33 = 45.
    /// </summary>
    private int getValuesForClean(Controller.EngineProgressEventArgs e)
    {
      int countOfTaskInChildren = 0;
      int startvalue = 0;
      int currentChildTask = 0;
      int artType = 0;
      int taskcount = e.Progress.TaskCount;
      BaseTask task;

      // Browser, Windows-temp and free-space analysis are all on. The free-space and other
      // children form band 0, internet band 1 and Windows/apps band 2.
      if (SettingClass.AnalyseBrowserData &&
          SettingClass.AnalyseTempWinData &&
          SettingClass.ScanFreeSpace)
      {
        task = TasksToExecute.MarkedForExecution[taskcount - 1];
        if (task.Parent is DeleteInternetFilesTask)
        {
          countOfTaskInChildren = this.childTaskCountInternet;
          // The other children are subtracted from the task count to get the position inside the
          // internet band: TaskCount 4 with two other children gives 1.
          startvalue = e.Progress.TaskCount - this.childTaskCountOther - 1;
          currentChildTask = e.Progress.TaskCount - 1;
          artType = 1;
        }
        else if (task.Parent is DeleteWindowsAndAppFilesTask)
        {
          countOfTaskInChildren = this.childTaskCountWinApp;
          // Both the other and internet counts are subtracted, so Windows/apps children are
          // numbered from 0 within their own band.
          startvalue = e.Progress.TaskCount - this.childTaskCountOther - this.childTaskCountInternet - 1;
          currentChildTask = e.Progress.TaskCount - 1;
          artType = 2;
        }
        else
        {
          // Non-group tasks use the same DiskId and status-text slot rules as the inline
          // free-space branch, but write into startvalue.
          countOfTaskInChildren = this.childTaskCountOther;
          artType = 0;
          foreach (XmlFileSystemObject o in task.UserSelectedFileSystemObjects)
          {
            if (e.Progress.DiskId == o.DiskId)
            {
              if (e.Progress.CurrentStatus != "" &&
                  e.Progress.CurrentStatus != Strings.EnumeratingClusterTips &&
                  e.Progress.CurrentStatus != Strings.EnumeratingFATRecords &&
                  e.Progress.CurrentStatus != Strings.EnumeratingMFTRecords &&
                  e.Progress.CurrentStatus != Strings.EnumeratingFreeSpace)
              {
                if (FreeSpaceWipingTask.Parameter.EraseClusterTips &&
                    FreeSpaceWipingTask.Parameter.EraseMFTRecords &&
                    FreeSpaceWipingTask.Parameter.EraseFreeSpace)
                {
                  if (e.Progress.CurrentStatus.Contains("Cluster") ||
                      e.Progress.CurrentStatus.Contains("cluster"))
                  {
                    startvalue = task.UserSelectedFileSystemObjects.IndexOf(o) * (countOfTaskInChildren / task.UserSelectedFileSystemObjects.Count);
                  }
                  else if (e.Progress.CurrentStatus.Contains("MFT") || e.Progress.CurrentStatus.Contains("FAT"))
                  {
                    startvalue = 1 + (task.UserSelectedFileSystemObjects.IndexOf(o) * (countOfTaskInChildren / task.UserSelectedFileSystemObjects.Count));
                  }
                  else
                  {
                    startvalue = 2 + (task.UserSelectedFileSystemObjects.IndexOf(o) * (countOfTaskInChildren / task.UserSelectedFileSystemObjects.Count));
                  }
                }
                else if (FreeSpaceWipingTask.Parameter.EraseClusterTips &&
                         FreeSpaceWipingTask.Parameter.EraseMFTRecords &&
                         !FreeSpaceWipingTask.Parameter.EraseFreeSpace)
                {
                  if (e.Progress.CurrentStatus.Contains("Cluster") ||
                      e.Progress.CurrentStatus.Contains("cluster"))
                  {
                    startvalue = task.UserSelectedFileSystemObjects.IndexOf(o) * (countOfTaskInChildren / task.UserSelectedFileSystemObjects.Count);
                  }
                  else if (e.Progress.CurrentStatus.Contains("MFT") || e.Progress.CurrentStatus.Contains("FAT"))
                  {
                    startvalue = 1 + (task.UserSelectedFileSystemObjects.IndexOf(o) * (countOfTaskInChildren / task.UserSelectedFileSystemObjects.Count));
                  }
                  else
                  {
                    startvalue = (task.UserSelectedFileSystemObjects.IndexOf(o) * (countOfTaskInChildren / task.UserSelectedFileSystemObjects.Count));
                  }
                }
                else if (FreeSpaceWipingTask.Parameter.EraseClusterTips ||
                         FreeSpaceWipingTask.Parameter.EraseMFTRecords)
                {
                  if (FreeSpaceWipingTask.Parameter.EraseFreeSpace)
                  {
                    if (e.Progress.CurrentStatus.Contains("Cluster") ||
                        e.Progress.CurrentStatus.Contains("cluster"))
                    {
                      startvalue = task.UserSelectedFileSystemObjects.IndexOf(o) * (countOfTaskInChildren / task.UserSelectedFileSystemObjects.Count);
                    }
                    else if (e.Progress.CurrentStatus.Contains("MFT") || e.Progress.CurrentStatus.Contains("FAT"))
                    {
                      startvalue = task.UserSelectedFileSystemObjects.IndexOf(o) * (countOfTaskInChildren / task.UserSelectedFileSystemObjects.Count);
                    }
                    else
                    {
                      startvalue = 1 + (task.UserSelectedFileSystemObjects.IndexOf(o) * (countOfTaskInChildren / task.UserSelectedFileSystemObjects.Count));
                    }
                  }
                }
                // Only a status that passes the filter moves the returned position. A filtered one
                // returns 0.
                currentChildTask = startvalue;
              }
              // The loop stops at the first object whose DiskId matches, whether or not its status
              // passed the filter.
              break;
            }
          }
        }
      }
      else if (SettingClass.AnalyseBrowserData && SettingClass.ScanFreeSpace ||
               SettingClass.AnalyseTempWinData && SettingClass.ScanFreeSpace)
      {
        // Free space is on together with exactly one of the two analyses. Whichever group is
        // present becomes band 1 after the free-space band, and both subtract only the other
        // children.
        task = TasksToExecute.MarkedForExecution[e.Progress.TaskCount - 1];
        if (task.Parent is DeleteInternetFilesTask)
        {
          countOfTaskInChildren = this.childTaskCountInternet;
          startvalue = e.Progress.TaskCount - this.childTaskCountOther - 1;
          currentChildTask = e.Progress.TaskCount - 1;
          artType = 1;
        }
        else if (task.Parent is DeleteWindowsAndAppFilesTask)
        {
          countOfTaskInChildren = this.childTaskCountWinApp;
          startvalue = e.Progress.TaskCount - this.childTaskCountOther - 1;
          currentChildTask = e.Progress.TaskCount - 1;
          artType = 1;
        }
        else
        {
          // Same free-space slot rules as the first case, in band 0.
          countOfTaskInChildren = this.childTaskCountOther;
          artType = 0;
          foreach (XmlFileSystemObject o in task.UserSelectedFileSystemObjects)
          {
            if (e.Progress.DiskId == o.DiskId)
            {
              if (e.Progress.CurrentStatus != "" &&
                  e.Progress.CurrentStatus != Strings.EnumeratingClusterTips &&
                  e.Progress.CurrentStatus != Strings.EnumeratingFATRecords &&
                  e.Progress.CurrentStatus != Strings.EnumeratingMFTRecords &&
                  e.Progress.CurrentStatus != Strings.EnumeratingFreeSpace)
              {
                if (FreeSpaceWipingTask.Parameter.EraseClusterTips &&
                    FreeSpaceWipingTask.Parameter.EraseMFTRecords &&
                    FreeSpaceWipingTask.Parameter.EraseFreeSpace)
                {
                  if (e.Progress.CurrentStatus.Contains("Cluster") ||
                      e.Progress.CurrentStatus.Contains("cluster"))
                  {
                    startvalue = task.UserSelectedFileSystemObjects.IndexOf(o) * (countOfTaskInChildren / task.UserSelectedFileSystemObjects.Count);
                  }
                  else if (e.Progress.CurrentStatus.Contains("MFT") || e.Progress.CurrentStatus.Contains("FAT"))
                  {
                    startvalue = 1 + (task.UserSelectedFileSystemObjects.IndexOf(o) * (countOfTaskInChildren / task.UserSelectedFileSystemObjects.Count));
                  }
                  else
                  {
                    startvalue = 2 + (task.UserSelectedFileSystemObjects.IndexOf(o) * (countOfTaskInChildren / task.UserSelectedFileSystemObjects.Count));
                  }
                }
                else if (FreeSpaceWipingTask.Parameter.EraseClusterTips &&
                         FreeSpaceWipingTask.Parameter.EraseMFTRecords &&
                         !FreeSpaceWipingTask.Parameter.EraseFreeSpace)
                {
                  if (e.Progress.CurrentStatus.Contains("Cluster") ||
                      e.Progress.CurrentStatus.Contains("cluster"))
                  {
                    startvalue = task.UserSelectedFileSystemObjects.IndexOf(o) * (countOfTaskInChildren / task.UserSelectedFileSystemObjects.Count);
                  }
                  else if (e.Progress.CurrentStatus.Contains("MFT") || e.Progress.CurrentStatus.Contains("FAT"))
                  {
                    startvalue = 1 + (task.UserSelectedFileSystemObjects.IndexOf(o) * (countOfTaskInChildren / task.UserSelectedFileSystemObjects.Count));
                  }
                  else
                  {
                    startvalue = (task.UserSelectedFileSystemObjects.IndexOf(o) * (countOfTaskInChildren / task.UserSelectedFileSystemObjects.Count));
                  }
                }
                else if (FreeSpaceWipingTask.Parameter.EraseClusterTips ||
                         FreeSpaceWipingTask.Parameter.EraseMFTRecords)
                {
                  if (FreeSpaceWipingTask.Parameter.EraseFreeSpace)
                  {
                    if (e.Progress.CurrentStatus.Contains("Cluster") ||
                        e.Progress.CurrentStatus.Contains("cluster"))
                    {
                      startvalue = task.UserSelectedFileSystemObjects.IndexOf(o) * (countOfTaskInChildren / task.UserSelectedFileSystemObjects.Count);
                    }
                    else if (e.Progress.CurrentStatus.Contains("MFT") || e.Progress.CurrentStatus.Contains("FAT"))
                    {
                      startvalue = task.UserSelectedFileSystemObjects.IndexOf(o) * (countOfTaskInChildren / task.UserSelectedFileSystemObjects.Count);
                    }
                    else
                    {
                      startvalue = 1 + (task.UserSelectedFileSystemObjects.IndexOf(o) * (countOfTaskInChildren / task.UserSelectedFileSystemObjects.Count));
                    }
                  }
                }
                currentChildTask = startvalue;
              }
              break;
            }
          }
        }
      }
      else if (SettingClass.AnalyseTempWinData && SettingClass.AnalyseBrowserData)
      {
        // Browser and Windows-temp analysis without free space: internet is band 0 and
        // Windows/apps is band 1. Two separate if statements are used. A task under neither parent
        // leaves the group size 0, so the percentage is not recomputed.
        task = TasksToExecute.MarkedForExecution[e.Progress.TaskCount - 1];
        if (task.Parent is DeleteInternetFilesTask)
        {
          countOfTaskInChildren = this.childTaskCountInternet;
          startvalue = e.Progress.TaskCount - 1;
          currentChildTask = e.Progress.TaskCount - 1;
          artType = 0;
        }

        if (task.Parent is DeleteWindowsAndAppFilesTask)
        {
          countOfTaskInChildren = this.childTaskCountWinApp;
          // Internet children are subtracted so that Windows/apps positions restart at 0 in the
          // second band.
          startvalue = e.Progress.TaskCount - this.childTaskCountInternet - 1;
          currentChildTask = e.Progress.TaskCount - 1;
          artType = 1;
        }
      }
      else
      {
        // Es angeklickt
        task = TasksToExecute.MarkedForExecution[e.Progress.TaskCount - 1];
        // In every other combination both groups use TaskCount - 1 in band 0. Any other task
        // follows the free-space slot rules.
        if (task.Parent is DeleteInternetFilesTask)
        {
          countOfTaskInChildren = this.childTaskCountInternet;
          startvalue = e.Progress.TaskCount - 1;
          currentChildTask = e.Progress.TaskCount - 1;
          artType = 0;
        }
        else if (task.Parent is DeleteWindowsAndAppFilesTask)
        {
          countOfTaskInChildren = this.childTaskCountWinApp;
          startvalue = e.Progress.TaskCount - 1;
          currentChildTask = e.Progress.TaskCount - 1;
          artType = 0;
        }
        else
        {
          countOfTaskInChildren = this.childTaskCountOther;
          artType = 0;
          foreach (XmlFileSystemObject o in task.UserSelectedFileSystemObjects)
          {
            if (e.Progress.DiskId == o.DiskId)
            {
              if (e.Progress.CurrentStatus != "" &&
                  e.Progress.CurrentStatus != Strings.EnumeratingClusterTips &&
                  e.Progress.CurrentStatus != Strings.EnumeratingFATRecords &&
                  e.Progress.CurrentStatus != Strings.EnumeratingMFTRecords &&
                  e.Progress.CurrentStatus != Strings.EnumeratingFreeSpace)
              {
                if (FreeSpaceWipingTask.Parameter.EraseClusterTips &&
                    FreeSpaceWipingTask.Parameter.EraseMFTRecords &&
                    FreeSpaceWipingTask.Parameter.EraseFreeSpace)
                {
                  if (e.Progress.CurrentStatus.Contains("Cluster") ||
                      e.Progress.CurrentStatus.Contains("cluster"))
                  {
                    startvalue = task.UserSelectedFileSystemObjects.IndexOf(o) * (countOfTaskInChildren / task.UserSelectedFileSystemObjects.Count);
                  }
                  else if (e.Progress.CurrentStatus.Contains("MFT") || e.Progress.CurrentStatus.Contains("FAT"))
                  {
                    startvalue = 1 + (task.UserSelectedFileSystemObjects.IndexOf(o) * (countOfTaskInChildren / task.UserSelectedFileSystemObjects.Count));
                  }
                  else
                  {
                    startvalue = 2 + (task.UserSelectedFileSystemObjects.IndexOf(o) * (countOfTaskInChildren / task.UserSelectedFileSystemObjects.Count));
                  }
                }
                else if (FreeSpaceWipingTask.Parameter.EraseClusterTips &&
                         FreeSpaceWipingTask.Parameter.EraseMFTRecords &&
                         !FreeSpaceWipingTask.Parameter.EraseFreeSpace)
                {
                  if (e.Progress.CurrentStatus.Contains("Cluster") ||
                      e.Progress.CurrentStatus.Contains("cluster"))
                  {
                    startvalue = task.UserSelectedFileSystemObjects.IndexOf(o) * (countOfTaskInChildren / task.UserSelectedFileSystemObjects.Count);
                  }
                  else if (e.Progress.CurrentStatus.Contains("MFT") || e.Progress.CurrentStatus.Contains("FAT"))
                  {
                    startvalue = 1 + (task.UserSelectedFileSystemObjects.IndexOf(o) * (countOfTaskInChildren / task.UserSelectedFileSystemObjects.Count));
                  }
                  else
                  {
                    startvalue = (task.UserSelectedFileSystemObjects.IndexOf(o) * (countOfTaskInChildren / task.UserSelectedFileSystemObjects.Count));
                  }
                }
                else if (FreeSpaceWipingTask.Parameter.EraseClusterTips ||
                         FreeSpaceWipingTask.Parameter.EraseMFTRecords)
                {
                  if (FreeSpaceWipingTask.Parameter.EraseFreeSpace)
                  {
                    if (e.Progress.CurrentStatus.Contains("Cluster") ||
                        e.Progress.CurrentStatus.Contains("cluster"))
                    {
                      startvalue = task.UserSelectedFileSystemObjects.IndexOf(o) * (countOfTaskInChildren / task.UserSelectedFileSystemObjects.Count);
                    }
                    else if (e.Progress.CurrentStatus.Contains("MFT") || e.Progress.CurrentStatus.Contains("FAT"))
                    {
                      startvalue = task.UserSelectedFileSystemObjects.IndexOf(o) * (countOfTaskInChildren / task.UserSelectedFileSystemObjects.Count);
                    }
                    else
                    {
                      startvalue = 1 + (task.UserSelectedFileSystemObjects.IndexOf(o) * (countOfTaskInChildren / task.UserSelectedFileSystemObjects.Count));
                    }
                  }
                }
                currentChildTask = startvalue;
              }
              break;
            }
          }
        }
      }

      // Same zero guard as in the caller. Here the artType bands are added on top of the slot
      // formula.
      if (countOfTaskInChildren != 0 && this.mainTaskCount != 0)
      {
        this.ProgressPercentageTotal = (e.Progress.ProgressInPercent > 0 ? e.Progress.ProgressInPercent : (int)this.Progress.Value) / this.mainTaskCount / countOfTaskInChildren + (startvalue * (100 / this.mainTaskCount / countOfTaskInChildren)) + (artType * (100 / this.mainTaskCount));
      }

      // The same floor of 4 applies here. The caller sets txtStatus again after this returns.
      this.Progress.Value = this.ProgressPercentageTotal;
      if (this.Progress.Value < 4)
      {
        this.Progress.Value = 4;
      }
      this.txtStatus.Text = e.Progress.CurrentTaskName;
      // Returns TaskCount - 1 for group children, the free-space slot for the matched disk, or 0.
      // The caller uses it only for the position text.
      return currentChildTask;
    }
    #endregion Start

    #endregion events

    /// <summary>
    /// indicates that the processing is finished
    /// </summary>
    internal event EventHandler<EventArgs> ExecutionFinished;

    /// <summary>
    /// activates the event to indicate that thezprocessing has finished
    /// </summary>
    /// <param name="e"> parameter to be returned</param>
    protected void InvokeExecutionFinished(EventArgs e)
    {
      ServiceInterface.WriteToLog("InvokeExecutionFinished start");
      // The delegate is copied to a local, so a handler removed between the null check and the
      // call cannot cause a null invocation.
      EventHandler<EventArgs> handler = this.ExecutionFinished;
      if (handler != null)
      {
        handler(this, e);
      }
      ServiceInterface.WriteToLog("InvokeExecutionFinished end");
    }

    /// <summary>
    /// Stopps the Processing
    /// </summary>
    public bool Stop()
    {
      // Runs two independent checks. For a busy engine it pauses, asks, resumes, and then cancels
      // on any answer except DontStop. StopNow passes true and ContinueStop passes false to
      // CancelOperation. It returns false only when the user picks DontStop, and true otherwise,
      // including when nothing is running.
      if (Controller.IsBusy)
      {
        ServiceInterface.WriteToLog("Stop");
        MessageChannel.SendPauseEngine();

        ThreeButtonMessageBox msg = new ThreeButtonMessageBox(
            new MessageChannel.QuestionParameter
            {
              Caption = Strings.ExecutionAbortQuestionCaption,
              MessageText = Strings.ExecutionAbortQuestion,
              ButtonRightText = Strings.DontStop,
              ButtonRightResult = Strings.DontStop,
              ButtonMiddleText = Strings.ContinueStop,
              ButtonMiddleResult = Strings.ContinueStop,
              ButtonLeftText = Strings.StopNow,
              ButtonLeftResult = Strings.StopNow,
              MessageIcon = MessageChannel.EIcon.Question,
              DefaultDialogResult = Strings.DontStop
            });
        msg.ShowDialog();

        string r = MessageChannel.PressedButtonResult;
        ServiceInterface.WriteToLog("Dialogresult " + r);

        // The engine is resumed for every answer, so it is no longer paused when false is returned
        // or CancelOperation is called.
        MessageChannel.SendContinueEngine();
        if (r == Strings.DontStop)
        {
          return false;
        }

        // When every task has already finished, no cancel is sent and UserCancelOperation stays
        // false.
        if (!Controller.AllTaksFinished)
        {
          Controller.CancelOperation(r == Strings.StopNow);
          UserCancelOperation = true;
        }
      }

      // Uses the static page's worker. This second dialog has an empty middle button, so only
      // DontStop or StopNow can come back.
      if (page.backgroundWorker.IsBusy)
      {
        ServiceInterface.WriteToLog("Stop PreparePE");

        ThreeButtonMessageBox msg = new ThreeButtonMessageBox(
            new MessageChannel.QuestionParameter
            {
              Caption = Strings.ExecutionAbortQuestionCaption,
              MessageText = Strings.PrepareAbortQuestion,
              ButtonRightText = Strings.DontStop,
              ButtonRightResult = Strings.DontStop,
              ButtonMiddleText = "",
              ButtonMiddleResult = "",
              ButtonLeftText = Strings.StopNow,
              ButtonLeftResult = Strings.StopNow,
              MessageIcon = MessageChannel.EIcon.Question,
              DefaultDialogResult = Strings.DontStop
            });
        msg.ShowDialog();

        string r = MessageChannel.PressedButtonResult;
        ServiceInterface.WriteToLog("Dialogresult " + r);
        if (r == Strings.DontStop)
        {
          return false;
        }

        // Checked again because the worker may have finished while the dialog was open. In that
        // case nothing is cancelled, but true is still returned.
        if (page.backgroundWorker.IsBusy)
        {
          // Any non-empty command takes the cancel branch of StartTheThread, so
          // CancelBootEnvironmentPrepare runs without blocking the UI thread.
          page.StartTheThread("cancelPreparePE");
          page.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new Action(delegate { page.txtStatus.Text = Strings.CancellationPending; }));

          UserCancelOperation = true;

          // deactivate "abort"
          this.AbortButton.IsEnabled = false;
        }
      }
      return true;
    }

    /// <summary>
    /// save a report to disk
    /// </summary>
    public void SaveReport()
    {
      // Disables the Finish button and refreshes it so the disabled state shows before the save
      // starts. The save runs under a wait cursor, adds a result row, counts a failure in errors,
      // then re-enables Finish and hides the Save button.
      ServiceInterface.WriteToLog("cmdSaveReport_Click start");

      // properties
      this.FinishButton.IsEnabled = false;

      // refresh
      ExtensionMethods.Refresh(this.FinishButton);

      // show wait cursor
      using (WaitCursor wait = new WaitCursor())
      {
        try
        {
          // The report is written here, under the wait cursor; Controller.SaveReport gives an
          // empty path when it could not be written, and that counts as an error like the catch.
          if (Controller.SaveReport(string.Empty) == string.Empty)
          {
            this.model.AddRow(Strings.ReportCouldnotBeSaved);
            this.errors++;
          }
          else
          {
            this.model.AddRow(Strings.ReportWasSaved);
          }
        }
        catch (Exception e)
        {
          FunctionNano.Helper.LogException(e);
          this.model.AddRow(Strings.ReportCouldnotBeSaved);
          this.errors++;
        }

        // revert back to original settings
        if (this.FinishButton != null)
        {
          this.FinishButton.IsEnabled = true;
          ExtensionMethods.Refresh(this.FinishButton);
        }

        this.SaveButton.Visibility = Visibility.Collapsed;
        ServiceInterface.WriteToLog("cmdSaveReport_Click end");
      }
    }

    /// <summary>
    /// An empty command starts a thread that calls Controller.SaveReport with that empty string.
    /// Any other command starts a thread that calls ServiceInterface.CancelBootEnvironmentPrepare.
    /// The started thread is returned, and it is a foreground thread by default.
    /// </summary>
    public Thread StartTheThread(string command)
    {
      if (command == string.Empty)
      {
        Thread thread = new Thread(() => { Controller.SaveReport(command); });
        thread.Start();
        return thread;
      }
      else
      {
        Thread thread = new Thread(() => { ServiceInterface.CancelBootEnvironmentPrepare(); });
        thread.Start();
        return thread;
      }
    }

    public void RefreshButton_Click(object sender, RoutedEventArgs e)
    {
      ExtensionMethods.Refresh(this);
    }

    /// <summary>
    /// called when the checkbox is checked for automatic shutdown
    /// </summary>
    private void chkOptions_Checked(object sender, RoutedEventArgs e)
    {
      _automaticlShutdownAfterExecution = true;
    }

    /// <summary>
    /// called when the checkbox is unchecked for automatic shutdown
    /// </summary>
    private void chkOptions_Unchecked(object sender, RoutedEventArgs e)
    {
      _automaticlShutdownAfterExecution = false;
    }

    /// <summary>
    /// Change value for Autoscroll
    /// </summary>
    private void GridLogMessages_SelectionChanged(object sender,
        SelectionChangedEventArgs e)
    {
      // Selecting the last row turns autoscroll on, and selecting any other row turns it off.
      if (this.gridLogMessages.SelectedItem == this.gridLogMessages.Items.GetItemAt(this.gridLogMessages.Items.Count - 1))
      {
        DataGridBehavior.SetAutoscroll(this.gridLogMessages, true);
      }
      else
      {
        DataGridBehavior.SetAutoscroll(this.gridLogMessages, false);
      }
    }

    /// <summary>
    /// ShowLog only toggles the visibility of the log panel. The rows keep being added either way.
    /// </summary>
    private void ShowLog_Checked(object sender, RoutedEventArgs e)
    {
      this.LogPanel.Visibility = Visibility.Visible;
    }

    private void ShowLog_Unchecked(object sender, RoutedEventArgs e)
    {
      this.LogPanel.Visibility = Visibility.Collapsed;
    }
  }
}
