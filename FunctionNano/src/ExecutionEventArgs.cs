/*
 * Carries one engine progress update for a task; Controller forwards it as worker user state and
 * turns it into an EngineProgress.
 */
namespace FunctionNano
{
    using System;

    public class ExecutionEventArgs : EventArgs
    {
        public ExecutionEventArgs(BaseTask task)
        {
            Task = task;
            ObjectName = string.Empty;
            DiskId = Constants.DISKID_NOT_DEFINED;
        }

        public string NameOfFileSystemObject { get; set; }

        public bool ExecutionFinished { get; set; }

        public string DatagridViewLogRowMessage { get; set; }

        /// <summary>
        /// ErrMsg stays null unless it is set, and only a non-empty ErrMsg selects the error branch
        /// in Controller's progress handler.
        /// </summary>
        public string ErrMsg { get; set; } = null;

        public string Itemcount { get; set; }

        public string ObjectName { get; set; }

        public string Pass { get; set; }

        public int ProgressInPercent { get; set; }

        public string RemainingTime { get; set; }

        public bool Result { get; set; }

        public string Status { get; set; }

        public long TotalBytesToDo { get; set; }

        public int DiskId { get; set; }

        public BaseTask Task { get; private set; }
    }
}
