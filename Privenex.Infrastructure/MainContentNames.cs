/*
 * Keeps the main content navigation keys as process-wide static properties shared by every module.
 * Each key starts out null and only gets its value when a module's registry assigns it. Any code
 * that navigates by one of these names therefore has to run after the owning module has registered
 * its pages.
 */
namespace Privenex.Infrastructure
{
    /// <summary>
    /// Navigation keys of the pages shown in <see cref="RegionNames.MainContent"/>. Each module's
    /// registry sets the names of the pages it registers.
    /// </summary>
    public static class MainContentNames
    {
        /// <summary>
        /// Like every property here, this one reads null until its owning module sets it, and an
        /// assignment replaces the key for every later reader.
        /// </summary>
        public static string AboutPage { get; set; }

        public static string AddRecordPage { get; set; }

        public static string CalibrationBarCheckPage { get; set; }

        public static string CalibrationMainPage { get; set; }

        public static string CameraModelFromImageFilesWizard { get; set; }

        public static string CameraModelFromParametersWizard { get; set; }

        public static string CameraModelWizard { get; set; }

        public static string ChangeAdminPasswordPage { get; set; }

        public static string CreateMethod2dPage { get; set; }

        public static string CreateMethod3dPage { get; set; }

        public static string CreateNewOrModify2dCalibPage { get; set; }

        public static string CreateNewOrModify3dCalibPage { get; set; }

        public static string CreateOfflineMethod2dWizard { get; set; }

        public static string CreateOfflineMethod3dWizard { get; set; }

        public static string CylinderDetectionPage { get; set; }

        public static string DetailCameraAlignmentPage { get; set; }

        public static string DeviceSelectionPage { get; set; }

        public static string DynamicRecorderPage { get; set; }

        public static string HighSpeedRecorderPage { get; set; }

        /// <summary>
        /// Nothing here ties a key to one module, so if two modules set the same property, the last
        /// assignment wins.
        /// </summary>
        public static string HomePage { get; set; }

        public static string MeasurementPage { get; set; }

        public static string MethodMainPage { get; set; }

        public static string ModifyOffline3dCalibrationWizard { get; set; }

        public static string ModifyOffline3dCoordinateSystemPage { get; set; }

        public static string PostProcessEntryPage { get; set; }

        public static string PostProcessEvaluationPage { get; set; }

        public static string SettingsPage { get; set; }

        public static string SignInPage { get; set; }

        /// <summary>
        /// The setters are public, so any code, not only a module registry, can change the page a
        /// name navigates to.
        /// </summary>
        public static string SignOutPage { get; set; }
    }
}
