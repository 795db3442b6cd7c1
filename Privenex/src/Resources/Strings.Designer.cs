namespace Privenex.Resources {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Privenex.Resources.Strings", typeof(Strings).Assembly);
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
        
        /// <summary>
        ///   Looks up a localized string similar to Close.
        /// </summary>
        public static string Close => ResourceManager.GetString("Close", resourceCulture);
        
        /// <summary>
        ///   Looks up a localized string similar to Checking the integrity of the configuration files....
        /// </summary>
        public static string ConfigurationFilesIntegrityMsg => ResourceManager.GetString("ConfigurationFilesIntegrityMsg", resourceCulture);
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to start the light control..
        /// </summary>
        public static string FailedToInitLights => ResourceManager.GetString("FailedToInitLights", resourceCulture);
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to open the method '{0}'..
        /// </summary>
        public static string FailedToOpenMethod => ResourceManager.GetString("FailedToOpenMethod", resourceCulture);
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to get the measured frame rate..
        /// </summary>
        public static string FPSFailed => ResourceManager.GetString("FPSFailed", resourceCulture);
        
        /// <summary>
        ///   Looks up a localized string similar to Loading camera models....
        /// </summary>
        public static string InitializeCameraModels => ResourceManager.GetString("InitializeCameraModels", resourceCulture);
        
        /// <summary>
        ///   Looks up a localized string similar to Some devices failed to initialize:.
        /// </summary>
        public static string InitializeDevicesFailed => ResourceManager.GetString("InitializeDevicesFailed", resourceCulture);
        
        /// <summary>
        ///   Looks up a localized string similar to Initializing devices....
        /// </summary>
        public static string InitializeDevicesProgressMsg => ResourceManager.GetString("InitializeDevicesProgressMsg", resourceCulture);
        
        /// <summary>
        ///   Looks up a localized string similar to Device initialization failed..
        /// </summary>
        public static string InitializeDevicesTaskFailed => ResourceManager.GetString("InitializeDevicesTaskFailed", resourceCulture);
        
        /// <summary>
        ///   Looks up a localized string similar to License.
        /// </summary>
        public static string License => ResourceManager.GetString("License", resourceCulture);
        
        /// <summary>
        ///   Looks up a localized string similar to The license has expired. The application will close..
        /// </summary>
        public static string LicenseExpiredMsg => ResourceManager.GetString("LicenseExpiredMsg", resourceCulture);
        
        /// <summary>
        ///   Looks up a localized string similar to License key disconnected.
        /// </summary>
        public static string LicenseKeyDisconnected => ResourceManager.GetString("LicenseKeyDisconnected", resourceCulture);
        
        /// <summary>
        ///   Looks up a localized string similar to The license key has been disconnected. Reconnect it before closing this dialog, otherwise the application will close..
        /// </summary>
        public static string LicenseKeyDisconnectedMsg => ResourceManager.GetString("LicenseKeyDisconnectedMsg", resourceCulture);
        
        /// <summary>
        ///   Looks up a localized string similar to The license holds products that this version no longer supports:.
        /// </summary>
        public static string LicenseObsoleteMsg => ResourceManager.GetString("LicenseObsoleteMsg", resourceCulture);
        
        /// <summary>
        ///   Looks up a localized string similar to The master camera was not found..
        /// </summary>
        public static string MasterCameraNotFound => ResourceManager.GetString("MasterCameraNotFound", resourceCulture);
        
        /// <summary>
        ///   Looks up a localized string similar to Measurement failed..
        /// </summary>
        public static string MeasurementFailed => ResourceManager.GetString("MeasurementFailed", resourceCulture);
        
        /// <summary>
        ///   Looks up a localized string similar to No licensed feature is available. Connect a valid license key. The application will close..
        /// </summary>
        public static string NoLicensedFeatureMsg => ResourceManager.GetString("NoLicensedFeatureMsg", resourceCulture);
        
        /// <summary>
        ///   Looks up a localized string similar to Operation in progress.
        /// </summary>
        public static string OperationInProgress => ResourceManager.GetString("OperationInProgress", resourceCulture);
        
        /// <summary>
        ///   Looks up a localized string similar to Stop the measurement and the video export before closing the application..
        /// </summary>
        public static string OperationInProgressMsg => ResourceManager.GetString("OperationInProgressMsg", resourceCulture);
        
        /// <summary>
        ///   Looks up a localized string similar to Playback failed..
        /// </summary>
        public static string PlaybackFailed => ResourceManager.GetString("PlaybackFailed", resourceCulture);
        
        /// <summary>
        ///   Looks up a localized string similar to Some configuration files could not be loaded and were reset to their defaults..
        /// </summary>
        public static string SettingsReset => ResourceManager.GetString("SettingsReset", resourceCulture);
    }
}
