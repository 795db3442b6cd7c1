/*
 * Request without a response value that hands a corrected calibration to its handler for saving.
 */
using System;
using Privenex.Application.Requests.Calibration.Services;
using MediatR;

namespace Privenex.Application.Requests.Calibration.Commands;

/// <summary>
/// Command zum Speichern einer Kalibrierung.
/// </summary>
public class SaveRodCalibration : IRequest
{
    #region constructors

    public SaveRodCalibration(ICorrectedCalibration calibration)
    {
        // A null calibration throws at construction, so handlers can rely on Calibration being
        // set.
        Calibration = calibration ?? throw new ArgumentNullException(nameof(calibration));
    }

    #endregion

    #region public properties

    public ICorrectedCalibration Calibration { get; }

    #endregion
}
