/*
 * Sets the requested gain on the open camera group. It throws if no group is open or if the group
 * reports gain as unsupported, and otherwise returns a completed task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Cameras.Commands;
using Privenex.Domain.Common;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Cameras.Commands
{
    public class SetCameraGainHandler : IQueueableRequestHandler<SetCameraGain>
    {
        #region Fields

        private readonly IDomainApp _app;

        #endregion

        public SetCameraGainHandler(IDomainApp app)
        {
            _app = app;
        }

        public Task Handle(SetCameraGain message, CancellationToken cancellationToken)
        {
            if (_app.CameraManager == null)
                throw new NullReferenceException("CameraManager");
            if (!_app.CameraManager.IsGainSupported)
                throw new InvalidOperationException("The feature is not supported by the connected camera(s).");

            // Unlike frame rate and shutter, gain is set on the calling thread.
            _app.CameraManager.SetGain(message.RequestedGain);
            return Task.CompletedTask;
        }
    }
}
