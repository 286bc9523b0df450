/*
 * Checks the static TasksToExecute collection. A disabled task is refused, and an enabled one is
 * held once though added twice. Add(files, true) marks the collection as automatically created. A
 * batch holding a disabled task is refused, and Clear empties the collection and drops that mark.
 */
using FunctionNano;
using Xunit;

namespace SafeErase.Tests
{
    public class TasksToExecuteTests
    {
        [Fact]
        public void TheQueueTakesEachRunnableTaskOnceAndRefusesDisabledOnes()
        {
            TestEnvironment.ResetRun();
            var disabled = new BaseTask { Name = "disabled", Enabled = false };
            DeleteFilesFoldersTask files = DeleteFilesFoldersTask.Instance;

            Assert.False(TasksToExecute.Add(disabled));
            Assert.True(TasksToExecute.Add(files, true));
            Assert.True(TasksToExecute.Add(files));
            Assert.Equal(new BaseTask[] { files }, TasksToExecute.MarkedForExecution);
            Assert.True(TasksToExecute.IsAutomaticCreatedCollection);
            Assert.False(TasksToExecute.Add(new BaseTask[] { disabled, files }));

            TasksToExecute.Clear();
            Assert.Equal(0, TasksToExecute.Count);
            Assert.False(TasksToExecute.IsAutomaticCreatedCollection);
        }
    }
}
