using System;
using Privenex.Application.Requests.Calibration.Services;
using MediatR;

namespace Privenex.Application.Requests.Calibration.Commands;

/// <summary>
/// Erstellt eine Rod-Kalibrierungsberechnungsinstanz, damit man anschließend 
/// Calibration-Bar-Detections vollziehen kann.
/// </summary>
public class CreateRodSystemCalibrationService : IRequest<IRodSystemCalibrationService>
{
    #region constructors

    /// <summary>
    /// Ctor; the calibration id must not be null.
    /// </summary>
    public CreateRodSystemCalibrationService(string calibrationId)
    {
            // Throws ArgumentNullException at construction; an empty string is still accepted
            // here.
            CalibrationId = calibrationId ?? throw new ArgumentNullException(nameof(calibrationId));
        }

    #endregion

    #region public properties

    /// <summary>
    /// Id der zu korrigierenden Kalibrierung.
    /// </summary>
    public string CalibrationId { get; }

    #endregion
}
