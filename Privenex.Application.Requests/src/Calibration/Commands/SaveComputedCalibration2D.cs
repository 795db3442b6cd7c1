using System;
using Privenex.Application.Requests.Calibration.Services;
using MediatR;

namespace Privenex.Application.Requests.Calibration.Commands;

/// <summary>
/// Command zum Speichern einer kompletten 2D/3D-Kalibrierung in der Datenbank.
/// </summary>
/// <param name="name">Name der Kalibrierung</param>
/// <param name="computedCalibration">Die eigentliche Kalibrierung.</param>
public class SaveComputedCalibration2D(string name, IComputedCalibration computedCalibration) : IRequest
{
    #region public properties

    /// <summary>
    /// Zum Test.
    /// </summary>
    public bool ModifyExisting { get; set; }

    /// <summary>
    /// Property initializers run at construction time, so a null calibration throws before the name
    /// is checked, in declaration order.
    /// </summary>
    public IComputedCalibration ComputedCalibration { get; } =
            computedCalibration ?? throw new ArgumentNullException(nameof(computedCalibration));

    /// <summary>
    /// Der Name der Kalibrierung.
    /// </summary>
    public string Name { get; } = name ?? throw new ArgumentNullException(nameof(name));

    #endregion
}
