namespace SafeEraseResources.Config
{
    /// <summary>
    /// Product-wide constants shared by the GUI, the task library and the helper program.
    /// </summary>
    public static class Globals
    {
        /// <summary>
        /// Product name; also the name under the publisher's registry key and the two-word
        /// parameter that the helper program receives after its command.
        /// </summary>
        public const string ProductName = "ALRITRA SafeErase";

        /// <summary>
        /// File name of the helper program (/PING, /ABOUT, /REGWIZ, /RESTART, /INSTALL), started
        /// from the folder of the calling program.
        /// </summary>
        public const string OOSEAExecutableName = "QUALERIO.exe";

        /// <summary>
        /// File name of the library that holds the BaseTask subclasses; loaded from the folder of
        /// the executing assembly.
        /// </summary>
        public const string SafeEraseFunctionDll = "FunctionNano.dll";

        /// <summary>
        /// Name of the static singleton property of every task class.
        /// </summary>
        public const string InstanceProperty = "Instance";

        /// <summary>
        /// Start of every help link; the help id and its suffixes are appended to it.
        /// </summary>
        public const string BaseHelpLink = "https://help.example.com/go/?id=";

        /// <summary>
        /// True for an OEM build; selects the OEM wording of the analysis result.
        /// </summary>
        public static readonly bool IsOEMVersion = false;

        /// <summary>
        /// Limits that rate an analysis result. The levels are tested from zero to four and the
        /// first level whose thresholds all hold wins; a threshold of -1 disables that check.
        /// Level zero: nothing found. Level four: everything above level three.
        /// </summary>
        public const string AnalyserStatusLimits =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
            "<AnalyserStatusLimits xmlns=\"http://www.vendor.example/AnalyserStatusLimits.xsd\">" +
            "<WarningLevelZero>" +
            "<FoundInternetFilesThreshold>0</FoundInternetFilesThreshold>" +
            "<FoundWindowsFilesThreshold>0</FoundWindowsFilesThreshold>" +
            "<FoundNotProperlyDeletedFilesThreshold>0</FoundNotProperlyDeletedFilesThreshold>" +
            "<TimeThreshold>0</TimeThreshold>" +
            "</WarningLevelZero>" +
            "<WarningLevelOne>" +
            "<FoundInternetFilesThreshold>100</FoundInternetFilesThreshold>" +
            "<FoundWindowsFilesThreshold>100</FoundWindowsFilesThreshold>" +
            "<FoundNotProperlyDeletedFilesThreshold>10</FoundNotProperlyDeletedFilesThreshold>" +
            "<TimeThreshold>7</TimeThreshold>" +
            "</WarningLevelOne>" +
            "<WarningLevelTwo>" +
            "<FoundInternetFilesThreshold>500</FoundInternetFilesThreshold>" +
            "<FoundWindowsFilesThreshold>500</FoundWindowsFilesThreshold>" +
            "<FoundNotProperlyDeletedFilesThreshold>100</FoundNotProperlyDeletedFilesThreshold>" +
            "<TimeThreshold>14</TimeThreshold>" +
            "</WarningLevelTwo>" +
            "<WarningLevelThree>" +
            "<FoundInternetFilesThreshold>2000</FoundInternetFilesThreshold>" +
            "<FoundWindowsFilesThreshold>2000</FoundWindowsFilesThreshold>" +
            "<FoundNotProperlyDeletedFilesThreshold>1000</FoundNotProperlyDeletedFilesThreshold>" +
            "<TimeThreshold>30</TimeThreshold>" +
            "</WarningLevelThree>" +
            "<WarningLevelFour>" +
            "<FoundInternetFilesThreshold>-1</FoundInternetFilesThreshold>" +
            "<FoundWindowsFilesThreshold>-1</FoundWindowsFilesThreshold>" +
            "<FoundNotProperlyDeletedFilesThreshold>-1</FoundNotProperlyDeletedFilesThreshold>" +
            "<TimeThreshold>-1</TimeThreshold>" +
            "</WarningLevelFour>" +
            "</AnalyserStatusLimits>";
    }
}
