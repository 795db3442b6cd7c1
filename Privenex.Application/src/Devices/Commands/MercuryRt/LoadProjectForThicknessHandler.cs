/*
 * Loads a project for the Mercury RT device, with a plane offset derived from a flat specimen's
 * thickness. Handle enables the loaded notification, halves the requested thickness, and passes it
 * with the FlatSpecimenThickness offset type to the inherited SwitchMethodHandlerBase Handle.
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
    public class LoadProjectForThicknessHandler : SwitchMethodHandlerBase, IApiCommandHandler<MercuryRtLoadProjectForThickness>
    {
        private readonly IMercuryRtOutputDevice _mercuryRtOutputDevice;
        public LoadProjectForThicknessHandler(IDomainApp app, MethodRepositoryHelper methodRepositoryHelper, OpenMethodHandler openMethodHandler, CloseMethodHandler closeMethodHandler, ClosePostProcessMethodHandler closePostProcessMethodHandler, IMercuryRtOutputDevice mercuryRtOutputDevice) : base(app, methodRepositoryHelper, openMethodHandler, closeMethodHandler, closePostProcessMethodHandler)
        {
            _mercuryRtOutputDevice = mercuryRtOutputDevice;
        }

        public Task Handle(MercuryRtLoadProjectForThickness request, CancellationToken cancellationToken)
        {
            // The thickness is shared between two fixture points, so each point is offset by half
            // of it.
            const int numberOfFixturePoints = 2;

            _mercuryRtOutputDevice.EnableLoadedNotification();

            // The cast happens before the division, so the division is done in decimal. For
            // example, a Value of 5 gives 2.5 rather than a truncated 2, and a Value of 4 gives 2.
            var halfOfThickness = (decimal)request.Value / numberOfFixturePoints;

            // FlatSpecimenThickness is passed together with the halved value, while the distance
            // handler passes its value whole with DistanceToMeasuringPlane.
            return Handle(request.ProjectPath, halfOfThickness, PlaneOffsetTypeDto.FlatSpecimenThickness, cancellationToken);
        }
    }
}
