using FunctionNano;
using FunctionNative;
using SafeEraseResources;
using Xunit;

namespace SafeErase.Tests
{
    public class ResourcesTests
    {
        [Fact]
        public void TextsAndVersionComeFromTheResourceAssembly()
        {
            Assert.Equal("3 of 7", string.Format(Strings.NOfM, 3, 7));
            Assert.Contains("Cookies", string.Format(Strings.TaskFinishedWithErrors, "Cookies", 2));
            Assert.Equal("10.0.0.0", Constants.AssemblyFileVersion);
            Assert.Equal("10", Constants.MajorVersion);
            Assert.Equal(Strings.HighestSecurity, Constants.MethodTranslations[NativeMethods.ESafeEraseMethode.GutmannMethod]);
            Assert.Equal(Strings.HighestSecurity + " " + string.Format(Strings.Cycles_Template_N, 35), new Constants.TMethod(NativeMethods.ESafeEraseMethode.GutmannMethod).ToString());
        }

        [Fact]
        public void TheAnalyserStatusLimitsHaveFiveLevels()
        {
            AnalyserStatusLimits limits = Analyser.GetAnalyzerStatusLimit();

            Assert.Equal(0, limits.WarningLevelZero.FoundInternetFilesThreshold);
            Assert.True(limits.WarningLevelOne.FoundInternetFilesThreshold < limits.WarningLevelTwo.FoundInternetFilesThreshold);
            Assert.True(limits.WarningLevelTwo.FoundInternetFilesThreshold < limits.WarningLevelThree.FoundInternetFilesThreshold);
            Assert.NotNull(limits.WarningLevelFour);
        }
    }
}
