namespace MideNia.Main.Resources {
    using System;
    
    
    /// <summary>
    ///   Třída zdroje prostředků s pevnými typy pro hledání lokalizovaných řetězců atd.
    /// </summary>
    // Tuto třídu vygenerovala třída StronglyTypedResourceBuilder
    // prostřednictvím nástroje typu ResGen nebo Visual Studia.
    // Chcete-li přidat nebo odebrat člena, upravte soubor .ResX a spusťte znovu nástroj ResGen
    // s parametrem /str, nebo znovu sestavte projekt VS.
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
        ///   Vrací v mezipaměti uloženou instanci ResourceManager použitou touto třídou.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("MideNia.Main.Resources.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Přepsat vlastnost CurrentUICulture aktuálního vlákna pro všechna
        ///   vyhledání prostředků pomocí této třídy zdroje s pevnými typy.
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
        ///   Hledá lokalizovaný řetězec, který je podobný About.
        /// </summary>
        public static string About => ResourceManager.GetString("About", resourceCulture);
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který je podobný Academic License.
        /// </summary>
        public static string AcademicLicense => ResourceManager.GetString("AcademicLicense", resourceCulture);
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který je podobný Admin account settings.
        /// </summary>
        public static string AdminAccountSettings => ResourceManager.GetString("AdminAccountSettings", resourceCulture);
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který je podobný Calibration bar check.
        /// </summary>
        public static string CalibrationBarCheck => ResourceManager.GetString("CalibrationBarCheck", resourceCulture);
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který je podobný Kalibrace.
        /// </summary>
        public static string Calibrations => ResourceManager.GetString("Calibrations", resourceCulture);
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který je podobný Camera connection lost..
        /// </summary>
        public static string CameraConnectionLost => ResourceManager.GetString("CameraConnectionLost", resourceCulture);
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který je podobný Camera connection restored..
        /// </summary>
        public static string CameraConnectionRestored => ResourceManager.GetString("CameraConnectionRestored", resourceCulture);
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který je podobný kalibrace kamerového modelu.
        /// </summary>
        public static string CameraModelCalibration => ResourceManager.GetString("CameraModelCalibration", resourceCulture);
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který je podobný Change password.
        /// </summary>
        public static string ChangePassword => ResourceManager.GetString("ChangePassword", resourceCulture);
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který je podobný Check calibration finished successfully..
        /// </summary>
        public static string CheckCalibrationFinishedSuccessfully => ResourceManager.GetString("CheckCalibrationFinishedSuccessfully", resourceCulture);
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který je podobný Contact manufacturer before production use.
        /// </summary>
        public static string ContactManufacturer => ResourceManager.GetString("ContactManufacturer", resourceCulture);
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který je podobný Copy tail to clipboard.
        /// </summary>
        public static string CopyTailToClipboard => ResourceManager.GetString("CopyTailToClipboard", resourceCulture);
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který je podobný Correspondence finding mode reset..
        /// </summary>
        public static string CorrespondenceFindingModeReset => ResourceManager.GetString("CorrespondenceFindingModeReset", resourceCulture);
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který je podobný Create 2D offline method.
        /// </summary>
        public static string Create2DOfflineMethod => ResourceManager.GetString("Create2DOfflineMethod", resourceCulture);
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který je podobný Create 3D offline method.
        /// </summary>
        public static string Create3DOfflineMethod => ResourceManager.GetString("Create3DOfflineMethod", resourceCulture);
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který je podobný Vytvořit metodu.
        /// </summary>
        public static string CreateMethod => ResourceManager.GetString("CreateMethod", resourceCulture);
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který je podobný Modify calibration.
        /// </summary>
        public static string CreateModifyCalibration => ResourceManager.GetString("CreateModifyCalibration", resourceCulture);
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který je podobný Cylinder detection.
        /// </summary>
        public static string CylinderDetection => ResourceManager.GetString("CylinderDetection", resourceCulture);
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který je podobný Debug build, not for production use.
        /// </summary>
        public static string DebugBuild => ResourceManager.GetString("DebugBuild", resourceCulture);
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který je podobný Detected coordinates are probably wrong..
        /// </summary>
        public static string DetectionErrorTooLarge => ResourceManager.GetString("DetectionErrorTooLarge", resourceCulture);
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který je podobný Development version.
        /// </summary>
        public static string DevelopmentVersion => ResourceManager.GetString("DevelopmentVersion", resourceCulture);
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který je podobný Výběr zařízení.
        /// </summary>
        public static string DeviceSelection => ResourceManager.GetString("DeviceSelection", resourceCulture);
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který je podobný Dynamic recording.
        /// </summary>
        public static string DynamicRecorderPage => ResourceManager.GetString("DynamicRecorderPage", resourceCulture);
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který je podobný Educational license.
        /// </summary>
        public static string EducationalLicense => ResourceManager.GetString("EducationalLicense", resourceCulture);
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který je podobný High-Speed recording.
        /// </summary>
        public static string HighSpeedRecorderPage => ResourceManager.GetString("HighSpeedRecorderPage", resourceCulture);
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který je podobný Domů.
        /// </summary>
        public static string Home => ResourceManager.GetString("Home", resourceCulture);
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který je podobný Internal use only.
        /// </summary>
        public static string InternalUseOnly => ResourceManager.GetString("InternalUseOnly", resourceCulture);
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který je podobný License modules.
        /// </summary>
        public static string LicenseModules => ResourceManager.GetString("LicenseModules", resourceCulture);
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který je podobný License update utility failed.
        /// </summary>
        public static string LicenseUpdateUtilityFailed => ResourceManager.GetString("LicenseUpdateUtilityFailed", resourceCulture);
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který je podobný měření.
        /// </summary>
        public static string Measurement => ResourceManager.GetString("Measurement", resourceCulture);
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který je podobný Metody.
        /// </summary>
        public static string Methods => ResourceManager.GetString("Methods", resourceCulture);
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který je podobný Modify offline calibration.
        /// </summary>
        public static string ModifyOfflineCalibration => ResourceManager.GetString("ModifyOfflineCalibration", resourceCulture);
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který je podobný Module changes apply immediately; restart only if indicated.
        /// </summary>
        public static string ModuleChangesApplyImmediately => ResourceManager.GetString("ModuleChangesApplyImmediately", resourceCulture);
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který je podobný No or the wrong calibration bar detected..
        /// </summary>
        public static string NoCalibrationBarDetected => ResourceManager.GetString("NoCalibrationBarDetected", resourceCulture);
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který je podobný Not for resale.
        /// </summary>
        public static string NotForResale => ResourceManager.GetString("NotForResale", resourceCulture);
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který je podobný Open data folder.
        /// </summary>
        public static string OpenDataFolder => ResourceManager.GetString("OpenDataFolder", resourceCulture);
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který je podobný Remote video saving failed..
        /// </summary>
        public static string RemoteVideoSavingFailed => ResourceManager.GetString("RemoteVideoSavingFailed", resourceCulture);
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který je podobný Send issue log.
        /// </summary>
        public static string SendIssueLog => ResourceManager.GetString("SendIssueLog", resourceCulture);
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který je podobný Nastavení.
        /// </summary>
        public static string Settings => ResourceManager.GetString("Settings", resourceCulture);
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který je podobný Show full log.
        /// </summary>
        public static string ShowFullLog => ResourceManager.GetString("ShowFullLog", resourceCulture);
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který je podobný Start name sync app.
        /// </summary>
        public static string StartSyncApp => ResourceManager.GetString("StartSyncApp", resourceCulture);
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který je podobný Start of the sync app failed..
        /// </summary>
        public static string SyncAppStartFailed => ResourceManager.GetString("SyncAppStartFailed", resourceCulture);
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který je podobný Testing purpose only, not for production use.
        /// </summary>
        public static string TestingPurposeOnlyNotForProduction => ResourceManager.GetString("TestingPurposeOnlyNotForProduction", resourceCulture);
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který je podobný User guide.
        /// </summary>
        public static string UserGuide => ResourceManager.GetString("UserGuide", resourceCulture);
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který je podobný User guide failed to open..
        /// </summary>
        public static string UserGuideOpenFailed => ResourceManager.GetString("UserGuideOpenFailed", resourceCulture);
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který je podobný Version.
        /// </summary>
        public static string Version => ResourceManager.GetString("Version", resourceCulture);
    }
}
