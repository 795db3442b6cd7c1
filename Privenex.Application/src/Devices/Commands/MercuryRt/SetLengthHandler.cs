using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Api.Commands;
using Privenex.Application.Common;
using Privenex.Application.Measurement.Commands;
using Privenex.Domain.Common;
using Privenex.Domain.Probes.Reference.Common;
using Utility.Messaging.Protocols.MercuryRt;

namespace Privenex.Application.Devices.Commands.MercuryRt
{
    /// <summary>
    /// Handles the remote command that sets a length, either on every applicable probe of one
    /// camera or on a single probe.
    /// </summary>
    public class SetLengthHandler : IApiCommandHandler<MercuryRtSetLength>
    {
        private readonly IDomainApp _app;

        public SetLengthHandler(IDomainApp app)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
        }

        public Task Handle(MercuryRtSetLength request, CancellationToken cancellationToken)
        {
            // Only a scene ID without a probe ID selects probes by camera; any request that
            // carries a probe ID falls to the single-probe branch.
            if (request.SceneId.HasValue && (request.ProbeId == null))
            {
                // we have a scene ID but no probe ID so we'll look for all "applicable" probes in the relevant camera and set those
                var probeIds = SetProbeValueCommand.FindProbeIdsByTypeAndCameraIndex<ILengthSettable>(_app,
                    request.SceneId.Value);
                // An empty match is rejected here so the command fails visibly instead of setting
                // nothing.
                if (probeIds.Count == 0)
                {
                    throw new InvalidOperationException("No applicable probes were found in the camera of the specified ID.");
                }

                // The wire value is converted to decimal before it reaches the probes.
                SetProbeValueCommand.SetLengthWithUiNotification(_app, probeIds, (decimal)request.Value);
            }
            else
            {
                // we either have a probe ID, or a scene ID, or neither, or both, but in any case we have a specific probe
                // this disregards the scene ID since open MilSpec parallel scenes do not have unique IDs.
                var targetProbeIds = request.ProbeId != null ? new[] { request.ProbeId } : null;
                // With no probe ID this passes null rather than an empty array.
                SetProbeValueCommand.SetLengthWithUiNotification(_app, targetProbeIds, (decimal)request.Value);
            }

            return Task.CompletedTask;
        }
    }
}
