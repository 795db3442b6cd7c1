namespace Privenex.Application.PostProcessMeasurement.Queries
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Common.Requests;
    using MediatR;
    using Requests.PostProcessMeasurement.Dtos;
    using Requests.PostProcessMeasurement.Queries;
    using Utility.QueueableRequest;

    /// <summary>Handles retrieval of computation range.</summary>
    public class GetComputationRangeHandler :
        IQueueableRequestHandler<GetComputationRange, ComputationRangeDto>,
        IRequestHandler<GetComputationRange, ComputationRangeDto>
    {
        private readonly Domain.Common.IDomainApp _app;

        // ---- Constructors ----------------

        public GetComputationRangeHandler(Domain.Common.IDomainApp app)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
        }

        // ---- Public methods ----------------

        /// <summary>Handles the request.</summary>
        /// <param name="request">Request to be handled, provided by framework.</param>
        /// <param name="cancellationToken">Cancellation token, provided by framework.</param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        public Task<ComputationRangeDto> Handle(GetComputationRange request, CancellationToken cancellationToken)
        {
            // Without an open offline method there is nothing to compute over, so an empty range
            // is reported instead of throwing.
            if (!request.TryGetOfflineMethodIdentity(_app, out var method))
            {
                // Callers cannot tell this empty range from a real range that starts and ends at
                // index 0.
                return Task.FromResult(new ComputationRangeDto(0, 0));
            }

            // The range runs from the reference image index to the end index taken from the open
            // method.
            return Task.FromResult(new ComputationRangeDto(method.ReferenceIndex, method.EndIndex));
        }
    }
}
