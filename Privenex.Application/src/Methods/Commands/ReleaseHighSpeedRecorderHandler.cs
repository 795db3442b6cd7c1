/*
 * Closes the cameras of the high-speed recorder group, if one exists, and clears the group from
 * the app. With no group, the close call is skipped and the group is still set to null.
 */
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Domain.Common;
using Utility.QueueableRequest;
using Utils.Logger;

namespace Privenex.Application.Methods.Commands
{
    public class ReleaseHighSpeedRecorderHandler : IQueueableRequestHandler<ReleaseHighSpeedRecorder>
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(ReleaseHighSpeedRecorderHandler));
        private readonly IDomainApp _app;

        public ReleaseHighSpeedRecorderHandler(IDomainApp app)
        {
            _app = app;
        }

        public Task Handle(ReleaseHighSpeedRecorder request, CancellationToken cancellationToken)
        {
            // The cameras are closed while the app still holds the group, before the reference is
            // dropped.
            _app.HighSpeedRecorderGroup?.CloseCameras();
            // Setting null frees the slot that InitializeHighSpeedRecorderHandler requires to be
            // empty.
            _app.SetHighSpeedRecorderGroup(null);
            Log.Info("High-speed recorder has been closed.");
            return Task.CompletedTask;
        }
    }
}
