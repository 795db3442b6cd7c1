/*
 * Maps a remote method switch onto the shared switch logic of SwitchMethodHandlerBase, passing the
 * method name with at most one plane offset value and its type. Thickness takes precedence over
 * diameter, and diameter takes precedence over distance to the loading axis. A request that gives
 * none of them passes null for both the value and the type.
 */
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Helpers;
using Privenex.Application.Measurement.Commands;
using Privenex.Application.Methods.Commands;
using Privenex.Application.Requests.Api.Commands;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Domain.Common;

namespace Privenex.Application.Api.Commands
{
    /// <summary>
    /// Remote method switch. The first given of thickness, diameter and distance sets the plane
    /// offset; thickness and diameter are halved as the MercuryRt project loads do.
    /// </summary>
    public class PrivenexSwitchMethodHandler : SwitchMethodHandlerBase, IApiCommandHandler<PrivenexSwitchMethod>
    {
        public PrivenexSwitchMethodHandler(IDomainApp app, MethodRepositoryHelper methodRepositoryHelper,
            OpenMethodHandler openMethodHandler, CloseMethodHandler closeMethodHandler,
            ClosePostProcessMethodHandler closePostProcessMethodHandler)
            : base(app, methodRepositoryHelper, openMethodHandler, closeMethodHandler, closePostProcessMethodHandler)
        {
        }

        public Task Handle(PrivenexSwitchMethod request, CancellationToken cancellationToken)
        {
            // Example: a thickness of 10 with a diameter of 20 gives an offset of 5 of type
            // FlatSpecimenThickness, and the diameter is ignored.
            if (request.SpecimenThickness.HasValue)
                return Handle(request.MethodName, request.SpecimenThickness / 2, PlaneOffsetTypeDto.FlatSpecimenThickness, cancellationToken);
            if (request.SpecimenDiameter.HasValue)
                return Handle(request.MethodName, request.SpecimenDiameter / 2, PlaneOffsetTypeDto.RoundSpecimenDiameter, cancellationToken);
            // The distance is passed unhalved, unlike thickness and diameter.
            if (request.DistanceToLoadingAxis.HasValue)
                return Handle(request.MethodName, request.DistanceToLoadingAxis, PlaneOffsetTypeDto.DistanceToMeasuringPlane, cancellationToken);
            return Handle(request.MethodName, null, null, cancellationToken);
        }
    }
}
