
namespace MideNia.Calibration.ViewModels.Steps;

/// <summary>
/// The view model of the CalibFullCompositeAdjustmentVm; the view takes it as its data context.
/// </summary>
public interface ICalibFullCompositeAdjustmentVm : ICalibCompositeAdjustmentVm
{
}
