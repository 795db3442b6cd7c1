/*
 * Opens a realtime method and brings up the cameras and input devices it needs. Before anything
 * changes, it checks that no method is open, that the realtime and any 3D licenses are present,
 * and that the method's own license and calibration are loaded. It also checks that every camera
 * the calibration names is available, and it optionally changes the distance to the measuring
 * plane. The app then opens the method. Cameras are opened or reused, started with optional
 * synchronization and anti-aliasing if not already running, and input devices are started. Any
 * exception in that phase stops the cameras, closes the method and clears the camera manager
 * before it is rethrown. On success, `PostOpenMethod` runs, and the opened notification carries
 * the camera-sync error text and the list of devices that failed to start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Cameras.Commands;
using Privenex.Application.Common.Services;
using Privenex.Application.Devices.Commands;
using Privenex.Application.Measurement.Commands;
using Privenex.Application.Methods.Dtos;
using Privenex.Application.Requests.Cameras.Commands;
using Privenex.Application.Requests.Cameras.Notifications;
using Privenex.Application.Requests.Devices.Commands;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Notifications;
using Privenex.Application.Requests.Resources;
using Privenex.Domain.Cameras;
using Privenex.Domain.Calibrations;
using Privenex.Domain;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Repositories;
using Privenex.Domain.Settings;
using Privenex.Infrastructure;
using Privenex.Services.Accounts;
using Sentinel.Licensing;
using Utility.QueueableRequest;
using Utils.Logger;
using Utils.Common.Extensions;

namespace Privenex.Application.Methods.Commands
{
    /// <summary>
    /// Handles method open.
    /// </summary>
    public partial class OpenMethodHandler : OpenMethodHandlerBase, IQueueableRequestHandler<OpenMethodCommand>
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof (OpenMethodHandler));

        private readonly IDomainApp _app;
        private readonly ILoginService _loginService;
        private readonly ICameraGroupManagerFactory _cameraManagerFactory;
        private readonly ILicenseManager _licenseManager;
        private readonly IDisplayCoordinatesMapperFactory _displayCoordinatesMapperFactory;
        private readonly ISettingsRepository<GeneralSettings> _settingsRepository;
        private readonly ISettingsRepository<GlobalCameraSettings> _cameraSettingsRepository;
        /// <summary>
        /// Both handlers are held as concrete instances, and their `Handle` methods are called
        /// directly from this handler.
        /// </summary>
        private readonly StartActiveInputDevicesHandler _startActiveInputDevicesHandler;
        private readonly EnableCameraSynchronizationHandler _enableCameraSynchronizationHandler;

        /// <summary>
        /// Constructor for <see cref="OpenMethodHandler"/>.
        /// </summary>
        public OpenMethodHandler(
            IDomainApp app,
            ILoginService loginService,
            ICameraGroupManagerFactory cameraManagerFactory,
            ILicenseManager licenseManager,
            IRealtimeMethod2dRepository realtimeMethod2dRepository,
            IRealtimeMethod3dRepository realtimeMethod3dRepository,
            IOfflineMethod2dRepository offlineMethod2dRepository,
            IOfflineMethod3dRepository offlineMethod3dRepository,
            IDisplayCoordinatesMapperFactory displayCoordinatesMapperFactory,
            IProbeIdGeneratorServiceInternal probeIdGeneratorService,
            ISettingsRepository<GeneralSettings> settingsRepository,
            ISettingsRepository<GlobalCameraSettings> cameraSettingsRepository,
            StartActiveInputDevicesHandler startActiveInputDevicesHandler,
            EnableCameraSynchronizationHandler enableCameraSynchronizationHandler)
            : base(
                realtimeMethod2dRepository,
                realtimeMethod3dRepository,
                offlineMethod2dRepository,
                offlineMethod3dRepository,
                probeIdGeneratorService)
        {
            _app = app;
            _loginService = loginService;
            _cameraManagerFactory = cameraManagerFactory;
            _licenseManager = licenseManager;
            _displayCoordinatesMapperFactory = displayCoordinatesMapperFactory;
            _settingsRepository = settingsRepository;
            _cameraSettingsRepository = cameraSettingsRepository;
            _startActiveInputDevicesHandler = startActiveInputDevicesHandler;
            _enableCameraSynchronizationHandler = enableCameraSynchronizationHandler;
        }

        /// <inheritdoc/>
        public async Task Handle(OpenMethodCommand request, CancellationToken ct)
        {
            Log.Info($"Opening method '{request.MethodName}'...");

            // Only one method can be open at a time, so the caller has to close the current one
            // first.
            if (_app.Method != null)
                throw new InvalidOperationException("Currently open method must be closed before.");

            // Real-time measurement is needed for every method. 3D methods additionally need
            // Measurement3D.
            if (!_licenseManager.IsFeatureAvailable(Feature.MeasurementRealTime))
                throw new NotSupportedException("This method is not supported by the current license. Real-time measurement feature is requested.");

            if (request.Is3dMethod && !_licenseManager.IsFeatureAvailable(Feature.Measurement3D))
                throw new NotSupportedException("This method is not supported by the current license. 3D license is required.");

            // Users who are not admins get the method read-only. The same flag goes into both
            // notifications.
            bool asReadOnly = !_loginService.IsAdminLoggedIn;
            RealtimeMethod method = LoadRealtimeMethod(request.MethodName, request.Is3dMethod, asReadOnly);

            // Check license.
            if (!method.CheckLicenseOnLoaded(_licenseManager))
                throw new NotSupportedException("This method is not supported by the current license.");

            // The calibration info supplies the camera ids checked below and used later to open
            // the camera group.
            CalibrationInfoBase calibrationInfo = method.MethodConfig.GetCalibrationInfo();
            if (calibrationInfo == null)
                throw new InvalidOperationException("The calibration is not loaded for this method.");

            // Modify the distance to measuring plane if required.
            AdjustDistanceToMeasuringPlaneIfRequired(
                request.DistanceToMeasuringPlane,
                request.PlaneOffsetType,
                method,
                _displayCoordinatesMapperFactory);

            // Check if all cameras of the method calibration exist.
            List<string> availableCameraIds = _app.AvailableCameras.Select(cam => cam.Id).ToList();
            // `Except` leaves the calibration cameras that are missing from the available list.
            // For example, calibration {A,B} with available {A,C} leaves {B}, so the open fails.
            // Extra available cameras are ignored.
            if (calibrationInfo.CameraIds.Except(availableCameraIds).Any())
                throw new InvalidOperationException(Strings.CannotOpenMethod);

            // Published after all validation. Every failure above throws before any notification
            // goes out.
            EventNotifier.Publish(new MethodRealTimeOpeningNotification(request.MethodName, asReadOnly, request.Is3dMethod));

            // The method is opened before the camera phase because `OpenCamerasForMethod` reads it
            // from `_app.Method`. That is also why the catch block has to close it again.
            _app.OpenMethod(method);

            // An empty string means no synchronization error. It stays empty when cameras are
            // already running or synchronization is inactive.
            string cameraSyncError = string.Empty;
            IReadOnlyList<string> startInputFailedDevices;

            try
            {
                // Open associated cameras if they are not yet open.
                await OpenCamerasForMethod().ConfigureAwait(false);

                if (_app.CameraManager == null)
                    throw new InvalidOperationException("Cameras must be open.");
                if (_app.Method == null)
                    throw new InvalidOperationException("Method must be open.");

                // If the camera group is already running, neither synchronization nor start-up is
                // repeated, and the sync error stays empty.
                if (!_app.CameraManager.IsCameraRunning)
                    cameraSyncError = await StartCameras(method.CameraSetup, ct).ConfigureAwait(false);

                // Devices that fail to start are returned as a list of names, not thrown, and are
                // passed on in the opened notification.
                startInputFailedDevices = await StartActiveInputDevicesAsync(ct).ConfigureAwait(false);

                EventNotifier.Publish(new CameraGroupOpenedNotification());
            }
            catch (Exception)
            {
                // The manager exists only if the camera group was registered, so stopping is
                // guarded. The camera manager is cleared even if it was reused rather than created
                // by this call, and then the original exception is rethrown.
                if (_app.CameraManager != null)
                    _app.CameraManager.StopCameras();
                _app.CloseMethod();
                _app.SetCameraManager(null);
                throw;
            }

            // Reached only when the camera and device phase completed without an exception.
            bool wasInAutoInputDiagnosisOutOfSync = PostOpenMethod(method);

            bool remotely = request is OpenMethodRemotely;

            EventNotifier.Publish(new MethodRealTimeOpenedNotification(method.Id, asReadOnly, request.Is3dMethod,wasInAutoInputDiagnosisOutOfSync, remotely, cameraSyncError, startInputFailedDevices));
        }

        /// <summary>
        /// Ensures the app has a camera group matching the open method's calibration. If there is
        /// none, it creates, opens and registers one. If there is one, it must hold exactly the
        /// calibration's cameras in the same order.
        /// </summary>
        private async Task OpenCamerasForMethod()
        {
            Method? method = _app.Method;
            if (method == null)
                throw new InvalidOperationException("Method must be opened.");

            CalibrationInfoBase? calibration = method.MethodConfig.GetCalibrationInfo();
            if (calibration == null)
                throw new InvalidOperationException("Calibration not loaded for project.");

            // Open all required cameras.
            if (_app.CameraManager == null)
            {
                // The new group covers only the calibration's camera ids.
                ICameraGroupManager cameraManager = _cameraManagerFactory.Create(calibration.CameraIds);
                // Missing saved settings fall back to default-constructed settings objects.
                GeneralSettings generalSettings = _settingsRepository.TryLoad() ?? new GeneralSettings();
                GlobalCameraSettings cameraSettings = _cameraSettingsRepository.TryLoad() ?? new GlobalCameraSettings();
                await cameraManager.OpenCameras(generalSettings.VerboseLogging, cameraSettings.LoadDefaultUserSet)
                    .ConfigureAwait(false);
                // The manager is registered only after `OpenCameras` succeeds. If opening throws,
                // `_app.CameraManager` stays null and the caller's cleanup skips stopping cameras.
                _app.SetCameraManager(cameraManager);
            }
            else
            {
                // The counts must match first so that the index loop below cannot run past the
                // open cameras.
                if (_app.CameraManager.Cameras.Count != calibration.CameraIds.Count)
                    throw new InvalidOperationException("All cameras must be closed before.");

                // The comparison is by position. Open cameras [A,B] against calibration [B,A]
                // throws even though the sets are equal.
                for (int i = 0; i < calibration.CameraIds.Count; i++)
                    if (_app.CameraManager.Cameras[i].Id != calibration.CameraIds[i])
                        throw new InvalidOperationException("All cameras must be closed before.");
            }
        }

        /// <summary>
        /// Starts the open camera group for the given setup and returns the synchronization error
        /// text, which is empty when there is none or when synchronization is off.
        /// </summary>
        private async Task<string> StartCameras(CameraSetup cameraSetup, CancellationToken ct)
        {
            if (cameraSetup == null)
                throw new ArgumentNullException(nameof(cameraSetup));

            if (_app.CameraManager == null)
                throw new InvalidOperationException("No camera is open.");

            string cameraSyncError = string.Empty;

            // Configure camera synchronization.
            if (cameraSetup.IsSynchronizationActive)
                cameraSyncError = await EnableCameraSynchronizationAsync(ct).ConfigureAwait(false);

            await StartAndConfigureCameras(cameraSetup, _app.CameraManager).ConfigureAwait(false);

            // Set Anti-Aliasing if enabled, or if supported so a disabled setup turns it off.
            if (cameraSetup.IsAntiAliasingEnabled || _app.CameraManager.IsAntiAliasingSupported)
                _app.CameraManager.SetAntiAliasing(cameraSetup.IsAntiAliasingEnabled);

            return cameraSyncError;
        }

        private async Task<string> EnableCameraSynchronizationAsync(CancellationToken ct)
        {
            // The handler's returned string is the sync error that ends up in the opened
            // notification.
            var command = new EnableCameraSynchronization();
            return await _enableCameraSynchronizationHandler.Handle(command, ct).ConfigureAwait(false);
        }

        private async Task<IReadOnlyList<string>> StartActiveInputDevicesAsync(CancellationToken ct)
        {
            var command = new StartActiveInputDevices();
            // The returned names are the devices that could not be started.
            return await _startActiveInputDevicesHandler.Handle(command, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Changes the method's distance to the measuring plane only when both a distance and an
        /// offset type are supplied. It then refreshes the 3D probe positions. This runs before the
        /// app opens the method, so a failure here leaves no method open.
        /// </summary>
        private static void AdjustDistanceToMeasuringPlaneIfRequired(
            decimal? distance,
            PlaneOffsetTypeDto? preferredPlaneOffsetTypeDto,
            Method method,
            IDisplayCoordinatesMapperFactory mapperFactory)
        {
            if (!distance.HasValue || !preferredPlaneOffsetTypeDto.HasValue)
                return; // No change required.

            // Converts the request's DTO enum to the domain `PlaneOffsetType`.
            PlaneOffsetType preferredPlaneOffsetType = preferredPlaneOffsetTypeDto.Value.ConvertTo<PlaneOffsetType>();
            method.MethodConfig.ChangeDistanceToMeasuringPlane(distance.Value, preferredPlaneOffsetType);

            // The config has already been changed when this runs. A false result rejects the whole
            // open, because at least one probe would map outside the image.
            bool success = ChangeDistanceToMeasuringPlaneHandlerBase.RefreshProbePosition3DIfNecessary(method, mapperFactory);
            if (!success)
                throw new InvalidOperationException(
                    $"Distance '{distance.Value}' to measuring plane of method '{method.Id}' cannot be change because at least one probe maps outside of image.");

            string info = $"Distance to measuring plane changed to {distance.Value}.";
            Log.Info(info);
        }
    }
}
