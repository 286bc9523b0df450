/*
 * Static startup helpers for the application: they run the engine executable and then connect the
 * service interface, set up logging and thread culture, read and log the command line, and keep a
 * single running instance through a named mutex. They also build the task singletons, either
 * inline or on background workers. The shared creatingInstances flag is raised before the workers
 * start and cleared by whichever creation path finishes last, so it stays true while task objects
 * are still being built. In the boot environment reported by Helper.AmIPE, only the disk-erase
 * task is created and the folder and update steps are skipped.
 */
using System;
using System.ComponentModel;
using SafeEraseResources;
using System.Threading;
using System.Reflection;
using System.Globalization;
using System.IO;
using System.Diagnostics;
using FunctionNative;
using FunctionNano.Config;
using SafeEraseResources.Config;

namespace FunctionNano
{
    public static class AppLogic
    {
        /// <summary>
        /// Read once when the class is first used, so later changes to SettingClass.CurrentCulture
        /// do not show here; InitCulture reads the setting again instead.
        /// </summary>
        public static readonly CultureInfo CurrentCulture = SettingClass.CurrentCulture;

        /// <summary>
        /// True while task singletons are being built; CreatingInstances only clears it when
        /// backgroundWorkerInstances is idle, so the flag covers both the inline and the background
        /// creation paths.
        /// </summary>
        public static bool creatingInstances { get; set; }

        public static BackgroundWorker backgroundWorker = new BackgroundWorker();

        public static BackgroundWorker backgroundWorkerInstances = new BackgroundWorker();
        /// <summary>
        /// Kept in a static field so the mutex created in CheckForPreviousInstance stays
        /// referenced, and owned, while the process runs.
        /// </summary>
        public static Mutex singleton = null;

        /// <summary>
        /// Set only by CheckForPreviousInstance: true when this process is the first instance and
        /// was started in silent mode, false when another instance holds the mutex.
        /// </summary>
        public static bool _closeMeWhenFinishClicked;
        #region Methodes

