/*
 * Subscribes to the camera library's disconnect and reconnect events and republishes each as an
 * application notification. Each notification carries the camera id and a product name mapped from
 * the camera's model name. Every call adds new handlers and none are removed here, so handling the
 * request twice publishes each event twice.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Cameras.Commands;
using Privenex.Application.Requests.Cameras.Notifications;
using Privenex.Domain.Cameras;
using Privenex.Infrastructure;
using CameraLibrary.Common;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Cameras.Commands
{
    public class RegisterCameraLibraryNotificationsHandler : IQueueableRequestHandler<RegisterCameraLibraryNotifications>
    {
        #region Fields

        private readonly ICameraLibrary _cameraLibrary;

        #endregion

        public RegisterCameraLibraryNotificationsHandler(ICameraLibrary cameraLibrary)
        {
            _cameraLibrary = cameraLibrary ?? throw new ArgumentNullException(nameof(cameraLibrary));
        }

        public Task Handle(RegisterCameraLibraryNotifications request, CancellationToken cancellationToken)
        {
            // The lambda runs synchronously on whatever thread the library raises the event on, so
            // publishing happens on that thread too.
            _cameraLibrary.CameraDisconnected += (s, e) =>
            {
                string productName = CameraDevice.MapCameraModelNameToProductName(e.CameraModelName);
                EventNotifier.Publish(new CameraDisconnectedNotification(e.CameraId, productName));
            };
            _cameraLibrary.CameraReconnected += (s, e) =>
            {
                string productName = CameraDevice.MapCameraModelNameToProductName(e.CameraModelName);
                EventNotifier.Publish(new CameraReconnectedNotification(e.CameraId, productName));
            };

            // An already-completed task, because subscribing involves no asynchronous work.
            return Task.FromResult(0);
        }
    }
}
