using System.Collections.ObjectModel;
using System.Linq;

namespace FunctionNano
{
    /// <summary>
    /// The list of tasks that the pages fill and the last page hands to the Controller, in the
    /// order they were added. A task is in it at most once.
    /// </summary>
    public static class TasksToExecute
    {
        public static Collection<BaseTask> MarkedForExecution { get; } = new Collection<BaseTask>();

        /// <summary>
        /// True when the list was filled by the analysis rather than by the user.
        /// </summary>
        public static bool IsAutomaticCreatedCollection { get; private set; }

        public static int Count => MarkedForExecution.Count;

        /// <summary>
        /// Queues the task; false when it must not run here (disabled, not available in this
        /// environment or in the trial). A task that is queued already stays queued once.
        /// </summary>
        public static bool Add(BaseTask task)
        {
            if (task == null || !task.Enabled) return false;
            if (task.IsNotAvailibleInBlueCon && Helper.AmIBlueCon()) return false;
            if (task.IsNotAvailibleInTrialPhase && Constants.RegistrationData.pbIsTrial) return false;
            if (!MarkedForExecution.Contains(task)) MarkedForExecution.Add(task);
            return true;
        }

        public static bool Add(BaseTask task, bool isAutomaticCreated)
        {
            if (!Add(task)) return false;
            IsAutomaticCreatedCollection = isAutomaticCreated;
            return true;
        }

        /// <summary>
        /// Queues every task; true when all of them could be queued.
        /// </summary>
        public static bool Add(BaseTask[] tasks)
        {
            return tasks.Select(task => Add(task)).ToList().All(added => added);
        }

        public static void Remove(BaseTask task)
        {
            MarkedForExecution.Remove(task);
        }

        public static void Clear()
        {
            MarkedForExecution.Clear();
            IsAutomaticCreatedCollection = false;
        }
    }
}
