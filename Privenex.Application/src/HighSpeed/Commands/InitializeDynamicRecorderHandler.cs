/*
 * Opens a dynamic recorder group for a stored realtime method and registers it with the
 * application. Handle first requires that no method, camera manager or dynamic group is active. It
 * then loads the method from the 2D or 3D repository, takes the camera ids from its calibration
 * info and takes shutters, AoIs and gain from its camera setup. The cameras are opened on a worker
 * thread, after which synchronization is enabled or disabled. Only when all of this succeeds is
 * the group stored and the initialization notification published; any failure closes the cameras
 * and rethrows. Synchronization reads the global camera settings and falls back to defaults when
 * none are stored.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CameraLibrary.Common.Dynamic;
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
    public class InitializeDynamicRecorderHandler : IQueueableRequestHandler<InitializeDynamicRecorder>
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(InitializeDynamicRecorderHandler));

        private readonly IDomainApp _app;
        private readonly IDynamicRecorderGroupFactory _recorderGroupFactory;
        /// <summary>
        /// The 2D and 3D repositories are kept through the shared base interface, so Handle can
        /// pick one by request.Is3D.
        /// </summary>
        private readonly IRealtimeMethodRepository _realtimeMethod2dRepository;
        private readonly IRealtimeMethodRepository _realtimeMethod3dRepository;
        private readonly ISettingsRepository<GlobalCameraSettings> _settingsRepository;

        /// <inheritdoc/> 
        public InitializeDynamicRecorderHandler(IDomainApp app, IDynamicRecorderGroupFactory recorderGroupFactory, 
            IRealtimeMethod2dRepository realtimeMethod2dRepository, IRealtimeMethod3dRepository realtimeMethod3dRepository, 
            ISettingsRepository<GlobalCameraSettings> settingsRepository)
        {
            _app = app;
            _recorderGroupFactory = recorderGroupFactory;
            _realtimeMethod2dRepository = realtimeMethod2dRepository;
            _realtimeMethod3dRepository = realtimeMethod3dRepository;
            _settingsRepository = settingsRepository;
        }

        /// <inheritdoc/> 
        public async Task Handle(InitializeDynamicRecorder request, CancellationToken cancellationToken)
        {
            // The three state checks run before anything is loaded or opened, so a rejected
            // request leaves the application unchanged.
            if (_app.Method != null)
            {
                throw new InvalidOperationException("Method must be closed.");
            }

            if (_app.CameraManager != null)
            {
                throw new InvalidOperationException("All cameras must be closed before.");
            }

            if (_app.DynamicRecorderGroup != null)
            {
                throw new InvalidOperationException("DynamicRecorderGroup is already initialized.");
            }

            // Load Method
            var repo = request.Is3D ? _realtimeMethod3dRepository : _realtimeMethod2dRepository;
            // Checking Contains first means an unknown id produces an ArgumentException that names
            // it, instead of whatever failure Load would raise.
            if (!repo.Contains(request.MethodId))
            {
                throw new ArgumentException($"Requested method '{request.MethodId}' has not been found.");
            }
            RealtimeMethod method = repo.Load(request.MethodId);
            CalibrationInfoBase calibrationInfo = method.MethodConfig.GetCalibrationInfo();
            // The calibration info supplies the camera ids for the group, so the group cannot be
            // created without it.
            if (calibrationInfo == null)
            {
                throw new InvalidOperationException("Calibration must be already loaded.");
            }
            CameraSetup cameraSetup = method.CameraSetup;

            IReadOnlyList<Rectangle2I> aois = cameraSetup.AoIs;
            IReadOnlyList<double> shutters = cameraSetup.ShutterMs;
            DynamicRecorderGroup dynamicRecorderGroup = _recorderGroupFactory.Create(calibrationInfo.CameraIds);
            try
            {
                // The token only prevents the work from starting. Once OpenCameras runs, it is not
                // interrupted. A cancel before the start throws here and reaches the catch block,
                // which closes the cameras.
                await Task.Run(() => 
                { 
                    dynamicRecorderGroup.OpenCameras(shutters, aois, cameraSetup.Gain);
                }, cancellationToken);

                // Setup possible additional camera synchronization
                if (cameraSetup.IsSynchronizationActive)
                {
                    // EnableCameraSynchronization runs inside the try, so an unsupported
                    // synchronization mode also leads to the cameras being closed.
                    EnableCameraSynchronization(dynamicRecorderGroup);
                }
                else
                {
                    DisableCameraSynchronization(dynamicRecorderGroup);
                }
            }
            catch
            {
                // The cameras opened so far are closed before the failure is passed on.
                dynamicRecorderGroup.CloseCameras();
                // A bare throw rethrows the original exception with its stack trace.
                throw;
            }

            // The group is registered only after opening and synchronization both succeed, so a
            // failed request never leaves a half-initialized group in the application.
            _app.SetDynamicRecorderGroup(dynamicRecorderGroup);
            Log.Info($"Dynamic recorder opened for method [{request.MethodId}].");
            EventNotifier.Publish(new DynamicRecorderInitializedNotification(request.MethodId, request.Is3D));
        }

        private void EnableCameraSynchronization(DynamicRecorderGroup dynamicRecorderGroup)
        {
            // When no settings are stored, a default GlobalCameraSettings instance decides the
            // mode.
            var settings = _settingsRepository.TryLoad() ?? new GlobalCameraSettings();

            // Setup external trigger signal
            if (settings.SynchronizationMode == SynchronizationMode.MasterSecondary)
            {
                // Master / Secondary with a single camera, or without a master id, falls back to
                // disabled synchronization instead of failing.
                if (dynamicRecorderGroup.RecorderCount < 2)
                {
                    Log.Info("Master / Secondary synchronization selected, but at least two cameras must be used.");
                    DisableCameraSynchronization(dynamicRecorderGroup);
                    return;
                }

                if (settings.MasterCameraId == null)
                {
                    Log.Info("Master / Secondary synchronization selected, but MasterCameraId is not specified.");
                    DisableCameraSynchronization(dynamicRecorderGroup);
                    return;
                }

                dynamicRecorderGroup.EnableMasterSecondary(
                    settings.InputPinPortNumber, settings.TriggerOnFallingEdge, 
                    settings.OutputPinPortNumber, settings.InvertOutputSignal, 
                    settings.MasterCameraId);
                Log.Info($"Master / Secondary synchronization of dynamic camera group is enabled.");
            }
            else if (settings.SynchronizationMode == SynchronizationMode.ExternalTrigger)
            {
                dynamicRecorderGroup.EnableExternalTrigger(
                    settings.InputPinPortNumber, settings.TriggerOnFallingEdge);
                Log.Info($"External synchronization of dynamic camera group is enabled.");
            }
            else
            {
                // Any mode other than the two handled ones throws. The catch block in Handle then
                // closes the cameras and passes the exception on.
                throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// This is also the fallback for incomplete Master / Secondary settings.
        /// </summary>
        private static void DisableCameraSynchronization(DynamicRecorderGroup dynamicRecorderGroup)
        {
            dynamicRecorderGroup.DisableSynchronization();
            Log.Info($"Dynamic camera synchronization is disabled.");
        }
    }
}
