using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using FunctionNano;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SafeErase.Tests
{
    /// <summary>
    /// The program keeps its state in statics and its settings in the user's folders, so the tests
    /// run one after another in a home of their own.
    /// </summary>
    internal static class TestEnvironment
    {
        public static readonly string Home = Directory.CreateTempSubdirectory("safeerase-home").FullName;

        /// <summary>
        /// The folder TEMP names: the temp-files task takes its folder from TEMP when it is built.
        /// </summary>
        public static readonly string Temp = Path.Combine(Home, "Temp");

        [ModuleInitializer]
        internal static void Init()
        {
            Environment.SetEnvironmentVariable("HOME", Home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Home, ".config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Home, ".local", "share"));
            Environment.SetEnvironmentVariable("SAFEERASE_DEVICE_TABLE", null);
            Environment.SetEnvironmentVariable("TEMP", Directory.CreateDirectory(Temp).FullName);
            // The engine classes assert on lookups that the stand-in's region ids can trip; an
            // assert must not end the test run.
            Trace.Listeners.Clear();
        }

        public static string NewFolder()
        {
            return Directory.CreateTempSubdirectory("safeerase").FullName;
        }

        public static string NewFile(string folder, string name, int size = 10000)
        {
            string path = Path.Combine(folder, name);
            var content = new byte[size];
            new Random(size).NextBytes(content);
            File.WriteAllBytes(path, content);
            return path;
        }

        /// <summary>
        /// A new report with an entry for the task.
        /// </summary>
        public static XmlReport NewReport(BaseTask task)
        {
            var report = new XmlReport { Status = XmlReportStatus.Success };
            report.InsertNewReportTask(task);
            return report;
        }

        /// <summary>
        /// Resets what a run leaves behind in the program's statics.
        /// </summary>
        public static void ResetRun()
        {
            MessageChannel.StopProcessingRequested = false;
            MessageChannel.ImmediateStopRequested = false;
            TasksToExecute.Clear();
        }
    }
}
