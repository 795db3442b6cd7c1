/*
 * Sets the L0 segment count for one probe or for all targeted probes through the shared
 * probe-value command, which also notifies the UI.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Api.Commands;
using Privenex.Application.Measurement.Commands;
using Privenex.Domain.Common;

namespace Privenex.Application.Api.Commands
{
    public class PrivenexSetL0SegmentCountHandler : IApiCommandHandler<PrivenexSetL0SegmentCount>
    {
        private readonly IDomainApp _app;

        public PrivenexSetL0SegmentCountHandler(IDomainApp app)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
        }

        public Task Handle(PrivenexSetL0SegmentCount request, CancellationToken cancellationToken)
        {
            // With no ProbeId the id array is null; a given id is wrapped in a one-element array.
            var probeIds = request.ProbeId == null ? null : new[] { request.ProbeId };
            // Only the L0SegmentCount value goes to the shared command, not the whole request.
            SetProbeValueCommand.SetL0SegmentCountWithUiNotification(_app, probeIds, request.L0SegmentCount);
            return Task.CompletedTask;
        }
    }
}
