/*
 * Answers the 2D calibration names query. It passes a Calibration2D repository to the shared base
 * class and wraps the base's synchronous list in a completed task.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Repositories;
using Utility.QueueableRequest;

namespace Privenex.Application.Methods.Queries;

public class GetAllCalibrationNames2DHandler : GetAllCalibrationNamesHandlerBase<Calibration2D>,
    IQueueableRequestHandler<GetAllCalibrationNames2D, List<string>>
{
    public GetAllCalibrationNames2DHandler(IRepository<Calibration2D> calibration2DRepository) :
        base(calibration2DRepository)
    {
    }

    public Task<List<string>> Handle(GetAllCalibrationNames2D request, CancellationToken cancellationToken)
    {
        // The cancellation token is not checked. The whole lookup runs synchronously before the
        // task is created.
        return Task.FromResult(Handle());
    }
}
