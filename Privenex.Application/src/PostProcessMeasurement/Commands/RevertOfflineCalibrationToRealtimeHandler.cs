/*
 * Replaces the calibration stored with a record by the calibration of the same name from the
 * shared calibration storage. The handler loads the record to read its calibration name and picks
 * the 3D or 2D calibration repository by Is3D. It loads that calibration and saves it to the
 * record through the record repository. All of this runs synchronously and the returned task is
 * already completed.
 */
using Privenex.Application.Requests.PostProcessMeasurement.Commands;
using Privenex.Domain.Methods;
using Privenex.Domain.Repositories;
using MediatR;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Privenex.Application.PostProcessMeasurement.Commands
{
    /// <summary>
    /// Internal use only. Used to ensure compatibility with legacy records.
    /// </summary>
    [Obsolete("Used to ensure compatibility with legacy records.")]
    public class RevertOfflineCalibrationToRealtimeHandler : IRequestHandler<RevertOfflineCalibrationToRealtime>
    {
        private readonly IOfflineMethodRepository _offlineMethod2dRepository;
        private readonly IOfflineMethodRepository _offlineMethod3dRepository;
        /// <summary>
        /// The 2D and 3D calibrations live in separate typed repositories, one per dimension.
        /// </summary>
        private readonly IRepository<Domain.Calibrations.Calibration2D> _calibration2dRepository;
        private readonly IRepository<Domain.Calibrations.Calibration3D> _calibration3dRepository;

        public RevertOfflineCalibrationToRealtimeHandler(
            IOfflineMethod2dRepository offlineMethod2dRepository, IOfflineMethod3dRepository offlineMethod3dRepository,
            IRepository<Domain.Calibrations.Calibration2D> calibration2dRepository, IRepository<Domain.Calibrations.Calibration3D> calibration3dRepository)
        {
            _offlineMethod2dRepository = offlineMethod2dRepository;
            _offlineMethod3dRepository = offlineMethod3dRepository;
            _calibration2dRepository = calibration2dRepository;
            _calibration3dRepository = calibration3dRepository;
        }

        public Task Handle(RevertOfflineCalibrationToRealtime request, CancellationToken cancellationToken)
        {
            var repository = request.Is3D ? _offlineMethod3dRepository : _offlineMethod2dRepository;
            IRecordRepository recordRepository = repository.CreateRecordRepository(request.MethodName);

            // The loaded record is used only to read its CalibrationName.
            var recordMethod = recordRepository.Load(request.RecordName);
            var calibrationName = recordMethod.MethodConfig.CalibrationName;

            // The cast to ICalibration gives both branches of the conditional a common type. The
            // 2D result then converts to it implicitly.
            var originalCalibration = request.Is3D ? (Domain.Calibrations.ICalibration)_calibration3dRepository.Load(calibrationName) : _calibration2dRepository.Load(calibrationName);

            // The calibration is handed to the record repository under the record's name.
            recordRepository.SaveCalibration(request.RecordName, originalCalibration);

            return Task.CompletedTask;
        }
    }
}