        /// <summary>
        /// Init QUALERIO Service
        /// </summary>
        public static void InitService(string productName)
        {
            // The engine executable is looked up next to this assembly, not in the working
            // directory.
            string engine = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), SafeEraseResources.Config.Globals.OOSEAExecutableName);
            string args = CommandLineArgs.AddParameter(@"/PING", productName);
            // Runs it with the /PING parameter and blocks until it exits, so the engine has
            // finished before InitInterface connects to it.
            Process p = new Process { StartInfo = { FileName = engine, UseShellExecute = true, Arguments = args } };
            p.Start();
            p.WaitForExit();
            ServiceInterface.InitInterface();
        }

        /// <summary>
        /// Init Disabled Flags for Log and Start Logging 
        /// </summary>
        public static void InitLogging()
        {
            ServiceInterface.SetLogging(SettingClass.LogGui, SettingClass.LogDirectory);
            ServiceInterface.WriteToLog(Environment.NewLine + @"#################################### Start Log ############################################");
            ServiceInterface.WriteToLog(@"Init or Deinit Logging");
            // With GUI logging off, the disk image and engine logs are explicitly deinitialised
            // rather than left in their previous state.
            if (SettingClass.LogGui)
            {
                ServiceInterface.InitDiskImageBaseLog();
                ServiceInterface.InitQUALERIOEngineLog();
            }
            else
            {
                ServiceInterface.DeInitDiskImageBaseLog();
                ServiceInterface.DeInitQUALERIOEngineLog();
            }

        }

        /// <summary>
        /// Init the current culture based on SettingClass Value
        /// </summary>
        public static void InitCulture()
        {
            ServiceInterface.WriteToLog(@"init culture");
            CultureInfo newCulture = SettingClass.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = newCulture;
            Thread.CurrentThread.CurrentUICulture = newCulture;
            // The defaults also apply to threads that have not set a culture of their own, such as
            // the background workers, so their formatted text and resources match the UI thread.
            CultureInfo.DefaultThreadCurrentCulture = newCulture;
            CultureInfo.DefaultThreadCurrentUICulture = newCulture;
            ServiceInterface.WriteToLog(@"culture is " + Thread.CurrentThread.CurrentUICulture.DisplayName);
        }

        public static bool ShowOtherInstance()
        {
            using (Process current = Process.GetCurrentProcess())
            {
                // Processes are matched by name only; the first one with a different id is brought
                // forward and the search stops there.
                foreach (Process process in Process.GetProcessesByName(current.ProcessName))
                {
                    if (current.Id == process.Id) 
                        continue;
                    // Window ist minimized, de-minimize it
                    if (NativeMethods.IsIconic(process.MainWindowHandle)) NativeMethods.ShowWindowAsync(process.MainWindowHandle, 9);

                    // true is returned once the first other process is handled, whether or not
                    // bringing its window forward succeeds.
                    NativeMethods.SetForegroundWindow(process.MainWindowHandle);
                    return true;
                }
                return false;
            }
        }

        private static void WriteStartParameterToLog(string[] args)
        {
            // For an empty array nothing is logged, not even the start and end markers.
            if (args.Length == 0) return;

            ServiceInterface.WriteToLog(@"StartParameter start ");
            foreach (string arg in args) ServiceInterface.WriteToLog(arg);
            ServiceInterface.WriteToLog(@"StartParameter end");
        }

        /// <summary>
        /// Set all Flags based on the Command Line Arguments
        /// </summary>
        public static void InitCommandLine()
        {
            string[] args = Environment.GetCommandLineArgs();
            CommandLineArgs.SetArgs(args);

        }

        public static void LogCommandLine()
        {
            ServiceInterface.WriteToLog(@"init command line args");
            // Environment.GetCommandLineArgs puts the program path first, so that path is logged
            // along with the real arguments.
            WriteStartParameterToLog(Environment.GetCommandLineArgs());
        }

        public static void StartAppWorker()
        {
            ServiceInterface.WriteToLog(@"Starte Backgroundworker");

            // In the boot environment only backgroundWorker is started.
            if (!Helper.AmIPE())
            {
                // RunWorkerAsync throws when the worker is already running, so each worker is
                // started only when idle; the flag is raised before the start so it is already
                // true when the work begins.
                if (!backgroundWorkerInstances.IsBusy)
                {
                    creatingInstances = true;
                    backgroundWorkerInstances.RunWorkerAsync();
                }
            }
            if (!backgroundWorker.IsBusy)
            {
                creatingInstances = true;
                backgroundWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Builds the Windows/app and internet file tasks off the calling thread, and clears
        /// creatingInstances on success and on failure alike.
        /// </summary>
        public static void backgroundWorkerInstances_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                DeleteWindowsAndAppFilesTask.Create();
                DeleteInternetFilesTask.Create();
                creatingInstances = false;

            }
            catch (Exception exc)
            {
                Helper.LogException(exc);
                creatingInstances = false;
            }
        }

        public static void CreatingInstances()
        {
            ServiceInterface.WriteToLog(@"Instanzen der Tasks anlegen");
            
            try
            {
                // Outside the boot environment all five tasks are created; inside it only
                // DiskEraseTask.
                if (!Helper.AmIPE())
                {
                    DeleteFilesFoldersTask.Create();
                    DeleteReportsTask.Create();
                    DiskEraseTask.Create();
                    FreeSpaceWipingTask.Create();
                    SecureMoveTask.Create();

                }
                else
                {
                    DiskEraseTask.Create();
                }
                // The flag is left set while backgroundWorkerInstances is still busy, because that
                // worker clears it itself when it finishes.
                if (!backgroundWorkerInstances.IsBusy) creatingInstances = false;
            }
            catch (Exception exc)
            {
                Helper.LogException(exc);
                if (!backgroundWorkerInstances.IsBusy) creatingInstances = false;
            }
        }

        public static void LiveUpdate()
        {
            try
            {
                // Skipped when the start-up update setting is off, under Helper.AmIBlueCon, or in
                // the boot environment.
                if (!SettingClass.StartLiveUpdateOnStart ||  Helper.AmIBlueCon() || Helper.AmIPE()) return;
                bool isUpdateAvailable, isPendingReboot, needMoreRights;
                // The three out values are not used afterwards; failures are only logged.
                ManagedMethods.CheckForUpdates(72, false, out isUpdateAvailable, out isPendingReboot, out needMoreRights);

            }
            catch (Exception exc)
            {
                Helper.LogException(exc);
            }
        }

        /// <summary>
        /// Returns true when path exists or could be created, and always true in the boot
        /// environment without touching the disk. For example, if a custom folder cannot be
        /// created, path is left holding SettingClass.DefaultReportFolderPath, and the result is
        /// true when that folder could be made. path stays changed even if that also fails, and
        /// false means no folder could be created.
        /// </summary>
        public static bool checkFolder(ref string path)
        {
            if (Directory.Exists(path) || Helper.AmIPE()) return true;
            
            try
            {
                Directory.CreateDirectory(path);
            }
            catch (Exception exc)
            {
                Helper.LogException(exc);
                if (path != SettingClass.DefaultReportFolderPath)
                {
                    // Only the default report folder is tried as a fallback. true then refers to
                    // that folder, and the caller's path is set to it.
                    path = SettingClass.DefaultReportFolderPath;
                    try
                    {
                        Directory.CreateDirectory(path);
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        public static bool FindOtherInstance()
        {
            using (Process current = Process.GetCurrentProcess())
            {
                foreach (Process process in Process.GetProcessesByName(current.ProcessName))
                {
                    // Any process with the same name and a different id counts, without looking at
                    // its window.
                    if (current.Id != process.Id) return true;
                }
                return false;
            }
        }
        
        /// <summary>
        /// The result comes from ServiceInterface.Ping alone.
        /// </summary>
        public static bool PingAndInitService(string product)
        {
            if (ServiceInterface.Ping())
            {
                return true;
            }
            return false;
        }

        public static bool UnhandledErrorShown;

        public static bool CheckForPreviousInstance(Action errorOtherInstance)
        {
            ServiceInterface.WriteToLog(@"Prüfe ob schon eine Instanz vorhanden");

            AssemblyTitleAttribute product = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute), false);
            
            // Asks for initial ownership of a mutex named after the assembly title; with no title
            // attribute the name is null, so the mutex is unnamed and private to this process, and
            // the check below always succeeds.
            singleton = new Mutex(true, product?.Title);

            ServiceInterface.WriteToLog(string.Format("{0} {1}", product?.Title, Constants.AssemblyFileVersion));

            // A zero timeout returns at once: true when this process owns the mutex, false when
            // another process holds it.
            if (!singleton.WaitOne(TimeSpan.Zero, true))
            {
                _closeMeWhenFinishClicked = false;
                // In silent mode the other instance is still brought forward, but only after
                // FindOtherInstance confirms that one exists.
                if (CommandLineArgs.StartInSilentMode)
                {
                    
                    ServiceInterface.WriteToLog(@"Andere Instanz beenden fehlgeschlagen, öffne vorhandene Instanz");
                    if (FindOtherInstance())
                    {
                        ServiceInterface.WriteToLog("Hole vorhandene Instanz in Vordergrund trotz silent");
                        ShowOtherInstance();
                        return false;
                    }
                }
                else if (ShowOtherInstance())
                {
                    ServiceInterface.WriteToLog("Hole vorhandene Instanz in Vordergrund");
                    return false;
                }
            }
            else
            {
                if (CommandLineArgs.StartInSilentMode)
                {
                    _closeMeWhenFinishClicked = true;
                }
            }
            // true tells the caller to continue starting; this also happens when the mutex is held
            // but no other process was found to bring forward.
            return true;

        }

        #endregion
    }
}
