using MediatR;

namespace Privenex.Application.Requests.Calibration.Commands;

/// <summary>
/// Command zum Zurücksetzen einer Soll-Ist-Kalibrierung.
/// </summary>
/// <param name="calibrationId">Die Id der betroffenen Kalibrierung.</param>
public class RevertRodCalibration(string calibrationId) : IRequest
{
    #region public properties

    /// <summary>
    /// Die Id der betroffenen Kalibrierung.
    /// </summary>
    public string CalibrationId { get; } = calibrationId;

    #endregion
}
