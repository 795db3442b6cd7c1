/*
 * Answers the API marker-detection query by running the detection logic inherited from
 * DetectMarkersHandlerBase and putting the probe ids it returns into a
 * PrivenexDetectMarkersResult. The constructor only passes its three dependencies to the base
 * class.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Measurement.Queries;
using Privenex.Application.Methods.Commands;
using Privenex.Application.Requests.Api.Dtos;
using Privenex.Application.Requests.Api.Queries;
using Privenex.Domain.Common;

namespace Privenex.Application.Api.Queries
{
    public class PrivenexDetectMarkersHandler : DetectMarkersHandlerBase, IApiQueryHandler<PrivenexDetectMarkers, PrivenexDetectMarkersResult>
    {
        public PrivenexDetectMarkersHandler(IDomainApp app,
            CreateShapeDetectionServiceHandler createShapeDetectionServiceHandler,
            GetCurrentCoordinatesMapperHandler getCurrentCoordinatesMapperHandler)
            : base(app, createShapeDetectionServiceHandler, getCurrentCoordinatesMapperHandler)
        {
        }

        public async Task<PrivenexDetectMarkersResult> Handle(PrivenexDetectMarkers request, CancellationToken ct)
        {
            // Calls the base class's Handle(CancellationToken) overload, not this method;
            // ConfigureAwait(false) lets the continuation run without the captured context.
            var ids = await this.Handle(ct).ConfigureAwait(false);
            var result = new PrivenexDetectMarkersResult();
            result.AdjustedProbeIds.AddRange(ids);
            return result;
        }
    }
}
