/*
 * Reads whether batch computing mode is enabled in the measurement configuration of the open
 * real-time method.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Privenex.Application.Measurement.Queries
{
    using Utility.QueueableRequest;
    using Privenex.Application.Requests.Measurement.Queries;
    using Privenex.Application.Common.Requests;
    using Privenex.Domain.Common;

    public class GetIsBatchComputingModeEnabledHandler : IQueueableRequestHandler<GetIsBatchComputingModeEnabled, bool>
    {
        private readonly IDomainApp _app;

        public GetIsBatchComputingModeEnabledHandler(IDomainApp app)
        {
            this._app = app;
        }

        public Task<bool> Handle(GetIsBatchComputingModeEnabled request, CancellationToken cancellationToken)
        {
            // If no real-time method can be resolved, the mode reads as disabled instead of
            // raising an error.
            if (!request.TryGetRealtimeMethodIdentity(_app, out var method))
                return Task.FromResult(false);

            return Task.FromResult(method.MeasurementConfig.IsBatchComputingModeEnabled);
        }
    }
}
