/*
 * Holds uppercase executable-name strings used to recognise browsers, with display names for four
 * of them. The fields are public, static and writable, so any code can read or replace them. The
 * beta tag is a separate marker string.
 */
namespace FunctionNano.Config
{
    public static class GlobalsBrowser
    {
        public static string BrowserMozillaFirefoxExecutable = "FIREFOX";
        public static string BrowserInternetExplorerExecutable = "IEXPLORE.EXE";
        public static string BrowserMicrosoftEdgeBetaExecutable = "MSEDGE.EXE";
        public static string BrowserMicrosoftEdgeExecutable = "MICROSOFTEDGE.EXE";
        public static string BrowserBetaTag = "BETA";
        public static string BrowserGoogleChromeExecutable = "CHROME.EXE";
        public static string BrowserGoogleChromeBetaExecutable = "CHROMEBETA.EXE";

        public static string BrowserMozillaFirefoxName = "Firefox";
        public static string BrowserInternetExplorerName = "Internet Explorer";
        public static string BrowserMicrosoftEdgeName = "Edge";
        public static string BrowserGoogleChromeName = "Chrome";
    }
}
