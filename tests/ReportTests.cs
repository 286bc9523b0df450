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
            SettingClass.ReportsFolder = TestEnvironment.NewFolder();
            DeleteFilesFoldersTask.Create();
            XmlReport report = TestEnvironment.NewReport(DeleteFilesFoldersTask.Instance);
            report.InsertNewReportTaskObject("/home/user/a.txt", 1234, default, Strings.SecurelyDeleted, false, -1);
            report.Status = XmlReportStatus.Warning;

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
    }
}
