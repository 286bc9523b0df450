/*
 * Holds shared settings as static string fields, set once when the class is first used: uppercase
 * browser executable tags, browser display names, folder suffixes, a list file extension and
 * edition labels.
 */
using System.ServiceProcess;
using System.Security.Principal;
using Microsoft.Win32;
using System.Security.AccessControl;
using System.Security.Cryptography;

namespace FunctionNano.Config
{
    public static class Globals
    {
        /// <summary>
        /// Executable tags are uppercase, and the Firefox entry has no ".EXE" suffix, unlike the
        /// others.
        /// </summary>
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

        /// <summary>
        /// Appended to the documents folder and to that subfolder, so they begin with a separator.
        /// </summary>
        public static string MyDocumentsSubfolder = System.IO.Path.DirectorySeparatorChar + "SafeErase";
        /// <summary>
        /// With the separator first, on Windows the documents folder plus these two fields ends in
        /// "\SafeErase\Logs".
        /// </summary>
        public static string LogsFolder = System.IO.Path.DirectorySeparatorChar + "Logs";
        /// <summary>
        /// Includes the leading dot.
        /// </summary>
        public static string DeleteListExtension = ".sedl";
        /// <summary>
        /// Read once from the resources class during type initialization, so later changes there
        /// don't appear here.
        /// </summary>
        public static string ProductName = SafeEraseResources.Config.Globals.ProductName;
        public static string ProfessionalEdition = "Professional Edition";
        public static string ServerEdition = "Server Edition";
    }
}
