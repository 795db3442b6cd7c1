/*
 * Adapts the MercuryRt detect-markers command to the shared marker detection in
 * DetectMarkersHandlerBase and passes all its dependencies through to that base.
 */
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Api.Commands;
using Privenex.Application.Api.Queries;
using Privenex.Application.Measurement.Queries;
using Privenex.Application.Methods.Commands;
using Privenex.Domain.Common;
using Utility.Messaging.Protocols.MercuryRt;

namespace Privenex.Application.Devices.Commands.MercuryRt;

public class DetectMarkersHandler(
    IDomainApp app,
    CreateShapeDetectionServiceHandler createShapeDetectionServiceHandler,
    GetCurrentCoordinatesMapperHandler getCurrentCoordinatesMapperHandler)
    : DetectMarkersHandlerBase(app, createShapeDetectionServiceHandler, getCurrentCoordinatesMapperHandler),
        IApiCommandHandler<MercuryRtDetectMarkers>
{
    /// <summary>
    /// No data from the request is used; only the cancellation token is forwarded to the base
    /// Handle.
    /// </summary>
    public Task Handle(MercuryRtDetectMarkers request, CancellationToken cancellationToken)
    {
        return Handle(cancellationToken);
    }
}
