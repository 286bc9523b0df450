/*
 * Runs the built FileShredder under dotnet in a temporary folder, where a shell script named
 * safeerasegui.exe records the arguments it is started with, and checks those arguments.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace SafeErase.Tests
{
    public class FileShredderTests
    {
        /// <summary>
        /// Runs the built FileShredder from a folder that holds a small recording program named
        /// safeerasegui.exe and returns the arguments that program received, one per line.
        /// </summary>
        private static string[] RunShredder(params string[] paths)
        {
            string dir = Directory.CreateTempSubdirectory("shredder").FullName;
            foreach (string name in new[] { "FileShredder.dll", "FileShredder.runtimeconfig.json" })
                File.Copy(Path.Combine(AppContext.BaseDirectory, name), Path.Combine(dir, name));
            string recorder = Path.Combine(dir, "safeerasegui.exe");
            string output = Path.Combine(dir, "args.txt");
            // The script writes each argument on its own line to a .tmp file and then renames it,
            // so args.txt appears only when complete.
            File.WriteAllText(recorder, "#!/bin/sh\nprintf '%s\\n' \"$@\" > \"" + output + ".tmp\"\nmv \"" + output + ".tmp\" \"" + output + "\"\n");
            File.SetUnixFileMode(recorder, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);

            var start = new ProcessStartInfo("dotnet") { ArgumentList = { Path.Combine(dir, "FileShredder.dll") } };
            foreach (string path in paths) start.ArgumentList.Add(path);
            using (Process shredder = Process.Start(start)) shredder.WaitForExit();

            // Polls up to 100 times at 100 ms, about ten seconds at most, because only the file
            // shows that the recorder has run.
            for (int i = 0; i < 100 && !File.Exists(output); i++) System.Threading.Thread.Sleep(100);
            // Each line ends in \n, so the split leaves an empty last element that [..^1] drops:
            // "/SILENT\n/FILE\na|b\n" gives four parts and three arguments.
            return File.ReadAllText(output).Split('\n')[..^1];
        }

        [Fact]
        public void StartsTheGuiWithTheJoinedPaths()
        {
            Assert.Equal(new[] { "/SILENT", "/FILE", "a|b" }, RunShredder("a", "b"));
        }

        [Fact]
        public void WithoutPathsFileGetsAnEmptyValue()
        {
            // With no paths, the /FILE value is an empty argument, which the script writes as an
            // empty line.
            Assert.Equal(new[] { "/SILENT", "/FILE", "" }, RunShredder());
        }
    }
}
