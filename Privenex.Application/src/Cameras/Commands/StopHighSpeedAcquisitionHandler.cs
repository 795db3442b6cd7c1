/*
 * Asks the open high-speed recorder group to stop its current acquisition, by calling
 * StopAcquisition on a worker thread. This handler switches no lights and publishes no
 * notification itself.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Cameras.Commands;
using Privenex.Domain.Common;
using Utility.QueueableRequest;
using Utils.Logger;

namespace Privenex.Application.Cameras.Commands
{
    public class StopHighSpeedAcquisitionHandler : IQueueableRequestHandler<StopHighSpeedAcquisition>
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(StopHighSpeedAcquisitionHandler));
        private readonly IDomainApp _app;

        public StopHighSpeedAcquisitionHandler(IDomainApp app)
        {
            _app = app;
        }

        public async Task Handle(StopHighSpeedAcquisition request, CancellationToken ct)
        {
            // Only an existing group that reports IsOpen passes; a null group fails this check as
            // well.
            if (_app.HighSpeedRecorderGroup?.IsOpen != true) throw new InvalidOperationException("HighSpeedRecorderGroup is not open.");

            Log.Info("High-speed recording stop requested.");
            // The token only prevents Task.Run from starting; once StopAcquisition is running, it
            // is not interrupted.
            await Task.Run(() => _app.HighSpeedRecorderGroup.StopAcquisition(), ct).ConfigureAwait(false);
        }
    }
}
