/*
 * Reports whether camera synchronization is currently active, and gives false when no cameras are
 * open.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Domain.Common;
using Privenex.Application.Requests.Cameras.Queries;
using Utility.QueueableRequest;

namespace Privenex.Application.Cameras.Queries
{
    public class IsCameraSynchronizationActiveHandler : IQueueableRequestHandler<IsCameraSynchronizationActive, bool>
    {
        private readonly IDomainApp _app;

        public IsCameraSynchronizationActiveHandler(IDomainApp app)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
        }

        public Task<bool> Handle(IsCameraSynchronizationActive request, CancellationToken cancellationToken)
        {
            // The && stops before reading IsSynchronizationActive when there is no camera manager,
            // so this returns false instead of throwing.
            return Task.FromResult(_app.CameraManager != null && _app.CameraManager.IsSynchronizationActive);
        }
    }
}
