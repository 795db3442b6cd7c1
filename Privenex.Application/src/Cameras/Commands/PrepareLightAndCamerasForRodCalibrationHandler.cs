/*
 * Works through the domain app's camera manager, the two injected camera handlers and the light
 * device manager. The order matters: lights, then open and AoI reset, then start, shutter and
 * image wait, with a stopwatch started before the lights so time already spent counts toward the
 * final wait.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Privenex.Application.Requests.Cameras.Commands;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Common;
using Privenex.Domain.Devices.LightControl;
using Privenex.Domain.Repositories;
using Utility.QueueableRequest;

namespace Privenex.Application.Cameras.Commands
{
    /// <summary>
    /// Prepares lights and cameras for rod calibration. Switches the lights, opens and starts the cameras,
    /// sets the shutter to the expected value clipped to the range supported by the cameras, waits for the first camera images
    /// and then for the minimum time that lights need to stabilize.
    /// </summary>
    public class PrepareLightAndCamerasForRodCalibrationHandler : IQueueableRequestHandler<PrepareLightAndCamerasForRodCalibration>
    {
        /// <summary>
        /// Polling interval, in milliseconds, while waiting for the first image set after the
        /// cameras start.
        /// </summary>
        private const int WaitTimeForCameraImageMs = 50;

        private readonly IDomainApp _app;
        private readonly IRepository<Calibration2D> _repository;
        private readonly ISettingsRepository<GlobalCalibrationSettings> _calibrationSettingsRepository;
        private readonly ISettingsRepository<LightControlSettings> _lightSettingsRepository;

        private readonly ILightControlDeviceManager _lightControlDeviceManager;
        private readonly OpenCamerasHandler _openCamerasHandler;
        private readonly ResetCameraAoIsHandler _resetCameraAoIsHandler;

        public PrepareLightAndCamerasForRodCalibrationHandler(IDomainApp app,
            IRepository<Calibration2D> repository,
            ISettingsRepository<GlobalCalibrationSettings> calibrationSettingsRepository,
            ISettingsRepository<LightControlSettings> lightSettingsRepository,
            ILightControlDeviceManager lightControlDeviceManager,
            OpenCamerasHandler openCamerasHandler,
            ResetCameraAoIsHandler resetCameraAoIsHandler)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));

            _calibrationSettingsRepository =
                calibrationSettingsRepository ?? throw new ArgumentNullException(nameof(calibrationSettingsRepository));
            _lightSettingsRepository =
                lightSettingsRepository ?? throw new ArgumentNullException(nameof(lightSettingsRepository));
            _lightControlDeviceManager =
                lightControlDeviceManager ?? throw new ArgumentNullException(nameof(lightControlDeviceManager));
            _openCamerasHandler = openCamerasHandler ?? throw new ArgumentNullException(nameof(openCamerasHandler));
            _resetCameraAoIsHandler =
                resetCameraAoIsHandler ?? throw new ArgumentNullException(nameof(resetCameraAoIsHandler));
        }

        public async Task Handle(PrepareLightAndCamerasForRodCalibration request,
            System.Threading.CancellationToken ct)
        {
            // Checked before Load so an unknown id gives an ArgumentException naming it.
            if (!this._repository.Contains(request.CalibrationId))
            {
                throw new ArgumentException($"Requested calibration '{request.CalibrationId}' not found.");
            }

            var calibration = this._repository.Load(request.CalibrationId);

            // Missing stored settings fall back to default-constructed objects.
            var settings = this._calibrationSettingsRepository.TryLoad() ?? new GlobalCalibrationSettings();
            var calibrationSettings = settings.CalibrationBarDetectionSettings;
            var lightSettings = this._lightSettingsRepository.TryLoad() ?? new LightControlSettings();
            CalibrationInfoBase calibrationInfo = calibration.GetCalibrationInfo();

            // Started before the lights switch, so opening and starting the cameras counts toward
            // the stabilization wait computed at the end.
            var sw = System.Diagnostics.Stopwatch.StartNew();

            // Lights are only switched when some light device is connected; the setting picks on
            // or off.
            if (this._lightControlDeviceManager.IsAnyConnected())
            {
                bool setLigtsOn = calibrationSettings.LightsOnNotOff;
                this._lightControlDeviceManager.SetStateToAll(setLigtsOn);
            }

            // The cameras to open come from the calibration's info; AoIs are reset after opening
            // and before the cameras start.
            await this._openCamerasHandler.Handle(new Requests.Cameras.Commands.OpenCameras(calibrationInfo.CameraIds), ct).ConfigureAwait(false);
            await this._resetCameraAoIsHandler.Handle(new Requests.Cameras.Commands.ResetCameraAoIs(), ct).ConfigureAwait(false);

            // The ! only silences the nullable warning; the camera manager is dereferenced without
            // a check.
            this._app.CameraManager!.StartCameras();

            // Despite the names, shutterMax holds the largest per-camera minimum and shutterMin
            // the smallest per-camera maximum, which bound the range every camera supports; Max
            // and Min throw on an empty sequence.
            double shutterMax = this._app.CameraManager.GetShutterMin().Max();
            double shutterMin = this._app.CameraManager.GetShutterMax().Min();

            // The configured value is clamped into that common range and repeated once per camera;
            // with minimums 0.1 and 0.2, maximums 50 and 40 and a setting of 60 ms, every camera
            // gets 40, and a setting of 0.05 gives 0.2.
            double[] shutterTimes = Enumerable.Repeat(
                    Math.Min(Math.Max(calibrationSettings.ShutterTimeMs, shutterMax), shutterMin),
                    this._app.CameraManager.CameraCount)
                .ToArray();

            this._app.CameraManager.SetShutter(shutterTimes);
            // Polls every 50 ms until the manager returns an image set; only that or cancellation
            // of ct, which makes Task.Delay throw, leaves the loop.
            while (true)
            {
                // Each polled set is disposed at the end of its iteration.
                using var images = this._app.CameraManager.GetLastImages();
#pragma warning disable CS0252 // Possible unintended reference comparison; left hand side needs cast
                if (images != default)
#pragma warning restore CS0252 // Possible unintended reference comparison; left hand side needs cast
                {
                    break;
                }

                await Task.Delay(WaitTimeForCameraImageMs, ct).ConfigureAwait(false);
            }

            sw.Stop();

            // Waits the longer of the light wait (only with a connected light device) and the
            // configured, unclamped shutter time, minus time already elapsed: with a 500 ms light
            // wait, a 20 ms shutter and 300 ms elapsed, 200 ms remain.
            double minSleepMs = Math.Max(
                this._lightControlDeviceManager.IsAnyConnected() ? lightSettings.WaitBeforeStartWithManualShutterMs : 0,
                calibrationSettings.ShutterTimeMs) - sw.ElapsedMilliseconds;
            if (minSleepMs > 0)
            {
                await Task.Delay((int)minSleepMs, ct).ConfigureAwait(false);
            }
        }
    }
}
