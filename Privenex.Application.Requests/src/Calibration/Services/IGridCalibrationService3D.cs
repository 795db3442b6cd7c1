namespace Privenex.Application.Requests.Calibration.Services;

/// <summary>
/// Offline-3D-Kalibrierung für reine Grid-Bilder.
/// </summary>
public interface IGridCalibrationService3D : ICalibrationService, IGridCalibrationService
{
    /// <summary>
    /// Liefert die 'besten' vorhandenen detektierten Grids unabhängig von der
    /// Position des Grids (allgemein auf dem Kalibrierkörper / Grid-Positionen 1 bis 3).
    /// Die Grids der ersten Position ist im allgemeinen am größten und somit für die 3D-Kalibrierung am besten geeignet.
    /// Ausserdem werden auch Grids herausgefiltert, die entsprechend der Messgenauigkeit als zu ungenau betrachtet werden.
    /// </summary>
    /// <returns>Die gefundene Instanz oder wenn <see cref="IGridCalibrationService.HasEnoughDetectedGrids"/> == false, 
    /// null</returns>
    IDetectedStereoGrids GetBestDetectedGrids();
        
    /// <summary>
    /// Portierung einer bestehenden 2D-Kalibrierung auf eine bestehende
    /// 3D-Kalibrierung 
    /// </summary>
    void ReuseCameraModelFrom(IComputedCalibration3D calibration3D);
}
