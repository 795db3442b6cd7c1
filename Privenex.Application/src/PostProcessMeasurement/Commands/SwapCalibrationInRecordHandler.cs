/*
 * Replaces the calibration file stored in a saved record with one from the shared 2D or 3D
 * calibration repository. It checks, in order, that the named calibration exists and that the
 * record folder exists. It then checks that the record loads with a calibration, and that the
 * record's calibration accepts the selected one through CheckCompatibilityWith. Only then is the
 * calibration entity file copied over the record's calibration file, and the swap is logged. The
 * loaded record serves only these checks and is not saved again.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.PostProcessMeasurement.Commands;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Repositories;
using MediatR;
using Utils.Logger;

namespace Privenex.Application.PostProcessMeasurement.Commands
{
    public class SwapCalibrationInRecordHandler : IRequestHandler<SwapCalibrationInRecord>
    {
        private readonly IOfflineMethodRepository _offlineMethod2dRepository;
        private readonly IOfflineMethodRepository _offlineMethod3dRepository;
        /// <summary>
        /// The typed calibration repositories are kept separately because Load and
        /// GetEntityFilePath are called per calibration type.
        /// </summary>
        private readonly IRepository<Calibration2D> _calibration2dRepository;
        private readonly IRepository<Calibration3D> _calibration3dRepository;
        private static readonly ILogger Log = LogManager.GetLogger(typeof(SwapCalibrationInRecordHandler));
        public SwapCalibrationInRecordHandler(IOfflineMethod2dRepository offlineMethod2dRepository,
            IOfflineMethod3dRepository offlineMethod3dRepository, IRepository<Calibration2D> calibration2dRepository, IRepository<Calibration3D> calibration3dRepository)
        {
            _offlineMethod2dRepository = offlineMethod2dRepository;
            _offlineMethod3dRepository = offlineMethod3dRepository;
            _calibration2dRepository = calibration2dRepository;
            _calibration3dRepository = calibration3dRepository;
        }

        public Task Handle(SwapCalibrationInRecord request, CancellationToken cancellationToken)
        {
            // Both typed repositories convert to IMultipleEntitiesRepository, so one Contains call
            // covers either case.
            IMultipleEntitiesRepository calibrationRepository = request.Is3dMethod
                ? _calibration3dRepository
                : _calibration2dRepository;
            // A missing calibration is reported as FileNotFoundException before the record is
            // touched.
            if (!calibrationRepository.Contains(request.CalibrationName))
                throw new FileNotFoundException($"No calibration named '{request.CalibrationName}' found.");

            var repository = request.Is3dMethod ? _offlineMethod3dRepository : _offlineMethod2dRepository;
            var recordRepository = repository.CreateRecordRepository(request.MethodName);
            string recordFolder = recordRepository.GetRecordFolder(request.RecordName);
            if (!Directory.Exists(recordFolder))
                throw new DirectoryNotFoundException($"No folder found for record '{request.RecordName}' at path '{recordFolder}'.");

            // load the original / current calibration
            var offlineMethod = recordRepository.Load(request.RecordName);
            // A record without a calibration is rejected before any cast or compatibility check.
            if (offlineMethod.MethodConfig.Calibration == null)
                throw new ArgumentNullException(nameof(offlineMethod.MethodConfig.Calibration));

            bool isCalibrationCompatible;
            if (request.Is3dMethod)
            {
                // The cast follows request.Is3dMethod, not the record's contents. A record holding
                // a calibration of the other type throws InvalidCastException here.
                var originalCalibration = (Calibration3D)offlineMethod.MethodConfig.Calibration;
                var selectedCalibration = _calibration3dRepository.Load(request.CalibrationName);

                // check compatibility of the new calibration with the original method calibration and stored image accessor
                isCalibrationCompatible = originalCalibration.CheckCompatibilityWith(selectedCalibration);
            }
            else
            {
                var originalCalibration = (Calibration2D)offlineMethod.MethodConfig.Calibration;
                var selectedCalibration = _calibration2dRepository.Load(request.CalibrationName);

                // check compatibility of the new calibration with the original method calibration and stored image accessor
                isCalibrationCompatible = originalCalibration.CheckCompatibilityWith(selectedCalibration);
            }
            // The error names both the requested calibration and the record's CalibrationName.
            if (!isCalibrationCompatible)
                throw new InvalidDataException(
                    $"The selected calibration '{request.CalibrationName}' is not compatible with the original one '{offlineMethod.MethodConfig.CalibrationName}'.");

            // copy calibration file to record folder
            var calibrationEntityFilePath = request.Is3dMethod
                ? _calibration3dRepository.GetEntityFilePath(request.CalibrationName)
                : _calibration2dRepository.GetEntityFilePath(request.CalibrationName);
            string recordCalibrationFile = recordRepository.GetCalibrationFilePath(request.RecordName);
            // The true flag overwrites an existing record calibration file; File.Copy throws if
            // the source file is absent.
            File.Copy(calibrationEntityFilePath, recordCalibrationFile, true);

            // Logged only after the copy has succeeded.
            Log.Info($"Calibration swapped in record '{request.RecordName}' of method '{request.MethodName}' to '{request.CalibrationName}'.");

            return Task.CompletedTask;
        }
    }
}
