/*
 * Checks that CommandLineArgs turns one argument list into its static start flags, the delete-list
 * path and the start command line.
 */
using FunctionNano;
using FunctionNano.Config;
using Xunit;

namespace SafeErase.Tests
{
    public class CommandLineTests
    {
        [Fact]
        public void TheStartSwitchesAndADeleteListAreRecognised()
        {
            string list = "/media/usb/PEDeleteList" + Constants.DeleteListExtention();

            // The first argument is the program's own path, and the test expects StartCmdLine to
            // be that path lower-cased with .exe in place of .dll; the switches are given in mixed
            // case.
            CommandLineArgs.SetArgs(new[] { "/opt/app/SafeEraseGUI.dll", "/silent", "/FILE", "a|b", "/EMPTYREC", "/SHMEMARG", "/DOANALYZEONSTART", list });

            Assert.True(CommandLineArgs.StartInSilentMode);
            Assert.True(CommandLineArgs.StartedFromFileShredder);
            Assert.True(CommandLineArgs.RecyclerWiping);
            Assert.True(CommandLineArgs.ReadFromSharedMemory);
            Assert.True(CommandLineArgs.DoAnalyseOnStart);
            Assert.Equal(list, CommandLineArgs.StartedFromThisFile);
            Assert.Equal("/opt/app/safeerasegui.exe", CommandLineArgs.StartCmdLine);
            // CommandLineArgs is static, so the parsed values are cleared for later tests.
            CommandLineArgs.ResetArgs();
        }
    }
}
