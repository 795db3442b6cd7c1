/*
 * Sets the requested frame rate on the open camera group on a thread-pool task. It throws
 * synchronously, before any task is created, if no group is open.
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
    public class SetCameraFpsHandler : IQueueableRequestHandler<SetCameraFps>
    {
        #region Fields

        private readonly IDomainApp _app;

        #endregion

        public SetCameraFpsHandler(IDomainApp app)
        {
            _app = app;
        }

        public Task Handle(SetCameraFps message, CancellationToken cancellationToken)
        {
            if (_app.CameraManager == null)
                throw new NullReferenceException("CameraManager");

            // The token only keeps the task from starting, and exceptions from SetFps surface
            // through the returned task.
            return Task.Run(() =>
                {
                    _app.CameraManager.SetFps(message.RequestedFps);
                },
                cancellationToken);
        }
    }
}
