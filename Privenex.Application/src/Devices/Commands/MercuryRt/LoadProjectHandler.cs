/*
 * Loads a project for the Mercury RT device with no plane offset arguments. Handle enables the
 * loaded notification and then delegates to the inherited SwitchMethodHandlerBase Handle, passing
 * only the project path and the cancellation token.
 */
using Privenex.Application.Api.Commands;
using Privenex.Application.Common.Helpers;
using Privenex.Application.Measurement.Commands;
using Privenex.Application.Methods.Commands;
using Privenex.Domain.Devices;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Domain.Common;
using MediatR;
using Utility.Messaging.Protocols.MercuryRt;

namespace Privenex.Application.Devices.Commands.MercuryRt
{
    public class LoadProjectHandler : SwitchMethodHandlerBase, IApiCommandHandler<MercuryRtLoadProject>
    {
        private readonly IMercuryRtOutputDevice _mercuryRtOutputDevice;

        public LoadProjectHandler(IDomainApp app, MethodRepositoryHelper methodRepositoryHelper,
            OpenMethodHandler openMethodHandler, CloseMethodHandler closeMethodHandler,
            ClosePostProcessMethodHandler closePostProcessMethodHandler,
            IMercuryRtOutputDevice mercuryRtOutputDevice) : base(app, methodRepositoryHelper, openMethodHandler, closeMethodHandler, closePostProcessMethodHandler)
        {
            _mercuryRtOutputDevice = mercuryRtOutputDevice;
        }

        public Task Handle(MercuryRtLoadProject request, CancellationToken cancellationToken)
        {
            // This is enabled before the switch starts, matching the order used by the distance
            // and thickness load handlers.
            _mercuryRtOutputDevice.EnableLoadedNotification();
            // Both the offset value and the offset type are passed as null. The distance and
            // thickness variants supply both.
            return Handle(request.ProjectPath, null, null, cancellationToken);
        }
    }
}
