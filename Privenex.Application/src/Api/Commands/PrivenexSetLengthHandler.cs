/*
 * Sets a length value on a single probe, or on probes chosen by the shared command, and notifies
 * the UI through SetProbeValueCommand.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Api.Commands;
using Privenex.Application.Measurement.Commands;
using Privenex.Domain.Common;

namespace Privenex.Application.Api.Commands
{
    public class PrivenexSetLengthHandler : IApiCommandHandler<PrivenexSetLength>
    {
        private readonly IDomainApp _app;

        public PrivenexSetLengthHandler(IDomainApp app)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
        }

        public Task Handle(PrivenexSetLength request, CancellationToken cancellationToken)
        {
            // A null ProbeId gives a null array; any other id gives a one-element array.
            var probeIds = request.ProbeId == null ? null : new[] { request.ProbeId };
            // Passes only the length; this handler does no validation of its own.
            SetProbeValueCommand.SetLengthWithUiNotification(_app, probeIds, request.Length);
            return Task.CompletedTask;
        }
    }
}
