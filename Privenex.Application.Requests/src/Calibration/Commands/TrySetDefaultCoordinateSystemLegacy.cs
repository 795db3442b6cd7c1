using Privenex.Application.Requests.Calibration.Services;
using MediatR;

namespace Privenex.Application.Requests.Calibration.Commands;

/// <summary>
/// Tries to set a default coordinate system on a computed 3D calibration; returns false when none could be set.
/// </summary>
public class TrySetDefaultCoordinateSystemLegacy : IRequest<bool>
{
    public TrySetDefaultCoordinateSystemLegacy(IComputedCalibration computedCalibration)
    {
        ComputedCalibration = computedCalibration;
    }

    public IComputedCalibration ComputedCalibration { get; }
}
