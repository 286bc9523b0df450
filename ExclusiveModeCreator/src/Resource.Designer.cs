namespace ExclusiveModeCreator {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Resource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resource() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ExclusiveModeCreator.Resource", typeof(Resource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string ActivateFortress {
            get {
                return ResourceManager.GetString("ActivateFortress", resourceCulture);
            }
        }
        
        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        public static string Close {
            get {
                return ResourceManager.GetString("Close", resourceCulture);
            }
        }
        
        public static string CurrentVersionReadyToStart {
            get {
                return ResourceManager.GetString("CurrentVersionReadyToStart", resourceCulture);
            }
        }
        
        public static string ExclusiveModeInfo1 {
            get {
                return ResourceManager.GetString("ExclusiveModeInfo1", resourceCulture);
            }
        }
        
        public static string ExclusiveModeInfo2 {
            get {
                return ResourceManager.GetString("ExclusiveModeInfo2", resourceCulture);
            }
        }
        
        public static string ExclusiveModeInfo3 {
            get {
                return ResourceManager.GetString("ExclusiveModeInfo3", resourceCulture);
            }
        }
        
        public static string ExclusiveModeText1 {
            get {
                return ResourceManager.GetString("ExclusiveModeText1", resourceCulture);
            }
        }
        
        public static string ExclusiveModeText2 {
            get {
                return ResourceManager.GetString("ExclusiveModeText2", resourceCulture);
            }
        }
        
        public static string ExclusiveModeText3 {
            get {
                return ResourceManager.GetString("ExclusiveModeText3", resourceCulture);
            }
        }
        
        public static string IncompatibleBitlocker {
            get {
                return ResourceManager.GetString("IncompatibleBitlocker", resourceCulture);
            }
        }
        
        public static string Integrate {
            get {
                return ResourceManager.GetString("Integrate", resourceCulture);
            }
        }
        
        public static string Integration {
            get {
                return ResourceManager.GetString("Integration", resourceCulture);
            }
        }
        
        public static string NoIntegrationFound {
            get {
                return ResourceManager.GetString("NoIntegrationFound", resourceCulture);
            }
        }
        
        public static string PleaseRepairRescueEnvironment {
            get {
                return ResourceManager.GetString("PleaseRepairRescueEnvironment", resourceCulture);
            }
        }
        
        public static string RecoveryEnvironment {
            get {
                return ResourceManager.GetString("RecoveryEnvironment", resourceCulture);
            }
        }
        
        public static string Repair {
            get {
                return ResourceManager.GetString("Repair", resourceCulture);
            }
        }
        
        public static string RescueEnvironmentNotFound {
            get {
                return ResourceManager.GetString("RescueEnvironmentNotFound", resourceCulture);
            }
        }
        
        public static string RescueEnvironmentReady {
            get {
                return ResourceManager.GetString("RescueEnvironmentReady", resourceCulture);
            }
        }
        
        public static string RestartSystemNow {
            get {
                return ResourceManager.GetString("RestartSystemNow", resourceCulture);
            }
        }
        
        public static string Start {
            get {
                return ResourceManager.GetString("Start", resourceCulture);
            }
        }
        
        public static string StartExclusiveMode {
            get {
                return ResourceManager.GetString("StartExclusiveMode", resourceCulture);
            }
        }
        
        public static string WelcomeTitle {
            get {
                return ResourceManager.GetString("WelcomeTitle", resourceCulture);
            }
        }
    }
}
