/*
 * Extends shared calibration wizard data for 3D with a calibration id and a coordinate-system
 * modification flag.
 */
namespace MideNia.Common.Wizard
{
    public interface ISharedCalibration3dWizardData : ISharedCalibrationWizardData, ISharedWizardData
    {
        string OriginalCalibrationId { get; }
        bool IsModificationOfCoordinateSystem { get; }
    }
}
