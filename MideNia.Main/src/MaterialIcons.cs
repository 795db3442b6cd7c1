/*
 * Maps each menu section to a Material Design pack icon as compile-time constants, so attributes
 * and switch cases can use them.
 */
using MaterialDesignThemes.Wpf;

namespace MideNia.Main
{
    /// <summary>
    /// The icon of each menu section.
    /// </summary>
    public static class MaterialIcons
    {
        /// <summary>
        /// C# inlines constants at each use, so a changed value only reaches other assemblies once
        /// they are recompiled.
        /// </summary>
        public const PackIconKind Home = PackIconKind.Home;
        public const PackIconKind Methods = PackIconKind.PencilRuler;
        public const PackIconKind Calibrations = PackIconKind.TargetCross;
        public const PackIconKind Calibration3dGrid = PackIconKind.Axis;
        public const PackIconKind CameraModels = PackIconKind.Camera;
        public const PackIconKind Settings = PackIconKind.Cog;
        public const PackIconKind DeviceSelection = PackIconKind.SelectGroup;
        public const PackIconKind About = PackIconKind.InformationOutline;
        public const PackIconKind SignIn = PackIconKind.Login;
        public const PackIconKind SignOut = PackIconKind.Logout;
        public const PackIconKind ChangePassword = PackIconKind.Key;
        public const PackIconKind PostProcess = PackIconKind.ImageMultipleOutline;
        public const PackIconKind Recorder = PackIconKind.Record;
    }
}
