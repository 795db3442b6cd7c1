namespace Privenex.WpfUtils
{
    public class Calibration3dWizardNavigationParameter : CalibrationWizardNavigationParameter
    {
        /// <summary>
        /// The base receives no unit name, is3D set and modification-of-existing cleared
        /// unconditionally; only the standard-calibration and coordinate-system flags vary.
        /// </summary>
        public Calibration3dWizardNavigationParameter(string calibrationId, bool isStandardCalibration, bool isModificationOfCoordinateSystem) : base(calibrationId, null, true, false, isStandardCalibration)
        {
            IsModificationOfCoordinateSystem = isModificationOfCoordinateSystem;
        }

        public bool IsModificationOfCoordinateSystem { get; }
    }
}
