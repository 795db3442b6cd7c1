using MideNia.Common.Wizard;

namespace MideNia.Calibration.ViewModels.Steps;

/// <summary>
/// Shared data of the legacy 2D calibration configuration step.
/// </summary>
public interface ISharedCalibration2dWizardDataLegacy : ISharedWizardData
{
    bool IsFullGridCalibration { get; }
    bool IsModificationOfExisting { get; }
}
