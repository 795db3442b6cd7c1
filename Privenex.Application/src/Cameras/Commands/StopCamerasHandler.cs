/*
 * Stops acquisition on the open camera group without closing it, so the group stays installed for
 * a later start or close. It throws when no group is open.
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
    public class StopCamerasHandler : IQueueableRequestHandler<StopCameras>
    {
        #region Fields

        private readonly IDomainApp _app;

        #endregion

        public StopCamerasHandler(IDomainApp app)
        {
            _app = app;
        }

        public Task Handle(StopCameras request, CancellationToken cancellationToken)
        {
            if (_app.CameraManager == null)
                throw new InvalidOperationException("No camera is open.");

            _app.CameraManager.StopCameras();
            return Task.CompletedTask;
        }
    }
}
