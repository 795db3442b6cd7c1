/*
 * Returns a configuration summary of the method identified by the request, or null when the
 * request does not resolve to a method. It requires the method's calibration to be loaded, counts
 * the method's recorded measurements in the 2D or 3D offline record repository, and builds a 2D or
 * 3D DTO depending on the calibration info type. Shared fields are then copied, and when a camera
 * manager exists, each calibration camera is listed with its area of interest. All work is
 * synchronous and the result is returned as a completed task.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Requests;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Cameras;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Repositories;
using Utility.QueueableRequest;
using Utils.Common.Extensions;

namespace Privenex.Application.Methods.Queries
{
    public class GetOpenMethodConfigHandler : IQueueableRequestHandler<GetOpenMethodConfig, MethodConfigDtoBase>
    {
        private readonly IDomainApp _app;
        private readonly IOfflineMethodRepository _offlineMethod2dRepository;
        private readonly IOfflineMethodRepository _offlineMethod3dRepository;

        public GetOpenMethodConfigHandler(IDomainApp app, IOfflineMethod2dRepository offlineMethod2dRepository, IOfflineMethod3dRepository offlineMethod3dRepository)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
            _offlineMethod2dRepository = offlineMethod2dRepository ?? throw new ArgumentNullException(nameof(offlineMethod2dRepository));
            _offlineMethod3dRepository = offlineMethod3dRepository ?? throw new ArgumentNullException(nameof(offlineMethod3dRepository));
        }

        public Task<MethodConfigDtoBase> Handle(GetOpenMethodConfig request, CancellationToken cancellationToken)
        {
            // retrieve method
            if (!request.TryGetMethodIdentity(_app, out var method))
            {
                // An unresolved method is reported as a null result, not as an exception.
                return Task.FromResult<MethodConfigDtoBase>(null);
            }

            // check calibration
            if (method.MethodConfig.Calibration == null)
            {
                // Calibration info is read from the calibration below, so a method without one
                // cannot be described.
                throw new InvalidOperationException($"Calibration for method '{request.MethodId}' has not been loaded.");
            }

            // retrieve number of records
            var calibrationInfo = method.MethodConfig.Calibration.GetCalibrationInfo();
            // The repository follows method.Is3D, while the DTO type below follows the calibration
            // info type; the two choices are made independently.
            var offlineRecordRepository = (method.Is3D ? _offlineMethod3dRepository : _offlineMethod2dRepository).CreateRecordRepository(method.Id);
            var recordedMeasurementCount = offlineRecordRepository.FindAll().Count();

            MethodConfigDtoBase methodConfigDto;
            // A null calibrationInfo matches neither type pattern and ends in the default branch.
            switch (calibrationInfo)
            {
                case CalibrationInfo2D _:
                {
                    var method2dConfigDto = new Method2dConfigDto
                    {
                        DistanceToMeasuringPlane = method.MethodConfig.DistanceToMeasuringPlane,
                        RecordedMeasurementCount = recordedMeasurementCount,
                    };
                    methodConfigDto = method2dConfigDto;
                    break;
                }
                case CalibrationInfo3D _:
                {
                    // The distance is reported only for Regular and Planar correspondence finding;
                    // Cylindrical and Manual give null, and any other value throws. The cast
                    // assumes a 3D calibration always comes with a MethodConfig3D and fails
                    // otherwise.
                    var method3dConfigDto = new Method3dConfigDto
                    {
                        DistanceToMeasuringPlane = ((MethodConfig3D)method.MethodConfig).CorrespondenceFindingMode switch
                        {
                            CorrespondenceFindingMode.Cylindrical => null,
                            CorrespondenceFindingMode.Regular => method.MethodConfig.DistanceToMeasuringPlane,
                            CorrespondenceFindingMode.Planar => method.MethodConfig.DistanceToMeasuringPlane,
                            CorrespondenceFindingMode.Manual => null,
                            _ => throw new ArgumentOutOfRangeException()
                        },
                        RecordedMeasurementCount = recordedMeasurementCount,
                    };
                    methodConfigDto = method3dConfigDto;
                    break;
                }
                default:
                    throw new NotSupportedException("Logic error - calibrationInfo is null or has an unknown type.");
            }

            methodConfigDto.MethodName = method.MethodConfig.Id;
            methodConfigDto.CalibrationName = method.MethodConfig.CalibrationName;
            methodConfigDto.MethodNotes = method.MethodConfig.MethodNotes;
            methodConfigDto.IsResultsSavingActive = method.MethodConfig.IsResultsSavingActive;
            methodConfigDto.PlaneOffsetType = method.MethodConfig.PlaneOffsetType.ConvertTo<PlaneOffsetTypeDto>();

            // retrieve camera info
            if (_app.CameraManager != null)
            {
                // Camera id i is paired with AoI i of the method's image setup, so both lists must
                // be in the same order and AoIs needs at least as many entries. Single throws if a
                // calibration camera id is missing from, or appears twice in, the camera manager.
                // Without a camera manager no camera entries are added.
                for (var i = 0; i < calibrationInfo.CameraIds.Count; i++)
                {
                    var cameraId = calibrationInfo.CameraIds[i];
                    var camera = _app.CameraManager.Cameras.Single(cam => cam.Id == cameraId);

                    var cameraSetupInfo = method.ImageSetup.AoIs[i];
                    var cameraNameWithAoiDto = new CameraNameWithAoiDto(camera.ProductName, cameraSetupInfo);
                    methodConfigDto.Cameras.Add(cameraNameWithAoiDto);
                }
            }

            return Task.FromResult(methodConfigDto);
        }
    }
}
