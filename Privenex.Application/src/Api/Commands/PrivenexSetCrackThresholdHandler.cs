/*
 * Sets the crack threshold on one probe or on the method's probes through the shared probe-value
 * command, which also notifies the UI.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Api.Commands;
using Privenex.Application.Measurement.Commands;
using Privenex.Domain.Common;

namespace Privenex.Application.Api.Commands
{
    public class PrivenexSetCrackThresholdHandler : IApiCommandHandler<PrivenexSetCrackThreshold>
    {
        private readonly IDomainApp _app;

        public PrivenexSetCrackThresholdHandler(IDomainApp app)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
        }

        public Task Handle(PrivenexSetCrackThreshold request, CancellationToken cancellationToken)
        {
            // A null ProbeId becomes a null id array, not an array holding null; otherwise a
            // one-element array targets that single probe.
            var probeIds = request.ProbeId == null ? null : new[] { request.ProbeId };
            // Unlike the other probe setters, this one passes the whole request rather than a
            // single value.
            SetProbeValueCommand.SetCrackThresholdWithUiNotification(_app, probeIds, request);
            return Task.CompletedTask;
        }
    }
}
