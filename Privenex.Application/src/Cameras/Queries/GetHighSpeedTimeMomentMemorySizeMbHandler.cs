/*
 * Returns the image payload size, in megabytes, reported by the open high-speed recorder group.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Domain.Common;
using Utility.QueueableRequest;

namespace Privenex.Application.Cameras.Queries
{
    public class GetHighSpeedTimeMomentMemorySizeMbHandler : IQueueableRequestHandler<GetHighSpeedTimeMomentMemorySizeMb, double>
    {
        private readonly IDomainApp _app;

        public GetHighSpeedTimeMomentMemorySizeMbHandler(IDomainApp app)
        {
            _app = app;
        }

        public Task<double> Handle(GetHighSpeedTimeMomentMemorySizeMb request, CancellationToken cancellationToken)
        {
            // Throws InvalidOperationException when the group is missing or not open, instead of
            // returning zero.
            if (_app.HighSpeedRecorderGroup?.IsOpen != true) throw new InvalidOperationException("HighSpeedRecorderGroup is not open.");
            double memoryMb = _app.HighSpeedRecorderGroup.GetTotalImagePayloadSizeMb();
            return Task.FromResult(memoryMb);
        }
    }
}
