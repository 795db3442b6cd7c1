/*
 * Sets the reference and end indices of the open offline method, then publishes a
 * ComputationRangeChanged notification carrying the requested range. A request that does not match
 * the open method is ignored, and no notification is sent.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Requests;
using Privenex.Application.Requests.PostProcessMeasurement.Commands;
using Privenex.Application.Requests.PostProcessMeasurement.Notifications;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Infrastructure;
using Utility.QueueableRequest;

namespace Privenex.Application.PostProcessMeasurement.Commands
{
    public class SetComputationRangeHandler : IQueueableRequestHandler<SetComputationRange>
    {
        private readonly IDomainApp _app;

        public SetComputationRangeHandler(IDomainApp app)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
        }

        public Task Handle(SetComputationRange request, CancellationToken cancellationToken)
        {
            if (!request.TryGetOfflineMethodIdentity(_app, out OfflineMethod method))
                return Task.CompletedTask;

            method.SetComputationRange(request.Range.ReferenceIndex, request.Range.EndIndex);

            // Published only after SetComputationRange has returned. If that call throws, no
            // notification goes out.
            EventNotifier.Publish(new ComputationRangeChanged(request.Range));

            return Task.CompletedTask;
        }
    }
}
