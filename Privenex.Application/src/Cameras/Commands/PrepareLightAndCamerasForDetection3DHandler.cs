using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Common;
using Privenex.Domain.Devices.LightControl;
using Privenex.Domain.Repositories;
using Privenex.Application.Requests.Cameras.Commands;
using Utility.QueueableRequest;

namespace Privenex.Application.Cameras.Commands
{
    /// <summary>
    /// Handles real-time measurement settings transition to 3D mode:
    /// - Light setup is set to the one used by the requested calibration ID
    /// - Existing camera manager gets disposed
    /// - New camera manager is constructed:
    ///     * Camera calibration IDs are set
    ///     * New camera images processor with capture callbacks, shared between camera manager and method computer
    ///     * New method computer with 3D calibration and fitter service pool and result callbacks
    /// - Cameras are opened with connected camera IDs and AoIs from selected calibration
    /// - Camera FPS and shutter are restored to ones used when starting measuring the last time (if used)
    /// </summary>
    public class PrepareLightAndCamerasForDetection3DHandler : PrepareLightAndCamerasForDetectionHandlerBase, IQueueableRequestHandler<PrepareLightAndCamerasForDetection3D>
    {
        /// <summary>
        /// Source of 3D calibrations; the shared preparation steps live in the base class.
        /// </summary>
        private readonly IRepository<Calibration3D> _repository;

        public PrepareLightAndCamerasForDetection3DHandler(IDomainApp app,
            IRepository<Calibration3D> repository,
            ISettingsRepository<GlobalCalibrationSettings> calibrationSettingsRepository,
            ISettingsRepository<LightControlSettings> lightSettingsRepository,
            ILightControlDeviceManager lightControlDeviceManager,
            OpenCamerasHandler openCamerasHandler,
            ResetCameraAoIsHandler resetCameraAoIsHandler)
            : base(app, calibrationSettingsRepository, lightSettingsRepository, lightControlDeviceManager, openCamerasHandler, resetCameraAoIsHandler)
        {
            _repository = repository;
        }

        public async Task Handle(PrepareLightAndCamerasForDetection3D request, CancellationToken ct)
        {
            // Checking Contains first gives an ArgumentException naming the id before any light or
            // camera state changes.
            if (!_repository.Contains(request.CalibrationId))
            {
                throw new ArgumentException($"Requested calibration '{request.CalibrationId}' not found.");
            }

            var calibration = _repository.Load(request.CalibrationId);

            // ConfigureAwait(false) avoids resuming on the caller's context while the base class
            // reopens cameras.
            await base.Handle(calibration, ct).ConfigureAwait(false);
        }
    }
}
