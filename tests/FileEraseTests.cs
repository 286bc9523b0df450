/*
 * Runs DeleteFilesFoldersTask and SecureMoveTask through the Controller by way of
 * Traces.RunThroughController. It checks the files on disk, the deleted-object entries of the last
 * task in the returned report and, where collected, the engine progress queue. Most tests start
 * from SelectTwoFilesAndAFolder, which resets the run and builds a fresh selection on the shared
 * task instance, so no test relies on what an earlier one selected.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using FunctionNano;
using FunctionNative;
using SafeEraseResources;
using Xunit;

namespace SafeErase.Tests
{
    /// <summary>
    /// Erasing and moving files and folders, run through the Controller.
    /// </summary>
    public class FileEraseTests
    {
        /// <summary>
        /// Wraps the single task in an array; progress stays null when a test does not collect it.
        /// </summary>
        private static XmlReport RunFileTask(BaseTask task, bool analyzeOnly, ConcurrentQueue<Controller.EngineProgressEventArgs.EngineProgress> progress = null)
        {
            return Traces.RunThroughController(new[] { task }, analyzeOnly, progress);
        }

        private static string[] SelectTwoFilesAndAFolder(string root, out string folder)
        {
            TestEnvironment.ResetRun();
            // a.txt gets the default size, b.doc 70000 bytes, and c.bin inside the folder 3000
            // bytes.
            string a = TestEnvironment.NewFile(root, "a.txt");
            string b = TestEnvironment.NewFile(root, "b.doc", 70000);
            folder = Directory.CreateDirectory(Path.Combine(root, "folder")).FullName;
            TestEnvironment.NewFile(folder, "c.bin", 3000);
            DeleteFilesFoldersTask task = DeleteFilesFoldersTask.Instance;
            task.UserSelectedFileSystemObjects.Clear();
            // The folder is selected as a whole, yet the returned array lists the c.bin inside it,
            // so the checks cover the folder's content too.
            task.AddObjectNamesToSelectedObjects(new[] { a, b, folder });
            return new[] { a, b, Path.Combine(folder, "c.bin") };
        }

        private static XmlReportDeletedObject[] ReportedObjects(XmlReport report)
        {
            // Only the last task's entries are read; a null entry list becomes an empty array, so
            // Contains checks fail instead of throwing.
            return report.XmlReportTask.Last().XmlReportDeletedObject ?? new XmlReportDeletedObject[0];
        }

        [Fact]
        public void FilesAndFoldersAreOverwrittenAndDeleted()
        {
            string root = TestEnvironment.NewFolder();
            string[] files = SelectTwoFilesAndAFolder(root, out string folder);
            var progress = new ConcurrentQueue<Controller.EngineProgressEventArgs.EngineProgress>();

            XmlReport report = RunFileTask(DeleteFilesFoldersTask.Instance, false, progress);

            // Every file, including the one inside the folder, must be gone, and each needs its
            // own SecurelyDeleted entry.
            Assert.All(files, file => Assert.False(File.Exists(file)));
            Assert.False(Directory.Exists(folder));
            XmlReportDeletedObject[] reported = ReportedObjects(report);
            foreach (string file in files)
                Assert.Contains(reported, o => o.ObjectName == file && o.AdditionalMessage == Strings.SecurelyDeleted);
            // The progress must hold a successful 100 percent entry for the deleting status.
            Assert.Contains(progress, e => e.CurrentStatus == Strings.DeletingObjects && e.ProgressInPercent == 100 && e.Result);
        }

        [Fact]
        public void AnalyseOnlyListsTheFilesAndLeavesThem()
        {
            string root = TestEnvironment.NewFolder();
            string[] files = SelectTwoFilesAndAFolder(root, out _);
            // b.doc's bytes before the run, used to show that analysis did not overwrite it.
            byte[] before = File.ReadAllBytes(files[1]);

            XmlReport report = RunFileTask(DeleteFilesFoldersTask.Instance, true);

            Assert.Equal(before, File.ReadAllBytes(files[1]));
            // In analysis the entries must say CanSecurelyDeleted instead.
            Assert.All(files, file => Assert.Contains(ReportedObjects(report), o => o.ObjectName == file && o.AdditionalMessage == Strings.CanSecurelyDeleted));
        }

        [Fact]
        public void AStopRequestEndsTheRunBeforeTheFiles()
        {
            string root = TestEnvironment.NewFolder();
            string[] files = SelectTwoFilesAndAFolder(root, out _);
            // The user's Abort, at the engine's first report, before it touches a file.
            EventHandler<ExecutionEventArgs> abort = (sender, e) => Controller.CancelOperation(true);
            // Removed in finally, so a failing run does not leave the cancel handler on the static
            // event for other tests.
            FileFoldersWiping.FileFoldersWipingChangedState += abort;
            XmlReport report;
            try
            {
                report = RunFileTask(DeleteFilesFoldersTask.Instance, false);
            }
            finally
            {
                FileFoldersWiping.FileFoldersWipingChangedState -= abort;
            }

            TestEnvironment.ResetRun();
            Assert.All(files, file => Assert.True(File.Exists(file)));
            Assert.Equal(XmlReportStatus.Aborted, report.Status);
        }

        [Fact]
        public void ALockedFileIsReportedWithItsErrorAndTheOthersAreErased()
        {
            string root = TestEnvironment.NewFolder();
            string[] files = SelectTwoFilesAndAFolder(root, out _);
            var progress = new ConcurrentQueue<Controller.EngineProgressEventArgs.EngineProgress>();
            XmlReport report;

            // FileShare.None keeps the first file open for the whole run, so the engine cannot
            // open it, while the others must still be erased.
            using (new FileStream(files[0], FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                report = RunFileTask(DeleteFilesFoldersTask.Instance, false, progress);

            Assert.True(File.Exists(files[0]));
            Assert.False(File.Exists(files[1]));
            // Error 32 is the Win32 sharing-violation code; its message must appear in the report
            // entry and, after the path and a space, in a failed progress entry.
            Assert.Contains(ReportedObjects(report), o => o.ObjectName == files[0] && o.AdditionalMessage == ManagedMethods.GetWin32ErrMsg(32));
            Assert.Contains(progress, e => !e.Result && e.DataGridLogMessage == files[0] + " " + ManagedMethods.GetWin32ErrMsg(32));
        }

        [Fact]
        public void AMissingObjectIsLeftOutOfTheEngineList()
        {
            string root = TestEnvironment.NewFolder();
            string[] files = SelectTwoFilesAndAFolder(root, out _);
            // The selection still names the deleted file, so the list is built after the file has
            // gone.
            File.Delete(files[0]);

            // Builds the engine's input from the resolved objects; the checks below are substring
            // tests on the resulting string.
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
            // The target is a separate new folder, so the moved copies keep the names a.txt and
            // b.txt there.
            task.TargetForFileMove = target;

            XmlReport report = RunFileTask(task, false);

            Assert.False(File.Exists(a));
            Assert.False(File.Exists(b));
            Assert.True(File.Exists(Path.Combine(target, "a.txt")));
            // The copy of b.txt must match, byte for byte, the 20000 bytes read before the run.
            Assert.Equal(content, File.ReadAllBytes(Path.Combine(target, "b.txt")));
            Assert.Contains(ReportedObjects(report), o => o.AdditionalMessage == Strings.SecureMoved);
        }
    }
}
