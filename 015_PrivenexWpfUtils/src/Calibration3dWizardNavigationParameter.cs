namespace Privenex.WpfUtils
{
    public class Calibration3dWizardNavigationParameter : CalibrationWizardNavigationParameter
    {
        /// <summary>
        /// The base receives true for its second argument unconditionally, so every parameter built
        /// here carries that flag set; only the standard-calibration and coordinate-system flags
        /// vary.
        /// </summary>
        public Calibration3dWizardNavigationParameter(string calibrationId, bool isStandardCalibration, bool isModificationOfCoordinateSystem) : base(calibrationId, true, isStandardCalibration)
        {
            IsModificationOfCoordinateSystem = isModificationOfCoordinateSystem;
        }

        public bool IsModificationOfCoordinateSystem { get; }
    }
}
