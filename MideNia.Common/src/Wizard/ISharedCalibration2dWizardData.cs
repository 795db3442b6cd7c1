/*
 * Extends shared calibration wizard data with a read-only 2D full-grid flag.
 */
namespace MideNia.Common.Wizard
{
    public interface ISharedCalibration2dWizardData : ISharedCalibrationWizardData, ISharedWizardData
    {
        bool IsFullGridCalibration { get; }
    }
}
