using System.Collections.Generic;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Dtos;

namespace Privenex.Application.Requests.Calibration.Services;

/// <summary>
/// Service zum 'Zusammenfuegen' von Stereokamera-Kalibrierungen.
/// </summary>
public interface IStandardCalibrationJoinerService3D
{
    /// <summary>
    /// Updates the grid information, including TopGridDistance, that the following
    /// DetectCameraGridsAsync uses.
    /// </summary>
    void UpdateCalibrationGridInfo(CalibrationGridInfoDto gridInfo);
        
    /// <summary>
    /// Sets a default coordinate system for each detected stereo grid set and returns the grid
    /// points that define them, one array element per coordinate system.
    /// </summary>
    CoordinateGridPointsDto[] SetDefaultCoordinateSystems(IReadOnlyList<IDetectedStereoGrids> detectedGrids);
    
    /// <summary>
    /// Detektieren der Grids für den aktuell gesetzten
    /// <see cref="CalibrationGridInfoDto.TopGridDistance"/>.
    /// </summary>
    /// <param name="gridOffset">Wert entspricht dem aktullen Offset des
    /// detektierenden Grids zu seinem Koordinatensystem.</param>
    Task<GridDetectionResultDto> DetectCameraGridsAsync(double gridOffset);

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
        IReadOnlyList<StereoCameraInfoDto> stereoCameraInfos);

    /// <summary>
    /// Übertragen der Bildkoordinatensysteme der jeweils verdekten Grids jeder Kamera 
    /// in das entsprechende Weltkoordinaten-System im Abstand
    /// <paramref name="gridOriginsDistance"/>.
    /// <para>
    /// Nach Abschluss enthält das jeweils resultierend CalibratedGrid einer
    /// <see cref="IDetectedStereoGrids"/>
    /// in dem Paar <see cref="IDetectedStereoGrids.OptionalCalibratedGrids"/> die
    /// zugehörigen Bildkoordinatensystem->Weltkoordinatensystem.
    /// </para>
    /// </summary>
    /// <param name="gridOriginsDistance">Der Abstand muss die Einheit haben wie die
    /// für das Weltkoordinatensystem genutzte Funktionen (z.B. <see cref="Tag2GridsOnXY"/>)</param>
    void ApplyJoinedCoordinateSystems(
        IReadOnlyList<StereoCameraInfoDto> stereoCameraInfos, double gridOriginsDistance);
}
