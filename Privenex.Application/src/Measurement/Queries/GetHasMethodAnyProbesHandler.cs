/*
 * Answers whether the open method has at least one probe. It returns false both when no method is
 * open and when the probe collection is empty.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Privenex.Application.Measurement.Queries
{
    using Utility.QueueableRequest;
    using Privenex.Application.Requests.Measurement.Queries;
    using Privenex.Application.Common.Requests;
    using Privenex.Domain.Common;

    public class GetHasMethodAnyProbesHandler : IQueueableRequestHandler<GetHasMethodAnyProbes, bool>
    {
        private readonly IDomainApp _app;

        public GetHasMethodAnyProbesHandler(IDomainApp app)
        {
            // The app is stored without a null check, so a null app fails only when Handle runs.
            this._app = app;
        }

        public Task<bool> Handle(GetHasMethodAnyProbes request, CancellationToken cancellationToken)
        {
            if (!request.TryGetMethodIdentity(_app, out var method))
                return Task.FromResult(false);

            return Task.FromResult(method.Probes.Count > 0);
        }
    }
}
