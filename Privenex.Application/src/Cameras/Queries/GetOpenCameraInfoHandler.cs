/*
 * Describes the open cameras whose IDs the request lists. It combines each camera's device info
 * with stored camera and calibration settings: synchronization mode and master camera ID, plus the
 * default grid options. It returns one description per requested ID, in request order. When no
 * cameras are open it returns an empty list without reading any settings. GetCamDescription fills
 * each entry and throws for a listed camera whose Info is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Domain.Common;
using Privenex.Domain.Repositories;
using Privenex.Application.Requests.Cameras.Dtos;
using Privenex.Application.Requests.Cameras.Queries;
using GalriNor.Calibration.Common.CalibrationSetup;
using GalriNor.Types.Geometry;
using Utility.QueueableRequest;

namespace Privenex.Application.Cameras.Queries
{
    public class GetOpenCameraInfoHandler : IQueueableRequestHandler<GetOpenCameraInfo, IList<CameraDescriptionDto>>
    {
        private readonly IDomainApp _app;
        /// <summary>
        /// Supplies the default grid options used to compute the expected circle diameter range for
        /// each camera.
        /// </summary>
        private readonly ISettingsRepository<Domain.Calibrations.GlobalCalibrationSettings> _calibrationSettingsRepository;
        /// <summary>
        /// Supplies the synchronization mode and master camera ID that decide IsMasterCamera.
        /// </summary>
        private readonly ISettingsRepository<Domain.Cameras.GlobalCameraSettings> _cameraSettingsRepository;

        public GetOpenCameraInfoHandler(IDomainApp app,
            ISettingsRepository<Domain.Calibrations.GlobalCalibrationSettings> calibrationSettingsRepository,
            ISettingsRepository<Domain.Cameras.GlobalCameraSettings> cameraSettingsRepository)
        {
            _app = app;
            _calibrationSettingsRepository = calibrationSettingsRepository;
            _cameraSettingsRepository = cameraSettingsRepository;
        }

        public Task<IList<CameraDescriptionDto>> Handle(GetOpenCameraInfo request, CancellationToken cancellationToken)
        {
            if (_app.CameraManager == null)
            {
                return Task.FromResult((IList<CameraDescriptionDto>)Array.Empty<CameraDescriptionDto>());
            }

            // If no settings are stored, default-constructed instances are used instead, so the
            // rest of the method never sees null settings.
            var calibrationSettings = _calibrationSettingsRepository.TryLoad() ?? new Domain.Calibrations.GlobalCalibrationSettings();
            var cameraSettings = _cameraSettingsRepository.TryLoad() ?? new Domain.Cameras.GlobalCameraSettings();

            // The result follows the request's order and length. An empty ID list gives an empty
            // result, but the settings are still loaded.
            var ret = new CameraDescriptionDto[request.CameraIds.Count];
            for (int i = 0; i < request.CameraIds.Count; ++i)
            {
                string cameraId = request.CameraIds[i];
                // Single throws InvalidOperationException if the ID matches no open camera, or
                // more than one.
                var cameraDevice = _app.CameraManager.Cameras.Single(cam => cam.Id == cameraId);
                ret[i] = GetCamDescription(cameraDevice, cameraSettings, calibrationSettings);
            }
            return Task.FromResult((IList<CameraDescriptionDto>)ret);
        }

        private static CameraDescriptionDto GetCamDescription(Domain.Cameras.CameraDevice cameraDevice, Domain.Cameras.GlobalCameraSettings cameraSettings, Domain.Calibrations.GlobalCalibrationSettings calibrationSettings)
        {
            if (cameraDevice.Info == null)
            {
                // A camera the manager lists but without device info is reported as not open.
                throw new InvalidOperationException($"Camera '{cameraDevice.Id}' is not open.");
            }

            // A master camera exists only in master-secondary mode; in other modes every camera
            // reports false even if its id matches MasterCameraId.
            bool isMasterCamera = (cameraSettings.SynchronizationMode == Domain.Cameras.SynchronizationMode.MasterSecondary)
                && (cameraDevice.Id == cameraSettings.MasterCameraId);
            // The expected calibration circle size in pixels comes from the camera's maximum
            // resolution and the default grid's diameter range in percent.
            Range2D circleSizeRangePx = CalibrationGridInfo.GetCircleMinMaxDiameterPx(cameraDevice.Info.MaxResolution, calibrationSettings.DefaultGridOptions.CircleDiameterRangePercent);
            var cam = new CameraDescriptionDto(id: cameraDevice.Id, productName: cameraDevice.ProductName, modelName: cameraDevice.ModelName)
            {
                MinResolution = cameraDevice.Info.MinResolution,
                MaxResolution = cameraDevice.Info.MaxResolution,
                MinFps = cameraDevice.Info.MinFps,
                MaxFps = cameraDevice.Info.MaxFps,
                IsMasterCamera = isMasterCamera,
                CircleSizeRangePx = circleSizeRangePx
            };
            return cam;
        }
    }
}
