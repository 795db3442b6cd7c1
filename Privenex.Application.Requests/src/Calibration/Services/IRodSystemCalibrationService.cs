using System.Collections.Generic;
using Privenex.Application.Requests.Calibration.Dtos;

namespace Privenex.Application.Requests.Calibration.Services;

/// <summary>
/// Rod-Kalibrierung
/// </summary>
public interface IRodSystemCalibrationService
{
    /// <summary>
    /// Versucht CalibBar in den Bildern zu detektieren und bei gelungener Detektion eine
    /// Soll-Ist-Kalibrierung anzustreben.
    /// </summary>
    CalibrationBarDetectionResultDto TryDetectAndComputeTransform(
        CalibrationBarDto calibrationBar, double maxRmsError);

    /// <summary>
    /// Versucht CalibBar in den Bildern zu detektieren um eine 
    /// Soll-Ist-Kalibrierung durchführen zu können.
    /// </summary>
    IReadOnlyList<DetectedCalibrationBarDto> TryDetect(CalibrationBarDto calibrationBar);

    /// <summary>
    /// Übernehmen der Kalibrerung in die Kalibrierung.
    /// </summary>
    ICorrectedCalibration ApplyAndGetCalibration();
}
