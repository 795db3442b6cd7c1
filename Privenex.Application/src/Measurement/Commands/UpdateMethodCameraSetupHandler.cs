/*
 * Copies a camera setup from the request onto the identified realtime method. Capture settings go
 * through one Change call, and display settings are assigned one by one, with the rotation
 * converted to its domain form by MethodAssembler.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Requests;
using Privenex.Application.Methods.Dtos;
using Privenex.Application.Requests.Measurement.Commands;
using Privenex.Domain.Common;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Measurement.Commands;

public class UpdateMethodCameraSetupHandler : IQueueableRequestHandler<UpdateMethodCameraSetup>, IRequestHandler<UpdateMethodCameraSetup>
{
    private readonly IDomainApp _app;

    public UpdateMethodCameraSetupHandler(IDomainApp app)
    {
        _app = app ?? throw new ArgumentNullException(nameof(app));
    }

    public Task Handle(UpdateMethodCameraSetup request, CancellationToken cancellationToken)
    {
        // A request for an unresolved realtime method returns without changes. No
        // running-measurement check is made, so the setup can change during a measurement.
        if (!request.TryGetRealtimeMethodIdentity(_app, out var method))
        {
            return Task.CompletedTask;
        }

        var setup = request.CameraSetup;
        method.CameraSetup.Change(
            setup.Fps, setup.Gain, setup.ShutterMs, setup.IsSynchronizationActive,
            setup.IsAutoShutterEnabled, setup.IsAntiAliasingEnabled,
            setup.IsAlignmentGridVisible, setup.AlignmentGrids);
        method.CameraSetup.ImageRotation = MethodAssembler.CameraRotationToDomain(setup.CameraRotation);
        method.CameraSetup.IsCoordinateSystemShown = setup.IsCoordinateSystemShown;
        method.CameraSetup.AreSecondaryCamerasShown = setup.AreSecondaryCamerasShown;
        method.CameraSetup.ArePointsMappedToFirstCamera = setup.ArePointsMappedToFirstCamera;
        method.CameraSetup.LineWidthMultiplier = setup.LineWidthMultiplier;

        return Task.CompletedTask;
    }
}
