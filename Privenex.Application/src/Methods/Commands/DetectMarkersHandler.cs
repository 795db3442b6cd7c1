/*
 * Runs marker detection for the open method through the shared DetectMarkersHandlerBase, which is
 * given the shape detection service handler and the coordinates mapper handler. Handle uses no
 * data from the request; only the cancellation token is passed on.
 */
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Api.Queries;
using Privenex.Application.Measurement.Queries;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Domain.Common;
using MediatR;

namespace Privenex.Application.Methods.Commands
{
    /// <summary>
    /// Handles <see cref="DetectMarkers"/>. No response is returned.
    /// Internally, sends <see cref="ShapesDetected"/> notification when shapes have been detected.
    /// </summary>
    public class DetectMarkersHandler : DetectMarkersHandlerBase, IRequestHandler<DetectMarkers>
    {
        public DetectMarkersHandler(IDomainApp app, CreateShapeDetectionServiceHandler createShapeDetectionServiceHandler,
            GetCurrentCoordinatesMapperHandler getCurrentCoordinatesMapperHandler)
            : base(app, createShapeDetectionServiceHandler, getCurrentCoordinatesMapperHandler)
        {}

        public Task Handle(DetectMarkers request, CancellationToken cancellationToken)
        {
            return Handle(cancellationToken);
        }
    }
}
