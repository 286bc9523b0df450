using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FunctionNano;
using FunctionNative;
using SafeEraseResources;
using Xunit;

namespace SafeErase.Tests
{
    /// <summary>
    /// Erasing files and folders, entered where the Controller hands a task to its engine.
    /// </summary>
    public class FileEraseTests
    {
        private static XmlReport RunFileTask(BaseTask task, bool analyzeOnly, List<ExecutionEventArgs> progress)
        {
            return Traces.Run(new[] { task }, analyzeOnly, (sender, e) => progress.Add(e));
        }

        private static string[] SelectTwoFilesAndAFolder(string root, out string folder)
        {
            TestEnvironment.ResetRun();
            string a = TestEnvironment.NewFile(root, "a.txt");
            string b = TestEnvironment.NewFile(root, "b.doc", 70000);
            folder = Directory.CreateDirectory(Path.Combine(root, "folder")).FullName;
            TestEnvironment.NewFile(folder, "c.bin", 3000);
            DeleteFilesFoldersTask task = DeleteFilesFoldersTask.Instance;
            task.UserSelectedFileSystemObjects.Clear();
            task.AddObjectNamesToSelectedObjects(new[] { a, b, folder });
            return new[] { a, b, Path.Combine(folder, "c.bin") };
        }

        private static XmlReportDeletedObject[] ReportedObjects(XmlReport report)
        {
            return report.XmlReportTask.Last().XmlReportDeletedObject ?? new XmlReportDeletedObject[0];
        }

        [Fact]
        public void FilesAndFoldersAreOverwrittenAndDeleted()
        {
            string root = TestEnvironment.NewFolder();
            string[] files = SelectTwoFilesAndAFolder(root, out string folder);
            var progress = new List<ExecutionEventArgs>();

            XmlReport report = RunFileTask(DeleteFilesFoldersTask.Instance, false, progress);

            Assert.All(files, file => Assert.False(File.Exists(file)));
            Assert.False(Directory.Exists(folder));
            XmlReportDeletedObject[] reported = ReportedObjects(report);
            foreach (string file in files)
                Assert.Contains(reported, o => o.ObjectName == file && o.AdditionalMessage == Strings.SecurelyDeleted);
            Assert.Contains(progress, e => e.Status == Strings.DeletingObjects);
            Assert.Contains(progress, e => e.ProgressInPercent == 100 && e.Result);
        }

        [Fact]
        public void AnalyseOnlyListsTheFilesAndLeavesThem()
        {
            string root = TestEnvironment.NewFolder();
            string[] files = SelectTwoFilesAndAFolder(root, out _);
            byte[] before = File.ReadAllBytes(files[1]);

            XmlReport report = RunFileTask(DeleteFilesFoldersTask.Instance, true, new List<ExecutionEventArgs>());

            Assert.Equal(before, File.ReadAllBytes(files[1]));
            Assert.All(files, file => Assert.Contains(ReportedObjects(report), o => o.ObjectName == file && o.AdditionalMessage == Strings.CanSecurelyDeleted));
        }

        [Fact]
        public void AStopRequestEndsTheRunBeforeTheFiles()
        {
            string root = TestEnvironment.NewFolder();
            string[] files = SelectTwoFilesAndAFolder(root, out _);
            MessageChannel.StopProcessingRequested = true;
            MessageChannel.ImmediateStopRequested = true;

            RunFileTask(DeleteFilesFoldersTask.Instance, false, new List<ExecutionEventArgs>());

            TestEnvironment.ResetRun();
            Assert.All(files, file => Assert.True(File.Exists(file)));
        }

        [Fact]
        public void ALockedFileIsReportedWithItsErrorAndTheOthersAreErased()
        {
            string root = TestEnvironment.NewFolder();
            string[] files = SelectTwoFilesAndAFolder(root, out _);
            var progress = new List<ExecutionEventArgs>();
            XmlReport report;

            using (new FileStream(files[0], FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                report = RunFileTask(DeleteFilesFoldersTask.Instance, false, progress);

            Assert.True(File.Exists(files[0]));
            Assert.False(File.Exists(files[1]));
            Assert.Contains(ReportedObjects(report), o => o.ObjectName == files[0] && o.AdditionalMessage == ManagedMethods.GetWin32ErrMsg(32));
            Assert.Contains(progress, e => !e.Result && e.ErrMsg == ManagedMethods.GetWin32ErrMsg(32));
        }

        [Fact]
        public void AMissingObjectIsLeftOutOfTheEngineList()
        {
            string root = TestEnvironment.NewFolder();
            string[] files = SelectTwoFilesAndAFolder(root, out _);
            File.Delete(files[0]);

            string list = XmlFileSystemObject.CreateListForSafeEraseEngine(DeleteFilesFoldersTask.Instance.ResolveTargetObjects(), Traces.EngineTypes);

            Assert.DoesNotContain(files[0], list);
            Assert.Contains(files[1], list);
        }

        [Fact]
        public void SecureMoveCopiesTheFilesAndWipesTheSources()
        {
            TestEnvironment.ResetRun();
            string root = TestEnvironment.NewFolder();
            string target = TestEnvironment.NewFolder();
            string a = TestEnvironment.NewFile(root, "a.txt");
            string b = TestEnvironment.NewFile(root, "b.txt", 20000);
            byte[] content = File.ReadAllBytes(b);
            SecureMoveTask task = SecureMoveTask.Instance;
            task.UserSelectedFileSystemObjects.Clear();
            task.AddObjectNamesToSelectedObjects(new[] { a, b });
            task.TargetForFileMove = target;
            XmlReport report = TestEnvironment.NewReport(task);
            EventHandler<InsertItemsIntoReportEventArgs> insert = (sender, e) => report.InsertNewReportTaskObject(e.ObjectName, e.Size, e.DateTime, e.Result, e.IsSubTask, e.DiskId);
            SecureMove.InsertItemsIntoReport += insert;
            SecureMove.SecureMoveChangedState += Traces.IgnoreProgress;
            try
            {
                SecureMove.StartProcessing(NativeMethods.ESafeEraseMethode.Zeroes, XmlFileSystemObject.CreateListForSafeEraseEngine(task.ResolveTargetObjects(), Traces.EngineTypes), task.TargetForFileMove);
            }
            finally
            {
                SecureMove.InsertItemsIntoReport -= insert;
                SecureMove.SecureMoveChangedState -= Traces.IgnoreProgress;
            }

            Assert.False(File.Exists(a));
            Assert.False(File.Exists(b));
            Assert.True(File.Exists(Path.Combine(target, "a.txt")));
            Assert.Equal(content, File.ReadAllBytes(Path.Combine(target, "b.txt")));
            Assert.Contains(ReportedObjects(report), o => o.AdditionalMessage == Strings.SecureMoved);
        }
    }
}
