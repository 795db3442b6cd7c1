/*
 * Changes the scale compensation factor stored with the calibration of one recorded offline method
 * and writes that calibration back. The request's 3D flag picks the 2D or 3D repository, and a
 * record repository is made for the method name. The record is loaded and its calibration changed
 * in memory, then only the calibration is saved under the same record name.
 */
namespace Privenex.Application.PostProcessMeasurement.Commands
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Domain.Repositories;
    using Requests.PostProcessMeasurement.Commands;
    using Utility.QueueableRequest;

    /// <summary>Handles changing scale compensation factor (SCF) for offline method on given thermal expansion
    /// coefficient.</summary>
    public class ChangeOfflineScaleCompensationFactorHandler :
        IQueueableRequestHandler<ChangeOfflineScaleCompensationFactor>
    {
        private readonly IOfflineMethod2dRepository _offlineMethod2dRepository;
        private readonly IOfflineMethod3dRepository _offlineMethod3dRepository;

        // ---- Constructors ----------------

        public ChangeOfflineScaleCompensationFactorHandler(
            IOfflineMethod2dRepository offlineMethod2dRepository,
            IOfflineMethod3dRepository offlineMethod3dRepository)
        {
            _offlineMethod2dRepository = offlineMethod2dRepository;
            _offlineMethod3dRepository = offlineMethod3dRepository;
        }

        // ---- Public methods ----------------

        /// <summary>Handles the request.</summary>
        /// <param name="request">Request to be handled, provided by framework.</param>
        /// <param name="cancellationToken">Cancellation token, provided by framework.</param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        public Task Handle(ChangeOfflineScaleCompensationFactor request, CancellationToken cancellationToken)
        {
            // A false 3D flag selects the 2D repository; both are then used through the shared
            // offline repository interface.
            IOfflineMethodRepository repository = !request.Is3dMethod ? _offlineMethod2dRepository : _offlineMethod3dRepository;
            var recordRepository = repository.CreateRecordRepository(request.MethodName);
            var method = recordRepository.Load(request.RecordName);

            // The calibration must come with the loaded record; without it there is nothing to
            // change, and the call stops before anything is saved.
            if (method.MethodConfig.Calibration is null)
            {
                throw new NotSupportedException("Logic error: Calibration has not been loaded.");
            }

            method.MethodConfig.Calibration.ChangeScaleCompensationFactor(request.ScaleCompensationFactor);

            // Only the calibration is persisted here, not the rest of the loaded method.
            recordRepository.SaveCalibration(request.RecordName, method.MethodConfig.Calibration);
            return Task.CompletedTask;
        }
    }
}
