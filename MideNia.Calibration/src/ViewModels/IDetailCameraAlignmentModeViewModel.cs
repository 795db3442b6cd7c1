/*
 * Alignment mode contract: it is initialized with a canvas view and a 2D alignment service, then
 * exposes computed state, errors and 2D calibrations, optionally without the scene camera, plus
 * Cleanup.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Services;
using MideNia.Common.Canvas;

namespace MideNia.Calibration.ViewModels;

public interface IDetailCameraAlignmentModeViewModel
{
    bool CalibrationComputed { get; }

    bool HasErrors { get; }

    string? ErrorMessage { get; }

    void Cleanup();

    Task InitializeAsync(IImageCanvasView imageCanvas, IDetailCameraAlignmentService2D alignmentService);

    IReadOnlyList<IComputedCalibration2D> GetComputedCalibrations(bool excludeSceneCamera);
}
