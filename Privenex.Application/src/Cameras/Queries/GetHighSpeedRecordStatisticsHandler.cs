/*
 * Reports how many multi-image moments the high-speed recorder group has stored and how many
 * images it lost.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Cameras.Dtos;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Domain.Common;
using Utility.QueueableRequest;

namespace Privenex.Application.Cameras.Queries;

public class GetHighSpeedRecordStatisticsHandler : IQueueableRequestHandler<GetHighSpeedRecordStatistics, HighSpeedRecordStatisticsDto>
{
    private readonly IDomainApp _app;

    public GetHighSpeedRecordStatisticsHandler(IDomainApp app)
    {
        _app = app;
    }

    public Task<HighSpeedRecordStatisticsDto> Handle(GetHighSpeedRecordStatistics request,
        CancellationToken cancellationToken)
    {
        // Comparing against true rejects both a missing recorder group and one that is not open.
        if (_app.HighSpeedRecorderGroup?.IsOpen != true)
        {
            throw new InvalidOperationException("HighSpeedRecorderGroup is not open.");
        }

        // Both counts are read when the request is handled and returned in an already completed
        // task.
        return Task.FromResult(new HighSpeedRecordStatisticsDto
        {
            StoredTimeMomentCount = _app.HighSpeedRecorderGroup.StoredMultiImageCount,
            LostImageCount = _app.HighSpeedRecorderGroup.LostImageCount
        });
    }
}
