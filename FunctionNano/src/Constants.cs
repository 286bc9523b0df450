using System;
using System.Collections.Generic;
using System.Reflection;
using FunctionNative;
using SafeEraseResources;

namespace FunctionNano
{
    /// <summary>
    /// Holds product-wide settings shared by every component; members are static, so values set
    /// here are visible process-wide.
    /// </summary>
    public class Constants
    {
        public const int QUALERIO_PRO_EDITION = 0x01;           //Professional Edition
        public const int QUALERIO_SRV_EDITION = 0x02;           //Server Edition
        public const int DISKID_NOT_DEFINED = -1;           //defines, that no valid disk id was loaded

        #region published events

        public static event EventHandler<EventArgs> RegistrationData_Changed;

        #endregion

        /// <summary>
        /// remembering the current license data
        /// </summary> 
        public static NativeTypes.REGISTRATIONDATA RegistrationData
        {
            // Assigning new license data re-evaluates every task's enabled state before
            // subscribers are notified, so handlers of RegistrationData_Changed already see
            // updated tasks.
            set
            {
                _registrationData = value;

                //update enabled state of all tasks
                foreach (KeyValuePair<Guid, BaseTask> keyValuePair in BaseTask.AllTasks)
                {
                    BaseTask task = keyValuePair.Value;
                    task.UpdateEnabledState();
                }

                // The event is raised with a null sender; handlers must not rely on the sender.
                if (RegistrationData_Changed != null) RegistrationData_Changed(null, EventArgs.Empty);
            }
            get { return _registrationData; }
        }

        // ReSharper disable once InconsistentNaming
        public static int? _maxActionPossibleOneTime;

        // ReSharper disable once InconsistentNaming
        public static NativeTypes.REGISTRATIONDATA _registrationData;

        /// <summary>
        /// A path string to the application's subfolder in the user's documents folder
        /// </summary>
        public static string PathToSafeErasesMyDocumentsFolder => Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + Config.Globals.MyDocumentsSubfolder;

        /// <summary>
        /// A path string to the default log folder inside the application's documents subfolder
        /// </summary>
        public static string PathToSafeErasesDefaultLogFolder => PathToSafeErasesMyDocumentsFolder + Config.Globals.LogsFolder;

        /// <summary>
        /// The file version given at build time stored in the assembly file.
        /// </summary>
        public static string AssemblyFileVersion
        {
            get
            {
                // Version attributes are read from the assembly containing Strings, not the entry
                // assembly, so all components report the resources assembly's version.
                var fileVersionAttributes = Assembly.GetAssembly(typeof(Strings)).GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);

                AssemblyFileVersionAttribute fileVersionAttribute = null;
                if (fileVersionAttributes.Length > 0)
                    fileVersionAttribute = fileVersionAttributes[0] as AssemblyFileVersionAttribute;

                // Falls back to "1.0" when the assembly carries no file version attribute.
                return fileVersionAttribute != null ? fileVersionAttribute.Version : new Version(1, 0).ToString();
            }
        }

