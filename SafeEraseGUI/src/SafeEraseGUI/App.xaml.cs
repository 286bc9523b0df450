using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;

using FunctionNano;
using FunctionNano.Config;

using QUALERIO;
using QUALERIO.Services;

using Globals = SafeEraseResources.Config.Globals;

namespace SafeEraseGUI;

/// <summary>
/// The GUI's start: the start sequence of AppLogic, the licence check and the jobs from the
/// command line, with the splash shown meanwhile, then the main window.
/// </summary>
public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        AppLogic.InitCommandLine();
        AppLogic.InitLogging();
        AppLogic.LogCommandLine();
        AppLogic.InitCulture();

        // A second start brings the running program to the front and ends.
        if (!AppLogic.CheckForPreviousInstance(Shutdown))
        {
            Shutdown();
            return;
        }

        var splash = new Splash();
        splash.Show();
        splash.Refresh();

        AppLogic.InitService(Globals.ProductName);
        AppLogic.PingAndInitService(Globals.ProductName);

        // The workers create the task instances while the start goes on.
        AppLogic.backgroundWorker.DoWork += (sender, args) => AppLogic.CreatingInstances();
        AppLogic.backgroundWorkerInstances.DoWork += AppLogic.backgroundWorkerInstances_DoWork;
        AppLogic.StartAppWorker();

        if (!ProgramInitAndShutdown.CheckRegistration())
        {
            splash.Close();
            Shutdown();
            return;
        }

        // The command line and the main window take the task instances that the workers create.
        while (AppLogic.creatingInstances)
        {
            Thread.Sleep(100);
        }

        // The main window reads the queued tasks when it is built, so they are queued first.
        ProgramInitAndShutdown.InitActionsFromCommandLine(CommandLineArgs.RecyclerWiping, CommandLineArgs.ReadFromSharedMemory,
            CommandLineArgs.StartedFromThisFile, CommandLineArgs.StartedFromFileShredder);
        AppLogic.LiveUpdate();

        // Built before the splash closes, so that the program does not end with its last window.
        var mainWindow = new MainWindow { CloseMeWhenFinishClicked = AppLogic._closeMeWhenFinishClicked };
        splash.Close();
        mainWindow.Show();
    }

    protected override void OnExit(ExitEventArgs e)
    {
        ReleaseSingleInstanceMutex();
        base.OnExit(e);
    }

    /// <summary>
    /// Starts the program again (after a change of language) and ends this one.
    /// </summary>
    public void RestartApp()
    {
        // Given back first, or the new start would be taken for a second instance.
        ReleaseSingleInstanceMutex();
        Process.Start(Path.ChangeExtension(ResourceAssembly.Location, ".exe"));
        Shutdown();
    }

    /// <summary>
    /// Restarts the agent service through the helper; true when the service answers again.
    /// </summary>
    public static bool RestartService()
    {
        var helper = new Process
        {
            StartInfo =
            {
                FileName = Path.Combine(AppContext.BaseDirectory, Globals.OOSEAExecutableName),
                UseShellExecute = true,
                Arguments = CommandLineArgs.AddParameter(CommandLineArgs.RestartCommandLineArgument, Globals.ProductName)
            }
        };
        helper.Start();
        helper.WaitForExit();
        return helper.ExitCode == 0;
    }

    /// <summary>
    /// Closing the program's handle frees the mutex of CheckForPreviousInstance.
    /// </summary>
    private static void ReleaseSingleInstanceMutex()
    {
        AppLogic.singleton?.Dispose();
        AppLogic.singleton = null;
    }
}
