/*
 * Cleans SQLite databases listed on a task. Each existing file is opened, has the task's script
 * run against it unless only analysing, and is copied into a sibling backup file. In analysis mode
 * only that backup is then securely wiped. Otherwise the original is wiped and the modified backup
 * is moved into its place. This class's event handlers are attached to the wiping helper for each
 * wipe call only, and any database error ends the whole run.
 */
using System;
using System.Data.Common;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Threading;
using SafeEraseResources;

namespace FunctionNano
{
    internal static class SqLiteDBDelete
    {
        /// <summary>
        /// Read when the class is first used and set as the calling thread's UI culture, so that
        /// localized Strings texts follow this setting.
        /// </summary>
        private static readonly CultureInfo CurrentCulture = SettingClass.CurrentCulture;


        internal static event EventHandler<ExecutionEventArgs> ChangedState;

        internal static event EventHandler<InsertItemsIntoReportEventArgs> InsertItemsIntoReport;

        public static void DoProcessing(bool analyzeOnly, BaseTask taskToDo)
        {
            Thread.CurrentThread.CurrentUICulture = CurrentCulture;
            // Limits report-handler attachment to the first places.sqlite item; it is cleared only
            // after a qualifying item has been wiped.
            var firstLoop = true;
            foreach (var sql in taskToDo.SqLiteModifikationObjects)
            {
                #region DatabaseQuery

                if (!File.Exists(sql.Path)) continue;
                // Backup target beside the original, for example places.sqlite becomes
                // places.sqlite_QUALERIO.
                var outputPath = sql.Path + "_QUALERIO";
                // The bool is inserted as True or False, so an analysis run opens the database
                // read-only. FailIfMissing makes a file that vanished after the Exists check fail
                // at Open and land in the catch block.
                var connectionString =
                    $"Data Source={sql.Path};Read Only={analyzeOnly};FailIfMissing=True";

                using (var conn = new SQLiteConnection(connectionString))
                {
                    try
                    {
                        conn.Open();

                        if (!analyzeOnly)
                        {
                            var command = new SQLiteCommand(conn)
                            {
                                CommandText = sql.Script
                            };

                            using (command)
                            {
                                command.ExecuteNonQuery();
                            }
                        }

                        var connectionStringNew =
                            "Data Source=" + outputPath + ";";
                        using (var connNew = new SQLiteConnection(connectionStringNew))
                        {
                            try
                            {
                                connNew.Open();
                                // Copies every page (-1) in one step from the main database, which
                                // may already be changed by the script, into the new file.
                                conn.BackupDatabase(connNew, conn.Database, connNew.Database, -1, null, -1);
                            }
                            finally
                            {
                                connNew.Close();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        if (ChangedState != null)
                        {
                            // A missing moz_favicons table shows no database-error status; both
                            // message forms are compared literally.
                            if (e.Message != "SQL logic error or missing database\r\nno such table: moz_favicons" &&
                                e.Message != "SQL logic error\r\nno such table: moz_favicons")
                                ChangedState(null,
                                    new ExecutionEventArgs(taskToDo) { Status = Strings.DatabaseError,Result=false,ExecutionFinished=false});
                        }

                        if (e.Message != "SQL logic error or missing database\r\nno such table: moz_favicons" &&
                            e.Message != "SQL logic error\r\nno such table: moz_favicons")
                        {
                            if (firstLoop && sql.Path.Contains("places.sqlite"))
                            {
                                var fileLength = new FileInfo(sql.Path).Length;
                                var reportEntry = new InsertItemsIntoReportEventArgs(sql.Path, fileLength,
                                    Strings.DatabaseError);
                                InsertItemsIntoReport(null, reportEntry);
                            }
                        }
                        else
                        {
                            // For the moz_favicons case no error status is shown, but the report
                            // says the database was not cleaned: nothing was wiped here.
                            if (firstLoop && sql.Path.Contains("places.sqlite") || sql.Path.Contains("History"))
                            {
                                var fileLength = new FileInfo(sql.Path).Length;
                                var reportEntry = new InsertItemsIntoReportEventArgs(sql.Path, fileLength,
                                    Strings.DatabaseError);
                                InsertItemsIntoReport?.Invoke(null, reportEntry);
                            }
                        }

                        // Leaves DoProcessing entirely, so later databases of the task are skipped
                        // after one failure; the finally block still closes the connection.
                        return;
                    }
                    finally
                    {
                        conn.Close();
                    }
                }

                #endregion

                #region SecureDelete

                try
                {
                    FileFoldersWiping.FileFoldersWipingChangedState += ChangedState;
                    // This parses as (firstLoop && places.sqlite) || History, so a History path
                    // qualifies on every iteration, for example a History item that comes after
                    // places.sqlite was handled.
                    if (firstLoop && sql.Path.Contains("places.sqlite") || sql.Path.Contains("History"))
                        FileFoldersWiping.InsertItemsIntoReport += InsertItemsIntoReport;
                    // In analysis mode the original stays untouched and only the backup copy is
                    // wiped.
                    FileFoldersWiping.SecureDeleteFile(analyzeOnly ? outputPath : sql.Path);
                    FileFoldersWiping.FileFoldersWipingChangedState -= ChangedState;
                    if (firstLoop && sql.Path.Contains("places.sqlite") || sql.Path.Contains("History"))
                    {
                        FileFoldersWiping.InsertItemsIntoReport -= InsertItemsIntoReport;
                        firstLoop = false;
                    }

                    // File.Move does not overwrite, so this relies on the wipe having removed
                    // sql.Path.
                    if (!analyzeOnly)
                        File.Move(outputPath, sql.Path);
                }
                finally
                {
                    // If both files still exist, for example because the move did not happen, the
                    // leftover backup is wiped so no copy of the data stays behind. After a
                    // successful move, outputPath no longer exists and this step does nothing.
                    if (File.Exists(outputPath) && File.Exists(sql.Path))
                    {
                        FileFoldersWiping.FileFoldersWipingChangedState += ChangedState;
                        FileFoldersWiping.SecureDeleteFile(outputPath);
                        FileFoldersWiping.FileFoldersWipingChangedState -= ChangedState;
                    }
                }

                #endregion
            }
        }
    }
}
