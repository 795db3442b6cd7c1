/*
 * Backs the main window. It runs the startup sequence: repair settings, initialize devices and
 * camera models, report errors, and open a method given on the command line. After startup it
 * follows measurement events to drive the window title and the taskbar progress. Every request to
 * the rest of the application goes through the MediatR mediator, and results come back through UI
 * notifications subscribed in the constructor. One shared UI timer feeds two handlers: one polls
 * computation progress and frame rate, and the other checks once a minute that the license key is
 * still attached, shutting the application down if it is not. Startup problems are stored in
 * fields during the initialization calls and shown only when ReportInitErrorsIfAnyAsync runs
 * afterwards, so that call must follow them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Shell;
using Privenex.Application.Requests.Cameras;
using Privenex.Application.Requests.Cameras.Commands;
using Privenex.Application.Requests.Cameras.Dtos;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Application.Requests.Calibration;
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Devices;
using Privenex.Application.Requests.Devices.Commands;
using Privenex.Application.Requests.Devices.Commands.PrivenexApi;
using Privenex.Application.Requests.Devices.Commands.LightControl;
using Privenex.Application.Requests.Devices.Dtos;
using Privenex.Application.Requests.Devices.Queries;
using Privenex.Application.Requests.Devices.Queries.PrivenexApi;
using Privenex.Application.Requests.Devices.Queries.AnalogInput;
using Privenex.Application.Requests.Devices.Queries.AnalogOutput;
using Privenex.Application.Requests.Devices.Queries.DigitalInput;
using Privenex.Application.Requests.Devices.Queries.DigitalOutput;
using Privenex.Application.Requests.Devices.Queries.Doli;
using Privenex.Application.Requests.Devices.Queries.Epsilon3590VhrInput;
using Privenex.Application.Requests.Devices.Queries.HeController;
using Privenex.Application.Requests.Devices.Queries.HpVideoOutput;
using Privenex.Application.Requests.Devices.Queries.LightControl;
using Privenex.Application.Requests.Devices.Queries.MercuryRT;
using Privenex.Application.Requests.Devices.Queries.ModbusInput;
using Privenex.Application.Requests.Devices.Queries.ModbusOutput;
using Privenex.Application.Requests.Devices.Queries.PixConnectInput;
using Privenex.Application.Requests.Devices.Queries.PulseGenOutput;
using Privenex.Application.Requests.Devices.Queries.ZP500N;
using Privenex.Application.Requests.Measurement.Commands;
using Privenex.Application.Requests.Measurement.Notifications;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Application.Requests.PostProcessMeasurement.Commands;
using Privenex.Application.Requests.PostProcessMeasurement.Queries;
using Privenex.Application.Requests.Settings.Commands;
using Privenex.Application.Requests.Settings.Dtos;
using Privenex.Application.Requests.Settings.Queries;
using Privenex.Branding;
using Privenex.Domain.Common;
using Privenex.Infrastructure;
using Privenex.Infrastructure.Notifications;
using MideNia.Common.Commands;
using MideNia.Common.Workflow;
using Privenex.Resources;
using Privenex.WpfUtils;
using MediatR;
using Nito.AsyncEx;
using Prism.Commands;
using Sentinel.Licensing;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;

namespace Privenex
{
    /// <summary>
    /// Implements INotifyPropertyChanged directly. Every public setter is private, so the view can
    /// only read Title, the progress values and the state flags, which change only in response to
    /// notifications and timer ticks.
    /// </summary>
    public class ShellViewModel : IShellViewModel, System.ComponentModel.INotifyPropertyChanged
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(ShellViewModel));

        private readonly IMediator _mediator;
        private readonly IDialogService _dialogService;
        private readonly ILicenseManager _licenseManager;
        private readonly IAppFilePaths _appFilePaths;
        private readonly IUiWorkflowManager _uiWorkflowManager;
        /// <summary>
        /// _titleBase and _appVersion are fixed at construction and always form the start of Title.
        /// </summary>
        private readonly string _titleBase;
        private readonly string _appVersion;
        /// <summary>
        /// Messages gathered by InitializeDevicesAsync. The list is filled on a thread-pool thread
        /// inside Task.Run and read on the UI thread by ReportInitErrorsIfAnyAsync after that task
        /// has been awaited.
        /// </summary>
        private readonly List<string> _deviceErrors = new List<string>();

        /// <summary>
        /// Set when the whole device-initialization task throws. When it is non-null,
        /// ReportInitErrorsIfAnyAsync shows it instead of the collected _deviceErrors.
        /// </summary>
        private Exception _deviceTaskException;
        /// <summary>
        /// Latched by a failed frame-rate query in UiTimerOnTick. While it is true that handler
        /// skips every tick, and only a MessageQueueDismissedNotification clears it again.
        /// </summary>
        private bool _loopErrorOccurred;
        /// <summary>
        /// Set by VerifyAndRepairGlobalSettingsAsync whenever a configuration had to be reset;
        /// ReportInitErrorsIfAnyAsync turns it into a message for the user.
        /// </summary>
        private bool _anySettingsReset;

        /// <summary>
        /// While this is not None, an explicit progress report owns the taskbar and
        /// SetProgressStateByMeasurement leaves state and value alone.
        /// </summary>
        private ProgressReportingState _progressReportingState = ProgressReportingState.None;
        /// <summary>
        /// True while a user prompt is open. Like _progressReportingState, it blocks
        /// measurement-driven taskbar updates.
        /// </summary>
        private bool _userPromptOpen;
        private bool _isRealtimeMeasurement;
        /// <summary>
        /// Fraction from 0 to 1 of the current offline computation. For example, 37 percent from
        /// GetComputationalProgress is stored as 0.37.
        /// </summary>
        private double _measurementProgress;

        private double? _measuredFps;
        /// <summary>
        /// Measured frame rate. The setter also raises MeasuredFpsString and Title, because Title
        /// is computed from this value and has no setter of its own.
        /// </summary>
        private double? MeasuredFps
        {
            get => _measuredFps;
            set
            {
                // Nullable.Equals treats two nulls as equal and a null against a value as
                // different, so going from a shown rate back to null still notifies.
                if (Nullable.Equals(_measuredFps, value))
                {
                    return;
                }

                _measuredFps = value;
                OnPropertyChanged(nameof(MeasuredFpsString));
                OnPropertyChanged(nameof(Title));
                OnPropertyChanged();
            }
        }

        private double? _maxFps;
        /// <summary>
        /// Follows the same notification pattern as MeasuredFps and feeds the maximum-rate suffix
        /// of Title.
        /// </summary>
        private double? MaxFps
        {
            get => _maxFps;
            set
            {
                if (Nullable.Equals(_maxFps, value))
                {
                    return;
                }

                _maxFps = value;
                OnPropertyChanged(nameof(MaxFpsString));
                OnPropertyChanged(nameof(Title));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Example: 29.97 formats as " [30.0 Hz]". With no value the suffix is empty and simply
        /// drops out of Title.
        /// </summary>
        private string MeasuredFpsString =>
            MeasuredFps.HasValue ? string.Format(" [{0:F1} Hz]", MeasuredFps) : "";

        private string MaxFpsString =>
            MaxFps.HasValue ? string.Format(" (Max {0:F1} Hz)", MaxFps) : "";

        /// <summary>
        /// Recomputed on each read: brand name, version, one suffix per license kind that applies,
        /// then the two frame-rate suffixes. For brand A, version 2.4.1, no special license, 25 Hz
        /// measured and 50 Hz maximum, it reads "A 2.4.1 [25.0 Hz] (Max 50.0 Hz)". The license
        /// checks run on every read, and within this class only the two FPS setters raise a change
        /// for Title.
        /// </summary>
        public string Title => _titleBase +
                               _appVersion +
                               (_licenseManager.IsAcademicLicense() ? " ACADEMIC LICENSE" : string.Empty) +
                               (_licenseManager.IsEducationalLicense() ? " EDUCATIONAL LICENSE" : string.Empty) +
                               (_licenseManager.IsNotForResaleLicense() ? " NOT FOR RESALE" : string.Empty) +
                               MeasuredFpsString + MaxFpsString;

        private TaskbarItemProgressState _progressState;
        /// <summary>
        /// Taskbar progress mode read by the view. It is set by the notification handlers and by
        /// SetProgressStateByMeasurement.
        /// </summary>
        public TaskbarItemProgressState ProgressState
        {
            get => _progressState;
            private set
            {
                if (_progressState == value)
                {
                    return;
                }

                _progressState = value;
                OnPropertyChanged();
            }
        }

        private double _progressValue;
        /// <summary>
        /// Taskbar fill fraction. The guard is an exact double comparison, so any different value
        /// raises PropertyChanged.
        /// </summary>
        public double ProgressValue
        {
            get => _progressValue;
            private set
            {
                if (_progressValue == value)
                {
                    return;
                }

                _progressValue = value;
                OnPropertyChanged();
            }
        }

        private bool _forceClosing;
        /// <summary>
        /// Set just before the application is shut down for a missing license key, so its change is
        /// raised while the application is still running.
        /// </summary>
        public bool ForceClosing
        {
            get => _forceClosing;
            private set
            {
                if (_forceClosing == value)
                {
                    return;
                }

                _forceClosing = value;
                OnPropertyChanged();
            }
        }

        private bool _isMeasurementStopped = true;
        /// <summary>
        /// Starts true, so no measurement is assumed before the first MeasurementNotification.
        /// SetProgressStateByMeasurement, UiTimerOnTick and the view all read it.
        /// </summary>
        public bool IsMeasurementStopped
        {
            get => _isMeasurementStopped;
            private set
            {
                if (_isMeasurementStopped == value)
                {
                    return;
                }

                _isMeasurementStopped = value;
                OnPropertyChanged();
            }
        }

        private bool _isVideoExportRunning;
        /// <summary>
        /// Mirrors the last VideoRecordingChangedNotification.
        /// </summary>
        public bool IsVideoExportRunning
        {
            get => _isVideoExportRunning;
            private set
            {
                if (_isVideoExportRunning == value)
                {
                    return;
                }

                _isVideoExportRunning = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Wires everything at construction: the app-closing hook, the UI-thread notification
        /// subscriptions and the two timer handlers. State therefore follows events from the moment
        /// the object exists.
        /// </summary>
        public ShellViewModel(IMediator mediator,
                              IDialogService dialogService,
                              IUiUpdateTimer uiTimer,
                              ILicenseManager licenseManager,
                              IBrand brand,
                              IApplicationCommands appCommands,
                              IAppFilePaths appFilePaths,
                              IUiWorkflowManager uiWorkflowManager)
        {
            _mediator = mediator;
            _dialogService = dialogService;
            _licenseManager = licenseManager;
            _appFilePaths = appFilePaths;
            _uiWorkflowManager = uiWorkflowManager;

            _titleBase = brand.AppName;
            // GetEntryAssembly returns null when the process was not started from a managed entry
            // point. In that case the title carries no version.
            var assembly = System.Reflection.Assembly.GetEntryAssembly();
            if (assembly != null)
            {
                var version = assembly.GetName().Version;
                _appVersion = string.Format(" {0}.{1}.{2}", version.Major, version.Minor, version.Build);
            }
            else
            {
                _appVersion = string.Empty;
            }

            // The closing command passes a deferral source to OnAppClosing, which holds a deferral
            // from it while its async cleanup runs.
            appCommands.AppClosingCommand.RegisterCommand(new DelegateCommand<IDeferralSource>(OnAppClosing));

            EventNotifier.SubscribeUi<MeasurementNotification>(OnMeasurement);
            // Dismissing the message queue clears the latch set by a frame-rate failure, so
            // UiTimerOnTick resumes work on its next tick.
            EventNotifier.SubscribeUi<MessageQueueDismissedNotification>(ntx =>
            {
                _loopErrorOccurred = false;

            });
            EventNotifier.SubscribeUi<PointConfirmer3dProgressNotification>(OnPointConfirmer3dProgress);
            EventNotifier.SubscribeUi<ProgressReportingStateChangedNotification>(OnProgressReportingStateChanged);
            EventNotifier.SubscribeUi<ProgressValueChangedNotification>(OnProgressValueChanged);
            EventNotifier.SubscribeUi<UserInteractionRequiredNotification>(OnUserInteractionRequired);
            // Measurement and playback failures share one handler and differ only in the message
            // shown.
            EventNotifier.SubscribeUi<MeasurementFailedNotification>(ntx =>
            {
                OnMeasurementFailedNotification(ntx.ErrorException, Strings.MeasurementFailed);
            });
            EventNotifier.SubscribeUi<PlaybackFailedNotification>(ntx =>
            {
                OnMeasurementFailedNotification(ntx.ErrorException, Strings.PlaybackFailed);
            });
            EventNotifier.SubscribeUi<VideoRecordingChangedNotification>(ntx =>
            {
                IsVideoExportRunning = ntx.IsStartedNotStopped;
            });

            // WeakEventManager keeps the timer from holding this view model alive. Both handlers
            // receive every Tick, and each filters on its own condition: UiTimerOnTick acts on
            // every tick, ConnectionCheckTimerOnTick only on IsNewMinute.
            WeakEventManager<IUiUpdateTimer, UiUpdateTimerEventArgs>.AddHandler(uiTimer, "Tick", UiTimerOnTick);
            WeakEventManager<IUiUpdateTimer, UiUpdateTimerEventArgs>.AddHandler(uiTimer, "Tick", ConnectionCheckTimerOnTick);
        }

        public bool IsLicenseExpired()
        {
            return _licenseManager.IsLicenseExpired();
        }

        /// <summary>
        /// Obsolete here means that any legacy product is present on the license.
        /// </summary>
        public bool IsLicenseObsolete()
        {
            return _licenseManager.IsAnyLegacyProductAvailable();
        }

        public bool AnyLicensedFeatureAvailable()
        {
            return _licenseManager.IsAnyFeatureAvailable();
        }

        public IReadOnlyList<LicensedProduct> GetObsoleteProductList()
        {
            return _licenseManager.GetLegacyProducts();
        }

        /// <summary>
        /// Checks each stored configuration by loading it and resets any that fails to load. The
        /// checks run on the thread pool behind a progress dialog, which is disposed back on the
        /// calling context because the await keeps that context. Input-device settings are checked
        /// only for licensed features; output-device settings are always checked. An exception
        /// escaping a reset ends the remaining checks and is only logged by the outer catch.
        /// </summary>
        public async Task VerifyAndRepairSettingsAsync()
        {
            try
            {
                using (_dialogService.ShowProgressDialog(Strings.ConfigurationFilesIntegrityMsg))
                {
                    await Task.Run(async () =>
                        {
                            await VerifyAndRepairGlobalSettingsAsync<GlobalCalibrationSettingsDto>(
                                new GetGlobalCalibrationSettings(),
                                new ResetGlobalCalibrationSettings());

                            await VerifyAndRepairGlobalSettingsAsync<GlobalCameraSettingsDto>(
                                new GetGlobalCameraSettings(),
                                new ResetGlobalCameraSettings());

                            await VerifyAndRepairGlobalSettingsAsync<GeneralSettingsDto>(
                                new GetGeneralSettings(),
                                new ResetGeneralSettings());

                            await VerifyAndRepairGlobalSettingsAsync<LightControlSettingsDto>(
                                new GetLightControlSettings(),
                                new ResetLightControlSettings());

                            await VerifyAndRepairGlobalSettingsAsync<GlobalTrackingSettingsDto>(
                                new GetGlobalTrackingSettings(),
                                new ResetGlobalTrackingSettings());

                            // One feature flag covers all six input configurations in this block.
                            if (_licenseManager.IsFeatureAvailable(Feature.DigitalInput))
                            {
                                await VerifyAndRepairGlobalSettingsAsync<DigitalInputConfigurationDto>(
                                    new LoadDigitalInputConfiguration(),
                                    new ResetInputDeviceConfiguration("Digital Input"));

                                await VerifyAndRepairGlobalSettingsAsync<AdvantechAnalogInputConfigurationDto>(
                                    new LoadAdvantechAnalogInputConfiguration(),
                                    new ResetInputDeviceConfiguration("Analog Input"));

                                await VerifyAndRepairGlobalSettingsAsync<MccAnalogInputConfigurationDto>(
                                    new LoadMccAnalogInputConfiguration(),
                                    new ResetInputDeviceConfiguration("MCC Analog Input"));

                                await VerifyAndRepairGlobalSettingsAsync<Zp500NInputConfigurationDto>(
                                    new LoadZp500NInputConfiguration(),
                                    new ResetInputDeviceConfiguration("ZP-500N"));

                                await VerifyAndRepairGlobalSettingsAsync<HeControllerInputConfigurationDto>(
                                    new LoadHeControllerInputConfiguration(),
                                    new ResetInputDeviceConfiguration("HE Controller"));

                                await VerifyAndRepairGlobalSettingsAsync<ModbusInputConfigurationDto>(
                                    new LoadModbusInputConfiguration(),
                                    new ResetInputDeviceConfiguration("Modbus Input"));
                            }

                            if (_licenseManager.IsFeatureAvailable(Feature.Epsilon3590Vhr))
                            {
                                await VerifyAndRepairGlobalSettingsAsync<Epsilon3590VhrInputConfigurationDto>(
                                    new LoadEpsilon3590VhrInputConfiguration(),
                                    new ResetInputDeviceConfiguration("Epsilon3590VHR"));
                            }

                            if (_licenseManager.IsFeatureAvailable(Feature.OptrisInput))
                            {
                                await VerifyAndRepairGlobalSettingsAsync<PixConnectInputConfigurationDto>(
                                    new LoadPixConnectInputConfiguration(),
                                    new ResetInputDeviceConfiguration("Optris PIX Connect"));
                            }

                            await VerifyAndRepairGlobalSettingsAsync<AdvantechAnalogOutputConfigurationDto>(
                                new LoadAdvantechAnalogOutputConfiguration(),
                                new ResetOutputDeviceConfiguration("Advantech DAQ"));

                            await VerifyAndRepairGlobalSettingsAsync<MccAnalogOutputConfigurationDto>(
                                new LoadMccAnalogOutputConfiguration(),
                                new ResetOutputDeviceConfiguration("MCC DAQ"));

                            await VerifyAndRepairGlobalSettingsAsync<HpVideoConfigurationDto>(
                                new LoadHpVideoConfiguration(),
                                new ResetOutputDeviceConfiguration("HP Video"));

                            await VerifyAndRepairGlobalSettingsAsync<DoliConfigurationDto>(
                                new LoadDoliConfiguration(),
                                new ResetOutputDeviceConfiguration("DOLI"));

                            await VerifyAndRepairGlobalSettingsAsync<MercuryRtConfigurationDto>(
                                new LoadMercuryRtConfiguration(),
                                new ResetOutputDeviceConfiguration("Mercury RT"));

                            await VerifyAndRepairGlobalSettingsAsync<DigitalOutputConfigurationDto>(
                                new LoadDigitalOutputConfiguration(),
                                new ResetOutputDeviceConfiguration("Digital Output"));

                            await VerifyAndRepairGlobalSettingsAsync<PrivenexApiConfigurationDto>(
                                new LoadPrivenexApiConfiguration(),
                                new ResetOutputDeviceConfiguration("Privenex API"));

                            await VerifyAndRepairGlobalSettingsAsync<PulseGenOutputConfigurationDto>(
                                new LoadPulseGenOutputConfiguration(),
                                new ResetOutputDeviceConfiguration("PulseGen"));

                            await VerifyAndRepairGlobalSettingsAsync<ModbusOutputConfigurationDto>(
                                new LoadModbusOutputConfiguration(),
                                new ResetOutputDeviceConfiguration("Modbus Output"));

                            // Runs after every individual configuration has been loaded or reset,
                            // so the cross-check of input and output configurations sees the
                            // repaired state.
                            await _mediator.Send(new ValidateInputOutputDeviceConfigurations());
                        }
                    ).ConfigureAwait(true);
                }
            }
            catch (Exception e)
            {
                Log.Error("Failed to verify and repair device settings.", e);
            }
        }

        /// <summary>
        /// The query result is discarded; only whether loading throws matters. On failure the reset
        /// command is sent, the DTO type name is logged, and _anySettingsReset makes
        /// ReportInitErrorsIfAnyAsync tell the user. A reset that throws itself propagates to the
        /// caller.
        /// </summary>
        private async Task VerifyAndRepairGlobalSettingsAsync<T>(IRequest<T> getQuery, IRequest resetCommand)
        {
            try
            {
                await _mediator.Send(getQuery);
            }
            catch (Exception e)
            {
                await _mediator.Send(resetCommand);
                Log.Error(string.Format("The {0} failed to load, so the corresponding configuration file was removed.", typeof(T)), e);
                _anySettingsReset = true;
            }
        }

        /// <summary>
        /// Clears the results of any previous run, then performs the device startup steps in order
        /// on the thread pool. Soft problems are added to _deviceErrors and the run continues. An
        /// exception aborts the remaining steps and is kept in _deviceTaskException. Nothing is
        /// shown here; ReportInitErrorsIfAnyAsync reports it later.
        /// </summary>
        public async Task InitializeDevicesAsync()
        {
            _deviceErrors.Clear();
            _deviceTaskException = null;

            try
            {
                using (_dialogService.ShowProgressDialog(Strings.InitializeDevicesProgressMsg))
                {
                    await Task.Run(async () =>
                    {
                        var registerCameraLibraryNotifications = new RegisterCameraLibraryNotifications();
                        await _mediator.Send(registerCameraLibraryNotifications);

                        var registerDeviceNotifications = new RegisterDeviceNotifications();
                        await _mediator.Send(registerDeviceNotifications);

                        var enumerateCamerasCommand = new EnumerateCameras();
                        await _mediator.Send(enumerateCamerasCommand);

                        GlobalCameraSettingsDto cameraSettings = await _mediator.Send(new GetGlobalCameraSettings());
                        var connectedIds = await _mediator.Send(new GetConnectedCameraIds(true));

                        // Only a master/secondary setup with a configured master id is checked.
                        // For example, master "cam7" missing from the connected list adds one line
                        // ending in "(cam7)".
                        if (cameraSettings.SynchronizationMode == SynchronizationModeDto.MasterSecondary &&
                            cameraSettings.MasterCameraId != null &&
                            connectedIds.Contains(cameraSettings.MasterCameraId) == false)
                        {
                            _deviceErrors.Add(Strings.MasterCameraNotFound + " (" + cameraSettings.MasterCameraId + ")");
                        }

                        // Returns how many light-control devices were found; the loop below
                        // indexes them from 0 to count minus 1. A count of zero skips the loop.
                        var lightControlDeviceCount = await _mediator.Send(new DetectAndRestoreLightControlDevices());

                        for (int deviceIndex = 0; deviceIndex < lightControlDeviceCount; deviceIndex++)
                        {
                            bool isLightControlRunning = await _mediator.Send(new IsLightControlRunning(deviceIndex));
                            var lightControlConfiguration = await _mediator.Send(new LoadLightControlConfiguration(deviceIndex));
                            // A device that should run at application start but is not running
                            // adds a single error and ends the loop. Several failing devices
                            // therefore still produce one message.
                            if (lightControlConfiguration.RunOnApplicationStart && isLightControlRunning == false)
                            {
                                _deviceErrors.Add(Strings.FailedToInitLights);
                                break;
                            }
                        }

                        // Starting the output devices returns its own error list, which is
                        // appended after the camera and light errors.
                        var outputDeviceErrors = await _mediator.Send(new StartActiveOutputDevices());
                        _deviceErrors.AddRange(outputDeviceErrors);
                    }).ConfigureAwait(true);
                }
            }
            catch (Exception e)
            {
                Log.Error("Failed to initialize devices.", e);
                _deviceTaskException = e;
            }
        }

        /// <summary>
        /// A failure here is only logged. It is not counted as a startup error by
        /// ReportInitErrorsIfAnyAsync.
        /// </summary>
        public async Task InitializeCameraRepositoryAsync()
        {
            try
            {
                using (_dialogService.ShowProgressDialog(Strings.InitializeCameraModels))
                {
                    await _mediator.Send(new InitializeCameraModelRepository()).ConfigureAwait(true);
                }
            }
            catch (Exception e)
            {
                Log.Error("Failed to initialize camera models.", e);
            }
        }

        public async Task NavigateToStartPageAsync()
        {
            await _uiWorkflowManager.NavigateToStartPageAsync(_appFilePaths.IsFirstRun);
        }

        /// <summary>
        /// Shows up to two dialogs in order: first the settings-reset notice, then either the task
        /// exception or the list of device errors. Both of the latter are never shown, because a
        /// thrown task takes precedence. Returns true when any dialog was shown. Example: one reset
        /// configuration plus two device errors gives two dialogs, the second listing both errors
        /// on separate lines, and returns true.
        /// </summary>
        public async Task<bool> ReportInitErrorsIfAnyAsync()
        {
            bool anyError = _anySettingsReset;

            if (_anySettingsReset)
            {
                await _dialogService.ShowInfo(Privenex.WpfUtils.Resources.Strings.Error, Strings.SettingsReset).ConfigureAwait(true);
            }

            if (_deviceTaskException != null)
            {
                var message = Strings.InitializeDevicesTaskFailed + Environment.NewLine + Environment.NewLine +
                              _deviceTaskException.GetType().Name + ": " + _deviceTaskException.Message;

                await _dialogService.ShowInfo(Privenex.WpfUtils.Resources.Strings.Error, message).ConfigureAwait(true);
                anyError = true;
            }
            else if (_deviceErrors.Any())
            {
                var message = Strings.InitializeDevicesFailed + Environment.NewLine + Environment.NewLine +
                              string.Join(Environment.NewLine, _deviceErrors);

                await _dialogService.ShowInfo(Privenex.WpfUtils.Resources.Strings.Error, message).ConfigureAwait(true);
                anyError = true;
            }

            return anyError;
        }

        public async Task<bool> OpenMethodFromCommandLineArgsIfAbleAsync()
        {
            // Element 0 is the executable path, so a method file passed on the command line is
            // element 1. Any further arguments are ignored.
            string[] args = Environment.GetCommandLineArgs();
            if (args.Length < 2)
            {
                return false;
            }

            bool is3dMethod;
            string extension = Path.GetExtension(args[1]);
            // The 2D extension is tested first, so an extension matching both suffixes opens as
            // 2D. Any other extension, including none, returns false and leaves startup unchanged.
            if (extension.EndsWith(_appFilePaths.Method2dFileExtension))
            {
                is3dMethod = false;
            }
            else if (extension.EndsWith(_appFilePaths.Method3dFileExtension))
            {
                is3dMethod = true;
            }
            else
            {
                return false;
            }

            // Only the bare file name is kept: the directory is dropped and the method is opened
            // by name. A file named only by its extension gives an empty name and returns false.
            string methodName = Path.GetFileNameWithoutExtension(args[1]);
            if (string.IsNullOrWhiteSpace(methodName))
            {
                return false;
            }

            try
            {
                // Shows a wait cursor for the duration of the open; the callback passed to it does
                // nothing.
                using (UiEnabler.CreateWaitCursor(b => { }))
                {
                    var cmd = new OpenMethodCommand(methodName, is3dMethod);
                    await _mediator.Send(cmd);
                    // True is returned only after the open command has completed without throwing.
                    return true;
                }
            }
            catch (Exception e)
            {
                // The failure is logged and shown to the user with the method name, and the method
                // then returns false.
                Log.Error("Failed to open method from command line arguments.", e);
                string msg = string.Format(Strings.FailedToOpenMethod, methodName);
                await _dialogService.ShowInfo(Privenex.WpfUtils.Resources.Strings.Error, msg);
            }

            return false;
        }

        /// <summary>
        /// Records whether the measurement is real-time and whether it has stopped, then recomputes
        /// the taskbar state from those values.
        /// </summary>
        private void OnMeasurement(MeasurementNotification ntx)
        {
            _isRealtimeMeasurement = ntx.IsRealtimeMeasurement;
            IsMeasurementStopped = ntx.IsStopped;

            SetProgressStateByMeasurement();
        }

        private void OnPointConfirmer3dProgress(PointConfirmer3dProgressNotification ntx)
        {
            // Values below 100 become a fraction (45 becomes 0.45). A value of 100 or more resets
            // the fraction to 0.
            _measurementProgress = ntx.ProgressValue < 100 ? ntx.ProgressValue / 100.0 : 0;

            SetProgressStateByMeasurement();
        }

        /// <summary>
        /// An explicit progress report takes over the taskbar until the state returns to None, at
        /// which point the measurement-based state is restored. Only the two reporting states are
        /// mapped; any other non-None value throws ArgumentOutOfRangeException.
        /// </summary>
        private void OnProgressReportingStateChanged(ProgressReportingStateChangedNotification ntx)
        {
            _progressReportingState = ntx.State;
            if (ntx.State != ProgressReportingState.None)
            {
                TaskbarItemProgressState progressState;
                switch (ntx.State)
                {
                    case ProgressReportingState.IndeterminateProgress:
                        progressState = TaskbarItemProgressState.Indeterminate;
                        break;
                    case ProgressReportingState.DeterminateProgress:
                        progressState = TaskbarItemProgressState.Normal;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(ntx.State));
                }

                ProgressState = progressState;
            }
            else
            {
                SetProgressStateByMeasurement();
            }
        }

        /// <summary>
        /// Writes the value directly, without checking which state currently owns the taskbar.
        /// </summary>
        private void OnProgressValueChanged(ProgressValueChangedNotification ntx)
        {
            ProgressValue = ntx.ProgressValue;
        }

        /// <summary>
        /// An open prompt shows a paused, full bar. When the prompt closes, the measurement state
        /// is recomputed first.
        /// </summary>
        private void OnUserInteractionRequired(UserInteractionRequiredNotification ntx)
        {
            _userPromptOpen = ntx.UserPromptOpen;

            if (ntx.UserPromptOpen)
            {
                ProgressState = TaskbarItemProgressState.Paused;
            }
            else
            {
                SetProgressStateByMeasurement();
            }

            // This runs after SetProgressStateByMeasurement, so after a prompt closes the value
            // ends at 0. For example, with 0.4 measurement progress the value goes to 0.4 and then
            // to 0.
            ProgressValue = ntx.UserPromptOpen ? 1.0 : 0;
        }

        /// <summary>
        /// Applies only when neither an explicit progress report nor a user prompt owns the
        /// taskbar. Stopped gives None, running real-time gives Indeterminate, and running offline
        /// gives Normal with _measurementProgress as the fill. Example: offline at 0.6 gives Normal
        /// with value 0.6.
        /// </summary>
        private void SetProgressStateByMeasurement()
        {
            if (_progressReportingState == ProgressReportingState.None && _userPromptOpen == false)
            {
                if (IsMeasurementStopped)
                {
                    ProgressState = TaskbarItemProgressState.None;
                }
                else
                {
                    ProgressState = _isRealtimeMeasurement ? TaskbarItemProgressState.Indeterminate : TaskbarItemProgressState.Normal;
                }

                ProgressValue = _measurementProgress;
            }
        }

        /// <summary>
        /// Hands both the logging and the error dialog to the logger extension, using the message
        /// chosen by the subscriber.
        /// </summary>
        private void OnMeasurementFailedNotification(Exception errorException, string errorMessage)
        {
            Log.DialogTaskException(errorException, _dialogService, errorMessage);
        }

        /// <summary>
        /// Runs on every tick unless the frame-rate latch is set. While an offline measurement runs
        /// it polls computation progress, and on ticks that start a new second it refreshes the
        /// frame-rate figures shown in Title. The tick's deferral is held across all the awaits.
        /// </summary>
        private async void UiTimerOnTick(object sender, UiUpdateTimerEventArgs e)
        {
            if (_loopErrorOccurred)
            {
                return;
            }

            using (e.GetDeferral())
            {
                if (IsMeasurementStopped == false && _isRealtimeMeasurement == false)
                {
                    var progress = await _mediator.Send(new GetComputationalProgress());
                    // A progress of 0 or less keeps the previous fraction; a progress of 37
                    // becomes 0.37.
                    if (progress > 0)
                    {
                        _measurementProgress = progress / 100.0;
                        SetProgressStateByMeasurement();
                    }
                }

                if (e.IsNewSecond)
                {
                    try
                    {
                        var performanceInfo =
                            await _mediator
                                .Send(new GetMeasuredFps(true))
                                .ConfigureAwait(true);

                        // Both values reach Title through their setters, which notify only when
                        // the value differs.
                        MeasuredFps = performanceInfo.Fps;
                        MaxFps = performanceInfo.GetMaxFps();
                    }
                    catch (Exception ex)
                    {
                        // On failure the user is told through the error notification, the latch
                        // stops all further ticks, and -1 is stored, so Title reads " [-1.0 Hz]".
                        EventNotifier.Publish(new UiUpdateErrorNotification(Strings.FPSFailed + " " + ex.Message));
                        Log.Error("Failed to get measured FPS.", ex);
                        _loopErrorOccurred = true;
                        MeasuredFps = -1;
                    }
                }
            }
        }

        /// <summary>
        /// Acts once per minute. If the license key is gone, the user is warned. If the key is back
        /// once the dialog closes, nothing else happens; otherwise output devices are stopped and
        /// the application shuts down. Failures of the check itself are only logged.
        /// </summary>
        private async void ConnectionCheckTimerOnTick(object sender, UiUpdateTimerEventArgs e)
        {
            if (e.IsNewMinute == false)
            {
                return;
            }

            if (_dialogService.IsDialogOpen)
            {
                // Don't open multiple instances of the same dialog.
                return;
            }

            try
            {
                if (_licenseManager.IsHaspKeyConnected() == false)
                {
                    Log.Error("HASP key has been disconnected.");
                    using (e.GetDeferral())
                    {
                        // Dialog blocks when executed on the UI thread:
                        await _dialogService.ShowInfo(Strings.LicenseKeyDisconnected, Strings.LicenseKeyDisconnectedMsg).ConfigureAwait(true);

                        // Dialog has been closed. Check once again, maybe the user changed his mind and reconnected the key in time.
                        if (_licenseManager.IsHaspKeyConnected())
                        {
                            return;
                        }

                        await ReleaseAsyncResources()
                            .ConfigureAwait(true);

                        // ForceClosing is set before Shutdown so that its change is raised while
                        // the application is still running.
                        ForceClosing = true;
                        System.Windows.Application.Current.Shutdown();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("HASP key connection check failed.", ex);
            }
        }

        /// <summary>
        /// Stops the output devices and logs any failure instead of throwing, so both callers
        /// always continue with their closing steps.
        /// </summary>
        private async Task ReleaseAsyncResources()
        {
            try
            {
                await _mediator.Send(new StopOutputDevices())
                    .ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                Log.Error("Stop running output devices failed.", ex);
            }
        }

        /// <summary>
        /// Holds the closing deferral until the output devices have been stopped and the
        /// already-run flag has been saved. The flag is written after the stop attempt whether or
        /// not that attempt succeeded.
        /// </summary>
        private async void OnAppClosing(IDeferralSource deferralSource)
        {
            using (deferralSource.GetDeferral())
            {
                await ReleaseAsyncResources()
                    .ConfigureAwait(true);

                await _mediator.Send(new SetPrivenexAlreadyRun(true)).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Reads general settings. If hardware acceleration is off, this window's render target
        /// switches to software-only; nothing here switches it back. The OpenGL debug flag is then
        /// set on a static property shared by all canvas controls. Any failure logs a warning and
        /// leaves both settings at their defaults.
        /// </summary>
        public async void ToggleDebuggingParametersIfNeeded(HwndTarget compositionTarget)
        {
            try
            {
                GeneralSettingsDto generalSettings = await _mediator.Send(new GetGeneralSettings())
                                                                    .ConfigureAwait(true);

                if (generalSettings.HwAcceleration == false)
                {
                    compositionTarget.RenderMode = RenderMode.SoftwareOnly;
                }

                WpfCanvas.CanvasControl.UseDebugContext = generalSettings.OpenGlDebugging;
            }
            catch (Exception ex)
            {
                Log.Warn("Loading general settings failed.", ex);
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the property name when this is called from a setter without an
        /// argument.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            var args = new System.ComponentModel.PropertyChangedEventArgs(propertyName);
            PropertyChanged?.Invoke(this, args);
        }

        /// <summary>
        /// True when start and stop use the same key combination. In that case only the start id is
        /// registered, and ProcessShortcutKey sends toggle commands for it.
        /// </summary>
        private bool _sameKeys;

        /// <summary>
        /// These hot-key ids must stay distinct, because they are passed to registration and
        /// matched again in ProcessShortcutKey.
        /// </summary>
        private const int StartMeasurementHotKeyId = 200;
        private bool _startMeasurementHotKeyIdRegistered;

        private const int StopMeasurementHotKeyId = 201;
        private bool _stopMeasurementHotKeyIdRegistered;

        private const int DetectMarkersHotKeyId = 202;
        private bool _detectMarkersHotKeyIdRegistered;

        /// <summary>
        /// Reads the shortcuts from general settings and registers each one as a hot key on hWnd.
        /// It records which registrations succeeded so that UnRegisterShortcutKeys releases only
        /// those. If loading the settings fails, all three flags keep their earlier values.
        /// </summary>
        public async void RegisterShortcutKeys(System.IntPtr hWnd)
        {
            try
            {
                GeneralSettingsDto generalSettings = await _mediator.Send(new GetGeneralSettings())
                                                             .ConfigureAwait(true);

                _sameKeys = generalSettings.StartMeasurementShortcut.Equals(generalSettings.StopMeasurementShortcut);

                _startMeasurementHotKeyIdRegistered =
                    TryRegisterShortcutNoRepeat(hWnd, StartMeasurementHotKeyId, generalSettings.StartMeasurementShortcut);

                if (!_sameKeys)
                {
                    _stopMeasurementHotKeyIdRegistered =
                        TryRegisterShortcutNoRepeat(hWnd, StopMeasurementHotKeyId, generalSettings.StopMeasurementShortcut);
                }

                _detectMarkersHotKeyIdRegistered =
                    TryRegisterShortcutNoRepeat(hWnd, DetectMarkersHotKeyId, generalSettings.DetectMarkersShortcut);
            }
            catch (Exception ex)
            {
                Log.Warn("Loading keyboard settings failed.", ex);
            }
        }

        public void UnRegisterShortcutKeys(System.IntPtr hWnd)
        {
            if (_startMeasurementHotKeyIdRegistered)
            {
                UnRegisterShortcutNoRepeat(hWnd, StartMeasurementHotKeyId);
            }

            if (_stopMeasurementHotKeyIdRegistered)
            {
                UnRegisterShortcutNoRepeat(hWnd, StopMeasurementHotKeyId);
            }

            if (_detectMarkersHotKeyIdRegistered)
            {
                UnRegisterShortcutNoRepeat(hWnd, DetectMarkersHotKeyId);
            }
        }

        private static bool TryRegisterShortcutNoRepeat(System.IntPtr hWnd, int hotKeyId, KeyCombinationDto key)
        {
            // A key code of 0 means no shortcut is assigned, so nothing is registered and false is
            // returned.
            if (key.Win32KeyCode == 0)
            {
                return false;
            }

            var registered = NativeMethods.RegisterHotKeyNoRepeat(hWnd, hotKeyId, key.Win32KeyCode, key.Win32Modifiers);
            if (registered == false)
            {
                // The Win32 error code is read straight after the failing call, before later calls
                // can replace it, and is only logged.
                int error = Marshal.GetLastWin32Error();
                Log.Warn(string.Format("Failed to register keyboard shortcut with id {0}. ErrorCode = {1}.", hotKeyId, error));
                return false;
            }

            return true;
        }

        private static void UnRegisterShortcutNoRepeat(System.IntPtr hWnd, int hotKeyId)
        {
            // A failure is only logged; the caller is not told about it.
            var i = NativeMethods.UnregisterHotKey(hWnd, hotKeyId);
            if (i == false)
            {
                int error = Marshal.GetLastWin32Error();
                Log.Warn(string.Format("Failed to un-register keyboard shortcut with id {0}. ErrorCode = {1}.", hotKeyId, error));
            }
        }

        /// <summary>
        /// Entry point for a pressed hot key. It does nothing without an open method, then picks
        /// real-time or offline commands by the kind of method that is open. Because of
        /// ConfigureAwait(false), continuations may run off the UI thread, and only mediator calls
        /// follow them. Any failure is logged as a warning.
        /// </summary>
        public async void ProcessShortcutKey(int hotKeyId)
        {
            try
            {
                if (await _mediator.Send(new IsMethodOpen()).ConfigureAwait(false) == false)
                {
                    Log.Warn("Measurement shortcut was pressed, but no method is open.");
                    return;
                }

                bool isRealtimeMethodOpen = await _mediator.Send(new IsRealtimeMethodOpen()).ConfigureAwait(false);

                switch (hotKeyId)
                {
                    case StartMeasurementHotKeyId:
                        // With shared keys, one press sends the toggle command instead of a start
                        // command.
                        if (_sameKeys)
                        {
                            if (isRealtimeMethodOpen)
                            {
                                await _mediator.Send(new ToggleMeasurement()).ConfigureAwait(false);
                            }
                            else
                            {
                                await _mediator.Send(new ToggleOfflineMeasurement()).ConfigureAwait(false);
                            }
                        }
                        else
                        {
                            if (isRealtimeMethodOpen)
                            {
                                await _mediator.Send(new StartMeasurement()).ConfigureAwait(false);
                            }
                            else
                            {
                                await _mediator.Send(new StartOfflineMeasurement()).ConfigureAwait(false);
                            }
                        }
                        break;
                    case StopMeasurementHotKeyId:
                        if (isRealtimeMethodOpen)
                        {
                            await _mediator.Send(new StopMeasurement()).ConfigureAwait(false);
                        }
                        else
                        {
                            await _mediator.Send(new StopOfflineMeasurement()).ConfigureAwait(false);
                        }
                        break;
                    case DetectMarkersHotKeyId:
                        await _mediator.Send(new DetectMarkers()).ConfigureAwait(false);
                        break;
                    default:
                        // Ids other than the three registered ones are ignored.
                        return;
                }
            }
            catch (Exception ex)
            {
                Log.Warn(string.Format("Failed to run command associated with HotKey {0}.", hotKeyId), ex);
            }
        }
    }
}
