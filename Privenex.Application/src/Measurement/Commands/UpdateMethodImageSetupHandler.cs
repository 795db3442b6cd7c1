/*
 * Copies display settings (rotation, coordinate system, secondary cameras, point mapping and line
 * width) from the request onto the identified method's image setup, converting the rotation
 * through MethodAssembler.
 */
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Requests;
using Privenex.Application.Methods.Dtos;
using Privenex.Application.Requests.Measurement.Commands;
using Privenex.Domain.Common;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Measurement.Commands;

public class UpdateMethodImageSetupHandler : IQueueableRequestHandler<UpdateMethodImageSetup>, IRequestHandler<UpdateMethodImageSetup>
{
    private readonly IDomainApp _app;

    public UpdateMethodImageSetupHandler(IDomainApp app)
    {
        _app = app;
    }

    public Task Handle(UpdateMethodImageSetup request, CancellationToken cancellationToken)
    {
        // Works for any method type, realtime or not, and makes no running-measurement check. An
        // unresolved method leaves everything unchanged.
        if (!request.TryGetMethodIdentity(_app, out var method))
        {
            return Task.CompletedTask;
        }

        method.ImageSetup.ImageRotation = MethodAssembler.CameraRotationToDomain(request.ImageSetup.CameraRotation);
        method.ImageSetup.IsCoordinateSystemShown = request.ImageSetup.IsCoordinateSystemShown;
        method.ImageSetup.AreSecondaryCamerasShown = request.ImageSetup.AreSecondaryCamerasShown;
        method.ImageSetup.ArePointsMappedToFirstCamera = request.ImageSetup.ArePointsMappedToFirstCamera;
        method.ImageSetup.LineWidthMultiplier = request.ImageSetup.LineWidthMultiplier;
        return Task.CompletedTask;
    }
}
