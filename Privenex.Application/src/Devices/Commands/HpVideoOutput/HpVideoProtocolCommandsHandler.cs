/*
 * Receives the HP Video target search and manual target requests through MediatR, and each Handle
 * returns an already completed task.
 */
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Utility.Messaging.Protocols.HpVideo;

namespace Privenex.Application.Devices.Commands.HpVideoOutput
{
    public class HpVideoProtocolCommandsHandler
        : IRequestHandler<HpVideoSearchTargets>,
            IRequestHandler<HpVideoSetTargetsManually>
    {
        public Task Handle(HpVideoSearchTargets request, CancellationToken cancellationToken)
        {
            return Task.FromResult(0);
        }

        public Task Handle(HpVideoSetTargetsManually request, CancellationToken cancellationToken)
        {
            return Task.FromResult(0);
        }
    }
}
