using System.Collections.Generic;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Dtos;

namespace Privenex.Application.Requests.Calibration.Services;

/// <summary>
/// Berechnung einer optischen Kalibrierung basierend auf Gitterbildern.
/// <para>
/// Für 3D: IGridCalibrationService + IGridCalibrationMapperService3D.
/// </para>
/// </summary>
public interface IGridCalibrationService
{
    /// <summary>
    /// Eine Rotation von weniger als diesem Wert in Grad zwischen allen
    /// Grid-Positionen wird als 'gültig' angesehen.
    /// </summary>
    double ValidityRotationDeltaDeg { get; }
        
    /// <summary>
    /// Anzahl mit erfolgreich detektierten Grids.
    /// </summary>
    int ValidGridPositionCount { get; }
    
    /// <summary>
    /// Liegen genügend Grids vor um eine Kalibrierung vornehmen zu können.
    /// </summary>
    bool HasEnoughDetectedGrids { get; }

    /// <summary>
    /// Erstellen eines neuen <see cref="DotGridFinder"/>
    /// </summary>
    void RecreateGridFinder(int decimationFactor);
        
    /// <summary>
    /// Detektieren der Grids.
    /// </summary>
    /// <param name="maxReprojectionErrorPx">
    /// Maximale Abweichung zwischen Hin- und Rückprojektion der
    /// berechneten Gridmittelpunkte in Pixel.
    /// <br/>Wenn das detektierte Grid diesen Wert überschreitet wird das Grid verworfen.
    /// </param>
    /// <param name="acceptFastMovement">
    /// Wenn festgelegt, wir der Schwellwert für die Max. Rotation ignoriert um evtl.
    /// das grid noch zu messen.
    /// </param>
    Task<GridDetectionResultDto> DetectCameraGridsAsync(
        double maxReprojectionErrorPx,
        bool saveInvalidImages,
        bool acceptFastMovement);

    /// <summary>
    /// Entfernt von allen Kameras die detektierten Grids, die entsprechend
    /// <paramref name="flags"/> als false gekennzeichnet sind.
    /// </summary>
    void RemoveDetectedGrids(IReadOnlyList<bool> flags);
        
    /// <summary>
    /// Clear
    /// </summary>
    void Reset();
}
