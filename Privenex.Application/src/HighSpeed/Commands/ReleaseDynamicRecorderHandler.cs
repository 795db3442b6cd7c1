/*
 * Closes the cameras of the current dynamic recorder group and removes the group from the
 * application. When no group is set, closing is skipped but the reference is still set to null and
 * the message logged.
 */
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Privenex.Application.Requests.HighSpeed.Commands;
using Privenex.Domain.Common;
using Utility.QueueableRequest;
using Utils.Logger;

namespace Privenex.Application.HighSpeed.Commands
{
    /// <inheritdoc/> 
    public class ReleaseDynamicRecorderHandler : IQueueableRequestHandler<ReleaseDynamicRecorder>
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(ReleaseDynamicRecorderHandler));

        private readonly IDomainApp _app;

        /// <inheritdoc/> 
        public ReleaseDynamicRecorderHandler(IDomainApp app)
        {
            _app = app;
        }

        /// <inheritdoc/> 
        public Task Handle(ReleaseDynamicRecorder request, CancellationToken cancellationToken)
        {
            _app.DynamicRecorderGroup?.CloseCameras();
            // The reference is cleared only after CloseCameras returns. If closing throws, the
            // group stays registered.
            _app.SetDynamicRecorderGroup(null);
            Log.Info($"Dynamic recorder has been closed.");

            return Task.CompletedTask;
        }
    }
}
