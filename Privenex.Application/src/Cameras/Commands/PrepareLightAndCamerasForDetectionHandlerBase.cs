/*
 * Base routine for detection handlers that brings lights and cameras into a known state before a
 * calibration image is taken. It switches every connected light on or off per the calibration-bar
 * settings, then opens the calibration's cameras through OpenCamerasHandler. It resets their areas
 * of interest, starts them and applies one shutter time to all. It then polls until an image is
 * available and, if needed, waits further so the total time since the start covers the light wait
 * and the shutter time. Because it opens cameras itself, no camera group may be open when it is
 * called.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Cameras.Commands;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Common;
using Privenex.Domain.Devices.LightControl;
using Privenex.Domain.Repositories;

namespace Privenex.Application.Cameras.Commands
{
    public abstract class PrepareLightAndCamerasForDetectionHandlerBase
    {
        #region Fields

        /// <summary>
        /// Pause between attempts to fetch an image while waiting for the first grabbed frame.
        /// </summary>
        private const int WaitTimeForCameraImageMs = 50;

        private readonly IDomainApp _app;
        private readonly ISettingsRepository<GlobalCalibrationSettings> _calibrationSettingsRepository;
        private readonly ISettingsRepository<LightControlSettings> _lightSettingsRepository;
        private readonly ILightControlDeviceManager _lightControlDeviceManager;
        private readonly OpenCamerasHandler _openCamerasHandler;
        private readonly ResetCameraAoIsHandler _resetCameraAoIsHandler;

        #endregion

        protected PrepareLightAndCamerasForDetectionHandlerBase(IDomainApp app, ISettingsRepository<GlobalCalibrationSettings> calibrationSettingsRepository,
            ISettingsRepository<LightControlSettings> lightSettingsRepository, ILightControlDeviceManager lightControlDeviceManager,
            OpenCamerasHandler openCamerasHandler, ResetCameraAoIsHandler resetCameraAoIsHandler)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
            _calibrationSettingsRepository = calibrationSettingsRepository ?? throw new ArgumentNullException(nameof(calibrationSettingsRepository));
            _lightSettingsRepository = lightSettingsRepository ?? throw new ArgumentNullException(nameof(lightSettingsRepository));
            _lightControlDeviceManager = lightControlDeviceManager ?? throw new ArgumentNullException(nameof(lightControlDeviceManager));
            _openCamerasHandler = openCamerasHandler ?? throw new ArgumentNullException(nameof(openCamerasHandler));
            _resetCameraAoIsHandler = resetCameraAoIsHandler ?? throw new ArgumentNullException(nameof(resetCameraAoIsHandler));
        }

        protected async Task Handle(ICalibration calibration, CancellationToken ct)
        {
            GlobalCalibrationSettings globalSettings = _calibrationSettingsRepository.TryLoad() ?? new GlobalCalibrationSettings();
            RodCalibrationAdjustmentSettings calibrationSettings = globalSettings.CalibrationBarDetectionSettings;
            LightControlSettings lightSettings = _lightSettingsRepository.TryLoad() ?? new LightControlSettings();
            CalibrationInfoBase calibrationInfo = calibration.GetCalibrationInfo();

            // The stopwatch covers light switching, opening, starting and the first image, so that
            // time counts against the settle delay computed at the end.
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            if (_lightControlDeviceManager.IsAnyConnected())
            {
                // turn on/off light if light control is connected.
                bool switchOn = calibrationSettings.LightsOnNotOff;
                _lightControlDeviceManager.SetStateToAll(switchOn);
            }

            // open and start cameras
            await _openCamerasHandler.Handle(new OpenCameras(calibrationInfo.CameraIds), ct).ConfigureAwait(false);
            await _resetCameraAoIsHandler.Handle(new ResetCameraAoIs(), ct).ConfigureAwait(false);
            _app.CameraManager.StartCameras();

            // determine shutter time
            double minMinShutterTime = _app.CameraManager.GetShutterMin().Max();
            double maxMaxShutterTime = _app.CameraManager.GetShutterMax().Min();
            // The configured shutter is clamped into that range and repeated once per camera; with
            // the range above, a setting of 60 ms becomes 40 ms for each camera.
            double[] shutterTimes = Enumerable.Repeat(Math.Min(Math.Max(calibrationSettings.ShutterTimeMs, minMinShutterTime), maxMaxShutterTime), _app.CameraManager.CameraCount).ToArray();
            _app.CameraManager.SetShutter(shutterTimes);

            // wait for a grabbed image
            while (true)
            {
                // The images are disposed right away, since the loop only tests whether anything
                // has been grabbed yet; the selection passed is an empty array.
                using var images = _app.CameraManager.GetLastImages(Array.Empty<int>());
                if (images != null)
                    break;

                // Without cancellation the loop runs until an image arrives; cancelling makes
                // Task.Delay throw and ends the wait.
                await Task.Delay(WaitTimeForCameraImageMs, ct).ConfigureAwait(false);
            }

            stopwatch.Stop();

            // check if we should wait for instance to let camera image settle down
            double delayMs = Math.Max(_lightControlDeviceManager.IsAnyConnected() ? lightSettings.WaitBeforeStartWithManualShutterMs : 0, calibrationSettings.ShutterTimeMs);
            double timeLeftMs = delayMs - stopwatch.ElapsedMilliseconds;
            if (timeLeftMs > 0.0)
            {
                // The cast truncates fractional milliseconds, so a remainder of 0.7 ms waits 0 ms.
                await Task.Delay((int) timeLeftMs, ct).ConfigureAwait(false);
            }
        }
    }
}
