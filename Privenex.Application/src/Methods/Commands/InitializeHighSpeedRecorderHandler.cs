/*
 * Opens a high-speed recorder group for the cameras of a stored realtime method. Handle requires
 * that no method, no camera manager and no recorder group is open. It loads the method from the 2D
 * or 3D repository and takes the camera ids from its calibration and the AoIs and shutter times
 * from its camera setup. It opens the cameras on a worker thread and applies synchronization from
 * the global camera settings. Only when all of this succeeds is the group stored in the app and
 * the initialized notification published. On any failure the cameras are closed and the exception
 * is passed on.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Application.Requests.Methods.Notifications;
using Privenex.Domain.Cameras;
using Privenex.Domain.Common;
using Privenex.Domain.Repositories;
using Privenex.Infrastructure;
using CameraLibrary.Common.HighSpeed;
using Utility.QueueableRequest;
using Utils.Logger;

namespace Privenex.Application.Methods.Commands
{
    public class InitializeHighSpeedRecorderHandler : IQueueableRequestHandler<InitializeHighSpeedRecorder>
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(InitializeHighSpeedRecorderHandler));
        private readonly IDomainApp _app;
        private readonly IHighSpeedRecorderGroupFactory _recorderGroupFactory;
        private readonly IRealtimeMethodRepository _realtimeMethod2dRepository;
        private readonly IRealtimeMethodRepository _realtimeMethod3dRepository;
        private readonly ISettingsRepository<GlobalCameraSettings> _settingsRepository;

        public InitializeHighSpeedRecorderHandler(IDomainApp app, IHighSpeedRecorderGroupFactory recorderGroupFactory, IRealtimeMethod2dRepository realtimeMethod2dRepository, IRealtimeMethod3dRepository realtimeMethod3dRepository, ISettingsRepository<GlobalCameraSettings> settingsRepository)
        {
            _app = app;
            _recorderGroupFactory = recorderGroupFactory;
            _realtimeMethod2dRepository = realtimeMethod2dRepository;
            _realtimeMethod3dRepository = realtimeMethod3dRepository;
            _settingsRepository = settingsRepository;
        }

        public async Task Handle(InitializeHighSpeedRecorder request, CancellationToken cancellationToken)
        {
            // All three slots must be empty, so the recorder group never runs beside an open
            // method or a camera manager.
            if (_app.Method != null) throw new InvalidOperationException("Method must be closed.");
            if (_app.CameraManager != null) throw new InvalidOperationException("All cameras must be closed before.");
            if (_app.HighSpeedRecorderGroup != null) throw new InvalidOperationException("HighSpeedRecording is already initialized.");

            IRealtimeMethodRepository repository = request.Is3D ? _realtimeMethod3dRepository : _realtimeMethod2dRepository;
            if (!repository.Contains(request.MethodId)) throw new ArgumentException($"Requested method '{request.MethodId}' has not been found.");

            var method = repository.Load(request.MethodId);
            // The calibration supplies the camera ids, so a method without one is rejected before
            // any camera is touched.
            var calibration = method.MethodConfig.GetCalibrationInfo();
            if (calibration == null) throw new InvalidOperationException("Calibration must be already loaded.");

            var cameraSetup = method.CameraSetup;
            var aois = cameraSetup.AoIs;
            var shutters = cameraSetup.ShutterMs;

            // The group exists only locally until SetHighSpeedRecorderGroup, so a failure below
            // leaves the app without a group.
            HighSpeedRecorderGroup recorderGroup = _recorderGroupFactory.Create(calibration.CameraIds);
            try
            {
                // The token only prevents Task.Run from starting, and there is no
                // ConfigureAwait(false), so the steps after this resume on the caller's context if
                // there is one.
                await Task.Run(() => recorderGroup.OpenCameras(shutters, aois), cancellationToken);

                // The method's camera setup decides whether synchronization is used at all, and
                // the global settings decide which mode. This is inside the try, so an unknown
                // mode also closes the cameras.
                if (cameraSetup.IsSynchronizationActive) EnableCameraSynchronization(recorderGroup);
                else DisableCameraSynchronization(recorderGroup);
            }
            catch
            {
                // The cameras opened so far are closed before the failure is passed on.
                recorderGroup.CloseCameras();
                throw;
            }

            // The group is published only after the cameras opened and synchronization was
            // applied. Until then, the other handlers still find HighSpeedRecorderGroup null.
            _app.SetHighSpeedRecorderGroup(recorderGroup);
            Log.Info($"High-speed recorder opened for method [{request.MethodId}].");
            EventNotifier.Publish(new HighSpeedRecorderInitializedNotification(request.MethodId, request.Is3D));
        }

        /// <summary>
        /// Applies the synchronization mode from the global settings. Master/secondary falls back
        /// to disabled, with an info log rather than an exception, when fewer than two recorders
        /// exist or no master id is set. External mode configures only the trigger input. Any other
        /// mode throws.
        /// </summary>
        private void EnableCameraSynchronization(HighSpeedRecorderGroup recorderGroup)
        {
            // Missing settings fall back to a default GlobalCameraSettings, whose mode then
            // decides the branch.
            var settings = _settingsRepository.TryLoad() ?? new GlobalCameraSettings();
            if (settings.SynchronizationMode == SynchronizationMode.MasterSecondary)
            {
                // For example, a method with one calibrated camera gives RecorderCount 1, which
                // leads to disabled synchronization instead of an error.
                if (recorderGroup.RecorderCount < 2)
                {
                    Log.Info("Master / Secondary synchronization selected, but at least two cameras must be used.");
                    DisableCameraSynchronization(recorderGroup);
                    return;
                }

                if (settings.MasterCameraId == null)
                {
                    Log.Info("Master / Secondary synchronization selected, but MasterCameraId is not specified.");
                    DisableCameraSynchronization(recorderGroup);
                    return;
                }

                // Passes both the input and the output pin settings, together with the master id,
                // to the recorder group.
                recorderGroup.EnableMasterSecondary(settings.InputPinNumber, settings.TriggerOnFallingEdge, settings.OutputPinNumber, settings.InvertOutputSignal, settings.MasterCameraId);
                Log.Info("Master / Secondary synchronization of high-speed camera group is enabled.");
            }
            else if (settings.SynchronizationMode == SynchronizationMode.External)
            {
                recorderGroup.EnableExternalTrigger(settings.InputPinNumber, settings.TriggerOnFallingEdge);
                Log.Info("External synchronization of high-speed camera group is enabled.");
            }
            else
            {
                // Reached for any mode other than the two handled above. Handle catches this,
                // closes the cameras and rethrows.
                throw new ArgumentOutOfRangeException();
            }
        }


        /// <summary>
        /// Static, because it needs only the recorder group and the logger. It is used both for an
        /// inactive setup and for the master/secondary fallbacks.
        /// </summary>
        private static void DisableCameraSynchronization(HighSpeedRecorderGroup recorderGroup)
        {
            recorderGroup.DisableSynchronization();
            Log.Info("High-speed camera synchronization is disabled.");
        }
    }
}
