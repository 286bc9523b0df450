using System;
using System.IO;

namespace FunctionNano
{
    /// <summary>
    /// The program's log: while LogGui is on, each entry is added with its time to the day's log
    /// file in LogDirectory.
    /// </summary>
    public static class LogClass
    {
        private static readonly object SyncLock = new object();

        public static bool LogGui { get; set; }

        public static string LogDirectory { get; set; }

        public static void WriteToLog(string entry)
        {
            if (!LogGui || string.IsNullOrEmpty(LogDirectory)) return;
            try
            {
                lock (SyncLock)
                {
                    Directory.CreateDirectory(LogDirectory);
                    File.AppendAllText(Path.Combine(LogDirectory, string.Format("GUI_{0:yyyy-MM-dd}.log", DateTime.Today)),
                        string.Format("{0:HH:mm:ss.fff} {1}{2}", DateTime.Now, entry, Environment.NewLine));
                }
            }
            catch (IOException)
            {
                // A log that cannot be written must not stop the erasing.
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }
}
