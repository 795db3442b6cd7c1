/*
 * Coordinates one open method, at most one running method computer and one of three mutually
 * exclusive camera sources, and gates camera work on license features. The usual call order is
 * EnumerateCameras, then SetCameraManager, then OpenMethod, then a Start call, then
 * RequestMeasurementStop, then CloseMethod. Each Start call asks a factory for a computer and
 * passes it callbacks. The stop callback and RequestMeasurementStop both clear MethodComputer
 * under one lock. Two completion sources let other code await the end of camera enumeration and of
 * output-device startup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privenex.Domain.Cameras;
using Privenex.Domain.Computation;
using Privenex.Domain.Inputs;
using Privenex.Domain.Methods;
using CameraLibrary.Common;
using CameraLibrary.Common.Dynamic;
using CameraLibrary.Common.HighSpeed;
using CameraLibrary.Common.ImageSource.RandomAccess;
using Utils.Logger;

namespace Privenex.Domain.Common
{
    internal sealed class DomainApp : IDomainApp
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(DomainApp));
        private readonly ICameraLibrary _cameraLibrary;
        private readonly IMethodComputerFactory _methodComputerFactory;
        private readonly IInputValuesProviderFactory _inputValuesProviderFactory;
        private readonly IRecordedImagesAccessorFactory _recordedImagesAccessorFactory;
        private readonly IOfflineImagePlayerRecorderSettingsFactory _recorderSettingsFactory;
        private readonly IAppFilePaths _appFilePaths;
        /// <summary>
        /// Checked for the real-time and high-speed features before any camera, recorder or
        /// real-time measurement work.
        /// </summary>
        private readonly Sentinel.Licensing.ILicenseManager _licenseManager;

        /// <summary>
        /// Completed by EnumerateCameras and exposed as EnumerateCamerasFinishedTask so callers can
        /// await enumeration. Later TrySetResult calls have no effect.
        /// </summary>
        private readonly TaskCompletionSource<bool> _enumerateCamerasFinishedTaskCompletionSource =
            new TaskCompletionSource<bool>();

        /// <summary>
        /// Completed only from outside, through SetStartActiveOutputDevicesTaskCompleted; nothing
        /// in this class waits on it.
        /// </summary>
        private readonly TaskCompletionSource<bool> _startActiveOutputDevicesFinishedTaskCompletionSource =
            new TaskCompletionSource<bool>();

        /// <summary>
        /// Shared by RequestMeasurementStop and by every stop callback built in the Start methods,
        /// so clearing MethodComputer and running onStopped never interleave.
        /// </summary>
        private readonly object _measurementStopLock = new object();

        public DomainApp(ICameraLibrary cameraLibrary,
            IMethodComputerFactory methodComputerFactory,
            IInputValuesProviderFactory inputValuesProviderFactory,
            IRecordedImagesAccessorFactory recordedImagesAccessorFactory,
            IOfflineImagePlayerRecorderSettingsFactory recorderSettingsFactory,
            IAppFilePaths appFilePaths,
            Sentinel.Licensing.ILicenseManager licenseManager)
        {
            _cameraLibrary = cameraLibrary ?? throw new ArgumentNullException(nameof(cameraLibrary));
            _methodComputerFactory =
                methodComputerFactory ?? throw new ArgumentNullException(nameof(methodComputerFactory));
            _inputValuesProviderFactory = inputValuesProviderFactory;
            _recordedImagesAccessorFactory = recordedImagesAccessorFactory;
            _recorderSettingsFactory = recorderSettingsFactory;
            _appFilePaths = appFilePaths ?? throw new ArgumentNullException(nameof(appFilePaths));
            _licenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));
        }

        /// <summary>
        /// Set only by SetCameraManager. Real-time start, pause and resume all require it.
        /// </summary>
        public ICameraGroupManager CameraManager { get; private set; }

        public DynamicRecorderGroup DynamicRecorderGroup { get; private set; }

        public HighSpeedRecorderGroup HighSpeedRecorderGroup { get; private set; }

        /// <summary>
        /// Each read re-queries the library and wraps every device in a new CameraDevice. Info set
        /// on one returned instance is therefore not seen through a later read.
        /// </summary>
        public IReadOnlyCollection<CameraDevice> AvailableCameras =>
            _cameraLibrary.AvailableCameras.Select(o => new CameraDevice(o)).ToList().AsReadOnly();

        /// <summary>
        /// Null when no method is open. Reopen, close and every Start call require it.
        /// </summary>
        public Method Method { get; private set; }

        /// <summary>
        /// Non-null while a measurement or import runs. It is cleared by RequestMeasurementStop or
        /// by that run's own stop callback.
        /// </summary>
        public IMethodComputer MethodComputer { get; private set; }

        public void OpenMethod(Method method)
        {
            // Only one method may be open at a time, so CloseMethod must run first.
            if (Method != null)
                throw new InvalidOperationException("Cannot open another method whilst another is open.");

            // An offline method receives its file paths and factories before it becomes current. A
            // null argument fails this type test and is rejected on the next line, leaving Method
            // unchanged.
            if (method is OfflineMethod offlineMethod)
                offlineMethod.Initialize(_appFilePaths, _recordedImagesAccessorFactory,
                    _inputValuesProviderFactory, _recorderSettingsFactory);

            Method = method ?? throw new ArgumentNullException(nameof(method));

            Log.Info($"Method [{method.Id}] opened.");
        }

        public void ReopenMethod(Method method)
        {
            if (Method == null)
                throw new InvalidOperationException("Cannot reopen method, no method open.");
            if (MethodComputer != null)
                throw new InvalidOperationException("Cannot reopen method, measurement is running.");
            // The replacement must match the current method in id, in being 3D or not, and in
            // concrete type; only its contents may differ.
            if (Method.Id != method.Id || Method.Is3D != method.Is3D || Method.GetType() != method.GetType())
                throw new InvalidOperationException("The input method does not match the current one.");

            // The old offline instance releases its resources before the new one is initialized
            // with the same dependencies.
            if (Method is OfflineMethod offlineMethod)
                offlineMethod.Release();

            Method = method;

            if (Method is OfflineMethod offlineMethod2)
                offlineMethod2.Initialize(_appFilePaths, _recordedImagesAccessorFactory,
                    _inputValuesProviderFactory, _recorderSettingsFactory);

            Log.Info($"Method [{method.Id}] reopened.");
        }

        public void CloseMethod()
        {
            if (Method == null)
                throw new InvalidOperationException("Cannot close method, no method open.");
            // Closing is refused while a computer exists; RequestMeasurementStop clears it first.
            if (MethodComputer != null)
                throw new InvalidOperationException("Cannot close method, measurement is running.");

            Log.Info($"Method [{Method.Id}] closed.");
            if (Method is OfflineMethod offlineMethod)
                offlineMethod.Release();
            Method = null;
        }

        public async Task StartRealtimeMeasurement(MeasurementMode mode, Action onStarted,
            Action<Exception> onStopped)
        {
            // The checks run in this order: method open, real-time kind, camera manager set, no
            // computer running, license present. The first failure throws and nothing is started.
            if (Method == null)
                throw new InvalidOperationException("Cannot start measurement, method not opened.");
            if (!(Method is RealtimeMethod realtimeMethod))
                throw new InvalidOperationException("Opened method is not a real-time method.");
            if (CameraManager == null)
                throw new InvalidOperationException("Camera is not running.");
            if (MethodComputer != null)
                throw new InvalidOperationException("Cannot start measurement, measurement is already running.");
            if (!_licenseManager.IsFeatureAvailable(Sentinel.Licensing.Feature.RealtimeMeasurement))
                throw new NotSupportedException("Real-time measurement license is required.");

            // Invoked by the computer when its reference is set. It reads the MethodComputer field
            // at that moment, so if a stop has already cleared the field the estimates stay as
            // they were.
            Action setMethodEstimates = () =>
            {
                UpdateMethodEstimatesFromComputer(MethodComputer, Method.MethodConfig, Method.ImageSetup);
                Log.Info($"Real-Time measurement of method [{Method.Id}] had its reference set.");
            };

            // May be called by the computer after RequestMeasurementStop has already cleared
            // MethodComputer. The field is cleared only while it still holds this computer, and
            // onStopped still runs.
            IMethodComputer computer = null;
            Action<Exception> releaseMethodComputer = ex =>
            {
                lock (_measurementStopLock)
                {
                    if (ReferenceEquals(MethodComputer, computer))
                        MethodComputer = null;
                    // onStopped runs while the lock is held, so RequestMeasurementStop and the
                    // other stop callbacks wait until the caller's handler returns.
                    onStopped(ex);
                    Log.Info($"Real-Time measurement of method [{realtimeMethod.Id}] stopped.");
                }
            };

            // The local and the field get the same instance once the factory completes. The
            // callbacks capture that local, which lets them tell their own computer from one
            // started later.
            MethodComputer = computer = await _methodComputerFactory.CreateRealtime(
                CameraManager, realtimeMethod, onStarted,
                setMethodEstimates, releaseMethodComputer, mode).ConfigureAwait(false);

            // The point count comes from the concrete MethodComputer type. If the field is already
            // null here, the message shows an empty count.
            Log.Info($"Real-Time measurement of method [{Method.Id}] started with {((MethodComputer)MethodComputer)?.TrackedPointCount} points.");
        }

        public async Task StartOfflineMeasurement(Action onStarted, Action<Exception> onStopped,
            IProgress<int> referenceProgress)
        {
            if (Method == null)
                throw new InvalidOperationException("Cannot start measurement, method not opened.");
            if (!(Method is OfflineMethod offlineMethod))
                throw new InvalidOperationException("Opened method is not an offline method.");
            if (MethodComputer != null)
                throw new InvalidOperationException("Cannot start measurement, measurement is already running.");

            // Wraps onStarted so that the start is logged only after the caller's handler has
            // returned.
            Action onComputationStarted = () =>
            {
                onStarted();
                Log.Info($"Offline measurement of method [{Method.Id}] started.");
            };

            Action setMethodEstimates = () =>
            {
                UpdateMethodEstimatesFromComputer(MethodComputer, Method.MethodConfig, Method.ImageSetup);
                Log.Info($"Offline measurement of method [{Method.Id}] had its reference set.");
            };

            // As for real-time, the field is cleared only while it still holds this computer.
            IMethodComputer computer = null;
            Action<Exception> releaseAndOnStopped = ex =>
            {
                lock (_measurementStopLock)
                {
                    if (ReferenceEquals(MethodComputer, computer))
                        MethodComputer = null;
                    onStopped(ex);
                    Log.Info($"Offline measurement of method [{offlineMethod.Id}] stopped.");
                }
            };

            MethodComputer = computer = await _methodComputerFactory.CreateOffline(offlineMethod,
                onComputationStarted, setMethodEstimates, releaseAndOnStopped,
                referenceProgress).ConfigureAwait(false);

            Log.Info($"Computing {((MethodComputer)MethodComputer)?.TrackedPointCount} points.");
        }
        
        /// <summary>
        /// Unlike the other Start methods, this one is synchronous, checks neither license nor
        /// cameras, and passes the factory no estimates callback.
        /// </summary>
        public void StartResultsImport(Action onStarted, Action<Exception> onStopped)
        {
            if (Method == null)
                throw new InvalidOperationException("Cannot start measurement, method not opened.");
            if (!(Method is OfflineMethod offlineMethod))
                throw new InvalidOperationException("Opened method is not an offline method.");
            if (MethodComputer != null)
                throw new InvalidOperationException("Cannot start measurement, measurement is already running.");

            Action onComputationStarted = () =>
            {
                onStarted();
                Log.Info($"Results import of method [{Method.Id}] started.");
            };

            // As for real-time, the field is cleared only while it still holds this computer.
            IMethodComputer computer = null;
            Action<Exception> releaseAndOnStopped = ex =>
            {
                lock (_measurementStopLock)
                {
                    if (ReferenceEquals(MethodComputer, computer))
                        MethodComputer = null;
                    onStopped(ex);
                    Log.Info($"Results import of method [{offlineMethod.Id}] stopped.");
                }
            };

            MethodComputer = computer = _methodComputerFactory.CreateImported(offlineMethod, 
                onComputationStarted, releaseAndOnStopped);

            // ResultsInfo may be null, and the message then has an empty path.
            Log.Info($"Importing computed results from {offlineMethod.ResultsInfo?.PointDataFilePath}.");
        }

        public void PauseRealtimeMeasurement()
        {
            if (CameraManager == null)
                throw new InvalidOperationException("Cannot pause recording without open cameras.");
            if (!(Method is RealtimeMethod))
                throw new InvalidOperationException("Method must be open.");
            if (!(MethodComputer is IRealtimeMethodComputer realtimeMethodComputer))
                throw new InvalidOperationException("Computation is not running.");

            // The computer is paused before recording. Recording is paused only when the manager
            // reports it is recording, so with recording off only the computer is paused.
            realtimeMethodComputer.Pause();
            if (CameraManager.IsRecording)
                CameraManager.PauseRecording();
        }

        public void ResumeRealtimeMeasurement()
        {
            if (CameraManager == null)
                throw new InvalidOperationException("Cannot pause recording without open cameras.");
            if (!(Method is RealtimeMethod))
                throw new InvalidOperationException("Method must be open.");
            if (!(MethodComputer is IRealtimeMethodComputer realtimeMethodComputer))
                throw new InvalidOperationException("Computation is not running.");

            // Resuming mirrors pausing: the computer resumes first, then recording, only if the
            // manager is recording.
            realtimeMethodComputer.Resume();
            if (CameraManager.IsRecording)
                CameraManager.ResumeRecording();
        }

        public void RequestMeasurementStop()
        {
            // Only a missing method throws. With a method open and nothing running, the call
            // returns quietly.
            if (Method == null)
                throw new InvalidOperationException("Cannot stop measurement, method not opened.");

            lock (_measurementStopLock)
            {
                if (MethodComputer == null)
                    return;

                IMethodComputer copy = MethodComputer;
                // The field is cleared before RequestStop, so the computer's own stop callback
                // finds a different value and leaves the field alone. A new Start call also passes
                // its running-computer check at once.
                MethodComputer = null;
                // RequestStop runs inside the lock. C# locks are reentrant, so a stop callback
                // raised synchronously on this thread can still enter the lock.
                copy.RequestStop();

                Log.Info("Stopping measurement (request)...");
            }
        }

        public void EnumerateCameras(CameraTypes initializedCameraTypes, IEnumerable<DemoCamera> demoCameras)
        {
            if (demoCameras == null)
                throw new ArgumentNullException(nameof(demoCameras));

            // Without the real-time license this returns before enumerating, and the enumeration
            // task is left incomplete.
            if (!_licenseManager.IsFeatureAvailable(Sentinel.Licensing.Feature.RealtimeMeasurement))
            {
                Log.Warn("Camera enumeration is not supported by the current license. Real-time measurement feature is requested.");
                return;
            }
            var isHighSpeedCameraFeatureAvailable = _licenseManager.IsFeatureAvailable(Sentinel.Licensing.Feature.HighSpeedCamera);
            // Without the high-speed license, the XimeaDevice flag is cleared from the requested
            // set rather than failing the call. For example, that flag combined with one other
            // type enumerates only the other type.
            if (initializedCameraTypes.HasFlag(CameraTypes.XimeaDevice) && !isHighSpeedCameraFeatureAvailable)
            {
                Log.Warn("XIMEA cameras are not supported by the current license. High-speed camera feature is requested.");
                initializedCameraTypes &= ~CameraTypes.XimeaDevice;
            }

            _cameraLibrary.EnumerateCameras(initializedCameraTypes);

            // This snapshot is taken before any demo camera is added. Each demo camera is
            // therefore compared only against enumerated devices, not against earlier demo
            // entries.
            var addedDeviceIds = _cameraLibrary.AvailableCameras.ToList();

            foreach (DemoCamera demoCamera in demoCameras)
            {
                // A demo camera whose Id matches an enumerated device is skipped with a warning;
                // it does not replace the device.
                if (addedDeviceIds.Exists(cam => cam.Id == demoCamera.Id))
                {
                    Log.Warn($"Not adding demo camera {demoCamera}, camera with same id already present.");
                    continue;
                }

                // Each demo camera is added on its own, so one failure is logged and the loop goes
                // on to the next.
                try
                {
                    _cameraLibrary.AddFolderCamera(demoCamera.Id,
                        demoCamera.ImageFolder, demoCamera.ImageFileMask, demoCamera.PlayStyle,
                        demoCamera.CachedImageCount);
                }
                catch (Exception ex)
                {
                    Log.Warn($"Failed to add demo camera {demoCamera}", ex);
                }
            }

            // Completes even when some demo cameras were skipped or failed to add.
            _enumerateCamerasFinishedTaskCompletionSource.TrySetResult(true);
        }

        public Task EnumerateCamerasFinishedTask => _enumerateCamerasFinishedTaskCompletionSource.Task;

        public void SetStartActiveOutputDevicesTaskCompleted()
        {
            _startActiveOutputDevicesFinishedTaskCompletionSource.TrySetResult(true);
        }

        public Task StartActiveOutputDevicesFinishedTask =>
            _startActiveOutputDevicesFinishedTaskCompletionSource.Task;

        public void SetCameraManager(ICameraGroupManager cameraManager)
        {
            // The license is checked first, then the other two sources must be unset. The previous
            // manager is released before the new one is stored, so passing null releases and
            // clears it.
            if (!_licenseManager.IsFeatureAvailable(Sentinel.Licensing.Feature.RealtimeMeasurement))
                throw new NotSupportedException("CameraManager is not supported by the current license. Real-time measurement feature is required.");

            if (DynamicRecorderGroup != null)
                throw new InvalidOperationException("CameraManager cannot be used when DynamicRecorderGroup is in use.");
            if (HighSpeedRecorderGroup != null)
                throw new InvalidOperationException("CameraManager cannot be used when HighSpeedRecorderGroup is in use.");

            CameraManager?.Release();
            CameraManager = cameraManager;
        }

        public void SetDynamicRecorderGroup(DynamicRecorderGroup dynamicRecorderGroup)
        {
            // Follows the same exclusivity rule as SetCameraManager but is gated on the high-speed
            // license. The previous group is disposed rather than released.
            if (!_licenseManager.IsFeatureAvailable(Sentinel.Licensing.Feature.HighSpeedCamera))
                throw new NotSupportedException("DynamicRecorderGroup is not supported by the current license. High-speed feature is required.");

            if (CameraManager != null)
                throw new InvalidOperationException("DynamicRecorderGroup cannot be used when CameraManager is in use.");
            if (HighSpeedRecorderGroup != null)
                throw new InvalidOperationException("DynamicRecorderGroup cannot be used when HighSpeedRecorderGroup is in use.");

            DynamicRecorderGroup?.Dispose();
            DynamicRecorderGroup = dynamicRecorderGroup;
        }

        public void SetHighSpeedRecorderGroup(HighSpeedRecorderGroup highSpeedRecorderGroup)
        {
            // Mirrors SetDynamicRecorderGroup with the roles of the two recorder groups swapped.
            if (!_licenseManager.IsFeatureAvailable(Sentinel.Licensing.Feature.HighSpeedCamera))
                throw new NotSupportedException("HighSpeedRecorderGroup is not supported by the current license. High-speed feature is required.");

            if (CameraManager != null)
                throw new InvalidOperationException("HighSpeedRecorderGroup cannot be used when CameraManager is in use.");
            if (DynamicRecorderGroup != null)
                throw new InvalidOperationException("HighSpeedRecorderGroup cannot be used when DynamicRecorderGroup is in use.");

            HighSpeedRecorderGroup?.Dispose();
            HighSpeedRecorderGroup = highSpeedRecorderGroup;
        }

        public void Dispose()
        {
            Log.Debug("Disposing DomainApp...");

            // The camera manager is released before the camera library itself.
            CameraManager?.Release();
            _cameraLibrary.Release();

            Log.Debug("DomainApp disposed.");
        }

        private static void UpdateMethodEstimatesFromComputer(IMethodComputer methodComputer, IMethodConfig methodConfig, ImageSetup imageSetup)
        {
            // Only 3D configurations take stereo estimates; any other configuration returns
            // unchanged.
            if (!(methodConfig is MethodConfig3D config))
                return;

            // The regions of interest of each stereo camera pair come from the image setup; the
            // second output is discarded.
            config.ExtractCameraPairRoIs(imageSetup, out var stereoRoIs, out _);
            // A null computer, as after a stop has cleared the field, or a null result leaves the
            // stored StereoEstimateData untouched. Otherwise it is replaced with one built from
            // the returned estimates.
            var stereoEsts = methodComputer?.GetUsedStereoEstimates(stereoRoIs);
            if (stereoEsts != null)
                config.StereoEstimateData = new StereoEstimateData(stereoEsts);
        }
    }
}
