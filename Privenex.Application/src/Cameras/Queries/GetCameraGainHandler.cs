/*
 * Returns the open cameras' current gain with its range, throwing when no camera manager exists or
 * when gain is not supported, where the options query reports zeros instead.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Cameras.Dtos;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Domain.Common;
using Utility.QueueableRequest;

namespace Privenex.Application.Cameras.Queries;

public class GetCameraGainHandler : IQueueableRequestHandler<GetCameraGain, CameraFeatureDto>
{
    private readonly IDomainApp _app;

    public GetCameraGainHandler(IDomainApp app)
    {
        _app = app;
    }

    public Task<CameraFeatureDto> Handle(GetCameraGain request, CancellationToken cancellationToken)
    {
        if (_app.CameraManager == null)
            throw new NullReferenceException($"{nameof(_app.CameraManager)}");

        if (!_app.CameraManager.IsGainSupported)
            throw new InvalidOperationException("The feature is not supported by the connected camera(s).");

        double gain = _app.CameraManager.GetGain();

        // Min and max are widened to contain the current value, e.g. gain 0.5 with a reported
        // minimum of 1 returns a minimum of 0.5.
        return Task.FromResult(
            new CameraFeatureDto(
                gain,
                Math.Min(_app.CameraManager.GetGainMin(), gain),
                Math.Max(_app.CameraManager.GetGainMax(), gain)));
    }
}
