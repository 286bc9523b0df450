/*
 * Decides at startup whether the program may run, and turns command-line options into queued
 * tasks. CheckRegistration queries the registration state and stores the result in
 * Constants.RegistrationData. For a non-administrator who may not continue, it first launches an
 * external registration wizard and then queries again. InitActionsFromCommandLine reads the stored
 * trial flag from that data, so registration should be checked before it is called. It gathers
 * tasks from a delete-list file, shared memory, the recycler option and shredder paths, and hands
 * them to TasksToExecute, while a question handler shows message boxes on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using FunctionNano;
using FunctionNano.Config;
using FunctionNative;
using GlobalButtons;
using OOSoftware.Shared.Lib.UI.Support;
using SafeEraseResources.Config;
using static FunctionNano.MessageChannel;
using Globals = SafeEraseResources.Config.Globals;
using Strings = SafeEraseResources.Strings;

namespace QUALERIO.Services;

internal static class ProgramInitAndShutdown
{
    public static bool CheckRegistration()
    {
        var os = FileVersionInfo.GetVersionInfo(Path.Combine(Environment.SystemDirectory, "ntdll.dll"));
        ServiceInterface.WriteToLog("start CheckRegistration");

        // Only non-administrators can reach the wizard path; administrators get a single check
        // with different flags and no retry.
        if (!FunctionNano.Helper.IsStartedAsAdministrator)
        {
            ServiceInterface.WriteToLog("User is not Administrator");
            Constants.RegistrationData = ManagedMethods.CheckForRegistration(true, false, Globals.ProductName);
            ServiceInterface.WriteToLog("pbCanContinue is " + Constants.RegistrationData.pbCanContinue);
            ServiceInterface.WriteToLog("pbIsTrial is " + Constants.RegistrationData.pbIsTrial);
            // When the first check refuses, the wizard executable next to this program is started
            // and awaited, and the check is then repeated.
            if (!Constants.RegistrationData.pbCanContinue)
            {
                try
                {
                    ServiceInterface.WriteToLog("OS Majorversion ist " + os.ProductMajorPart.ToString());
                    // Failures to start or await the wizard are only logged, so the second
                    // registration check below still runs.
                    try
                    {
                        var exeFilePath = Path.GetDirectoryName(AppContext.BaseDirectory);
                        if (exeFilePath == null)
                            throw new FileNotFoundException(exeFilePath);
                        var exePath = Path.Combine(exeFilePath, Globals.OOSEAExecutableName);
                        var arguments = CommandLineArgs.AddParameter("/REGWIZ", Globals.ProductName);
                        var process = new Process
                        {
                            StartInfo =
                            {
                                FileName = exePath,
                                UseShellExecute = true,
                                Arguments = arguments
                            }
                        };

                        process.Start();
                        process.WaitForExit();
                        // Exit code 1 means the wizard was aborted and ends the check with false;
                        // any other exit code falls through to the second check.
                        if (process.ExitCode == 1)
                        {
                            ServiceInterface.WriteToLog("RegWiz was aborted.");
                            return false;
                        }

                        ServiceInterface.WriteToLog("RegWiz ends successfully.");
                    }
                    catch (Exception ex)
                    {
                        ServiceInterface.WriteToLog("User try to start with UAC and no Administration rights.");
                        FunctionNano.Helper.LogException(ex);
                    }
                }
                catch (Exception ex)
                {
                    FunctionNano.Helper.LogException(ex);
                    return false;
                }

                // The result of this second query replaces the stored data and alone decides the
                // outcome.
                Constants.RegistrationData = ManagedMethods.CheckForRegistration(true, true, Globals.ProductName);
                ServiceInterface.WriteToLog("CheckRigistration second try.");
                ServiceInterface.WriteToLog("pbCanContinue is " + Constants.RegistrationData.pbCanContinue);
                ServiceInterface.WriteToLog("pbIsTrial is " + Constants.RegistrationData.pbIsTrial);
                ServiceInterface.WriteToLog("lbTrialDaysLeft is " + Constants.RegistrationData.lbTrialDaysLeft);
                if (!Constants.RegistrationData.pbCanContinue)
                    return false;
                if (Constants.RegistrationData.pbIsTrial)
                    return true;
            }
        }
        else
        {
            Constants.RegistrationData = ManagedMethods.CheckForRegistration(false, false, Globals.ProductName);
            if (!Constants.RegistrationData.pbCanContinue)
            {
                ServiceInterface.WriteToLog("pbCanContinue is " + Constants.RegistrationData.pbCanContinue);

                return false;
            }
        }


        ServiceInterface.WriteToLog("CheckRegistration successfully.");
        return true;
    }

    /// <summary>
    /// Returns false when a restricted task is rejected; otherwise it returns what
    /// TasksToExecute.Add reports for the gathered list. Shredder paths are queued inside
    /// GetShredderFiles, not through this list.
    /// </summary>
    internal static bool InitActionsFromCommandLine(bool wipeRecycler, bool readCommandFromSharedMemory,
        string startedFromThisFile, bool fileShredder)
    {
        // The handler stays subscribed while tasks are loaded and queued, so any questions raised
        // meanwhile are shown as dialogs.
        MessageChannel.QuestionEvent += MessageChannel_QuestionEvent;
        var tasks = new List<BaseTask>();
        if (!string.IsNullOrEmpty(startedFromThisFile))
        {
            Controller.InitAllTasks();
            ActionSerializable.LoadDeleteListFromFile(startedFromThisFile);
        }

        if (readCommandFromSharedMemory)
        {
            var baseTask = SharedMemory.ReadFromSharedMemory();
            // For a non-administrator or a trial, a disk erase or free-space wiping task from
            // shared memory rejects the whole call, so nothing is queued, not even the recycler
            // task.
            if (!FunctionNano.Helper.UserIsAdministrator || Constants.RegistrationData.pbIsTrial)
            {
                ServiceInterface.WriteToLog("UserIsAdministrator is " + FunctionNano.Helper.UserIsAdministrator + " and pbIsTrial is " +
                                            Constants.RegistrationData.pbIsTrial);
                if (baseTask is DiskEraseTask || baseTask is FreeSpaceWipingTask)
                {
                    ServiceInterface.WriteToLog("permitted functions detected");
                    return false;
                }
            }

            tasks.Add(baseTask);
        }

        if (wipeRecycler)
            tasks.Add(DeleteRecyclerTask.Instance);

        if (fileShredder)
            GetShredderFiles();

        var result = TasksToExecute.Add(tasks.ToArray());
        MessageChannel.QuestionEvent -= MessageChannel_QuestionEvent;
        return result;
    }

    /// <summary>
    /// Treats the last command-line argument as '|'-separated paths; for example, "C:\a.txt|C:\dir"
    /// yields a file entry and a folder entry, and each one that exists is added to the user
    /// selection.
    /// </summary>
    private static void GetShredderFiles()
    {
        using (new WaitCursor())
        {
            var commandLineArgs = Environment.GetCommandLineArgs();
            var tmpPaths = commandLineArgs[commandLineArgs.Length - 1].Split('|');
            foreach (var item in tmpPaths)
            {
                // An empty segment, such as one left by a trailing '|', ends processing of all the
                // remaining paths.
                if (item == "")
                    return;

                var fInfo = new FileInfo(item);
                var newEntry = new XmlFileSystemObject();

                // A path that is neither an existing file nor an existing folder adds nothing.
                if (File.Exists(item))
                {
                    newEntry.ObjectType = XmlFileSystemObjectType.File;
                    newEntry.Size = fInfo.Length;
                    newEntry.ObjectPath = item;
                    DeleteFilesFolders.Instance.AddUserSelectedFileSystemObject(newEntry);
                }

                if (Directory.Exists(item))
                {
                    newEntry.Size = FunctionNano.Helper.GetDirectorySize(item, false);
                    newEntry.ObjectType = XmlFileSystemObjectType.Folder;
                    newEntry.ObjectPath = item;
                    DeleteFilesFolders.Instance.AddUserSelectedFileSystemObject(newEntry);
                }

                // This runs after every path: while the selection is non-empty the engine task is
                // queued, and if queuing fails the selection is cleared.
                if (DeleteFilesFolders.Instance.UserSelectedItemCount > 0)
                    if (!TasksToExecute.Add(DeleteFilesFolders.Instance.EngineTask))
                        DeleteFilesFolders.Instance.ClearUserSelectedItems();
            }
        }
    }

    private static void MessageChannel_QuestionEvent(object sender, QuestionEventArgs e)
    {
        // BeginInvoke queues the dialog on the UI thread and returns at once, so the caller does
        // not wait for the answer here; in silent mode a No answer shuts the application down.
        Application.Current.Dispatcher.BeginInvoke(() =>
        {
            new ThreeButtonMessageBox(e.QuestionParameters).ShowDialog();
            if (CommandLineArgs.StartInSilentMode && PressedButtonResult == Strings.No)
                Application.Current.Shutdown();
        });
    }
}
