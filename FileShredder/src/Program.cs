using System;
using System.Diagnostics;
using System.IO;

namespace FileShredder
{
    internal class Program
    {
        private static string _Filepath = string.Empty;
        private static string _QUALERIO_Path = string.Empty;

        /// <summary>
        /// ArgumentList quotes each item, so the joined list reaches the app as one argument even
        /// when paths contain spaces.
        /// </summary>
        static void Main(string[] args)
        {
            // Combine all arguments into our _Filepath variable, separated by |
            foreach (string filepath in args)
            {
                // Each path gets a trailing "|", which is trimmed before launch, so files a and b
                // become "a|b". With no arguments the list stays empty and /FILE still gets an
                // empty value.
                _Filepath += filepath + "|";
            }

            // If it's still null, set it to empty
            _Filepath ??= string.Empty;

            // Where is Safe Erase running from?
            _QUALERIO_Path = Path.Combine(AppContext.BaseDirectory, "safeerasegui.exe");

            // Start Safe Erase with our arguments: /SILENT as well as a /FILE argument.
            // SILENT - Don't prompt the user to accept TOS first.
            // FILE - When given a /FILE path list, separated by |,
            // Safe Erase will load those filepath(s) when GUI starts.
            Process.Start(new ProcessStartInfo
            {
                FileName = _QUALERIO_Path,
                ArgumentList = { "/SILENT", "/FILE", _Filepath.TrimEnd('|') }
            });
        }
    }
}
