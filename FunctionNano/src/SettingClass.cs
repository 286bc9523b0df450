/*
 * Keeps the user's settings as string pairs read lazily from one text file and offers them as
 * typed static properties with defaults. Get loads the whole file into _values on the first
 * access, and Set updates that dictionary and rewrites the entire file, so each save writes every
 * pair held in memory. Both run under SyncLock, so loading and saving from different threads never
 * interleave. The typed readers parse with the invariant culture and fall back to the default on a
 * missing or unparsable value, so a damaged line quietly yields the default. A helper for reading
 * single registry values sits alongside.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using FunctionNative;
using Microsoft.Win32;

namespace FunctionNano
{
    /// <summary>
    /// The user's settings. They live in a plain "Name=Value" file in the user's application data
    /// folder; a setting that is not in the file has its default. Every change is saved at once.
    /// </summary>
    public static class SettingClass
    {
        /// <summary>
        /// Marked Flags, so ENABLED (1) and IS_SET_TRUE (2) can be combined, e.g. 3 means both;
        /// DISABLED is 0, the empty set.
        /// </summary>
        [Flags]
        public enum AnalyseUnerasedFilesSettingState
        {
            ANALYSE_SCAN_DISABLED = 0,
            ANALYSE_SCAN_ENABLED = 1,
            ANALYSE_SCAN_IS_SET_TRUE = 2
        }

        /// <summary>
        /// The numbers are fixed because AppViewMode stores the int value in the file; renumbering
        /// would change what saved files mean.
        /// </summary>
        public enum AppViewModeEnum
        {
            ComputerTab = 0,
            WizardMode = 1,
            TaskMode = 2
        }

        /// <summary>
        /// Guards _values and the file; Set calls Get while holding it, which works because a C#
        /// lock can be re-entered by the thread that holds it.
        /// </summary>
        private static readonly object SyncLock = new object();
        /// <summary>
        /// Null until the first Get, then the in-memory copy of the file; keys are case-sensitive
        /// because the dictionary uses the default comparer.
        /// </summary>
        private static Dictionary<string, string> _values;

        /// <summary>
        /// The settings file.
        /// </summary>
        public static string SettingsFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Constants.ProductName, "Settings.ini");

        /// <summary>
        /// Loads the file once and then answers from memory; edits made to the file by another
        /// process afterwards are not seen while this process runs.
        /// </summary>
        private static string Get(string name, string defaultValue)
        {
            lock (SyncLock)
            {
                if (_values == null)
                {
                    _values = new Dictionary<string, string>();
                    // A missing file leaves the dictionary empty, so every property returns its
                    // default.
                    if (File.Exists(SettingsFile))
                    {
                        foreach (string line in File.ReadAllLines(SettingsFile))
                        {
                            // Only the first '=' splits, so 'A=b=c' gives key 'A' and value 'b=c';
                            // keys are not trimmed, so 'A =b' gives key 'A '. A line with no '='
                            // or starting with '=' (separator 0) is skipped, and a later duplicate
                            // key overwrites an earlier one.
                            int separator = line.IndexOf('=');
                            if (separator > 0) _values[line.Substring(0, separator)] = line.Substring(separator + 1);
                        }
                    }
                }
                return _values.TryGetValue(name, out string value) ? value : defaultValue;
            }
        }

        private static void Set(string name, string value)
        {
            lock (SyncLock)
            {
                // Forces the load first, so a save never writes a file that lacks the settings
                // already stored in it.
                Get(name, null);
                _values[name] = value;
                // Creates the product folder on the first save; CreateDirectory does nothing when
                // the folder exists.
                Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
                // Rewrites the whole file from the dictionary, not necessarily in the order of the
                // original lines; lines that had no '=' are not written back.
                File.WriteAllLines(SettingsFile, _values.Select(pair => pair.Key + "=" + pair.Value));
            }
        }

        /// <summary>
        /// A missing key reaches TryParse as null, which it rejects, so the default wins;
        /// bool.TryParse ignores case and reads the 'True' and 'False' that SetBool writes.
        /// </summary>
        private static bool GetBool(string name, bool defaultValue) => bool.TryParse(Get(name, null), out bool value) ? value : defaultValue;
        private static void SetBool(string name, bool value) => Set(name, value.ToString());
        /// <summary>
        /// The invariant culture keeps reading independent of the user's locale; e.g. '1.5' parses
        /// as 1.5 in GetDouble even under a German culture.
        /// </summary>
        private static int GetInt(string name, int defaultValue) => int.TryParse(Get(name, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : defaultValue;
        private static double GetDouble(string name, double defaultValue) => double.TryParse(Get(name, null), NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : defaultValue;

        /// <summary>
        /// The language the user chose ("", "en", "fr", "de"); empty means the system's language.
        /// </summary>
        public static string LanguageString { get => Get(nameof(LanguageString), string.Empty); set => Set(nameof(LanguageString), value); }

        /// <summary>
        /// new CultureInfo throws CultureNotFoundException for a name that is not a valid culture,
        /// so a hand-edited LanguageString makes this property throw.
        /// </summary>
        public static CultureInfo CurrentCulture => string.IsNullOrEmpty(LanguageString) ? CultureInfo.CurrentUICulture : new CultureInfo(LanguageString);

        public static bool AnonymizeReports { get => GetBool(nameof(AnonymizeReports), false); set => SetBool(nameof(AnonymizeReports), value); }

        /// <summary>
        /// What to answer when a drive must be locked: "AlwaysAsk", "AlwaysUnlock" or "AlwaysIgnore".
        /// </summary>
        public static string CbLockVolume { get => Get(nameof(CbLockVolume), "AlwaysAsk"); set => Set(nameof(CbLockVolume), value); }

        /// <summary>
        /// Computed on each read, so ReportsFolder falls back to the current documents path
        /// whenever no folder was saved.
        /// </summary>
        public static string DefaultReportFolderPath => Path.Combine(Constants.PathToSafeErasesMyDocumentsFolder, "Reports");

        public static string ReportsFolder { get => Get(nameof(ReportsFolder), DefaultReportFolderPath); set => Set(nameof(ReportsFolder), value); }

        /// <summary>
        /// Not kept in the file; it is always the constant log folder.
        /// </summary>
        public static string LogDirectory => Constants.PathToSafeErasesDefaultLogFolder;

        public static bool LogGui { get => GetBool(nameof(LogGui), false); set => SetBool(nameof(LogGui), value); }

        public static bool DelChrome { get => GetBool(nameof(DelChrome), true); set => SetBool(nameof(DelChrome), value); }
        public static bool DelEdge { get => GetBool(nameof(DelEdge), true); set => SetBool(nameof(DelEdge), value); }
        public static bool DelFirefox { get => GetBool(nameof(DelFirefox), true); set => SetBool(nameof(DelFirefox), value); }

        public static bool EraseFreeSpace { get => GetBool(nameof(EraseFreeSpace), true); set => SetBool(nameof(EraseFreeSpace), value); }
        public static bool EraseClusterTips { get => GetBool(nameof(EraseClusterTips), true); set => SetBool(nameof(EraseClusterTips), value); }
        public static bool EraseMFT { get => GetBool(nameof(EraseMFT), true); set => SetBool(nameof(EraseMFT), value); }

        public static bool ScanFreeSpace { get => GetBool(nameof(ScanFreeSpace), false); set => SetBool(nameof(ScanFreeSpace), value); }
        public static bool AnalyseBrowserData { get => GetBool(nameof(AnalyseBrowserData), true); set => SetBool(nameof(AnalyseBrowserData), value); }
        public static bool AnalyseTempWinData { get => GetBool(nameof(AnalyseTempWinData), true); set => SetBool(nameof(AnalyseTempWinData), value); }

        /// <summary>
        /// The analyser report lists at most 10000 files per item.
        /// </summary>
        public static bool Max10000Files { get => GetBool(nameof(Max10000Files), true); set => SetBool(nameof(Max10000Files), value); }

        /// <summary>
        /// How many erase workers may run at once; -1 asks the engine.
        /// </summary>
        public static int MaxActionPossibleOneTime => GetInt(nameof(MaxActionPossibleOneTime), -1);

        /// <summary>
        /// The method chosen for the run in the boot environment (a method name).
        /// </summary>
        public static string MethodForPE { get => Get(nameof(MethodForPE), string.Empty); set => Set(nameof(MethodForPE), value); }

        /// <summary>
        /// Whether the administrator allows the total erase.
        /// </summary>
        public static bool Policy_Allow_TotalErase => GetBool(nameof(Policy_Allow_TotalErase), true);

        public static bool ShowLocationAndSignatureOnReports { get => GetBool(nameof(ShowLocationAndSignatureOnReports), false); set => SetBool(nameof(ShowLocationAndSignatureOnReports), value); }

        public static bool StartLiveUpdateOnStart { get => GetBool(nameof(StartLiveUpdateOnStart), true); set => SetBool(nameof(StartLiveUpdateOnStart), value); }

        public static NativeMethods.ESafeEraseMethode StdMethod
        {
            // Enum.TryParse accepts the member name that value.ToString() writes,
            // case-sensitively, and also a number string; anything else, or nothing saved, gives
            // SecureMethod.
            get => Enum.TryParse(Get(nameof(StdMethod), null), out NativeMethods.ESafeEraseMethode method) ? method : NativeMethods.ESafeEraseMethode.SecureMethod;
            set => Set(nameof(StdMethod), value.ToString());
        }

        public static bool TotalErase { get => GetBool(nameof(TotalErase), false); set => SetBool(nameof(TotalErase), value); }

        /// <summary>
        /// Erase solid-state drives the way that suits them (the engine's ignoreSSD is its inverse).
        /// </summary>
        public static bool UseSolid { get => GetBool(nameof(UseSolid), false); set => SetBool(nameof(UseSolid), value); }

        public static bool AutomaticClose { get => GetBool(nameof(AutomaticClose), false); set => SetBool(nameof(AutomaticClose), value); }
        public static bool AutomaticSaveReports { get => GetBool(nameof(AutomaticSaveReports), true); set => SetBool(nameof(AutomaticSaveReports), value); }
        public static bool MinimizedToTray { get => GetBool(nameof(MinimizedToTray), false); set => SetBool(nameof(MinimizedToTray), value); }
        public static bool ShowUnpartitionedAreas { get => GetBool(nameof(ShowUnpartitionedAreas), false); set => SetBool(nameof(ShowUnpartitionedAreas), value); }

        /// <summary>
        /// One of AppViewModeEnum.
        /// </summary>
        public static int AppViewMode { get => GetInt(nameof(AppViewMode), (int)AppViewModeEnum.WizardMode); set => Set(nameof(AppViewMode), value.ToString(CultureInfo.InvariantCulture)); }

        /// <summary>
        /// Read-only here; nothing in this class writes these keys, so they stay 0 unless the file
        /// carries them.
        /// </summary>
        public static double LastPostitionX => GetDouble(nameof(LastPostitionX), 0);
        public static double LastPostitionY => GetDouble(nameof(LastPostitionY), 0);

        /// <summary>
        /// The main window's placement as WindowPlacement stores it.
        /// </summary>
        public static string WindowPosition { get => Get(nameof(WindowPosition), string.Empty); set => Set(nameof(WindowPosition), value); }

        /// <summary>
        /// A value from the registry, e.g. keyPath "HKEY_LOCAL_MACHINE\SYSTEM\...\CrashControl";
        /// an empty string where there is no such value (or no registry).
        /// </summary>
        public static string ReadFromRegistry(string keyPath, string valueName, bool doNotExpandEnvironmentNames)
        {
            // Without Windows there is no registry, so the answer is the same as for a missing
            // value.
            if (!OperatingSystem.IsWindows()) return string.Empty;
            try
            {
                // The text before the first backslash picks the hive: a path starting with
                // HKEY_CURRENT_USER in any case goes to CurrentUser, every other path to
                // LocalMachine. The rest is the subkey path, e.g. 'HKEY_LOCAL_MACHINE\SYSTEM\X'
                // gives 'SYSTEM\X'; with no backslash, separator is -1 and the whole string
                // becomes the subkey.
                int separator = keyPath.IndexOf('\\');
                using RegistryKey root = RegistryKey.OpenBaseKey(keyPath.StartsWith("HKEY_CURRENT_USER", StringComparison.OrdinalIgnoreCase) ? RegistryHive.CurrentUser : RegistryHive.LocalMachine, RegistryView.Default);
                using RegistryKey key = root.OpenSubKey(keyPath.Substring(separator + 1));
                // A missing key gives null through ?. and so an empty string; the DoNotExpand
                // option returns expandable string values with their %NAME% parts left as they
                // are.
                object value = key?.GetValue(valueName, null, doNotExpandEnvironmentNames ? RegistryValueOptions.DoNotExpandEnvironmentNames : RegistryValueOptions.None);
                // A multi-string or binary value becomes the ToString text of its array type, not
                // its contents.
                return value?.ToString() ?? string.Empty;
            }
            catch (Exception ex)
            {
                // Access errors and bad paths are logged and answered with an empty string, the
                // same as a missing value.
                Helper.LogException(ex);
                return string.Empty;
            }
        }
    }
}
