/*
 * Tests report saving and deletion against a fresh reports folder. One test writes an XmlReport
 * with one deleted-object entry, finds it again through XmlReportLite.GetAllReports and deletes it
 * with DeleteReportsTask. The other two block the reports folder with a plain file. In one, an
 * automatic save at the end of a Controller run must post a failure message instead of the saved
 * one. In the other, an analyser report saved after a Retry answer must land where its
 * FileNameOfReport says. These last two put SettingClass.ReportsFolder back in finally.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using FunctionNano;
using SafeEraseResources;
using Xunit;

namespace SafeErase.Tests
{
    public class ReportTests
    {
        [Fact]
        public void ASavedReportIsListedAndSecurelyDeleted()
        {
            TestEnvironment.ResetRun();
            // A new empty folder, so GetAllReports below finds exactly this one report and Single
            // does not fail.
            SettingClass.ReportsFolder = TestEnvironment.NewFolder();
            DeleteFilesFoldersTask.Create();
            XmlReport report = TestEnvironment.NewReport(DeleteFilesFoldersTask.Instance);
            report.InsertNewReportTaskObject("/home/user/a.txt", 1234, default, Strings.SecurelyDeleted, false, -1);
            report.Status = XmlReportStatus.Warning;

            // The returned path is checked through its .xml form, so the test holds whether or not
            // ToFileSystem returns it with that extension.
            string path = XmlReport.ToFileSystem(report);

            string file = Path.ChangeExtension(path, ".xml");
            Assert.Equal(SettingClass.ReportsFolder, Path.GetDirectoryName(file));
            Assert.Contains("/home/user/a.txt", File.ReadAllText(file));
            XmlReportLite listed = XmlReportLite.GetAllReports().Single();
            Assert.Equal(file, listed.FileName);
            Assert.Equal(XmlReportStatus.Warning, listed.ReportStatus);
            Assert.Equal(new[] { DeleteFilesFoldersTask.Instance.Name }, listed.XmlReportTasks);

            DeleteReportsTask.Create();
            Assert.True(DeleteReportsTask.Instance.DeleteReportList(listed));
            Assert.False(File.Exists(file));
        }

        /// <summary>
        /// The reports folder cannot be made: a file stands in its place.
        /// </summary>
        private static string BlockReportsFolder()
        {
            // A one-byte file called Reports stands at the reports path, so any attempt to create
            // the reports folder there fails.
            string blocked = TestEnvironment.NewFile(TestEnvironment.NewFolder(), "Reports", 1);
            SettingClass.ReportsFolder = blocked;
            return blocked;
        }

        [Fact]
        public void AnAutomaticSaveThatCannotWriteIsReportedAsFailed()
        {
            TestEnvironment.ResetRun();
            string before = SettingClass.ReportsFolder;
            BlockReportsFolder();
            DeleteFilesFoldersTask task = DeleteFilesFoldersTask.Instance;
            // The task is a shared instance, so selections from earlier tests are cleared before
            // the single new file is added.
            task.UserSelectedFileSystemObjects.Clear();
            task.AddObjectNamesToSelectedObjects(new[] { TestEnvironment.NewFile(TestEnvironment.NewFolder(), "a.txt") });
            // The Controller reuses its last progress object, so each message is read as it comes.
            var messages = new ConcurrentQueue<(bool Result, string Message)>();
            EngineProgressMessage read = (sender, e) => messages.Enqueue((e.Progress.Result, e.Progress.DataGridLogMessage));
            Controller.EngineProgressMessage += read;
            try
            {
                Traces.RunThroughController(new[] { task }, autoSaveReport: true);

                Assert.DoesNotContain(messages, m => m.Message == Strings.ReportWasAutomaticallySaved);
                // The failure entry must pair a false result with the template formatted with the
                // blocked path.
                Assert.Contains((false, string.Format(Strings.ReportCannotWriteToGivenPath, SettingClass.ReportsFolder)), messages);
            }
            finally
            {
                Controller.EngineProgressMessage -= read;
                SettingClass.ReportsFolder = before;
            }
        }

        [Fact]
        public void AnAnalyserReportSavedOnRetryKeepsItsPathAndName()
        {
            string before = SettingClass.ReportsFolder;
            string blocked = BlockReportsFolder();
            // On a question raised during the save, the blocking file is removed before Retry is
            // answered, so the second attempt can create the folder.
            QuestionEvent retry = (sender, e) =>
            {
                File.Delete(blocked);
                MessageChannel.SendAnswer(Strings.Retry);
            };
            MessageChannel.QuestionEvent += retry;
            try
            {
                var report = new XmlAnalyserReport { XmlAnalyserReportTask = new XmlAnalyserReportTask[0], Status = XmlAnalyserReportStatus.Success };

                string path = XmlAnalyserReport.ToFileSystem(report);

                Assert.True(File.Exists(path));
                // FileNameOfReport holds only the file name, not the folder.
                Assert.Equal(Path.GetFileName(path), report.FileNameOfReport);
            }
            finally
            {
                MessageChannel.QuestionEvent -= retry;
                SettingClass.ReportsFolder = before;
            }
        }
    }
}
