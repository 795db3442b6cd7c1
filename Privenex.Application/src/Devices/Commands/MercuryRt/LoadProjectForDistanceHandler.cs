/*
 * Loads a project for the Mercury RT device, with a plane offset given as the distance to the
 * measuring plane. Handle turns on the device's loaded notification first. It then passes the
 * project path, the request value converted to decimal, and the DistanceToMeasuringPlane offset
 * type to the inherited SwitchMethodHandlerBase Handle, which does the switching.
 */
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Api.Commands;
using Privenex.Application.Common.Helpers;
using Privenex.Application.Measurement.Commands;
using Privenex.Application.Methods.Commands;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Domain.Common;
using Privenex.Domain.Devices;
using Utility.Messaging.Protocols.MercuryRt;

namespace Privenex.Application.Devices.Commands.MercuryRt
{
    public class LoadProjectForDistanceHandler : SwitchMethodHandlerBase, IApiCommandHandler<MercuryRtLoadProjectForDistance>
    {
        private readonly IMercuryRtOutputDevice _mercuryRtOutputDevice;

        public LoadProjectForDistanceHandler(IDomainApp app, MethodRepositoryHelper methodRepositoryHelper,
            OpenMethodHandler openMethodHandler, CloseMethodHandler closeMethodHandler,
            ClosePostProcessMethodHandler closePostProcessMethodHandler, IMercuryRtOutputDevice mercuryRtOutputDevice) : base(app, methodRepositoryHelper, openMethodHandler,
            closeMethodHandler, closePostProcessMethodHandler)
        {
            _mercuryRtOutputDevice = mercuryRtOutputDevice;
        }

        public Task Handle(MercuryRtLoadProjectForDistance request, CancellationToken cancellationToken)
        {
            // The notification is enabled before the switch begins, so it is already set when the
            // base handler runs.
            _mercuryRtOutputDevice.EnableLoadedNotification();

            // The value is passed on unchanged apart from the decimal conversion. For example,
            // 12.5 stays 12.5, whereas the thickness handler halves its value.
            return Handle(request.ProjectPath, (decimal)request.Value, PlaneOffsetTypeDto.DistanceToMeasuringPlane, cancellationToken);
        }
    }
}
