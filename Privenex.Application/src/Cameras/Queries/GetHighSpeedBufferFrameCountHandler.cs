/*
 * Returns the number of frames the high-speed buffer can hold. The query is answered only while
 * the recorder group is open and not running, and throws InvalidOperationException otherwise.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Domain.Common;
using Utility.QueueableRequest;

namespace Privenex.Application.Cameras.Queries
{
    public class GetHighSpeedBufferFrameCountHandler : IQueueableRequestHandler<GetHighSpeedBufferFrameCount, int>
    {
        private readonly IDomainApp _app;

        public GetHighSpeedBufferFrameCountHandler(IDomainApp app)
        {
            _app = app;
        }

        public Task<int> Handle(GetHighSpeedBufferFrameCount request, CancellationToken cancellationToken)
        {
            if (_app.HighSpeedRecorderGroup?.IsOpen != true) throw new InvalidOperationException("HighSpeedRecorderGroup is not open.");
            // An open but running group is refused as well, so the count is read only while no
            // acquisition is running.
            if (_app.HighSpeedRecorderGroup.IsRunning) throw new InvalidOperationException("HighSpeedRecorderGroup is running.");

            // The value comes straight from GetBufferSizeMaxFrames, and the task is already
            // completed when it is returned.
            int frameCount = _app.HighSpeedRecorderGroup.GetBufferSizeMaxFrames();
            return Task.FromResult(frameCount);
        }
    }
}
