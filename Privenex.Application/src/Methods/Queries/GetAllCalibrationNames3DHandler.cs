/*
 * Answers the 3D calibration names query. It passes a Calibration3D repository to the shared base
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

public class GetAllCalibrationNames3DHandler : GetAllCalibrationNamesHandlerBase<Calibration3D>,
    IQueueableRequestHandler<GetAllCalibrationNames3D, List<string>>
{
    public GetAllCalibrationNames3DHandler(IRepository<Calibration3D> calibration3DRepository) :
        base(calibration3DRepository)
    {
    }

    public Task<List<string>> Handle(GetAllCalibrationNames3D request, CancellationToken cancellationToken)
    {
        // The cancellation token is not checked. The whole lookup runs synchronously before the
        // task is created.
        return Task.FromResult(Handle());
    }
}