        /// <summary>
        /// The major part of the file version given at build time stored in the assembly file.
        /// </summary>
        public static string MajorVersion
        {
            get
            {
                var fileVersionAttributes = Assembly.GetAssembly(typeof(Strings)).GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);

                AssemblyFileVersionAttribute fileVersionAttribute = null;
                if (fileVersionAttributes.Length > 0)
                    fileVersionAttribute = fileVersionAttributes[0] as AssemblyFileVersionAttribute;

                // Version parsing throws if the attribute text is not a valid version string;
                // without the attribute the result is "1".
                return fileVersionAttribute != null ? new Version(fileVersionAttribute.Version).Major.ToString() : new Version(1, 0).Major.ToString();
            }
        }

        /// <summary>
        /// Extention the generated report shall used.
        /// </summary>
        /// <returns></returns>
        public static string DeleteListExtention()
        {
            return Config.Globals.DeleteListExtension;
        }

        /// <summary>
        /// path to the publisher registry 
        /// </summary>
        public static string PublisherRegistryPath
        {
            get
            {
                var productNameAttribute = (AssemblyProductAttribute)Attribute.GetCustomAttribute(Assembly.GetAssembly(typeof(Strings)), typeof(AssemblyProductAttribute), false);
                // When the product attribute is missing the path ends in a bare backslash, because
                // the null product formats as empty.
                return string.Format("ALRITRA\\{0}", productNameAttribute?.Product);
            }
        }

        public static uint MajorAssemblyVersion
        {
            get
            {
                var fileVersionAttributes = Assembly.GetAssembly(typeof(Strings)).GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);

                AssemblyFileVersionAttribute fileVersionAttribute = null;
                if (fileVersionAttributes.Length > 0)
                    fileVersionAttribute = fileVersionAttributes[0] as AssemblyFileVersionAttribute;

                if (fileVersionAttribute != null)
                {
                    var version = fileVersionAttribute.Version; //all parts together including last build date and count of current day
                    var parts = version.Split('.');

                    // A version without any dot is treated as having no usable major part and
                    // yields 1.
                    if (parts.Length > 1)
                        return Convert.ToUInt16(parts[0]); //major version
                }
                return 1;
            }
        }


        /// <summary>
        /// A new dictionary is built on every access, so callers may modify the result without
        /// affecting others.
        /// </summary>
        public static Dictionary<NativeMethods.ESafeEraseMethode, string> MethodTranslations =>
            new Dictionary<NativeMethods.ESafeEraseMethode, string>
            {
                {NativeMethods.ESafeEraseMethode.Zeroes, Strings.OverwriteWithZeros},
                {NativeMethods.ESafeEraseMethode.FastMethodNoVerify, Strings.LowestSecurity},
                {NativeMethods.ESafeEraseMethode.FastMethod, Strings.LowSecurity},
                {NativeMethods.ESafeEraseMethode.SecureMethod, Strings.MediumSecurity},
                {NativeMethods.ESafeEraseMethode.GostMethod, Strings.HighSecurity},
                {NativeMethods.ESafeEraseMethode.GutmannMethod, Strings.HighestSecurity}
            };

        public static string ProductName => Config.Globals.ProductName;

        public static string ProductNameWithEdition
        {
            get
            {
                string edition;
                // Any edition value other than Professional is reported as Server Edition.
                if ((NativeMethods.GetInstalledProductEdition()) == QUALERIO_PRO_EDITION) //Professional Edition
                    edition = Config.Globals.ProfessionalEdition;
                else
                    edition = Config.Globals.ServerEdition;

                // The title comes from the entry assembly, unlike the other attributes here;
                // GetEntryAssembly can return null when hosted unmanaged, which makes this call
                // throw.
                var productNameAttribute = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(AssemblyTitleAttribute), false);
                return productNameAttribute?.Title + " " + edition;
            }
        }
        /// <summary>
        /// Possible options to toggle between for selecting safe erase method.
        /// </summary>
        /// <value>
        /// The possible options to select safe erase method.
        /// </value>
        public static Dictionary<NativeMethods.ESafeEraseMethode, int> MethodCycles => 
            new Dictionary<NativeMethods.ESafeEraseMethode, int>
            {
                { NativeMethods.ESafeEraseMethode.Zeroes, 1 },
                { NativeMethods.ESafeEraseMethode.FastMethodNoVerify, 1 },
                { NativeMethods.ESafeEraseMethode.FastMethod, 3 },
                { NativeMethods.ESafeEraseMethode.SecureMethod, 6 },
                { NativeMethods.ESafeEraseMethode.GostMethod, 7 },
                { NativeMethods.ESafeEraseMethode.GutmannMethod, 35 }
            };

        // ReSharper disable once InconsistentNaming
        public static Dictionary<NativeMethods.ESafeEraseMethode, string> _methodBriefDescriptions;

        public static NativeMethods.ESafeEraseMethode? QuickMethod;

        /// <summary>
        /// brief description of all known erase algorithms
        /// </summary>
        public static Dictionary<NativeMethods.ESafeEraseMethode, string> MethodBriefDescriptions
        {
            get
            {
                // Descriptions are built once and cached, so later changes of the UI culture do
                // not change them.
                if (_methodBriefDescriptions != null) return _methodBriefDescriptions;

                _methodBriefDescriptions =
#pragma warning disable CS0618 // Type or member is obsolete
                    new Dictionary<NativeMethods.ESafeEraseMethode, string> {
                        { NativeMethods.ESafeEraseMethode.Zeroes, Strings.OverwriteWithZerosBriefDescription },
                        { NativeMethods.ESafeEraseMethode.FastMethodNoVerify, Strings.LowestSecurityBriefDescription },
                        { NativeMethods.ESafeEraseMethode.FastMethod, Strings.LowSecurityBriefDescription },
                        { NativeMethods.ESafeEraseMethode.SecureMethod, Strings.MediumSecurityBriefDescription },
                        { NativeMethods.ESafeEraseMethode.GostMethod, Strings.HighSecurityBriefDescription },
                        { NativeMethods.ESafeEraseMethode.GutmannMethod, Strings.HighestSecurityBriefDescription }
                    };
#pragma warning restore CS0618 // Type or member is obsolete
                return _methodBriefDescriptions;
            }
        }
       public static int GetMaxActionPossibleOneTime()
        {
            // The limit is computed once per process and then cached, including the fallback value
            // after an error.
            if (_maxActionPossibleOneTime.HasValue) return _maxActionPossibleOneTime.Value;

            try
            {
                // The Professional edition always allows exactly one action at a time.
                if ((NativeMethods.GetInstalledProductEdition()) == QUALERIO_PRO_EDITION) //Professional Edition
                {
                    _maxActionPossibleOneTime = 1;
                    return _maxActionPossibleOneTime.Value;
                }

                _maxActionPossibleOneTime = SettingClass.MaxActionPossibleOneTime;
                // A setting of -1 means the limit is asked from the service instead.
                if(_maxActionPossibleOneTime == -1) _maxActionPossibleOneTime = ServiceInterface.GetMaxActionsPossible();

            }
            catch (Exception ex)
            {
                // Any failure, including a service call error, falls back to a single action at a
                // time.
                _maxActionPossibleOneTime = 1;
                Helper.LogException(ex);
            }
            return _maxActionPossibleOneTime.Value;
        }

        /// <summary>
        /// Represents a safe erease method, data fields are the basic attributes to show in different contexts.
        /// </summary>
        public struct TMethod
        {
            public readonly string Description; //!< brief description, no HTML, but ascii

            public bool IsSolidErase { get; set; }
            #region LoadMethodNames
            /// <summary>
            /// Looks up the translation on each call; a method missing from MethodTranslations
            /// throws KeyNotFoundException.
            /// </summary>
            public string Name => IsSolidErase ? Strings.Method_SolidErase : MethodTranslations[Method]; //!< name, no HTML, but ascii

            public readonly NativeMethods.ESafeEraseMethode Method; //!< method   
            public readonly int HelpId; //!< id in the help file, for jumping directly to the corresponding method overview.
            #endregion //LoadMethodNames
            public string CyclesText => Cycles.ToString();

            /// <summary>
            /// overrides the ToString method 
            /// </summary>
            /// <returns>name and cycle count</returns>
            public override string ToString()
            {
                // Chooses the singular template for one pass and the plural one otherwise, e.g.
                // "35" passes uses the N template.
                return string.Format("{0} {1}", Name, string.Format(Cycles > 1 ? Strings.Cycles_Template_N : Strings.Cycles_Template_1, Cycles));
            }

            #region readonly attributes
            public readonly int Cycles; //!< count of overwrite cycles, canonical SE method has 35 cycles
            #endregion //readonly attributes

            /// <summary>
            /// CTOR
            /// </summary>
            /// <param name="method">method which shall be used</param>
            public TMethod(NativeMethods.ESafeEraseMethode method)
            {
                IsSolidErase = false;
                // Cycles is assigned twice because a struct constructor must set every field
                // before the lookups; the second assignment is the one that counts.
                Cycles = 0;
                Method = method;
                // Throws KeyNotFoundException for a method without a brief description.
                Description = MethodBriefDescriptions[method];
                HelpId = 11;
                Cycles = MethodCycles[method];
            }
        }

    }
}
