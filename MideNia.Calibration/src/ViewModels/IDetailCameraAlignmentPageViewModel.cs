/*
 * Image canvas page view model that exposes the alignment mode view model it hosts.
 */
using Privenex.Application.Requests.Calibration.Services;
using MideNia.Common.Canvas;

namespace MideNia.Calibration.ViewModels;

public interface IDetailCameraAlignmentPageViewModel :
    IImageCanvasViewModel
{
    IDetailCameraAlignmentModeViewModel AlignmentModeViewModel { get; }
}
