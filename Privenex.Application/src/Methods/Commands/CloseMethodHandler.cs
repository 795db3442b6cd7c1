/*
 * Closes the currently open method in a fixed order. It publishes a closing notification, stops
 * the cameras and deletes temporary recorded data. It then closes the method in the domain app,
 * publishes a closed notification and finally closes the cameras. The three camera and data steps
 * are direct calls on injected handlers, awaited one after another rather than sent through a
 * mediator. The finally block makes sure the method is closed and the closed notification is
 * published even if stopping the cameras or deleting the data throws.
 */
using Privenex.Application.Cameras.Commands;
using Privenex.Application.Common.Requests;
using Privenex.Application.Requests.Cameras.Commands;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Application.Requests.Methods.Notifications;
using Privenex.Domain.Common;
using Privenex.Infrastructure;
using MediatR;
using System;
using System.Threading;
using System.Threading.Tasks;
using Utility.QueueableRequest;
using Utils.Logger;

namespace Privenex.Application.Methods.Commands
{
    public class CloseMethodHandler : IQueueableRequestHandler<CloseMethodCommand>
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(CloseMethodHandler));

        private readonly IDomainApp _app;
        private readonly StopCamerasHandler _stopCamerasHandler;
        private readonly DeleteTemporaryRecordedDataHandler _deleteRecordedDataHandler;
        private readonly CloseCamerasHandler _closeCamerasHandler;

        public CloseMethodHandler(IDomainApp app, StopCamerasHandler stopCamerasHandler, DeleteTemporaryRecordedDataHandler deleteRecordedDataHandler, CloseCamerasHandler closeCamerasHandler)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
            _stopCamerasHandler = stopCamerasHandler ?? throw new ArgumentNullException(nameof(stopCamerasHandler));
            _deleteRecordedDataHandler = deleteRecordedDataHandler ?? throw new ArgumentNullException(nameof(deleteRecordedDataHandler));
            _closeCamerasHandler = closeCamerasHandler ?? throw new ArgumentNullException(nameof(closeCamerasHandler));
        }

        public async Task Handle(CloseMethodCommand request, CancellationToken cancellationToken)
        {
            // If the request does not resolve to a method, nothing is published, stopped or
            // closed.
            if (!request.TryGetMethodIdentity(_app, out var method))
                return;

            // The Id and Is3D values are read from the captured method, so both notifications
            // carry the same values even after the app has closed the method.
            var name = method.Id;
            Log.Info($"Closing method '{name}'...");

            EventNotifier.Publish(new MethodClosingNotification(name, method.Is3D));

            try
            {
                await _stopCamerasHandler.Handle(new StopCameras(), cancellationToken).ConfigureAwait(false);
                await _deleteRecordedDataHandler.Handle(new DeleteTemporaryRecordedData(), cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                _app.CloseMethod();

                EventNotifier.Publish(new MethodClosedNotification(name, method.Is3D));
            }

            // This line is reached only when the try block succeeded. If stopping or deleting
            // threw, the exception propagates after the finally block runs, and the cameras are
            // not closed.
            await _closeCamerasHandler.Handle(new CloseCameras(), cancellationToken).ConfigureAwait(false);
        }
    }
}
