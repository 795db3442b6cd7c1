/*
 * Closes the cameras of the current high-speed recorder group and removes it from the application.
 * When no group is set, the null-conditional call skips closing, while the reference is still
 * cleared and the close message logged.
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
    public class ReleaseHighSpeedRecorderHandler : IQueueableRequestHandler<ReleaseHighSpeedRecorder>
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(ReleaseHighSpeedRecorderHandler));

        private readonly IDomainApp _app;

        /// <inheritdoc/> 
        public ReleaseHighSpeedRecorderHandler(IDomainApp app)
        {
            _app = app;
        }

        /// <inheritdoc/> 
        public Task Handle(ReleaseHighSpeedRecorder request, CancellationToken cancellationToken)
        {
            _app.HighSpeedRecorderGroup?.CloseCameras();
            // This runs after CloseCameras. An exception from closing therefore leaves the group
            // registered.
            _app.SetHighSpeedRecorderGroup(null);
            Log.Info($"High-speed recorder has been closed.");

            return Task.CompletedTask;
        }
    }
}
