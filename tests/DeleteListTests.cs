/*
 * Saves the queued tasks to a delete list and loads them back, and checks that a file holding an
 * object of some other serialized type is refused. The round trip clears the queue, the selection,
 * the move target and the method, so the load alone must restore them. The refusal test records in
 * a static flag whether its object was ever deserialized.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using FunctionNano;
using Xunit;

namespace SafeErase.Tests
{
    public class DeleteListTests
    {
        [Fact]
        public void ASavedDeleteListQueuesTheSameTasksObjectsAndMoveTargetAgain()
        {
            TestEnvironment.ResetRun();
            string root = TestEnvironment.NewFolder();
            string file = TestEnvironment.NewFile(root, "a.txt");
            DeleteFilesFoldersTask task = DeleteFilesFoldersTask.Instance;
            task.UserSelectedFileSystemObjects.Clear();
            task.AddObjectNamesToSelectedObjects(new[] { file, root });
            Assert.True(TasksToExecute.Add(task));
            SecureMoveTask move = SecureMoveTask.Instance;
            move.UserSelectedFileSystemObjects.Clear();
            move.AddObjectNamesToSelectedObjects(new[] { file });
            move.TargetForFileMove = "/media/usb";
            Assert.True(TasksToExecute.Add(move));
            SettingClass.MethodForPE = "GostMethod";
            string list = Path.Combine(root, "PEDeleteList" + Constants.DeleteListExtention());

            Assert.True(ActionSerializable.SaveDeleteList(list));
            // Clear every value the list should carry, so the checks below pass only if the load
            // restores them.
            TasksToExecute.Clear();
            task.UserSelectedFileSystemObjects.Clear();
            move.TargetForFileMove = null;
            SettingClass.MethodForPE = string.Empty;

            Assert.True(ActionSerializable.LoadDeleteListFromFile(list));
            Assert.Equal(new BaseTask[] { task, move }, TasksToExecute.MarkedForExecution);
            Assert.Equal("/media/usb", move.TargetForFileMove);
            Assert.Equal(new[] { file, root }, task.UserSelectedFileSystemObjects.Select(o => o.ObjectPath));
            Assert.Equal("GostMethod", SettingClass.MethodForPE);
        }

        [Serializable]
        private sealed class OtherObject
        {
            /// <summary>
            /// Set by the deserialization callback, so it stays false unless an instance is
            /// actually rebuilt from the stream.
            /// </summary>
            internal static bool Made;

            [OnDeserialized]
            private void Deserialized(StreamingContext context) => Made = true;
        }

        [Fact]
        public void AFileHoldingAnotherTypeIsRefusedBeforeItsObjectIsMade()
        {
            TestEnvironment.ResetRun();
            string list = Path.Combine(TestEnvironment.NewFolder(), "PEDeleteList" + Constants.DeleteListExtention());
            // Written with BinaryFormatter, so the file is a valid serialization stream whose root
            // object is not a delete list.
            using (Stream stream = File.Create(list))
                new BinaryFormatter().Serialize(stream, new OtherObject());

            Assert.False(ActionSerializable.LoadDeleteListFromFile(list));
            Assert.False(OtherObject.Made);
        }
    }
}
