/*
 * Request whose MediatR handler returns an IGridCalibrationService3D. It bundles the grid image
 * provider, the stereo camera description and the calibration settings, all read-only after
 * construction.
 */
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using MediatR;

namespace Privenex.Application.Requests.Calibration.Commands;

/// <summary>
/// Request/Command zum Erstellen des 3D: <see cref="IGridCalibrationService3D"/>
/// </summary>
public class CreateStandardGridCalibrationService3D : IRequest<IGridCalibrationService3D>
{
    #region constructors

    /// <summary>
    /// Ctor
    /// </summary>
    public CreateStandardGridCalibrationService3D(
        IGridImagesProvider gridImagesProvider,
        StereoCameraInfoDto stereoCameraInfo,
        CalibrationSettingsDto calibrationSettings)
    {
        // None of the three arguments is checked for null here, so any null is passed on to the
        // handler.
        GridImagesProvider = gridImagesProvider;
        StereoCameraInfo = stereoCameraInfo;
        CalibrationSettings = calibrationSettings;
    }

    #endregion

    #region public properties

    public IGridImagesProvider GridImagesProvider { get; }

    public StereoCameraInfoDto StereoCameraInfo { get; }


    public CalibrationSettingsDto CalibrationSettings { get; }

    #endregion
}
