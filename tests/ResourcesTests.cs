/*
 * Checks texts, version constants and analyser limits that come from the resource assembly. The
 * language test switches SettingClass.LanguageString and lets AppLogic.InitCulture set the
 * cultures. It then compares each translated text's format items with the invariant ones.
 * Afterwards it restores the language and all four culture properties.
 */
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Text.RegularExpressions;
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
            // The expected text is the method's translation, a space, and the cycle template
            // filled with 35.
            Assert.Equal(Strings.HighestSecurity + " " + string.Format(Strings.Cycles_Template_N, 35), new Constants.TMethod(NativeMethods.ESafeEraseMethode.GutmannMethod).ToString());
        }

        [Fact]
        public void TheChosenLanguageGivesItsTextsWithTheFormatItemsOfTheEnglish()
        {
            string chosen = SettingClass.LanguageString;
            CultureInfo culture = CultureInfo.CurrentCulture, uiCulture = CultureInfo.CurrentUICulture;
            CultureInfo threadCulture = CultureInfo.DefaultThreadCurrentCulture, threadUiCulture = CultureInfo.DefaultThreadCurrentUICulture;
            ResourceSet english = Strings.ResourceManager.GetResourceSet(CultureInfo.InvariantCulture, true, false);
            try
            {
                foreach ((string language, string yes) in new[] { ("de", "Ja"), ("fr", "Oui") })
                {
                    SettingClass.LanguageString = language;
                    AppLogic.InitCulture();

                    Assert.Equal(yes, Strings.Yes);
                    // Without parents, a key absent from the translation gives null, which never
                    // equals the English item list.
                    ResourceSet translated = Strings.ResourceManager.GetResourceSet(CultureInfo.CurrentUICulture, true, false);
                    foreach (DictionaryEntry text in english)
                        Assert.Equal(FormatItems((string)text.Value), FormatItems(translated.GetString((string)text.Key)));
                }
            }
            finally
            {
                // Restores the language setting and both the current and the default thread
                // cultures that InitCulture may have changed.
                SettingClass.LanguageString = chosen;
                (CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture) = (culture, uiCulture);
                (CultureInfo.DefaultThreadCurrentCulture, CultureInfo.DefaultThreadCurrentUICulture) = (threadCulture, threadUiCulture);
            }
        }

        private static string FormatItems(string text)
        {
            // Collects format items such as {0} or {1:N0}, sorted and joined by spaces, so word
            // order may change but the items may not: "{1} von {0:N0}" gives "{0:N0} {1}". Null
            // stays null.
            return text == null ? null : string.Join(" ", Regex.Matches(text, @"\{\d+(:[^}]*)?\}").Select(item => item.Value).Order());
        }

        [Fact]
        public void TheAnalyserStatusLimitsHaveFiveLevels()
        {
            AnalyserStatusLimits limits = Analyser.GetAnalyzerStatusLimit();

            // Level zero starts at zero found internet files, levels one to three strictly rise,
            // and level four is only required to exist.
            Assert.Equal(0, limits.WarningLevelZero.FoundInternetFilesThreshold);
            Assert.True(limits.WarningLevelOne.FoundInternetFilesThreshold < limits.WarningLevelTwo.FoundInternetFilesThreshold);
            Assert.True(limits.WarningLevelTwo.FoundInternetFilesThreshold < limits.WarningLevelThree.FoundInternetFilesThreshold);
            Assert.NotNull(limits.WarningLevelFour);
        }
    }
}
