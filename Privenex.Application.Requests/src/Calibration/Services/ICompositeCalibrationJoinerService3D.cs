using System.Collections.Generic;
using Privenex.Application.Requests.Calibration.Dtos;
using GalriNor.Types.Calibration;

namespace Privenex.Application.Requests.Calibration.Services;

/// <summary>
/// Service zum 'Zusammenfuegen' von Kamera-Kalibrierungen.
/// </summary>
public interface ICompositeCalibrationJoinerService3D
{
    /// <summary>
    /// Übertragen des Bildkoordinatensystems des jeweils ersten Grids jeder Kamera 
    /// in das entsprechende Weltkoordinaten-System.
    /// <para>
    /// Nach Abschluss enthält das jeweils resultierend CalibratedGrid einer
    /// <see cref="IDetectedStereoGrids"/>
    /// in dem Paar <see cref="IDetectedStereoGrids.OptionalCalibratedGrids"/> die
    /// zugehörigen Bildkoordinatensystem-> Weltkoordinatensystem.
    /// </para>
    /// </summary>
    /// <param name="stereoCameraInfos">Alle Kameras</param>
    void ApplyIndependentCoordinateSystems(
        IReadOnlyList<StereoCameraInfoDto> stereoCameraInfos,
        double unitDistance);

    /// <summary>
    /// Creates adjusted 3D calibrations from per-entry scale factors, average pixel sizes and
    /// coordinate systems; the three lists are taken as parallel, index by index.
    /// </summary>
    IReadOnlyList<IComputedCalibration3D> CreateAdjusted(
        IReadOnlyList<double> scaleFactors,
        IReadOnlyList<double> avgPixelSizes,
        IReadOnlyList<DetachableCoordinateSystemDto> coordinateSystems);
}
