/*
 * Lets remote clients trigger high-speed acquisition by delegating to
 * TriggerHighSpeedAcquisitionHandler with a new, empty TriggerHighSpeedAcquisition request.
 * Nothing from the remote request is forwarded, and the inner task is returned unchanged.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.HighSpeed.Commands;
using Privenex.Application.Requests.Api.Commands;
using Privenex.Application.Requests.HighSpeed.Commands;

namespace Privenex.Application.Api.Commands
{
    /// <summary>
    /// Remote trigger of an armed pre-trigger high-speed recording.
    /// </summary>
    public class PrivenexTriggerHighSpeedAcquisitionHandler : IApiCommandHandler<PrivenexTriggerHighSpeedAcquisition>
    {
        private readonly TriggerHighSpeedAcquisitionHandler _triggerHighSpeedAcquisitionHandler;

        public PrivenexTriggerHighSpeedAcquisitionHandler(TriggerHighSpeedAcquisitionHandler triggerHighSpeedAcquisitionHandler)
        {
            _triggerHighSpeedAcquisitionHandler = triggerHighSpeedAcquisitionHandler ?? throw new ArgumentNullException(nameof(triggerHighSpeedAcquisitionHandler));
        }

        /// <summary>
        /// The cancellation token is passed through to the inner handler.
        /// </summary>
        public Task Handle(PrivenexTriggerHighSpeedAcquisition request, CancellationToken cancellationToken) =>
            _triggerHighSpeedAcquisitionHandler.Handle(new TriggerHighSpeedAcquisition(), cancellationToken);
    }
}
