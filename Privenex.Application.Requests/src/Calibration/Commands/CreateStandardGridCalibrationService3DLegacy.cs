/*
 * A MediatR request that bundles a grid image provider, one stereo camera pair and the calibration
 * settings; its handler replies with an IGridCalibrationService3DLegacy, whose
 * ComputeAndGetCalibrations yields the stereo calibrations. Arguments are stored without null
 * checks.
 */
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using MediatR;

namespace Privenex.Application.Requests.Calibration.Commands;

/// <summary>
/// Creates the <see cref="IGridCalibrationService3DLegacy"/> for a stereo camera pair and its grid images.
/// </summary>
public class CreateStandardGridCalibrationService3DLegacy : IRequest<IGridCalibrationService3DLegacy>
{
    public CreateStandardGridCalibrationService3DLegacy(
        IGridImagesProvider gridImagesProvider,
        StereoCameraInfoDto stereoCameraInfo,
        CalibrationSettingsDto calibrationSettings)
    {
        GridImagesProvider = gridImagesProvider;
        StereoCameraInfo = stereoCameraInfo;
        CalibrationSettings = calibrationSettings;
    }

    /// <summary>
    /// Only the provider reference is kept here; no images are read when the request is built.
    /// </summary>
    public IGridImagesProvider GridImagesProvider { get; }

    public StereoCameraInfoDto StereoCameraInfo { get; }

    public CalibrationSettingsDto CalibrationSettings { get; }
}
