/*
 * Switches the open high-speed recorder group between live images and a stored segment on a worker
 * thread. It then publishes an image-source change notification and returns whether the switch
 * succeeded.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Privenex.Application.Requests.HighSpeed.Commands;
using Privenex.Application.Requests.HighSpeed.Notifications;
using Privenex.Domain.Common;
using Privenex.Infrastructure;

namespace Privenex.Application.HighSpeed.Commands
{
    /// <inheritdoc/> 
    public class TryChangeHighSpeedImageSourceHandler : IRequestHandler<TryChangeHighSpeedImageSource, bool>
    {
        private readonly IDomainApp _app;

        /// <inheritdoc/> 
        public TryChangeHighSpeedImageSourceHandler(IDomainApp app)
        {
            _app = app;
        }

        /// <inheritdoc/> 
        public async Task<bool> Handle(TryChangeHighSpeedImageSource request, CancellationToken cancellationToken)
        {
            if (_app.HighSpeedRecorderGroup?.IsOpen != true)
            {
                throw new InvalidOperationException("HighSpeedRecorderGroup is not open.");
            }

            // The flag starts true, so the live-view path, which reports no result, always counts
            // as success.
            bool success = true;
            await Task.Run(() =>
            {
                // Segment index 0 selects live images. Any other value asks the recorder to show
                // that stored segment, and this can fail.
                if (request.SegmentIndex == 0)
                {
                    // Switch to live image view for everything or only the given camera
                    _app.HighSpeedRecorderGroup.DisableInternalStorage(request.RecorderIndex);
                }
                else
                {
                    // Switch the given camera to selected segment
                    success = _app.HighSpeedRecorderGroup.TryEnableInternalStorage(request.RecorderIndex, request.SegmentIndex);
                }
            }, cancellationToken);

            // The notification is published even when enabling the segment failed. A cancel before
            // the task starts throws instead, and then nothing is published.
            EventNotifier.Publish(new HighSpeedImageSourceChangedNotification());
            return success;
        }
    }
}
