using MideNia.Common.Canvas;

namespace MideNia.Calibration.ViewModels;

/// <summary>
/// The view model of the calibration bar check page; the view takes it as its data context, so
/// its camera panel's Shift+S requests the visible images.
/// </summary>
public interface ICalibrationBarCheckPageViewModel : IImageCanvasViewModel, IDebugImagesSavingViewModel
{
}
