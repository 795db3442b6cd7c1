
namespace MideNia.Calibration.ViewModels;

/// <summary>
/// The view model of the calibration library page; the view takes it as its data context.
/// </summary>
public interface ICalibrationMainPageVm
{
}
