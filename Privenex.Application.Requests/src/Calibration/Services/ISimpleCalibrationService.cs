using System.Collections.Generic;
using GalriNor.Types;
using GalriNor.Types.Calibration;

namespace Privenex.Application.Requests.Calibration.Services;

/// <summary>
/// Service zur Berechnung von Perspektiven basierend auf den angegebenen
/// Parametern.
/// </summary>
public interface ISimpleCalibrationService : ICalibrationService
{
    /// <summary>
    /// Berechnung einer 2D-Kalibrierung unter Verwendung von <paramref name="csInfos"/>.
    /// </summary>
    /// <param name="csInfos">Infos zur Berechnung der Perspektiven und der Calibration.</param>
    void Calibrate(IReadOnlyList<SimpleCoordSystemInfo> csInfos, bool camerasIndependent);

    /// <summary>
    /// Berechnung einer 2D-Kalibrierung unter Verwendung der gegebenen Perspektiven.
    /// </summary>
    /// <param name="perspectiveInfos">Infos zur Berechnung einer 2D-Kalibrierung.</param>
    void Calibrate(IReadOnlyList<SimplePerspectiveInfo> perspectiveInfos, bool camerasIndependent);
}
