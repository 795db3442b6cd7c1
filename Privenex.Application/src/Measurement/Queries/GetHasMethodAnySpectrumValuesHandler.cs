/*
 * Answers whether the open method computes any spectrum value. It scans the probe value ids the
 * method reports as computed and looks for a value type flagged as a spectrum value; when no
 * method is open the answer is false.
 */
namespace Privenex.Application.Measurement.Queries
{
    using Privenex.Application.Common.Requests;
    using Privenex.Application.Requests.Measurement.Queries;
    using Privenex.Domain.Common;
    using Privenex.Domain.Methods.Values;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Utility.QueueableRequest;

    public class GetHasMethodAnySpectrumValuesHandler : IQueueableRequestHandler<GetHasMethodAnySpectrumValues, bool>
    {
        private readonly IDomainApp _app;

        public GetHasMethodAnySpectrumValuesHandler(IDomainApp app) =>
            _app = app;

        public Task<bool> Handle(GetHasMethodAnySpectrumValues request, CancellationToken cancellationToken)
        {
            if (!request.TryGetMethodIdentity(_app, out var method))
                return Task.FromResult(false);

            // Any stops at the first spectrum type, so the whole list is walked only when it is
            // empty or holds no spectrum types.
            return Task.FromResult(method.GetComputedValueTypes()
                .Any(t => t.ValueType.IsSpectrumValue()));
        }
    }
}
