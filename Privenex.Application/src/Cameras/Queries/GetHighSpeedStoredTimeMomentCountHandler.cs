/*
 * Returns how many multi-camera image sets the open high-speed recorder group currently stores.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Domain.Common;
using Utility.QueueableRequest;

namespace Privenex.Application.Cameras.Queries
{
    public class GetHighSpeedStoredTimeMomentCountHandler : IQueueableRequestHandler<GetHighSpeedStoredTimeMomentCount, int>
    {
        private readonly IDomainApp _app;

        public GetHighSpeedStoredTimeMomentCountHandler(IDomainApp app)
        {
            _app = app;
        }

        public Task<int> Handle(GetHighSpeedStoredTimeMomentCount request, CancellationToken cancellationToken)
        {
            if (_app.HighSpeedRecorderGroup?.IsOpen != true) throw new InvalidOperationException("HighSpeedRecorderGroup is not open.");
            // This is the same count that SaveHighSpeedRecordHandler uses as the upper bound for a
            // record range.
            int storedCount = _app.HighSpeedRecorderGroup.StoredMultiImageCount;
            return Task.FromResult(storedCount);
        }
    }
}
