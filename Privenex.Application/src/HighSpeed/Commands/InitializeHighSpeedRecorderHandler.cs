/*
 * Opens a high-speed recorder group for a stored realtime method and registers it with the
 * application. Handle requires that no method, camera manager or high-speed group is active. It
 * loads the method from the 2D or 3D repository, builds the group from the calibration camera ids,
 * and opens the cameras on a worker thread with the setup's AoIs, frame rate, shutters and gain.
 * It then sets up synchronization from the global camera settings. The group is stored and the
 * notification published only after every step succeeds; on any exception the cameras are closed
 * and the exception is rethrown.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CameraLibrary.Common.HighSpeed;
using GalriNor.Types.Geometry;
using MediatR;
using Privenex.Application.Requests.HighSpeed.Commands;
using Privenex.Application.Requests.Methods.Notifications;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Cameras;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Repositories;
using Privenex.Infrastructure;
using Utility.QueueableRequest;
using Utils.Logger;

namespace Privenex.Application.HighSpeed.Commands
{
    /// <inheritdoc/> 
    public class InitializeHighSpeedRecorderHandler : IQueueableRequestHandler<InitializeHighSpeedRecorder>
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(InitializeHighSpeedRecorderHandler));

        private readonly IDomainApp _app;
        private readonly IHighSpeedRecorderGroupFactory _recorderGroupFactory;
        /// <summary>
        /// Both repositories share the base interface, and request.Is3D picks one of them in
        /// Handle.
        /// </summary>
        private readonly IRealtimeMethodRepository _realtimeMethod2dRepository;
        private readonly IRealtimeMethodRepository _realtimeMethod3dRepository;
        private readonly ISettingsRepository<GlobalCameraSettings> _settingsRepository;

        /// <inheritdoc/> 
        public InitializeHighSpeedRecorderHandler(IDomainApp app, IHighSpeedRecorderGroupFactory recorderGroupFactory, 
            IRealtimeMethod2dRepository realtimeMethod2dRepository, IRealtimeMethod3dRepository realtimeMethod3dRepository, 
            ISettingsRepository<GlobalCameraSettings> settingsRepository)
        {
            _app = app;
            _realtimeMethod2dRepository = realtimeMethod2dRepository;
            _realtimeMethod3dRepository = realtimeMethod3dRepository;
            _settingsRepository = settingsRepository;
            _recorderGroupFactory = recorderGroupFactory;
        }

        /// <inheritdoc/> 
        public async Task Handle(InitializeHighSpeedRecorder request, CancellationToken cancellationToken)
        {
            // Every state check throws before loading or opening anything, so a rejected request
            // changes nothing.
            if (_app.Method != null)
            {
                throw new InvalidOperationException("Method must be closed.");
            }

            if (_app.CameraManager != null)
            {
                throw new InvalidOperationException("All cameras must be closed before.");
            }

            if (_app.HighSpeedRecorderGroup != null)
            {
                throw new InvalidOperationException("HighSpeedRecorderGroup is already initialized.");
            }

            // Load Method
            var repo = request.Is3D ? _realtimeMethod3dRepository : _realtimeMethod2dRepository;
            // Contains is checked before Load, so a missing method id is reported with its value.
            if (!repo.Contains(request.MethodId))
            {
                throw new ArgumentException($"Requested method '{request.MethodId}' has not been found.");
            }
            RealtimeMethod method = repo.Load(request.MethodId);
            CalibrationInfoBase calibrationInfo = method.MethodConfig.GetCalibrationInfo();
            // The calibration info provides the camera ids the group is created for.
            if (calibrationInfo == null)
            {
                throw new InvalidOperationException("Calibration must be already loaded.");
            }
            CameraSetup cameraSetup = method.CameraSetup;

            HighSpeedRecorderGroup hsRecorderGroup = _recorderGroupFactory.Create(calibrationInfo.CameraIds);
            try
            {
                // The cancellation token can only stop the task before it starts. A cancel at that
                // point throws into the catch block, and the cameras are closed there.
                await Task.Run(() => 
                { 
                    // Unlike the dynamic recorder, the high-speed group also receives the frame
                    // rate from the setup.
                    hsRecorderGroup.OpenCameras(cameraSetup.AoIs, cameraSetup.Fps, cameraSetup.ShutterMs, cameraSetup.Gain); 
                }, cancellationToken);

                // Setup possible additional camera synchronization
                if (cameraSetup.IsSynchronizationActive)
                {
                    // This runs inside the try, so an exception from an unsupported mode also
                    // closes the cameras.
                    EnableCameraSynchronization(hsRecorderGroup);
                }
                else
                {
                    DisableCameraSynchronization(hsRecorderGroup);
                }
            }
            catch
            {
                // The cameras opened so far are closed before the failure is passed on.
                hsRecorderGroup.CloseCameras();
                throw;
            }

            // Registering comes last, so the application never holds a group whose setup failed.
            _app.SetHighSpeedRecorderGroup(hsRecorderGroup);
            Log.Info($"High-speed recorder opened for method [{request.MethodId}].");
            EventNotifier.Publish(new HighSpeedRecorderInitializedNotification(request.MethodId, request.Is3D));
        }

        private void EnableCameraSynchronization(HighSpeedRecorderGroup hsRecorderGroup)
        {
            // Settings are read fresh on each initialization, with defaults when nothing is
            // stored.
            var settings = _settingsRepository.TryLoad() ?? new GlobalCameraSettings();

            if (settings.SynchronizationMode == SynchronizationMode.MasterSecondary)
            {
                // Master / Secondary needs at least two recorders and a master camera id.
                // Otherwise synchronization is disabled and initialization goes on.
                if (hsRecorderGroup.RecorderCount < 2)
                {
                    Log.Info("Master / Secondary synchronization selected, but at least two cameras must be used.");
                    DisableCameraSynchronization(hsRecorderGroup);
                    return;
                }

                if (settings.MasterCameraId == null)
                {
                    Log.Info("Master / Secondary synchronization selected, but MasterCameraId is not specified.");
                    DisableCameraSynchronization(hsRecorderGroup);
                    return;
                }

                // The high-speed variant also passes the inversion of the input high-speed signal
                // and of the output high-speed trigger.
                hsRecorderGroup.EnableMasterSecondary(
                    settings.InputPinPortNumber, settings.InvertInputHighSpeedSignal, 
                    settings.OutputPinPortNumber, settings.InvertOutputSignal, settings.InvertOutputHighSpeedTrigger, settings.TriggerOnFallingEdge,
                    settings.MasterCameraId);
                Log.Info($"Master / Secondary synchronization of high-speed camera group is enabled.");
            }
            else if (settings.SynchronizationMode == SynchronizationMode.ExternalTrigger)
            {
                hsRecorderGroup.EnableExternalSynchronization(
                    settings.InputPinPortNumber, settings.InvertInputHighSpeedSignal, settings.TriggerOnFallingEdge);
                Log.Info($"External synchronization of high-speed camera group is enabled.");
            }
            else
            {
                // An unhandled synchronization mode throws, and Handle then closes the cameras
                // before rethrowing.
                throw new ArgumentOutOfRangeException();
            }
        }

        private static void DisableCameraSynchronization(HighSpeedRecorderGroup hsRecorderGroup)
        {
            hsRecorderGroup.DisableSynchronization();
            Log.Info($"High-speed camera synchronization is disabled.");
        }
    }
}
