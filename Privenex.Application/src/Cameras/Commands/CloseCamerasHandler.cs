/*
 * Closes the open camera group by clearing the application's camera manager and then publishing a
 * closed notification. It throws when no group is installed, so a second close with no open in
 * between fails.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Cameras.Commands;
using Privenex.Application.Requests.Cameras.Notifications;
using Privenex.Domain.Common;
using Privenex.Infrastructure;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Cameras.Commands
{
    public class CloseCamerasHandler : IQueueableRequestHandler<CloseCameras>
    {
        #region Fields

        private readonly IDomainApp _app;

        #endregion

        public CloseCamerasHandler(IDomainApp app)
        {
            _app = app;
        }

        public Task Handle(CloseCameras request, CancellationToken cancellationToken)
        {
            if (_app.CameraManager == null)
                throw new InvalidOperationException("No camera is open.");

            // The manager is set to null before the notification is published, so it is already
            // null when publishing starts.
            _app.SetCameraManager(null);
            EventNotifier.Publish(new CameraGroupClosedNotification());

            return Task.CompletedTask;
        }
    }
}
