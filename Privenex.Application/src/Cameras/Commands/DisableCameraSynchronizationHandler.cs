/*
 * Turns off camera synchronization on the open camera manager, and throws
 * InvalidOperationException when no cameras are open.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Privenex.Domain.Common;
using Privenex.Application.Requests.Cameras.Commands;

namespace Privenex.Application.Cameras.Commands
{
    public class DisableCameraSynchronizationHandler : IRequestHandler<DisableCameraSynchronization>
    {
        private readonly IDomainApp _app;

        public DisableCameraSynchronizationHandler(IDomainApp app)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
        }

        public Task Handle(DisableCameraSynchronization request, CancellationToken cancellationToken)
        {
            if (_app.CameraManager == null)
            {
                throw new InvalidOperationException("The cameras must be opened first.");
            }

            // Handle is not async, so an exception from DisableSynchronization is thrown directly
            // from Handle rather than through the returned task.
            _app.CameraManager.DisableSynchronization();
            return Task.CompletedTask;
        }
    }
}
