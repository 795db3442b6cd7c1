/*
 * Divides a requested total buffer size among the recorders of the open dynamic group and applies
 * the same per-camera size to all of them. It fails when no group exists or the group is not open.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Privenex.Application.Requests.HighSpeed.Commands;
using Privenex.Domain.Common;
using Utility.QueueableRequest;

namespace Privenex.Application.HighSpeed.Commands
{
    /// <inheritdoc/> 
    public class SetDynamicBufferSizeHandler : IQueueableRequestHandler<SetDynamicBufferSize>
    {
        private readonly IDomainApp _app;

        /// <inheritdoc/> 
        public SetDynamicBufferSizeHandler(IDomainApp app)
        {
            _app = app;
        }

        /// <inheritdoc/> 
        public Task Handle(SetDynamicBufferSize request, CancellationToken cancellationToken)
        {
            // Comparing with true rejects both a missing group and a closed one.
            if (_app.DynamicRecorderGroup?.IsOpen != true)
            {
                throw new InvalidOperationException("DynamicRecorderGroup is not open.");
            }

            // Make sure each recorder gets only a portion of the shared memory
            int sizePerCameraMb = (int)((double)request.BufferSizeMb / _app.DynamicRecorderGroup.RecorderCount);

            // The share is truncated toward zero. For example, 1000 MB over 3 recorders gives 333
            // MB per camera, and the remaining 1 MB goes unassigned.
            _app.DynamicRecorderGroup.SetBufferSizeMb(sizePerCameraMb);

            return Task.CompletedTask;
        }
    }
}
