/*
 * Starts a realtime measurement after checking that a realtime method is open, no computation or
 * recording is active, and every input and output device the method uses is running. It then turns
 * on lights, waits for the configured settle time, sets the shutter, resets camera image data and
 * prepares recording for the chosen mode before asking the domain app to start. One cleanup path,
 * OnExceptionOccurred followed by OnMeasurementStopped, runs on both failure routes: a failure
 * reported later through the app's completion callback, or an exception while starting. Derived
 * handlers call the protected Handle.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Privenex.Application.Common.Services;
using Privenex.Application.Measurement.Services;
using Privenex.Application.Requests.Devices.Notifications;
using Privenex.Application.Requests.Measurement.Notifications;
using Privenex.Domain.Cameras;
using Privenex.Domain.Common;
using Privenex.Domain.Computation;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.LightControl;
using Privenex.Domain.Methods;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Measurement;
using Privenex.Domain.Repositories;
using Privenex.Domain.Utilities;
using Privenex.Infrastructure;
using Privenex.Services.Accounts;
using CameraLibrary.Common.ImageSource;
using CameraLibrary.Common.ImageSource.PlayerRecorder;
using MoreLinq;
using Utils.Logger;

namespace Privenex.Application.Measurement.Commands;

public abstract class StartMeasurementHandlerBase
{
    private readonly ILogger _log;
    private readonly ILightControlDeviceManager _lightControlDeviceManager;
    private readonly ISettingsRepository<LightControlSettings> _settingsRepository;
    /// <summary>
    /// Two fields of the same interface type hold the 2D and 3D repositories; PrepareForRecording
    /// picks between them with method.Is3D.
    /// </summary>
    private readonly IOfflineMethodRepository _offlineMethod2dRepository;
    private readonly IOfflineMethodRepository _offlineMethod3dRepository;
    private readonly IRealtimeImagePlayerRecorderSettingsFactory _recorderSettingsFactory;
    private readonly IInputDevice[] _inputDevices;
    private readonly IOutputDevice[] _outputDevices;
    private readonly ILoginService _loginService;
    private readonly IFolderSizeCache _folderSizeCache;
    private readonly IRealtimeMeasurementNotificationService _notificationService;
    private readonly IAppFilePaths _appFilePaths;
    private readonly IBatchMeasurementController _batchMeasurementController;

    protected StartMeasurementHandlerBase(IDomainApp app,
        ILightControlDeviceManager lightControlDeviceManager,
        ISettingsRepository<LightControlSettings> settingsRepository,
        IOfflineMethod2dRepository offlineMethod2dRepository,
        IOfflineMethod3dRepository offlineMethod3dRepository,
        IRealtimeImagePlayerRecorderSettingsFactory recorderSettingsFactory,
        IInputDevice[] inputDevices, IOutputDevice[] outputDevices,
        ILoginService loginService,
        IFolderSizeCache folderSizeCache,
        IRealtimeMeasurementNotificationService notificationService,
        IAppFilePaths appFilePaths,
        IBatchMeasurementController batchMeasurementController)
    {
        // The logger is keyed on the runtime type, so log lines name the concrete derived handler.
        _log = LogManager.GetLogger(GetType());
        App = app;
        _lightControlDeviceManager = lightControlDeviceManager;
        _settingsRepository = settingsRepository;
        _offlineMethod2dRepository = offlineMethod2dRepository;
        _offlineMethod3dRepository = offlineMethod3dRepository;
        _recorderSettingsFactory = recorderSettingsFactory;
        _inputDevices = inputDevices;
        _outputDevices = outputDevices;
        _loginService = loginService;
        _folderSizeCache = folderSizeCache;
        _notificationService = notificationService;
        _appFilePaths = appFilePaths;
        _batchMeasurementController = batchMeasurementController;
    }

    protected IDomainApp App { get; }

    protected async Task Handle()
    {
        if (App.Method is not RealtimeMethod method)
        {
            throw new InvalidOperationException("Method must be open.");
        }

        if (App.MethodComputer != null)
        {
            throw new InvalidOperationException("Computation is already running.");
        }

        // DistinctBy keeps one value per device name, so each device is checked once. First throws
        // InvalidOperationException if a value names a device missing from the injected array.
        bool anyNotRunningInputDevice = method.InputValues
            .DistinctBy(item => item.Id.InputDeviceName) // remove duplicates
            .Any(item => _inputDevices.First(id => id.Name == item.Id.InputDeviceName).IsRunning == false);
        if (anyNotRunningInputDevice)
        {
            throw new InvalidOperationException("One of the associated input devices is not running.");
        }

        bool anyNotRunningOutputDevice = method.OutputValues
            .DistinctBy(item => item.Id.DeviceName) // remove duplicates
            .Any(item =>  _outputDevices.First(od => od.Name == item.Id.DeviceName).IsRunning == false);
        if (anyNotRunningOutputDevice)
        {
            throw new InvalidOperationException("One of the associated output devices is not running.");
        }

        var cam = App.CameraManager;
        if (cam == null)
        {
            throw new InvalidOperationException("Cannot start measurement without open cameras.");
        }

        if (cam.IsRecording)
        {
            throw new InvalidOperationException("Recording of buffered images is still running.");
        }

        // Missing stored settings fall back to a default instance, so the wait times below always
        // have values.
        LightControlSettings settings = _settingsRepository.TryLoad() ?? new LightControlSettings();

        _notificationService.NotifyStarting();

        try
        {
            // Lights are switched on before the shutter is set. With a manual shutter the wait
            // comes before the light-state notification; with auto shutter the wait comes after
            // auto shutter is enabled, and only if lights are connected.
            if (_lightControlDeviceManager.IsAnyConnected())
            {
                _lightControlDeviceManager.SetStateToAll(true);
                if (method.CameraSetup.IsAutoShutterEnabled == false)
                {
                    await Task.Delay(settings.WaitBeforeStartWithManualShutterMs).ConfigureAwait(false);
                }
                EventNotifier.Publish(new LightStateChangedNotification(true));
            }

            if (method.CameraSetup.IsAutoShutterEnabled)
            {
                cam.SetAutoShutter(true);
                if (_lightControlDeviceManager.IsAnyConnected())
                {
                    await Task.Delay(settings.WaitBeforeStartWithAutoShutterMs).ConfigureAwait(false);
                }
            }

            // Clearing stale image data and enabling test mode come before recording is prepared,
            // so the measurement starts from fresh frames.
            cam.ResetNewImageData();
            cam.EnableTest();

            // Only an admin session can use the method's configured recording mode; every other
            // session measures without recording.
            RecordingMode recordingMode = _loginService.IsAdminLoggedIn
                ? method.MeasurementConfig.RecordingMode
                : RecordingMode.Off;

            PrepareForRecording(recordingMode, method, cam);

            MeasurementMode mode = recordingMode == RecordingMode.Off
                ? MeasurementMode.Run
                : MeasurementMode.RunWithRecording;
            // The second callback runs when the measurement ends. ex is null on a normal stop. On
            // failure it first stops or reports recording, then always restores lights, test mode
            // and shutter, and publishes the failure last.
            await App.StartRealtimeMeasurement(mode, () => _notificationService.NotifyStarted(),
                    ex =>
                    {
                        if (ex != null)
                        {
                            OnExceptionOccurred(cam);
                        }

                        OnMeasurementStopped(cam, method);

                        if (ex != null)
                        {
                            EventNotifier.Publish(new MeasurementFailedNotification(ex));
                        }
                    })
                .ConfigureAwait(false);

            // Batch computing is activated only after the start call has returned without
            // throwing.
            if (method.MeasurementConfig.IsBatchComputingModeEnabled)
            {
                _batchMeasurementController.Activate();
            }
        }
        catch (Exception)
        {
            // This is the same cleanup as the failure callback, but the exception is rethrown to
            // the caller instead of being published as a notification.
            OnExceptionOccurred(cam);
            OnMeasurementStopped(cam, method);
            throw;
        }
    }

    /// <summary>
    /// Sends the stopping notice, then ends any active recording. The "recording stopped" notice is
    /// sent either by the stop-recording callback or at once, so it is raised once on both
    /// branches.
    /// </summary>
    private void OnExceptionOccurred(ICameraGroupManager cam)
    {
        _notificationService.NotifyStopping();

        if (cam.IsRecording)
        {
            cam.StopRecording(() => _notificationService.NotifyRecordingStopped());
        }
        else
        {
            _notificationService.NotifyRecordingStopped();
        }
    }

    /// <summary>
    /// The finally block makes sure the computation-stopped notice is sent even if switching
    /// lights, test mode or shutter throws.
    /// </summary>
    private void OnMeasurementStopped(ICameraGroupManager cam, RealtimeMethod method)
    {
        try
        {
            if (_lightControlDeviceManager.IsAnyConnected())
            {
                _lightControlDeviceManager.SetStateToAll(false);
                EventNotifier.Publish(new LightStateChangedNotification(false));
            }

            cam.DisableTest();

            // Auto shutter is turned off and the method's fixed ShutterMs is applied again,
            // undoing what Handle enabled.
            if (method.CameraSetup.IsAutoShutterEnabled)
            {
                cam.SetAutoShutter(false);
                cam.SetShutter(method.CameraSetup.ShutterMs);
            }
        }
        finally
        {
            _notificationService.NotifyComputationStopped();
        }
    }

    private void PrepareForRecording(RecordingMode recordingMode, RealtimeMethod method, ICameraGroupManager cam)
    {
        if (recordingMode == RecordingMode.Off)
        {
            // With recording off, the method's working directory is cleared by passing null.
            method.ChangeWorkingDirectory(null);
        }
        else
        {
            IOfflineMethodRepository repository = method.Is3D ? _offlineMethod3dRepository : _offlineMethod2dRepository;
            IRecordRepository recordRepository = repository.CreateRecordRepository(method.Id);

            // The folder is chosen before the recorder settings are built, because those settings
            // are created for that folder.
            string recordedDataFolder = GetRecordedDataFolder(recordingMode, recordRepository, _appFilePaths);

            IImagePlayerRecorderSettings recorderSettings = _recorderSettingsFactory
                .Create(recordedDataFolder, cam, method);

            method.ChangeWorkingDirectory(recordedDataFolder);
            cam.ChangeWorkingDirectory(recorderSettings);

            // PostProcessing also saves a shallow offline copy of the method into the record
            // folder before recording begins.
            if (recordingMode == RecordingMode.PostProcessing)
            {
                OfflineMethod offlineMethod = method.ToShallowOfflineMethod(recordedDataFolder);
                recordRepository.Save(offlineMethod);
            }

            cam.StartRecording();
            // The cache entry for the recording folder is invalidated because recording will
            // change its size.
            _folderSizeCache.InvalidateFolder(recordedDataFolder);
            _log.Info($"Saving buffer size [{recorderSettings.BufferSize}] will be used for recording.");
        }

        // The temporary in-memory folder is deleted in every mode except Temporary, which writes
        // into that same folder.
        if (recordingMode != RecordingMode.Temporary)
        {
            // The delete is recursive, and the cache entry is invalidated afterwards so the size
            // is recalculated.
            if (System.IO.Directory.Exists(_appFilePaths.TempMeasurementImageDataFolder))
            {
                System.IO.Directory.Delete(_appFilePaths.TempMeasurementImageDataFolder, true);
                _folderSizeCache.InvalidateFolder(_appFilePaths.TempMeasurementImageDataFolder);
            }
        }
    }

    /// <summary>
    /// Off has no folder and must not reach this point, because PrepareForRecording handles it
    /// before calling.
    /// </summary>
    private static string GetRecordedDataFolder(RecordingMode recordingMode, IRecordRepository repository, IAppFilePaths appFilePaths)
    {
        // Temporary reuses the fixed temp folder; PostProcessing asks the record repository for a
        // new folder; any value outside the enum throws ArgumentOutOfRangeException.
        return recordingMode switch
        {
            RecordingMode.Temporary => appFilePaths.TempMeasurementImageDataFolder,
            RecordingMode.PostProcessing => repository.GetNewRecordFolder(),
            RecordingMode.Off => throw new NotSupportedException($"RecordingMode {recordingMode} is not supported."),
            _ => throw new ArgumentOutOfRangeException(nameof(recordingMode), recordingMode, null)
        };
    }
}
