/*
 * Reports the progress value of the running offline computation, taken from the application's
 * current method computer rather than from the request.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.PostProcessMeasurement.Queries;
using Privenex.Domain.Common;
using Privenex.Domain.Computation;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.PostProcessMeasurement.Queries
{
    public class GetComputationalProgressHandler : IQueueableRequestHandler<GetComputationalProgress, int>
    {
        private readonly IDomainApp _app;

        public GetComputationalProgressHandler(IDomainApp app)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
        }

        public Task<int> Handle(GetComputationalProgress request, CancellationToken cancellationToken)
        {
            var method = _app.MethodComputer;
            // When no computer is active, progress reads as 0. An active computer that is not an
            // IOfflineMethodComputer is an error.
            if (method == null)
                return Task.FromResult(0);

            return method is IOfflineMethodComputer offlineMethod
                ? Task.FromResult(offlineMethod.ProgressValue)
                : throw new InvalidOperationException("Offline measurement is not running.");
        }
    }
}
