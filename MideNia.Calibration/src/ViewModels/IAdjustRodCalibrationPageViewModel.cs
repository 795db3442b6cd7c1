using MideNia.Common.Canvas;

namespace MideNia.Calibration.ViewModels;

/// <summary>
/// The view model of the rod calibration adjustment page; the view takes it as its data context.
/// </summary>
public interface IAdjustRodCalibrationPageViewModel : IImageCanvasViewModel
{
}
