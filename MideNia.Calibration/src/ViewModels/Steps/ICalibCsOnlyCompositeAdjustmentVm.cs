
namespace MideNia.Calibration.ViewModels.Steps;

/// <summary>
/// The view model of the CalibCsOnlyCompositeAdjustmentVm; the view takes it as its data context.
/// </summary>
public interface ICalibCsOnlyCompositeAdjustmentVm : ICalibCompositeAdjustmentVm
{
}
