/*
 * Builds browser and temp-file traces under TestEnvironment.Home and runs tasks through the static
 * Controller. The paths here follow the HOME and XDG variables that TestEnvironment.Init sets, so
 * the program finds the laid-out profiles. RunThroughController subscribes to the Controller's
 * events, starts the run, waits for EngineFinished and unsubscribes. It then deserializes the
 * report that Controller.SaveReport writes. Lists and Count let tests check that report and the
 * SQLite databases.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using FunctionNano;
using FunctionNative;
using Xunit;

namespace SafeErase.Tests
{
    /// <summary>
    /// Browser profiles and temp files laid out in the test home, and a run of tasks through the
    /// Controller.
    /// </summary>
    internal static class Traces
    {
        public const string SecretUrl = "https://secret.example/page";

        internal static readonly XmlFileSystemObjectType[] EngineTypes = { XmlFileSystemObjectType.Folder, XmlFileSystemObjectType.File, XmlFileSystemObjectType.RegistryKey };

        /// <summary>
        /// The same folder as XDG_DATA_HOME in TestEnvironment.Init.
        /// </summary>
        public static string LocalAppData => Path.Combine(TestEnvironment.Home, ".local", "share");

        public static string ChromeProfile => Path.Combine(LocalAppData, "Google", "Chrome", "User Data", "Default");

        public static string ChromeHistory => Path.Combine(ChromeProfile, "History");

        /// <summary>
        /// Under XDG_CONFIG_HOME, inside the relative profile named in profiles.ini.
        /// </summary>
        public static string FirefoxCookies => Path.Combine(TestEnvironment.Home, ".config", "Mozilla", "Firefox", "Profiles", "test.default", "cookies.sqlite");

        /// <summary>
        /// Where ProgramSpecific puts the local part of a relative Firefox profile.
        /// </summary>
        public static string FirefoxLocalProfile => Path.Combine(LocalAppData, "Mozilla", "FireFox", "Profiles", "test.default");

        /// <summary>
        /// A Chrome profile (History database with visits and a download, cache files, bookmarks)
        /// and a Firefox profile (profiles.ini with one profile, cookies database, a cache file);
        /// returns the cache files.
        /// </summary>
        public static string[] LayOutBrowserProfiles()
        {
            string cache = Directory.CreateDirectory(Path.Combine(ChromeProfile, "Cache")).FullName;
            File.WriteAllText(Path.Combine(ChromeProfile, "Bookmarks"), "{}");
            // Two urls with one visit each, one search term, and one download with its URL chain;
            // segments and segment_usage stay empty.
            CreateDatabase(ChromeHistory, "CREATE TABLE urls(id INTEGER PRIMARY KEY, url LONGVARCHAR, title LONGVARCHAR);" +
                "CREATE TABLE visits(id INTEGER PRIMARY KEY, url INTEGER, visit_time INTEGER);" +
                "CREATE TABLE keyword_search_terms(keyword_id INTEGER, url_id INTEGER, term LONGVARCHAR);" +
                "CREATE TABLE segments(id INTEGER PRIMARY KEY, name VARCHAR, url_id INTEGER);" +
                "CREATE TABLE segment_usage(id INTEGER PRIMARY KEY, segment_id INTEGER, time_slot INTEGER, visit_count INTEGER);" +
                "CREATE TABLE downloads(id INTEGER PRIMARY KEY, target_path LONGVARCHAR);" +
                "CREATE TABLE downloads_url_chains(id INTEGER, chain_index INTEGER, url LONGVARCHAR);" +
                "INSERT INTO urls VALUES (1, @url, 'Secret'), (2, 'https://other.example/', 'Other');" +
                "INSERT INTO visits VALUES (1, 1, 13300000000000000), (2, 2, 13300000000000001);" +
                "INSERT INTO keyword_search_terms VALUES (1, 1, 'secret search');" +
                "INSERT INTO downloads VALUES (1, '/home/user/secret.pdf');" +
                "INSERT INTO downloads_url_chains VALUES (1, 0, @url);");
            string firefox = Directory.CreateDirectory(Path.Combine(TestEnvironment.Home, ".config", "Mozilla", "Firefox")).FullName;
            // One relative profile at Profiles/test.default, which resolves under this config
            // folder to the folder holding cookies.sqlite.
            File.WriteAllLines(Path.Combine(firefox, "profiles.ini"), new[] { "[Profile0]", "Name=default", "IsRelative=1", "Path=Profiles/test.default", "Default=1" });
            Directory.CreateDirectory(Path.GetDirectoryName(FirefoxCookies));
            CreateDatabase(FirefoxCookies,
                "CREATE TABLE moz_cookies(id INTEGER PRIMARY KEY, host TEXT, name TEXT, value TEXT); INSERT INTO moz_cookies VALUES (1, 'secret.example', 'session', @url);");
            string firefoxCache = Directory.CreateDirectory(Path.Combine(FirefoxLocalProfile, "cache2", "entries")).FullName;
            // Sizes are 10000, 30000 and 10000 bytes; NewFile seeds Random with the size, so equal
            // sizes give equal content.
            return new[] { TestEnvironment.NewFile(cache, "data_0"), TestEnvironment.NewFile(cache, "f_000001", 30000), TestEnvironment.NewFile(firefoxCache, "5D1F0A") };
        }

        public static string[] LayOutTempFiles()
        {
            // The folder is made again in case it is gone; CreateDirectory does nothing when it
            // already exists.
            Directory.CreateDirectory(TestEnvironment.Temp);
            string sub = Directory.CreateDirectory(Path.Combine(TestEnvironment.Temp, "setup")).FullName;
            return new[] { TestEnvironment.NewFile(TestEnvironment.Temp, "~DF12.tmp"), TestEnvironment.NewFile(sub, "install.log", 2000) };
        }

        /// <summary>
        /// A new database made by the script; @url in it is SecretUrl.
        /// </summary>
        private static void CreateDatabase(string path, string script)
        {
            // A database left by an earlier test would keep its tables and make CREATE TABLE fail;
            // File.Delete does not throw when the file is missing.
            File.Delete(path);
            using var db = new SQLiteConnection("Data Source=" + path);
            db.Open();
            using var command = new SQLiteCommand(script, db);
            // The one parameter serves every statement in the script that names @url.
            command.Parameters.AddWithValue("@url", SecretUrl);
            command.ExecuteNonQuery();
        }

        public static long Count(string database, string table)
        {
            // FailIfMissing turns a missing database into an error instead of a new empty file.
            using var db = new SQLiteConnection("Data Source=" + database + ";FailIfMissing=True");
            db.Open();
            // The table name goes into the SQL text, since it cannot be a parameter.
            using var command = new SQLiteCommand("SELECT COUNT(*) FROM " + table, db);
            return (long)command.ExecuteScalar();
        }

        /// <summary>
        /// Runs the tasks as LastPage starts them (Controller.Start, no automatic save unless
        /// asked), waits for the Controller's end and reads back the report that
        /// Controller.SaveReport writes.
        /// </summary>
        public static XmlReport RunThroughController(IEnumerable<BaseTask> tasks, bool analyzeOnly = false, ConcurrentQueue<Controller.EngineProgressEventArgs.EngineProgress> progress = null, bool autoSaveReport = false)
        {
            // Callers may pass their own queue to inspect every progress object afterwards.
            progress ??= new ConcurrentQueue<Controller.EngineProgressEventArgs.EngineProgress>();
            using var finished = new ManualResetEventSlim();
            EngineFinished done = (sender, e) => finished.Set();
            EngineProgressMessage message = (sender, e) => progress.Enqueue(e.Progress);
            Controller.EngineFinished += done;
            Controller.EngineProgressMessage += message;
            try
            {
                // Passes FastMethod, the given analyze and auto-save flags, an empty string and
                // two false flags as the last arguments.
                Controller.Start(new Collection<BaseTask>(tasks.ToList()), NativeMethods.ESafeEraseMethode.FastMethod, analyzeOnly, autoSaveReport, string.Empty, false, false);
                // Fails the test if EngineFinished has not come within one minute; the handlers
                // are removed in finally either way.
                Assert.True(finished.Wait(TimeSpan.FromMinutes(1)));
            }
            finally
            {
                Controller.EngineFinished -= done;
                Controller.EngineProgressMessage -= message;
            }
            // Each call saves the report to a fresh folder, and the path SaveReport returns is the
            // one read back.
            string saved = Controller.SaveReport(Path.Combine(TestEnvironment.NewFolder(), "report.xml"));
            using var reader = File.OpenText(saved);
            return (XmlReport)new XmlSerializer(typeof(XmlReport)).Deserialize(reader);
        }

        public static bool Lists(XmlReport report, string path, string result)
        {
            // Tasks without deleted objects count as empty; a match needs the exact path and the
            // exact additional message.
            return report.XmlReportTask.SelectMany(task => task.XmlReportDeletedObject ?? new XmlReportDeletedObject[0]).Any(o => o.ObjectName == path && o.AdditionalMessage == result);
        }
    }
}
