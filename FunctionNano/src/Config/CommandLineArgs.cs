/*
 * Parses the process argument list into static flags and strings that the rest of the program
 * reads after startup. SetArgs walks the list once, taking the first element as the program's own
 * path and matching each later element against the switch constants, while ResetArgs clears two of
 * the flags afterwards. All state is static, so values last for the life of the process. SetArgs
 * only ever sets flags to true, so a second call adds to what earlier calls set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FunctionNano.Config
{
    public static class CommandLineArgs
    {
        public const string RegWizardCommandLineArgument = "/REGWIZ";
        public const string PingCommandLineArgument = "/PING";
        public const string AboutCommandLineArgument = "/ABOUT";
        public const string RestartCommandLineArgument = "/RESTART";
        public const string InstallCommandLineArgument = "/INSTALL";
        public const string CompatCommandLineArgument = "/COMPAT";
        public const string StartServiceCommandLineArgument = "/STARTSVC";
        /// <summary>
        /// SetArgs compares switches with a current-culture, case-insensitive comparison, so
        /// "/silent" matches as well as "/SILENT".
        /// </summary>
        private const string SilentModeCommandLineArgnument = "/SILENT";
        private const string SharedMemoryReadCommandLineArgnument = "/SHMEMARG";
        private const string FileShredderCommandLineArgument = "/FILE";
        private const string EmptyTrashCommandLineArgument = "/EMPTYREC";
        private const string DoAnalyseOnStartCommandLineArgument = "/DOANALYZEONSTART";

        /// <summary>
        /// Each property has a private setter, so only SetArgs and ResetArgs change it. The bools
        /// start false, and StartedFromThisFile stays null until a delete-list path is seen.
        /// </summary>
        public static bool ReadFromSharedMemory { get; private set; }
        public static string StartedFromThisFile { get; private set; }
        public static bool RecyclerWiping { get; private set; }
        public static bool StartInSilentMode { get; private set; }
        public static bool DoAnalyseOnStart { get; private set; }
        public static bool StartedFromFileShredder { get; private set; }
        public static bool CompatMode { get; private set; }
        public static bool StartService { get; private set; }
        public static string StartCmdLine { get; private set; }
        public static string WorkingDirectory { get; private set; }

        /// <summary>
        /// Joins the two strings with one space, e.g. ("app.exe", "/SILENT") gives "app.exe
        /// /SILENT". A null cmdline is formatted as empty, giving " /SILENT".
        /// </summary>
        public static string AddParameter(string cmdline, string param)
        {
            return string.Format("{0} {1}", cmdline, param);
        }
        /// <summary>
        /// Clears only the silent and file-shredder flags; every other value set by SetArgs is
        /// kept.
        /// </summary>
        public static void ResetArgs()
        {
            StartedFromFileShredder = false;
            StartInSilentMode = false;
        }
        public static void SetArgs(IEnumerable<string> argList)
        {
            // For each element the first matching branch wins, and elements that match no switch
            // are ignored. If several delete-list paths are given, the last one is kept.
            for (int i = 0; i < argList.Count(); i++)
            {
                string arg = argList.ElementAt(i);
                if (i == 0 && arg is not null)
                {
                    // Takes the first element as the program's path. Lowercasing it and swapping
                    // ".dll" for ".exe" turns, e.g., "C:\App\FunctionNano.dll" into
                    // "c:\app\functionnano.exe".
                    StartCmdLine = arg.ToLower().Replace(".dll", ".exe");
                    WorkingDirectory = AppContext.BaseDirectory;
                }
                else if (arg.Equals(SilentModeCommandLineArgnument, StringComparison.CurrentCultureIgnoreCase))
                {
                    StartInSilentMode = true;
                }
                else if (arg.Equals(SharedMemoryReadCommandLineArgnument, StringComparison.CurrentCultureIgnoreCase))
                {
                    ReadFromSharedMemory = true;
                }
                else if (arg.Equals(EmptyTrashCommandLineArgument, StringComparison.CurrentCultureIgnoreCase))
                {
                    RecyclerWiping = true;
                }
                else if (arg.Equals(DoAnalyseOnStartCommandLineArgument, StringComparison.CurrentCultureIgnoreCase))
                {
                    DoAnalyseOnStart = true;
                }
                else if (arg.Equals(FileShredderCommandLineArgument, StringComparison.CurrentCultureIgnoreCase))
                {
                    StartedFromFileShredder = true;
                }
                else if (arg.Equals(CompatCommandLineArgument, StringComparison.CurrentCultureIgnoreCase))
                {
                    CompatMode = true;
                }
                else if (arg.Equals(StartServiceCommandLineArgument, StringComparison.CurrentCultureIgnoreCase))
                {
                    StartService = true;
                }
                else if (arg.EndsWith(Constants.DeleteListExtention(), StringComparison.CurrentCultureIgnoreCase))
                {
                    // A delete list saved by the program, e.g. opened from the Explorer.
                    StartedFromThisFile = arg;
                }
            }
        }
    }
}
