/*
 * Returns the computation step of the offline method identified by the request, or 0 when no such
 * offline method is found.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Requests;
using Privenex.Application.Requests.PostProcessMeasurement.Queries;
using Privenex.Domain.Common;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.PostProcessMeasurement.Queries
{
    public class GetComputationStepHandler : IQueueableRequestHandler<GetComputationStep, int>
    {
        private readonly IDomainApp _app;

        public GetComputationStepHandler(IDomainApp app)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
        }

        public Task<int> Handle(GetComputationStep request, CancellationToken cancellationToken)
        {
            // Returning 0 instead of throwing lets callers ask for the step while no offline
            // method is open.
            if (!request.TryGetOfflineMethodIdentity(_app, out var method))
                return Task.FromResult(0);

            return Task.FromResult(method.ComputationStep);
        }
    }
}
