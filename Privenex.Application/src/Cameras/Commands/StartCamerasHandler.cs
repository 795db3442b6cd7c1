/*
 * Starts acquisition on the open camera group. When none is open it throws
 * InvalidOperationException, unlike the setting handlers, which throw NullReferenceException.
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
    public class StartCamerasHandler : IQueueableRequestHandler<StartCameras>
    {
        #region Fields

        private readonly IDomainApp _app;

        #endregion

        public StartCamerasHandler(IDomainApp app)
        {
            _app = app;
        }

        public Task Handle(StartCameras request, CancellationToken cancellationToken)
        {
            if (_app.CameraManager == null)
                throw new InvalidOperationException("No camera is open.");

            // No IsCameraRunning check is made here, so a start on a running group is still passed
            // to the manager.
            _app.CameraManager.StartCameras();
            return Task.FromResult(0);
        }
    }
}
