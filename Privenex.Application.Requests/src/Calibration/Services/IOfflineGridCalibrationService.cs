using System.Collections.Generic;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Dtos;

namespace Privenex.Application.Requests.Calibration.Services;

/// <summary>
/// File-based grid calibration; file names are grouped per grid, so the list length is grid count
/// times camera count.
/// </summary>
public interface IOfflineGridCalibrationService : ICalibrationService
{
    /// <summary>
    /// Detektieren der Grids aus den Bilddateien.
    /// </summary>
    /// <param name="gridDistanceToReferencePlane">Abstand des Grids zum Referenzkörper.</param>
    /// <param name="gridImageFilePaths">
    /// Liste von Dateinamen in der Reihenfolge:
    /// <br/>Grid 0 Kamera 0
    /// <br/>Grid 0 Kamera 1
    /// <br/>...
    /// <br/>Grid 1 Kamera 0
    /// <br/>Grid 1 Kamera 1
    /// <br/>...
    /// </param>
    /// <returns>Resultat eines einheitlichen Grid-Designs, entweder Fisch oder Kreuz.</returns>
    Task<GridDetectionResultDto> DetectFileGridsAsync(
        decimal gridDistanceToReferencePlane,
        IReadOnlyList<string> gridImageFilePaths);
}
