/*
 * Returns the IsComputationDirectionSupported flag of the offline method identified by the
 * request.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Requests;
using Privenex.Application.Requests.PostProcessMeasurement.Queries;
using Privenex.Domain.Common;
using MediatR;

namespace Privenex.Application.PostProcessMeasurement.Queries
{
    public class GetIsComputationDirectionSupportedHandler : IRequestHandler<GetIsComputationDirectionSupported, bool>
    {
        private readonly IDomainApp _app;

        public GetIsComputationDirectionSupportedHandler(IDomainApp app)
        {
            _app = app;
        }

        public Task<bool> Handle(GetIsComputationDirectionSupported request, CancellationToken cancellationToken)
        {
            // A missing offline method is an error here rather than a false result, so callers
            // cannot mistake an unopened method for one without support.
            if (!request.TryGetOfflineMethodIdentity(_app, out var method))
            {
                throw new InvalidOperationException("The requested method is not available.");
            }

            return Task.FromResult(method.IsComputationDirectionSupported);
        }
    }
}
