using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Dtos;

namespace Privenex.Application.Requests.Calibration.Services;

/// <summary>
/// Service für die Kalibrierung einer 2D-Kalibrierung ohne Notwendigkeit
/// einer Lichtschrankenstruktur.
/// </summary>
public interface IRealtimeGridCalibrationService : ICalibrationService
{
    /// <summary>
    /// Detektieren der Grids für eine Ebene 
    /// </summary>
    /// <param name="camerasIndependent">Flag übernommen zur Berechnung der Perspektiven.</param>
    Task<GridDetectionResultDto> DetectCameraGridsAsync(
        decimal gridDistanceToReferencePlane, bool camerasIndependent);
        
    /// <summary>
    /// Löschen des zuletzt detektieren Grids und kamerainterner Perspektiven.
    /// </summary>
    void DeleteDetectedGrid(decimal gridDistanceToReferencePlane);
}
