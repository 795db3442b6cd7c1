/*
 * Request whose handler answers with a bool that says whether a default coordinate system could be
 * set from a computed calibration and the detected stereo grids.
 */
using Privenex.Application.Requests.Calibration.Services;
using MediatR;

namespace Privenex.Application.Requests.Calibration.Commands;

/// <summary>
/// Command für den Versuch, ein Standardkoordinatensystem zu berechnen.
/// </summary>
public class TrySetDefaultCoordinateSystem : IRequest<bool>
{
    #region constructors

    public TrySetDefaultCoordinateSystem(
        IComputedCalibration computedCalibration,
        IDetectedStereoGrids detectedStereoGrids)
    {
        // Neither argument is checked for null. Both are stored as given.
        ComputedCalibration = computedCalibration;
        DetectedStereoGrids = detectedStereoGrids;
    }

    #endregion

    #region public properties

    public IComputedCalibration ComputedCalibration { get; }

    public IDetectedStereoGrids DetectedStereoGrids { get; }

    #endregion
}
