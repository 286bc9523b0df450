using System.IO;
using System.Linq;
using FunctionNano;
using Xunit;

namespace SafeErase.Tests
{
    public class DeleteListTests
    {
        [Fact]
        public void ASavedDeleteListQueuesTheSameTasksAndObjectsAgain()
        {
            TestEnvironment.ResetRun();
            string root = TestEnvironment.NewFolder();
            string file = TestEnvironment.NewFile(root, "a.txt");
            DeleteFilesFoldersTask task = DeleteFilesFoldersTask.Instance;
            task.UserSelectedFileSystemObjects.Clear();
            task.AddObjectNamesToSelectedObjects(new[] { file, root });
            Assert.True(TasksToExecute.Add(task));
            SettingClass.MethodForPE = "GostMethod";
            string list = Path.Combine(root, "PEDeleteList" + Constants.DeleteListExtention());

            Assert.True(ActionSerializable.SaveDeleteList(list));
            TasksToExecute.Clear();
            task.UserSelectedFileSystemObjects.Clear();
            SettingClass.MethodForPE = string.Empty;

            Assert.True(ActionSerializable.LoadDeleteListFromFile(list));
            Assert.Same(task, TasksToExecute.MarkedForExecution.Single());
            Assert.Equal(new[] { file, root }, task.UserSelectedFileSystemObjects.Select(o => o.ObjectPath));
            Assert.Equal("GostMethod", SettingClass.MethodForPE);
        }
    }
}
