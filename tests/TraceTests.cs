/*
 * Lays out browser profiles, temp files or a recycle bin in the test home and runs the matching
 * tasks through Traces.RunThroughController. It then checks both the file system and the report
 * read back from the Controller. The recycle-bin test points SAFEERASE_DEVICE_TABLE at a device
 * table and reloads the drive list, then undoes both. The analyser test waits for
 * AnalyserFinishedWorking and checks the found folders, the warning level and the saved analyser
 * report, while the files stay in place.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using FunctionNano;
using SafeEraseResources;
using Xunit;

namespace SafeErase.Tests
{
    /// <summary>
    /// Browser data, Windows traces and the recycle bin, erased through the Controller, and the
    /// analysis that finds them.
    /// </summary>
    public class TraceTests
    {
        [Fact]
        public void BrowserDataIsErasedAndTheHistoryCleaned()
        {
            TestEnvironment.ResetRun();
            string[] cacheFiles = Traces.LayOutBrowserProfiles();
            string history = Traces.ChromeHistory;

            // The test expects the built task list to cover exactly the two browser programs.
            var tasks = XmlPrograms.ToTaskList();
            XmlReport report = Traces.RunThroughController(tasks);

            Assert.Equal(new[] { "Google Chrome", "Mozilla Firefox" }, tasks.Select(task => task.ProgramName).Distinct());
            // Each history table that held rows must be empty; segments and segment_usage start
            // empty and are not checked.
            foreach (string table in new[] { "urls", "visits", "keyword_search_terms", "downloads", "downloads_url_chains" })
                Assert.Equal(0, Traces.Count(history, table));
            Assert.Equal(0, Traces.Count(Traces.FirefoxCookies, "moz_cookies"));
            Assert.DoesNotContain(Traces.SecretUrl, File.ReadAllText(history));
            // No file with the _QUALERIO suffix may remain beside the history database.
            Assert.False(File.Exists(history + "_QUALERIO"));
            Assert.True(Traces.Lists(report, history, Strings.SecurelyDeleted));
            Assert.All(cacheFiles, file => Assert.False(File.Exists(file)));
            Assert.All(cacheFiles, file => Assert.True(Traces.Lists(report, file, Strings.SecurelyDeleted)));
        }

        [Fact]
        public void TheTempFilesTaskErasesTheTempFolder()
        {
            TestEnvironment.ResetRun();
            string[] files = Traces.LayOutTempFiles();
            // The temp-files task is taken from the shared parent's children; Single fails unless
            // there is exactly one.
            BaseTask temp = DeleteWindowsAndAppFilesTask.Instance.ChildTasks.OfType<DeleteTempWindowsFilesTask>().Single();

            XmlReport report = Traces.RunThroughController(new[] { temp });

            Assert.All(files, file => Assert.False(File.Exists(file)));
            Assert.All(files, file => Assert.True(Traces.Lists(report, file, Strings.SecurelyDeleted)));
            // The contents go, but the TEMP folder itself must still exist.
            Assert.True(Directory.Exists(Environment.GetEnvironmentVariable("TEMP")));
        }

        [Fact]
        public void DeleteTrashWipesTheUsersRecycleBin()
        {
            TestEnvironment.ResetRun();
            string table = TestEnvironment.NewFolder();
            // The bin folder is named by the current user's SID, so it is this user's bin.
            string bin = Directory.CreateDirectory(Path.Combine(table, "e", "$Recycle.Bin", ManagedMethods.GetSIDOfCurrentUser())).FullName;
            string[] items = { TestEnvironment.NewFile(bin, "$RK3J9A.docx"), TestEnvironment.NewFile(bin, "$IK3J9A.docx", 544) };
            string folder = Directory.CreateDirectory(Path.Combine(bin, "$R0QX2B")).FullName;
            string inFolder = TestEnvironment.NewFile(folder, "notes.txt");
            TestEnvironment.NewFile(table, "disk0.img", 1 << 20);
            // One disk image with one NTFS region E whose folder is e; its length 1048576 equals
            // the 1 << 20 bytes written to disk0.img.
            File.WriteAllText(Path.Combine(table, "devices.json"), "{\"disks\":[{\"image\":\"disk0.img\",\"regions\":[{\"letter\":\"E\",\"fileSystem\":\"NTFS\",\"length\":1048576,\"folder\":\"e\"}]}]}");
            Environment.SetEnvironmentVariable("SAFEERASE_DEVICE_TABLE", Path.Combine(table, "devices.json"));
            try
            {
                // Reloads drives and regions so the table named by the variable takes effect
                // before the run; finally reloads again after clearing it.
                ManagedMethods.GetDrivesAndRegions(false, false, true, false);

                XmlReport report = Traces.RunThroughController(DeleteWindowsAndAppFilesTask.Instance.ChildTasks.OfType<DeleteRecyclerTask>());

                // The bin folder stays but must be empty, subfolder included; the nested file must
                // also be listed.
                Assert.Empty(Directory.GetFileSystemEntries(bin));
                Assert.All(items.Append(inFolder), item => Assert.True(Traces.Lists(report, item, Strings.SecurelyDeleted)));
            }
            finally
            {
                Environment.SetEnvironmentVariable("SAFEERASE_DEVICE_TABLE", null);
                ManagedMethods.GetDrivesAndRegions(false, false, true, false);
            }
        }

        [Fact]
        public void TheAnalyserFindsBrowserAndTempFilesAndRatesThem()
        {
            TestEnvironment.ResetRun();
            string[] cacheFiles = Traces.LayOutBrowserProfiles();
            string[] tempFiles = Traces.LayOutTempFiles();
            Analyser.AnalyserFileSearchResult result = default;
            using var finished = new ManualResetEventSlim();
            // result is read only after Wait has seen this handler's Set.
            AnalyserFinishedWorking done = (sender, e) =>
            {
                result = e.Result;
                finished.Set();
            };
            Analyser.AnalyserFinishedWorking += done;
            try
            {
                Analyser.StartAnalysis(new Analyser.AnalyserParameter { AnalyseForUndeletedInternetFiles = true, AnalyseForUndeletedWindowsAndAppFiles = true });
                Assert.True(finished.Wait(TimeSpan.FromMinutes(1)));
            }
            finally
            {
                Analyser.AnalyserFinishedWorking -= done;
            }

            // Names are checked in this order: the cache folders of the two profiles, then Temp.
            Assert.Equal(new[] { "Cache", "cache2" }, result.FoundInternetFiles.Select(found => found.FoundFileName));
            Assert.Equal(new[] { "Temp" }, result.FoundWindowsFiles.Select(found => found.FoundFileName));
            Assert.Equal(Analyser.AnalyserState.WarningLevelOne, result.State);
            // The analysis saves its own report in ReportsFolder under
            // Analyser.cachedReport.FileNameOfReport.
            string saved = File.ReadAllText(Path.Combine(SettingClass.ReportsFolder, Analyser.cachedReport.FileNameOfReport));
            foreach (string name in new[] { "Cache", "cache2", "Temp" })
                Assert.Contains(string.Format(Strings.TemporaryFolder, name), saved);
            // Bookmarks, laid out beside the cache, must not be reported.
            Assert.DoesNotContain("Bookmarks", saved);
            // Analysis only finds; every laid-out file must still exist.
            Assert.All(cacheFiles.Concat(tempFiles), file => Assert.True(File.Exists(file)));
        }
    }
}
