/*
 * Builds a 3D display coordinates mapper for offline data from calibrations that are already
 * computed. Handle converts the request's correspondence finder options to their domain form and
 * unwraps the stereo estimates. It then passes these, together with the remaining request fields
 * unchanged, to the mapper factory.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Calibration.Services;
using Privenex.Application.Common.Services;
using Privenex.Application.Methods.Dtos;
using Privenex.Application.Requests.PostProcessMeasurement.Queries;
using GalriNor.Tracking.Search.Stereo;
using MediatR;

namespace Privenex.Application.PostProcessMeasurement.Queries
{
    public class GetCoordinatesMapper3dForComputedCalibrationsOfflineHandler :
        IRequestHandler<GetCoordinatesMapper3dForComputedCalibrationsOffline,
            Application.Requests.Common.Services.IDisplayCoordinatesMapperWithOptions3D>
    {
        private readonly Application.Common.Services.IDisplayCoordinatesMapperFactory _mapperFactory;

        public GetCoordinatesMapper3dForComputedCalibrationsOfflineHandler(
            Application.Common.Services.IDisplayCoordinatesMapperFactory mapperFactory)
        {
            _mapperFactory = mapperFactory ?? throw new ArgumentNullException(nameof(mapperFactory));
        }

        public Task<Application.Requests.Common.Services.IDisplayCoordinatesMapperWithOptions3D> Handle(
            GetCoordinatesMapper3dForComputedCalibrationsOffline request, CancellationToken cancellationToken)
        {
            var options = OptionsAssembler.CorrespondenceFinderOptionsDtoToDomain(request.CorrespondenceFinderOptions);
            // A null StereoEstimates list is passed on as null rather than as an empty list. Each
            // element must be a StereoEstimates, since Cast throws InvalidCastException on any
            // other element type, and only its Estimates are forwarded.
            var list = request.StereoEstimates is null
                ? null
                : request.StereoEstimates.Cast<StereoEstimates>()
                    .Select(item => item.Estimates)
                    .ToList();
            // The factory call runs synchronously, and its mapper is wrapped in an already
            // completed task.
            return Task.FromResult(
                _mapperFactory.CreateMapper3DFromComputedCalibrations(
                    request.ComputedCalibrations,
                    request.CameraPairs,
                    options,
                    request.AoIs,
                    request.MethodName,
                    request.RecordName,
                    request.FrameIndex,
                    list,
                    request.UseRawMapper,
                    request.OffsetTowardsCamera));
        }
    }
}
