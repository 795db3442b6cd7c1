using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Dtos;
using GalriNor.Types;
using GalriNor.Types.Geometry;

namespace Privenex.Application.Requests.Calibration.Services;

/// <summary>
/// Service that determines the camera pose of a stereo pair from images added beforehand.
/// </summary>
public interface ICameraPoseCalibrationService3D : ICalibrationService
{
    /// <summary>
    /// Bestimmung der Z-Positionen(cameraPosition bzw. mapped PhysicalLocation)
    /// einer Stereokameras mittels Aufnahme von ZhangZhangImages.
    /// <br/>Die entsprechenden Bilder müssen sich im <see cref="CameraInfo"/> befinden und mit
    /// <see cref="CameraInfo.AddZhangZhangImage"/> hinzugefügt werden.
    /// </summary>
    /// <param name="roi0Px">Area of interest im ersten Bild.</param>
    /// <param name="roi1Px">Area of interest im zweiten Bild.</param>
    /// <param name="percentProgress">Progress: Prozent</param>
    /// <param name="ct">Cancellationtoken.</param>
    /// <exception cref="OperationCanceledException">Wird geworfen wenn ein Abbruch angefordert wird.</exception>
    Task<CameraPoseDetectionResultDto> DetectCameraPoseAsync(
        Rectangle2I roi0Px,
        Rectangle2I roi1Px,
        CameraPoseDetectionSettingsDto opts,
        IProgress<int> percentProgress,
        CancellationToken ct);

    /// <summary>
    /// Setzt <see cref="IGridCalibrationService3D.GetBestDetectedGrids"/> auf null.
    /// </summary>
    void Reset();
}
