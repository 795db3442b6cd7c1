/*
 * Sets the total length for one probe or for all targeted probes through the shared probe-value
 * command, which also updates the UI.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Api.Commands;
using Privenex.Application.Measurement.Commands;
using Privenex.Domain.Common;

namespace Privenex.Application.Api.Commands
{
    public class PrivenexSetTotalLengthHandler : IApiCommandHandler<PrivenexSetTotalLength>
    {
        private readonly IDomainApp _app;

        public PrivenexSetTotalLengthHandler(IDomainApp app)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
        }

        public Task Handle(PrivenexSetTotalLength request, CancellationToken cancellationToken)
        {
            // A missing ProbeId leaves the id array null instead of holding a null entry; a given
            // id becomes a one-element array.
            var probeIds = request.ProbeId == null ? null : new[] { request.ProbeId };
            // Only the TotalLength value is forwarded, and the call runs synchronously before the
            // completed task is returned.
            SetProbeValueCommand.SetTotalLengthWithUiNotification(_app, probeIds, request.TotalLength);
            return Task.CompletedTask;
        }
    }
}
