/*
 * Looks up the method a request names in the domain application and turns its calibration into a
 * list of coordinate grid point DTOs. The config type decides which inherited extraction helper
 * runs. For 2D it gets the calibration, the measuring-plane distance and the image setup's AoIs;
 * for 3D it gets the calibration and two RoI lists. A method that can't be found gives an empty
 * list, while a missing calibration or an unknown config type throws.
 */
using System;
using System.Collections.Generic;
using Privenex.Application.Common.Queries;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Domain;
using Privenex.Domain.Common;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Methods;
using MediatR;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Requests;
using GalriNor.Types;
using GalriNor.Types.Geometry;
using Utility.QueueableRequest;

namespace Privenex.Application.Methods.Queries
{
    /// <summary>
    /// A handler for <see cref="GetGridCoordinateSystemsForMethod"/> request.
    /// </summary>
    public class GetGridCoordinateSystemsForMethodHandler : GetGridCoordinateSystemsHandlerBase, IQueueableRequestHandler<GetGridCoordinateSystemsForMethod,
        List<CoordinateGridPointsDto>>
    {
        /// <summary>
        /// A domain application instance.
        /// </summary>
        private readonly IDomainApp _app;

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="app">A domain application.</param>
        public GetGridCoordinateSystemsForMethodHandler(IDomainApp app)
        {
            // Failing here means Handle can use _app without checking it for null.
            _app = app ?? throw new ArgumentNullException(nameof(app));
        }

        /// <summary>
        /// Processes the request.
        /// </summary>
        /// <param name="request">A request.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <returns>A list of calibration grids.</returns>
        public Task<List<CoordinateGridPointsDto>> Handle(GetGridCoordinateSystemsForMethod request,
            CancellationToken cancellationToken)
        {
            if (!request.TryGetMethodIdentity(_app, out Method method))
            {
                // An empty list rather than null, so callers can enumerate the result without a
                // null check.
                return Task.FromResult(new List<CoordinateGridPointsDto>());
            }

            // A config that is neither MethodConfig2D nor MethodConfig3D, including a null one,
            // matches no case and reaches the exception at the end.
            switch (method.MethodConfig)
            {
                case MethodConfig2D methodConfig:
                    ICalibration2D calibration2D = methodConfig.Calibration;
                    // A 2D method without a calibration is an invalid state, not an empty result.
                    if (calibration2D is null)
                        throw new InvalidOperationException("The calibration must be available.");
                    return Task.FromResult(ExtractCsFromCalibration2D(calibration2D,
                        methodConfig.DistanceToMeasuringPlane,
                        method.ImageSetup.AoIs));
                case MethodConfig3D methodConfig:
                    ICalibration3D calibration3D = methodConfig.Calibration;
                    if (calibration3D is null)
                        throw new InvalidOperationException("The calibration must be available.");
                    // The two RoI lists come out as aoI1 and aoI2 and go to the 3D extraction in
                    // that order.
                    methodConfig.ExtractCameraPairRoIs(method.ImageSetup, out List<Rectangle2I> aoI1, out List<Rectangle2I> aoI2);
                    return Task.FromResult(ExtractCsFromCalibration3D(calibration3D, aoI1, aoI2));
            }

            throw new NotImplementedException("This request is not implemented for the specified method type.");
        }
    }
}
