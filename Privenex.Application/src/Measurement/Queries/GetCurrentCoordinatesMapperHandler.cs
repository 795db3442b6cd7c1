/*
 * Answers a queued request for a display coordinates mapper by handing the open method to an
 * injected factory. When no method is open the result is null instead of an exception, so callers
 * must check for null.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Privenex.Domain.Common;
using Privenex.Application.Requests.Measurement.Queries;
using Privenex.Application.Common.Requests;
using Privenex.Domain.Methods;
using Privenex.Application.Common.Services;
using GalriNor.Types.Calibration;

using QueryHandler = Utility.QueueableRequest.IQueueableRequestHandler<Privenex.Application.Requests.Measurement.Queries.GetCurrentCoordinatesMapper, GalriNor.Types.Calibration.IDisplayCoordinatesMapper>;

namespace Privenex.Application.Measurement.Queries
{
    public class GetCurrentCoordinatesMapperHandler : QueryHandler
    {
        private readonly IDomainApp _app;
        private readonly IDisplayCoordinatesMapperFactory _factory;
        /// <summary>
        /// Both dependencies are required, and a null one fails when the handler is constructed
        /// rather than at the first query.
        /// </summary>
        public GetCurrentCoordinatesMapperHandler(IDomainApp app, IDisplayCoordinatesMapperFactory factory) {
            _app = app ?? throw new ArgumentNullException(nameof(app));
            _factory = factory ?? throw new ArgumentNullException(nameof(factory));
        }

        public Task<IDisplayCoordinatesMapper> Handle(GetCurrentCoordinatesMapper request, CancellationToken cancellationToken)
        {
            if (!request.TryGetMethodIdentity(_app, out var method))
                return Task.FromResult<IDisplayCoordinatesMapper>(null);

            // The handler keeps no mapper of its own, so every query asks the factory again using
            // the method as it is at that moment.
            return Task.FromResult(_factory.Create(method));
        }
    }
}
