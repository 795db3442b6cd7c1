/*
 * Returns the coordinate systems of the open method by passing its calibration to
 * CoordinateSystemPointsExtractor. The request is resolved against the domain app first. A request
 * that does not match returns an empty list rather than an error. The type of the method's config
 * then picks the path. The 2D path uses the distance to the measuring plane and the image setup's
 * AoIs. The 3D path uses a mode-dependent offset and the RoIs of both cameras in the pair.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Utility.QueueableRequest;
using Privenex.Application.Common.Helpers;
using Privenex.Application.Common.Requests;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;

namespace Privenex.Application.Methods.Queries
{
    /// <summary>
    /// Handler for <see cref="GetCoordinateSystemsForMethod"/>.
    /// </summary>
    public class GetCoordinateSystemsForMethodHandler : IQueueableRequestHandler<GetCoordinateSystemsForMethod, List<CoordinateSystemPointsDto>>
    {
        private readonly IDomainApp _app;

        public GetCoordinateSystemsForMethodHandler(IDomainApp app)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
        }

        public Task<List<CoordinateSystemPointsDto>> Handle(GetCoordinateSystemsForMethod request, CancellationToken cancellationToken)
        {
            // checks validity of the request specific fields/properties
            if (!request.TryGetMethodIdentity(_app, out var method))
            {
                // An empty list, not null or an exception, so callers can iterate the result as is
                // when no matching method is open.
                return Task.FromResult(new List<CoordinateSystemPointsDto>());
            }

            // attention: these calculations are somewhat computationally intensive and rely on the method to be opened
            // (that's why we do not use records)
            switch (method.MethodConfig)
            {
                case MethodConfig2D methodConfig2D:
                    // Both paths need the calibration loaded on the config. If it is missing, the
                    // handler throws instead of returning empty points.
                    var calibration2d = methodConfig2D.Calibration
                        ?? throw new InvalidOperationException("The calibration must be available.");
                    return Task.FromResult(CoordinateSystemPointsExtractor
                        .ExtractCsFromCalibration2D(
                            calibration2d, methodConfig2D.DistanceToMeasuringPlane, method.ImageSetup.AoIs));
                case MethodConfig3D methodConfig3D:
                    var calibration3d = methodConfig3D.Calibration
                        ?? throw new InvalidOperationException("The calibration must be available.");

                    // 3D CSs must live inside the camera-pair RoIs
                    methodConfig3D.ExtractCameraPairRoIs(method.ImageSetup, out var rois1, out var rois2);
                    return Task.FromResult(CoordinateSystemPointsExtractor
                        .ExtractCsFromCalibration3D(
                            calibration3d,
                            methodConfig3D.GetCsOffsetForMode(),
                            rois1,
                            rois2));
                default:
                    // Any other config type is rejected, so a new method kind needs its own case
                    // here.
                    throw new NotImplementedException("This request is not implemented for the specified method type.");
            }
        }
    }
}
