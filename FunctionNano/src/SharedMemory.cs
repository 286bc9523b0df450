using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;

namespace FunctionNano
{
    /// <summary>
    /// The job that a caller such as the Explorer context menu hands over before it starts the
    /// program with /SHMEMARG: a named shared memory block holding Unicode text, the task's Id on
    /// the first line and one path to erase on each further line, ended by a NUL.
    /// </summary>
    public static class SharedMemory
    {
        public const string SharedMemoryName = "SafeEraseSharedMemory";

        /// <summary>
        /// The handed over task with the paths added to its selection; null when there is none.
        /// </summary>
        public static BaseTask ReadFromSharedMemory()
        {
            if (!OperatingSystem.IsWindows()) return null;
            try
            {
                using MemoryMappedFile memory = MemoryMappedFile.OpenExisting(SharedMemoryName, MemoryMappedFileRights.Read);
                using MemoryMappedViewStream stream = memory.CreateViewStream(0, 0, MemoryMappedFileAccess.Read);
                using var reader = new StreamReader(stream, System.Text.Encoding.Unicode);
                string[] lines = reader.ReadToEnd().Split('\0')[0].Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                if (lines.Length == 0 || !Guid.TryParse(lines[0], out Guid id) || !BaseTask.AllTasks.TryGetValue(id, out BaseTask task)) return null;
                task.AddObjectNamesToSelectedObjects(lines.Skip(1).ToArray());
                return task;
            }
            catch (Exception ex)
            {
                Helper.LogException(ex);
                return null;
            }
        }
    }
}
