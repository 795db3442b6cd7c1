/*
 * Gathers the optional features of the open camera group into one DTO: gain support with its
 * current value and range, plus plain and automated shading calibration support. It throws when no
 * camera manager is present.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Cameras.Dtos;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Domain.Common;
using MediatR;

namespace Privenex.Application.Cameras.Queries;

public class GetAdditionalCameraOptionsHandler : IRequestHandler<GetAdditionalCameraOptions, AdditionalCameraOptionsDto>
{

    private readonly IDomainApp _app;

    public GetAdditionalCameraOptionsHandler(IDomainApp app)
    {
        _app = app;
    }
    public Task<AdditionalCameraOptionsDto> Handle(GetAdditionalCameraOptions request, CancellationToken cancellationToken)
    {
        if (_app.CameraManager == null)
            throw new NullReferenceException($"{nameof(_app.CameraManager)}");

        bool isGainSupported = _app.CameraManager.IsGainSupported;
        CameraFeatureDto gainFeature;
        if (_app.CameraManager.IsGainSupported)
        {
            double gain = _app.CameraManager.GetGain();
            // The range is widened to contain the current gain, so min <= value <= max holds even
            // when the camera reports a value outside its own limits, e.g. gain 12 with a reported
            // max of 10 yields max 12.
            gainFeature = new CameraFeatureDto(
                gain,
                Math.Min(_app.CameraManager.GetGainMin(), gain),
                Math.Max(_app.CameraManager.GetGainMax(), gain));
        }
        else
        {
            // Without gain support the feature is filled with zeros instead of being left null.
            gainFeature = new CameraFeatureDto(
              0,
              0,
              0);
        }
        bool isShadingCalibrationSupported = _app.CameraManager.IsShadingCalibrationSupported;
        bool isAutomatedShadingCalibrationSupported = _app.CameraManager.IsAutomatedShadingCalibrationSupported;

        return Task.FromResult(
            new AdditionalCameraOptionsDto(
               isGainSupported,
               gainFeature,
               isShadingCalibrationSupported,
               isAutomatedShadingCalibrationSupported));

    }
}
