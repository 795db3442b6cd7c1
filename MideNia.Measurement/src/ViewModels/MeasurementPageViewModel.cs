/*
 * Runs the measurement page for one open method. OnNavigatedTo reads the method ID and the
 * read-only and 3D flags from the navigation context, hands them to every panel view model, loads
 * calibration, recording and settings data through mediator requests, activates the panels and
 * subscribes to measurement and setup notifications. ConfirmNavigationRequest decides whether the
 * page may be left, asking whether to save unless the navigation is an API request or the method
 * is read-only. OnNavigatedFrom releases the panels, closes the method and then may open
 * post-process or a recorder. All three navigation handlers hold a global navigation lock and
 * block API commands while they run. The shared _navigationReason field links them: the Open*
 * commands set it before requesting navigation, and the later handlers read it to pick their
 * dialog texts and the follow-up workflow.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Privenex.Application.Requests.Cameras.Dtos;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Notifications;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Devices.Commands.PixConnectInput;
using Privenex.Application.Requests.Devices.Queries.PixConnectInput;
using Privenex.Application.Requests.Measurement.Commands;
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.Measurement.Notifications;
using Privenex.Application.Requests.Measurement.Queries;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Notifications;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Application.Requests.Settings.Queries;
using Privenex.Infrastructure;
using Privenex.Infrastructure.Notifications;
using MideNia.Common;
using MideNia.Common.Camera.ViewModels;
using MideNia.Common.Canvas;
using MideNia.Common.Canvas.ViewModels;
using MideNia.Common.Canvas.ViewModels.Probes.Common;
using MideNia.Common.Commands;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Dialogs;
using MideNia.Common.Dialogs.ViewModels;
using MideNia.Common.Graph.ViewModels;
using MideNia.Common.Graph3D.ViewModels;
using MideNia.Common.Measurement.ViewModels;
using MideNia.Common.Navigation;
using MideNia.Common.Notifications;
using MideNia.Common.Options;
using MideNia.Common.Scripts.ViewModels;
using MideNia.Common.Services;
using MideNia.Common.Workflow;
using MideNia.Measurement.Resources;
using Privenex.WpfUtils;
using Privenex.WpfUtils.Tasks;
using GalriNor.Types.Calibration;
using MediatR;
using Nito.AsyncEx;
using Prism.Commands;
using Prism.Regions;
using Sentinel.Licensing;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;
using CommonStrings = MideNia.Common.Resources.Strings;

namespace MideNia.Measurement.ViewModels
{
    /// <summary>
    /// Acts as the page's own view model and also as the options owner for correspondence finding,
    /// which it answers by delegating to the options and camera panels.
    /// </summary>
    public class MeasurementPageViewModel : IMeasurementPageViewModel, INotifyPropertyChanged,
                                            IConfirmNavigationRequest, INavigationAware,
                                            ICorrespondenceFinderOptionsOwner
    {
        /// <summary>
        /// Logger that every fire-and-forget task started with WithLogger(Log) reports its failures
        /// to.
        /// </summary>
        private static readonly ILogger Log = LogManager.GetLogger(typeof(MeasurementPageViewModel));

        private readonly IMediator _mediator;
        private readonly IDialogService _dialogService;
        private readonly ILicenseManager _licenseManager;
        private readonly IRegionManager _regionManager;
        private readonly IUiWorkflowManager _uiWorkflowManager;
        private readonly IApiCommandAvailabilityService _apiCommandAvailabilityService;
        /// <summary>
        /// A single Save As dialog is reused for each opened method. OnNavigatedTo resets its
        /// default file name and the list of names it treats as existing.
        /// </summary>
        private readonly ISaveAsDialogViewModel _saveAsDialog = new SaveAsDialogViewModel();
        private bool _is3DGraphShown;
        private bool _hasSpectrum;
        private bool _isAdjustableGraphShown;
        private bool _isSpectrumShown;
        private bool _isThermalDeviceReady;
        private bool _isThermalDeviceShown;
        /// <summary>
        /// True while a window-position request is being sent. Together with
        /// _windowPositionChangingCts it lets at most the newest pending position wait for the
        /// request in flight.
        /// </summary>
        private bool _isWindowPositionChanging;
        private bool _areProbesExpanded;
        private bool _isGraphExpanded;
        /// <summary>
        /// Set by MethodClosedNotification. ReleaseAsync then skips its own CloseCurrentMethodAsync
        /// call. OnNavigatedTo resets it to false for each newly opened method.
        /// </summary>
        private bool _isMethodClosed;

        /// <summary>
        /// Chosen by the Open* methods just before RequestNavigate. It selects the dialog title and
        /// question in ConfirmNavigationRequest and the workflow run after release in
        /// OnNavigatedFrom. It is reset to CloseMethod on every navigate-to and on Cancel.
        /// </summary>
        private NavigationFromReason _navigationReason;
        /// <summary>
        /// Null while no method is loaded. OnNavigatedTo assigns it and the finally block of
        /// OnNavigatedFrom clears it. Handlers return early or throw while it is null.
        /// </summary>
        private string _associatedMethodId;

        /// <summary>
        /// Cancels the waiting loop of an older window-position request when a newer one arrives.
        /// It is null when nobody is waiting.
        /// </summary>
        private CancellationTokenSource _windowPositionChangingCts;

        /// <summary>
        /// Stores the services and panels, fixes the camera control layout and attaches the page's
        /// commands to the tools panel. It also registers app-closing handling. The subscriptions
        /// made here last as long as the object, unlike the ones OnNavigatedTo adds and
        /// ReleaseAsync removes.
        /// </summary>
        public MeasurementPageViewModel(IMediator mediator, IDialogService dialogService,
                                        ILicenseManager licenseManager,
                                        IRegionManager regionManager, IUiWorkflowManager uiWorkflowManager,
                                        IOptionsPanelViewModel optionsPanelViewModel,
                                        IRealTimeCameraPanelViewModel cameraPanelViewModel,
                                        IGraphPanelViewModel graphPanelViewModel,
                                        IAdjustableGraphPanelViewModel adjustableGraphPanelViewModel,
                                        ISpectrumGraphPanelViewModel spectrumPanelViewModel,
                                        IGraph3dPanelViewModel graph3dPanelViewModel,
                                        IMeasurementToolsPanelViewModel measurementToolsPanelViewModel,
                                        IOutputValuesPanelViewModel outputValuesPanelViewModel,
                                        ICameraControlViewModel cameraControlViewModel,
                                        ICustomValuesEditorViewModel customValuesEditorViewModel,
                                        IScaleValidationPanelViewModel scaleValidationPanelViewModel,
                                        IApplicationCommands appCommands,
                                        IApiCommandAvailabilityService apiCommandAvailabilityService)
        {
            _mediator = mediator;
            _dialogService = dialogService;
            _licenseManager = licenseManager;
            _regionManager = regionManager;
            _uiWorkflowManager = uiWorkflowManager;
            _apiCommandAvailabilityService = apiCommandAvailabilityService;
            OptionsPanelViewModel = optionsPanelViewModel;
            CameraPanelViewModel = cameraPanelViewModel;
            GraphPanelViewModel = graphPanelViewModel;
            AdjustableGraphPanelViewModel = adjustableGraphPanelViewModel;
            SpectrumPanelViewModel = spectrumPanelViewModel;
            Graph3dPanelViewModel = graph3dPanelViewModel;
            MeasurementToolsPanelViewModel = measurementToolsPanelViewModel;
            OutputValuesPanelViewModel = outputValuesPanelViewModel;
            CameraControlViewModel = cameraControlViewModel;
            CustomValuesEditorViewModel = customValuesEditorViewModel;
            ScaleValidationPanelViewModel = scaleValidationPanelViewModel;

            // This page hides AOI selection, allows an independent shutter and lays the camera
            // controls out vertically.
            CameraControlViewModel.IsAoiSelectionVisible = false;
            CameraControlViewModel.IsIndependentShutterAvailable = true;
            CameraControlViewModel.Orientation = Orientation.Vertical;

            CameraPanelViewModel.ProbesCanvasViewModel.IsBrightnessIndicatorButtonVisible = true;

            // Only reacts while the thermal view is shown. It passes the negation of
            // AnyModalDialogOpen, so an open modal dialog detaches the device window and a
            // notification without one embeds it again. IsThermalDeviceShown is forced false
            // whenever readiness drops, which keeps the readiness check in
            // SetThermalDeviceEmbeddedAsync from throwing here.
            EventNotifier.SubscribeUi<PossibleAirspaceProblemNotification>(nt =>
            {
                if (IsThermalDeviceShown)
                {
                    SetThermalDeviceEmbeddedAsync(!nt.AnyModalDialogOpen).WithLogger(Log);
                }
            });

            // Forwards the selected marker from the camera panel to the options panel. It then
            // re-raises the same property name from this view model.
            cameraPanelViewModel.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(IRealTimeCameraPanelViewModel.SelectedMarkerViewModel))
                {
                    optionsPanelViewModel.SetSelectedMarkerViewModel(cameraPanelViewModel.SelectedMarkerViewModel);
                    OnPropertyChanged(e.PropertyName);
                }
            };

            // The update-reference, save, save-copy and revert commands all use CanUpdateReference
            // as their can-execute condition. ObservesCanExecute re-evaluates it whenever that
            // property changes. A failed update is only logged; failures of the other three also
            // show an error dialog.
            MeasurementToolsPanelViewModel.UpdateReferenceCommand = new DelegateCommand(
                () => UpdateReferenceAsync().WithLogger(Log))
                .ObservesCanExecute(() => MeasurementToolsPanelViewModel.CanUpdateReference);
            MeasurementToolsPanelViewModel.SaveMethodChangesCommand = new DelegateCommand(
                () => SaveMethodChangesAsync().WithLogger(Log, _dialogService, Strings.MethodSaveFailed))
                .ObservesCanExecute(() => MeasurementToolsPanelViewModel.CanUpdateReference);
            MeasurementToolsPanelViewModel.SaveMethodCopyAsCommand = new DelegateCommand(
                () => SaveMethodCopyAsAsync().WithLogger(Log, _dialogService, Strings.MethodSaveFailed))
                .ObservesCanExecute(() => MeasurementToolsPanelViewModel.CanUpdateReference);

            MeasurementToolsPanelViewModel.RevertChangesCommand = new DelegateCommand(
                () => RevertMethodChangesAsync().WithLogger(Log, _dialogService, Strings.MethodRevertChangesFailed))
                .ObservesCanExecute(() => MeasurementToolsPanelViewModel.CanUpdateReference);

            // Enabled only when at least one recorded measurement exists and a measurement could
            // start. For example, RecordedMeasurementCount 0 disables post-process whatever
            // CanStartMeasurement is.
            MeasurementToolsPanelViewModel.PostProcessMethodCommand = new DelegateCommand(
                () => OpenPostProcessAsync().WithLogger(Log, _dialogService),
                () => MeasurementToolsPanelViewModel.MethodConfig.RecordedMeasurementCount > 0 &&
                      MeasurementToolsPanelViewModel.CanStartMeasurement)
                .ObservesProperty(() => MeasurementToolsPanelViewModel.MethodConfig.RecordedMeasurementCount)
                .ObservesProperty(() => MeasurementToolsPanelViewModel.CanStartMeasurement);

            // The can-execute delegate reads the panel into a local and tolerates null. It
            // requires both that a measurement can start and that the dynamic recording feature is
            // supported.
            MeasurementToolsPanelViewModel.OpenDynamicRecorderCommand = new DelegateCommand(
                    () => OpenDynamicRecorderAsync().WithLogger(Log, _dialogService),
                    () =>
                    {
                        var vm = MeasurementToolsPanelViewModel;
                        return vm != null && vm.CanStartMeasurement && vm.IsDynamicRecordingSupported;
                    })
                .ObservesProperty(() => MeasurementToolsPanelViewModel.CanStartMeasurement)
                .ObservesProperty(() => MeasurementToolsPanelViewModel.IsDynamicRecordingSupported);

            // Same rule as the dynamic recorder, but checked against high-speed recording support.
            MeasurementToolsPanelViewModel.OpenHighSpeedRecorderCommand = new DelegateCommand(
                    () => OpenHighSpeedRecorderAsync().WithLogger(Log, _dialogService),
                    () =>
                    {
                        var vm = MeasurementToolsPanelViewModel;
                        return vm != null && vm.CanStartMeasurement && vm.IsHighSpeedRecordingSupported;
                    })
                .ObservesProperty(() => MeasurementToolsPanelViewModel.CanStartMeasurement)
                .ObservesProperty(() => MeasurementToolsPanelViewModel.IsHighSpeedRecordingSupported);

            // Gives the options panel direct access to the camera panel.
            OptionsPanelViewModel.CameraPanelViewModel = CameraPanelViewModel;

            // Registered on the shared app-closing composite command so that a loaded method is
            // released before the application exits.
            var appClosingCommand = new DelegateCommand<IDeferralSource>(OnAppClosing);
            appCommands.AppClosingCommand.RegisterCommand(appClosingCommand);
        }

        /// <summary>
        /// Builds a new array on each read, so the correspondence finding mode selector is taken
        /// from the options panel at call time. The order listed here is the order in which panels
        /// are activated and deactivated.
        /// </summary>
        private IReadOnlyList<IMethodSpecificViewModel> MethodSpecificViewModels
        {
            get
            {
                return new IMethodSpecificViewModel[]
                {
                    OptionsPanelViewModel,
                    OptionsPanelViewModel.CorrespondenceFindingModeSelector,
                    CameraPanelViewModel,
                    GraphPanelViewModel,
                    AdjustableGraphPanelViewModel,
                    SpectrumPanelViewModel,
                    Graph3dPanelViewModel,
                    MeasurementToolsPanelViewModel,
                    OutputValuesPanelViewModel,
                    CustomValuesEditorViewModel,
                    ScaleValidationPanelViewModel
                };
            }
        }

        /// <summary>
        /// The method-specific panels plus the camera control, which comes last. OnAppClosing uses
        /// the first entry, the options panel, to tell whether anything is activated.
        /// </summary>
        private IReadOnlyList<IActivatableViewModel> ActivatableViewModels =>
            MethodSpecificViewModels.Concat(new IActivatableViewModel[]
            {
                CameraControlViewModel
            }).ToArray();

        /// <summary>
        /// Set only from the navigation context in OnNavigatedTo. It is copied into each
        /// method-specific panel.
        /// </summary>
        public bool Is3D
        {
            get => _is3d;
            private set
            {
                if (_is3d == value) return;
                _is3d = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Applies only this toggle to the 3D graph's suspension. The graph-expanded state is
        /// combined with it in IsGraphExpanded and in OnNavigatedTo.
        /// </summary>
        public bool Is3DGraphShown
        {
            get => _is3DGraphShown;
            set
            {
                if (_is3DGraphShown == value) return;
                _is3DGraphShown = value;
                OnPropertyChanged();
                Graph3dPanelViewModel.IsSuspended = !value;
            }
        }

        /// <summary>
        /// Same pattern as Is3DGraphShown, for the adjustable graph panel.
        /// </summary>
        public bool IsAdjustableGraphShown
        {
            get => _isAdjustableGraphShown;
            set
            {
                if (_isAdjustableGraphShown == value) return;
                _isAdjustableGraphShown = value;
                OnPropertyChanged();
                AdjustableGraphPanelViewModel.IsSuspended = !value;
            }
        }

        /// <summary>
        /// Losing spectrum data also turns IsSpectrumShown off, and through that setter the
        /// spectrum panel is suspended.
        /// </summary>
        public bool HasSpectrum
        {
            get => _hasSpectrum;
            set
            {
                if (_hasSpectrum == value) return;
                _hasSpectrum = value;
                OnPropertyChanged();

                if (value == false)
                {
                    IsSpectrumShown = false;
                }
            }
        }

        /// <summary>
        /// Showing the spectrum resumes the spectrum panel and hiding it suspends it.
        /// </summary>
        public bool IsSpectrumShown
        {
            get => _isSpectrumShown;
            set
            {
                if (_isSpectrumShown == value) return;
                _isSpectrumShown = value;
                OnPropertyChanged();
                SpectrumPanelViewModel.IsSuspended = !value;
            }
        }

        /// <summary>
        /// When readiness drops to false, the shown flag is forced false too. Because the ready
        /// field is already false when that setter runs, no embedding request is sent in this case.
        /// </summary>
        public bool IsThermalDeviceReady
        {
            get => _isThermalDeviceReady;
            private set
            {
                if (_isThermalDeviceReady == value) return;
                _isThermalDeviceReady = value;
                OnPropertyChanged();

                if (value == false)
                {
                    IsThermalDeviceShown = false;
                }
            }
        }

        /// <summary>
        /// Sends an embed request only while the device is ready. Showing embeds the device window
        /// and hiding detaches it, which also activates the main window.
        /// </summary>
        public bool IsThermalDeviceShown
        {
            get => _isThermalDeviceShown;
            set
            {
                if (_isThermalDeviceShown == value) return;
                _isThermalDeviceShown = value;
                OnPropertyChanged();

                if (IsThermalDeviceReady)
                {
                    SetThermalDeviceEmbeddedAsync(value).WithLogger(Log);
                }
            }
        }

        /// <summary>
        /// Taken from the number of cameras in the current calibration. A value above 1 makes
        /// OpenHighSpeedRecorderAsync check the synchronization mode.
        /// </summary>
        public int CameraOrPairCount
        {
            get => _cameraOrPairCount;
            private set
            {
                if (_cameraOrPairCount == value) return;
                _cameraOrPairCount = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Expanding the probes collapses the graph area. The equality guard in each setter stops
        /// the two setters from calling each other without end.
        /// </summary>
        public bool AreProbesExpanded
        {
            get => _areProbesExpanded;
            set
            {
                if (_areProbesExpanded == value) return;
                _areProbesExpanded = value;
                OnPropertyChanged();
                
                if (value)
                    IsGraphExpanded = false;
            }
        }

        /// <summary>
        /// Each graph panel runs only while the graph area is expanded and its own toggle is on.
        /// For example, expanded true with Is3DGraphShown false keeps the 3D panel suspended.
        /// Expanding the graph area collapses the probes.
        /// </summary>
        private bool IsGraphExpanded
        {
            get => _isGraphExpanded;
            set
            {
                if (_isGraphExpanded == value) return;
                _isGraphExpanded = value;
                OnPropertyChanged();

                if (value)
                    AreProbesExpanded = false;

                Graph3dPanelViewModel.IsSuspended = !value || !Is3DGraphShown;
                AdjustableGraphPanelViewModel.IsSuspended = !value || !IsAdjustableGraphShown;
                SpectrumPanelViewModel.IsSuspended = !value || !IsSpectrumShown;
            }
        }

        /// <summary>
        /// Set from the measurement status at load and from measurement notifications. While it is
        /// false, ConfirmNavigationRequest refuses to leave the page unless the navigation is an
        /// API request or the method is read-only.
        /// </summary>
        public bool IsMeasurementStopped
        {
            get => _isMeasurementStopped;
            private set
            {
                if (_isMeasurementStopped == value) return;
                _isMeasurementStopped = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts as true from its field initializer until the navigation context sets it. When
        /// read-only, reference updates and camera-setup persistence are skipped and navigation is
        /// confirmed without asking.
        /// </summary>
        public bool IsReadOnly
        {
            get => _isReadOnly;
            private set
            {
                if (_isReadOnly == value) return;
                _isReadOnly = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Enabled only when the default grid is fiducial and scale validation is set to use the
        /// certified grid.
        /// </summary>
        public bool IsScaleValidationEnabled
        {
            get => _isScaleValidationEnabled;
            private set
            {
                if (_isScaleValidationEnabled == value) return;
                _isScaleValidationEnabled = value;
                OnPropertyChanged();
            }
        }


        public IOptionsPanelViewModel OptionsPanelViewModel { get; }
        public IRealTimeCameraPanelViewModel CameraPanelViewModel { get; }
        public IGraphPanelViewModel GraphPanelViewModel { get; }
        public IAdjustableGraphPanelViewModel AdjustableGraphPanelViewModel { get; }
        public ISpectrumGraphPanelViewModel SpectrumPanelViewModel { get; }
        public IGraph3dPanelViewModel Graph3dPanelViewModel { get; }
        public IMeasurementToolsPanelViewModel MeasurementToolsPanelViewModel { get; }
        public IOutputValuesPanelViewModel OutputValuesPanelViewModel { get; }
        public ICameraControlViewModel CameraControlViewModel { get; }
        public ICustomValuesEditorViewModel CustomValuesEditorViewModel { get; }
        public IScaleValidationPanelViewModel ScaleValidationPanelViewModel { get; }

        /// <summary>
        /// Throws instead of returning null, so callers of the interface always get options or an
        /// exception.
        /// </summary>
        CorrespondenceFinderOptions ICorrespondenceFinderOptionsOwner.CorrespondenceFinderOptions =>
            OptionsPanelViewModel.CorrespondenceFinderOptions ?? throw new InvalidOperationException("CorrespondenceFinderOptions should be initialized.");

        /// <summary>
        /// The cast runs before the null check. A null mapper therefore reaches the throw, while a
        /// mapper that does not implement the 3D interface fails the cast with
        /// InvalidCastException.
        /// </summary>
        Privenex.Application.Requests.Common.Services.IDisplayCoordinatesMapperWithOptions3D
            ICorrespondenceFinderOptionsOwner.Mapper3D =>
            (Privenex.Application.Requests.Common.Services.IDisplayCoordinatesMapperWithOptions3D)
            CameraPanelViewModel.ProbesCanvasViewModel.Mapper
                ?? throw new InvalidOperationException("Mapper should be initialized.");

        /// <summary>
        /// Returns the probes the camera panel's probes canvas holds.
        /// </summary>
        IEnumerable<ITemplatedMarkerViewModel> ICorrespondenceFinderOptionsOwner.GetAllProbes()
        {
            return CameraPanelViewModel.ProbesCanvasViewModel.GetAllProbes();
        }

        void ICorrespondenceFinderOptionsOwner.CustomizeOptionsOnUpdate(CorrespondenceFinderOptionsDto optionsDto)
        {
            // Not supported.
        }

        /// <summary>
        /// Does nothing while no image canvas is assigned.
        /// </summary>
        void ICorrespondenceFinderOptionsOwner.RefreshCanvas()
        {
            CameraPanelViewModel.ImageCanvas?.RefreshCanvas();
        }

        /// <summary>
        /// async void, as required by the navigation interface. The whole load runs under the
        /// global navigation lock with API commands blocked. Load failures are caught and shown in
        /// a dialog, and the finally block still subscribes to notifications, reads the measurement
        /// status and publishes MethodLoadedNotification.
        /// </summary>
        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            IDisposable navigationLock =
                await navigationContext.GetGlobalNavigationLock().LockAsync();

            try
            {
                using (var apiCommandsScope = _apiCommandAvailabilityService.BlockApiCommandsScope())
                {
                    // GetMethodId also returns the file name, the read-only flag and the 3D flag
                    // that the rest of the load depends on.
                    _associatedMethodId = navigationContext.GetMethodId(out var methodFilename,
                        out bool isReadOnly, out bool is3D);
                    if (_associatedMethodId == null)
                    {
                        throw new InvalidOperationException("Logic error - method ID must be assigned.");
                    }

                    IsReadOnly = isReadOnly;
                    Is3D = is3D;

                    // Resets the per-method state left over from an earlier method: the closed
                    // flag and the navigation reason.
                    _isMethodClosed = false;
                    _navigationReason = NavigationFromReason.CloseMethod;

                    // Default Save As name. For example, method ID "Beam" gives "Beam (1)".
                    _saveAsDialog.FileName = _associatedMethodId + " (1)";

                    // Declared outside the inner try so the finally block can use them. They keep
                    // their defaults, null and false, if loading fails before they are assigned.
                    RecordingConfigDto initRecordingConfig = null;
                    bool initIsAutoShutterEnabled = false;

                    try
                    {
                        // Must come after _associatedMethodId is assigned, because
                        // UpdateHasSpectrumAsync throws while it is null.
                        await UpdateHasSpectrumAsync();

                        var calibrationInfo =
                            await _mediator.Send(new GetCurrentCameraCalibrationInfo(_associatedMethodId));
                        CameraOrPairCount = calibrationInfo.Cameras.Count;

                        // Warns that some probes were reset because they mapped outside the image.
                        if (navigationContext.IsAnyProbePositionReset())
                        {
                            await _dialogService.ShowInfo(CommonStrings.Warning,
                                CommonStrings.ProbesMappedOutsideOfImage);
                        }

                        // For an API navigation request, issues are published as a
                        // GenericErrorNotification instead of a modal dialog. Both paths log the
                        // message as a warning.
                        if (calibrationInfo.Issues != LegacyCalibrationIssuesDto.None)
                        {
                            var msg = CommonStrings.LegacyCalibrationHasIssues + Environment.NewLine +
                                      calibrationInfo.Issues.GetMultiLineDescription(
                                          calibrationInfo.MaxCoordinateSystemErrorPx);
                            if (navigationContext.IsApiNavigationRequest())
                            {
                                EventNotifier.Publish(new GenericErrorNotification(msg));
                            }
                            else
                            {
                                await _dialogService.ShowInfo(CommonStrings.Warning, msg);
                            }

                            Log.Warn(msg);
                        }

                        // Every panel receives the read-only flag (real-time panels only), the
                        // method ID and the 3D flag before ActivateVmsAsync runs below.
                        foreach (var vm in MethodSpecificViewModels)
                        {
                            if (vm is IRealTimeMethodSpecificViewModel rtvm)
                            {
                                rtvm.IsReadOnly = isReadOnly;
                            }

                            vm.MethodId = _associatedMethodId;
                            vm.Is3D = Is3D;
                        }

                        // The IO device check is skipped for API navigation requests.
                        if (!navigationContext.IsApiNavigationRequest())
                        {
                            await MeasurementToolsPanelViewModel.CheckIoDeviceAvailabilityAsync();
                        }

                        // Excludes the open method's own name from the names the Save As dialog
                        // sees. For example, names {A, B, C} with B open give {A, C}.
                        var existingMethodNames = await _mediator.Send(new GetAllExistingMethodNames(Is3D));
                        _saveAsDialog.ExistingFileNames =
                            existingMethodNames.Except(new[] { _associatedMethodId }).ToArray();

                        // Suspension is set after activation. Each graph panel runs only if both
                        // its toggle and the graph-expanded flag are on.
                        await ActivateVmsAsync();
                        Graph3dPanelViewModel.IsSuspended = !Is3DGraphShown || !IsGraphExpanded;
                        AdjustableGraphPanelViewModel.IsSuspended = !IsAdjustableGraphShown || !IsGraphExpanded;
                        SpectrumPanelViewModel.IsSuspended = !IsSpectrumShown || !IsGraphExpanded;

                        IsThermalDeviceReady = await _mediator.Send(
                            new IsPixConnectDeviceReady());

                        // Cameras are assigned first so that the FPS copied to the tools panel
                        // next reflects them.
                        CameraControlViewModel.SetAvailableCameras(calibrationInfo.Cameras);
                        MeasurementToolsPanelViewModel.CameraFps = CameraControlViewModel.Fps;

                        // Captured here and used in the finally block to restore auto-shutter
                        // state when a measurement is already running.
                        initIsAutoShutterEnabled = await GetIsAutoShutterEnabled();

                        initRecordingConfig = await _mediator.Send(new GetRecordingConfig());

                        var globalCalibrationSettings =
                            await _mediator.Send(new GetGlobalCalibrationSettings());
                        IsScaleValidationEnabled =
                            globalCalibrationSettings.DefaultSettings.GridInfo.IsGridFiducial &&
                            globalCalibrationSettings.ScaleValidationDefaultSettings.UseCertifiedGrid;
                    }
                    catch (Exception ex)
                    {
                        // Shows the open error and swallows the exception, so the finally block
                        // below still runs its subscriptions.
                        await Log.DialogTaskExceptionAsync(ex, _dialogService, Strings.MethodOpenError);
                    }
                    finally
                    {
                        // Subscribed in finally so that measurement updates are handled even after
                        // a failed load. ReleaseAsync removes these subscriptions again.
                        EventNotifier.SubscribeUi<MeasurementNotification>(OnMeasurementNotification);
                        EventNotifier.SubscribeUi<MeasuredValuesUpdatedNotification>(
                            OnMeasuredValuesUpdatedWithLogger);


                        // The stopped state also decides whether the coordinate system may be
                        // unlocked on the canvas.
                        var status = await _mediator.Send(new GetMeasurementStatus(_associatedMethodId));
                        IsMeasurementStopped = status.IsStopped;
                        CameraPanelViewModel.ProbesCanvasViewModel.IsCoordinateSystemUnlockAvailable =
                            status.IsStopped;
                        // For a running measurement, auto-shutter state is restored. The recording
                        // indicator is turned on only when the measurement is not paused, uses a
                        // live camera rather than playback, and a loaded recording config has a
                        // mode other than Off.
                        if (status.IsRunning)
                        {
                            CameraControlViewModel.IsAutoShutterActive = initIsAutoShutterEnabled;

                            if (status.Type != MeasurementStatusType.Paused && !status.PlaybackNotCamera)
                            {
                                if (initRecordingConfig != null &&
                                    initRecordingConfig.RecordingMode != RecordingModeDto.Off)
                                {
                                    CameraPanelViewModel.ProbesCanvasViewModel.IsRecording = true;
                                }
                            }
                        }

                        // ReleaseAsync unsubscribes these as well, so handlers never stay attached
                        // after leaving the page.
                        EventNotifier.SubscribeUi<CameraOrImageSetupChanged>(OnCameraOrImageSetupChanged);
                        EventNotifier.SubscribeUi<MethodClosedNotification>(OnMethodClosedNotification);
                        EventNotifier.SubscribeUi<ReferenceProbesImportedNotification>(
                            OnReferenceProbesImportedNotification);
                        EventNotifier.SubscribeUi<ScaleCompensationFactorChanged>(
                            OnScaleCompensationFactorChanged);
                        // Published even when loading failed.
                        EventNotifier.Publish(new MethodLoadedNotification(true));
                    }
                }
            }
            finally
            {
                // Released in the outer finally so that a failure in the finally block above still
                // frees the global navigation lock.
                navigationLock.Dispose();
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Dynamically created view allows only one target.
            return true;
        }

        /// <summary>
        /// Throws before taking the lock if no method is loaded. Otherwise it releases the panels
        /// and closes the method, then starts the follow-up workflow chosen by _navigationReason.
        /// Failures are shown in a dialog and the method ID is cleared in every case.
        /// </summary>
        public async void OnNavigatedFrom(NavigationContext navigationContext)
        {
            if (_associatedMethodId == null)
            {
                throw new InvalidOperationException("Logic error - Method ID must be specified.");
            }

            IDisposable navigationLock =
                await navigationContext.GetGlobalNavigationLock().LockAsync();

            try
            {
                using (var apiCommandsScope = _apiCommandAvailabilityService.BlockApiCommandsScope())
                {
                    try
                    {
                        // Release comes before the follow-up workflow, so the method is closed
                        // before post-process or a recorder opens it again for the same ID.
                        await ReleaseAsync();

                        switch (_navigationReason)
                        {
                            case NavigationFromReason.OpenPostProcess:
                                // Reopens the same method ID for post-processing, passing Is3D.
                                await _uiWorkflowManager.OpenMethodForPostProcessAsync(_associatedMethodId, null, Is3D);
                                break;
                            case NavigationFromReason.OpenDynamicRecorder:
                                // Reopens the same method ID in the dynamic recorder, passing
                                // Is3D.
                                await _uiWorkflowManager.OpenDynamicRecorderForMethodAsync(_associatedMethodId,
                                    Is3D);
                                break;
                            case NavigationFromReason.OpenHighSpeedRecorder:
                                // Reopens the same method ID in the high-speed recorder, passing
                                // Is3D.
                                await _uiWorkflowManager.OpenHighSpeedRecorderForMethodAsync(_associatedMethodId,
                                    Is3D);
                                break;
                            case NavigationFromReason.CloseMethod:
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                    catch (Exception ex)
                    {
                        await Log.DialogTaskExceptionAsync(ex, _dialogService, Strings.MethodCloseError);
                    }
                    finally
                    {
                        // Once cleared, late notification handlers such as
                        // OnMeasurementNotificationAsync and OnCameraOrImageSetupChangedAsync
                        // return early.
                        _associatedMethodId = null;
                    }
                }
            }
            finally
            {
                navigationLock.Dispose();
            }
        }

        /// <summary>
        /// Answers through continuationCallback: true lets navigation proceed and false keeps the
        /// page.
        /// </summary>
        public async void ConfirmNavigationRequest(NavigationContext navigationContext,
                                                   Action<bool> continuationCallback)
        {
            IDisposable navigationLock =
                await navigationContext.GetGlobalNavigationLock().LockAsync();

            try
            {
                using (var apiCommandsScope = _apiCommandAvailabilityService.BlockApiCommandsScope())
                {
                    // API-triggered navigation and read-only methods leave without a save
                    // question.
                    if (navigationContext.IsApiNavigationRequest() || IsReadOnly)
                    {
                        continuationCallback(true);
                        return;
                    }

                    // A running measurement blocks navigation after an informational dialog.
                    if (!IsMeasurementStopped)
                    {
                        await _dialogService.ShowInfo(CommonStrings.MeasurementRunning,
                            CommonStrings.MeasurementRunningMsg);
                        continuationCallback(false);
                        return;
                    }

                    try
                    {
                        // ShowTriState asks for a Yes / No / Cancel answer instead of a two-way
                        // one.
                        var customButtons = new QuestionDialogSettings
                        {
                            ShowTriState = true
                        };

                        // Title and question both follow _navigationReason. An unknown reason
                        // throws, and the outer catch logs it.
                        string dialogTitle;
                        switch (_navigationReason)
                        {
                            case NavigationFromReason.CloseMethod:
                                dialogTitle = CommonStrings.CloseMethod;
                                break;
                            case NavigationFromReason.OpenPostProcess:
                                dialogTitle = CommonStrings.PostProcessMethod;
                                break;
                            case NavigationFromReason.OpenDynamicRecorder:
                                dialogTitle = CommonStrings.OpenDynamicRecorderTitle;
                                break;
                            case NavigationFromReason.OpenHighSpeedRecorder:
                                dialogTitle = CommonStrings.OpenHighSpeedRecorderTitle;
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }


                        string question;
                        switch (_navigationReason)
                        {
                            case NavigationFromReason.CloseMethod:
                                question = CommonStrings.CloseMethodSaveQuestion;
                                break;
                            case NavigationFromReason.OpenPostProcess:
                                question = Strings.PostProcessMethodSaveQuestion;
                                break;
                            case NavigationFromReason.OpenDynamicRecorder:
                                question = Strings.OpenDynamicRecorderQuestion;
                                break;
                            case NavigationFromReason.OpenHighSpeedRecorder:
                                question = Strings.OpenHighSpeedRecorderQuestion;
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }

                        var questionResult = await _dialogService.ShowQuestion(dialogTitle, question, customButtons);

                        bool canProceed;
                        switch (questionResult)
                        {
                            // Yes saves first. If saving fails, an error is shown and the
                            // exception is rethrown to the catch below, which logs it, and
                            // continuationCallback is not invoked in that case.
                            case DialogResult.Yes:
                                try
                                {
                                    await SaveMethodChangesNoDialogAsync();
                                }
                                catch (Exception ex)
                                {
                                    string msg = Strings.MethodSaveFailed +
                                                 Environment.NewLine + Environment.NewLine + ex.Message;
                                    await _dialogService.ShowInfo(
                                        Privenex.WpfUtils.Resources.Strings.Error, msg);
                                    throw;
                                }

                                canProceed = true;
                                break;
                            case DialogResult.No:
                                canProceed = true;
                                break;
                            // Cancel resets the reason so that a later plain close does not reuse
                            // a recorder or post-process reason.
                            case DialogResult.Cancel:
                                _navigationReason = NavigationFromReason.CloseMethod;
                                canProceed = false;
                                break;
                            default:
                                throw new ArgumentOutOfRangeException(nameof(questionResult),
                                    "Only Yes/No and Cancel supported.");
                        }

                        // Shading calibration runs only when the user proceeds to the high-speed
                        // recorder and the options say it is required.
                        var additionalCameraOptions = OptionsPanelViewModel.AdditionalCameraOptions;
                        if (_navigationReason == NavigationFromReason.OpenHighSpeedRecorder &&
                            additionalCameraOptions.IsShadingCalibrationRequired && canProceed)
                        {
                            await HandleShadingCalibrationAsync(additionalCameraOptions);
                        }

                        continuationCallback(canProceed);
                    }
                    catch (Exception e)
                    {
                        Log.Error("Navigation failed.", e);
                    }
                }
            }
            finally
            {
                navigationLock.Dispose();
            }
        }

        /// <summary>
        /// Holds the deferral until release finishes, so the application waits for it. The first
        /// activatable panel's IsActivated decides whether there is anything to release. Failures
        /// are only logged.
        /// </summary>
        private async void OnAppClosing(IDeferralSource deferralSource)
        {
            using (deferralSource.GetDeferral())
            {
                try
                {
                    if (ActivatableViewModels.First().IsActivated)
                    {
                        await ReleaseAsync();
                    }
                }
                catch (Exception e)
                {
                    Log.Error("Release failed.", e);
                }
            }
        }

        /// <summary>
        /// Activates the panels one at a time in list order, awaiting each.
        /// </summary>
        private async Task ActivateVmsAsync()
        {
            foreach (var vm in ActivatableViewModels)
            {
                await vm.OnActivateAsync();
            }
        }

        /// <summary>
        /// Deactivates in the same order as activation, not in reverse.
        /// </summary>
        private async Task DeactivateVmsAsync()
        {
            foreach (var vm in ActivatableViewModels)
            {
                await vm.OnDeactivateAsync();
            }
        }

        /// <summary>
        /// Unsubscribes first so that no handler reacts while the panels deactivate. The finally
        /// block clears panel state, readiness and the camera even if deactivation throws, and
        /// closes the method unless a MethodClosedNotification already arrived.
        /// </summary>
        private async Task ReleaseAsync()
        {
            if (_associatedMethodId == null)
            {
                throw new InvalidOperationException("Logic error - Method ID must be specified.");
            }

            // Avoid options update.
            EventNotifier.Unsubscribe<CameraOrImageSetupChanged>(OnCameraOrImageSetupChanged);
            EventNotifier.Unsubscribe<MethodClosedNotification>(OnMethodClosedNotification);
            EventNotifier.Unsubscribe<MeasurementNotification>(OnMeasurementNotification);
            EventNotifier.Unsubscribe<MeasuredValuesUpdatedNotification>(
                OnMeasuredValuesUpdatedWithLogger);
            EventNotifier.Unsubscribe<ReferenceProbesImportedNotification>(OnReferenceProbesImportedNotification);
            EventNotifier.Unsubscribe<ScaleCompensationFactorChanged>(OnScaleCompensationFactorChanged);

            try
            {
                await DeactivateVmsAsync();
            }
            finally
            {
                // Clears the method ID and the 3D flag on each panel without resetting its other
                // internal state.
                foreach (var vm in MethodSpecificViewModels)
                {
                    // Suspend view models without internal state reset.
                    vm.MethodId = null;
                    vm.Is3D = false;
                }

                // Also forces IsThermalDeviceShown false, and no embedding request is sent.
                IsThermalDeviceReady = false;

                CameraControlViewModel.Cleanup();

                if (!_isMethodClosed)
                {
                    await _uiWorkflowManager.CloseCurrentMethodAsync(_associatedMethodId);
                }
            }
        }

        /// <summary>
        /// Event handler that starts the asynchronous update and logs any failure.
        /// </summary>
        private void OnCameraOrImageSetupChanged(CameraOrImageSetupChanged ntx)
        {
            OnCameraOrImageSetupChangedAsync().WithLogger(Log);
        }

        /// <summary>
        /// Does nothing for read-only methods. It gathers the reference from the camera panel, the
        /// computation options, the correspondence options (null when none are set) and a required
        /// coordinates mapper. It then sends UpdateMethodReference and saves the custom values.
        /// </summary>
        private async Task UpdateReferenceAsync()
        {
            if (_associatedMethodId == null)
            {
                throw new InvalidOperationException("Logic error - Method ID must be specified.");
            }

            if (IsReadOnly)
            {
                return;
            }

            var referenceDto = CameraPanelViewModel.CreateReferenceDto();
            var methodComputationOptions = OptionsPanelViewModel.MethodComputationOptions.CreateDto();
            var correspondenceFinderOptions =
                OptionsPanelViewModel.CorrespondenceFinderOptions?.CreateDto();
            var displayCoordinatesMapper = CameraPanelViewModel.CoordinatesMapper ??
                                           throw new InvalidOperationException(
                                               "Logic error - coordinates mapper was not assigned yet.");
            await _mediator.Send(new UpdateMethodReference(_associatedMethodId, referenceDto,
                methodComputationOptions, correspondenceFinderOptions, displayCoordinatesMapper, false));

            await CustomValuesEditorViewModel.SaveChanges();
        }

        /// <summary>
        /// Shows a success message only after the update and the save both complete.
        /// </summary>
        private async Task SaveMethodChangesAsync()
        {
            await SaveMethodChangesNoDialogAsync();
            await _dialogService.ShowInfo(CommonStrings.Info,
                CommonStrings.MethodSavedSuccess);
        }

        /// <summary>
        /// Passes the open method's ID as both source and target name. The reference is updated
        /// before the save.
        /// </summary>
        private async Task SaveMethodChangesNoDialogAsync()
        {
            await UpdateReferenceAsync();
            await _mediator.Send(new SaveOpenMethodAs(_associatedMethodId, _associatedMethodId));
        }

        /// <summary>
        /// The reference is updated before the dialog opens, so cancelling Save As still leaves the
        /// open method's reference updated.
        /// </summary>
        private async Task SaveMethodCopyAsAsync()
        {
            await UpdateReferenceAsync();
            var dialogResult = await _dialogService.ShowCustomDialog(_saveAsDialog);
            if (dialogResult.IsNegative())
            {
                return;
            }

            await _mediator.Send(new SaveOpenMethodAs(_associatedMethodId, _saveAsDialog.FileName));
        }

        /// <summary>
        /// Asks for confirmation. A negative answer leaves the method unchanged.
        /// </summary>
        private async Task RevertMethodChangesAsync()
        {
            var result = await _dialogService.ShowQuestion(
                CommonStrings.RevertChanges, CommonStrings.RevertChangesWarning);
            if (result.IsNegative())
            {
                return;
            }

            await ReopenMethodAsync();
        }

        /// <summary>
        /// After ReopenMethodCommand, deactivating and then activating all panels makes them read
        /// the reopened method. Afterwards, coordinate unlock is enabled again and the FPS is
        /// refreshed.
        /// </summary>
        private async Task ReopenMethodAsync()
        {
            await _mediator.Send(new ReopenMethodCommand());

            await DeactivateVmsAsync();
            await ActivateVmsAsync();

            CameraPanelViewModel.ProbesCanvasViewModel.IsCoordinateSystemUnlockAvailable = true;

            MeasurementToolsPanelViewModel.CameraFps = CameraControlViewModel.Fps;
        }

        /// <summary>
        /// Ignored when no method is loaded or the method is read-only. It requires an assigned
        /// image canvas. It passes the new FPS and shutter to the tools and options panels, then
        /// stores the full camera setup with the method.
        /// </summary>
        private async Task OnCameraOrImageSetupChangedAsync()
        {
            if (_associatedMethodId == null || IsReadOnly)
            {
                return;
            }

            if (CameraPanelViewModel.ImageCanvas == null)
            {
                throw new InvalidOperationException("Logic error - SetCanvas() method must be called.");
            }

            // The anti-aliasing state of the probes canvas decides whether FPS is restricted.
            CameraControlViewModel.IsFpsRestrictedByAntiAliasing =
                CameraPanelViewModel.ProbesCanvasViewModel.IsAntiAliasingEnabled;

            MeasurementToolsPanelViewModel.CameraFps = CameraControlViewModel.Fps;
            OptionsPanelViewModel.AdditionalCameraOptions.NotifyCameraParametersChanged(CameraControlViewModel.Fps,
                CameraControlViewModel.ShutterMs);

            // Gain is sent as null when the camera does not support gain. The remaining values are
            // read from the camera control, the device control and the probes canvas.
            await _mediator.Send(new UpdateMethodCameraSetup(_associatedMethodId, new MethodBasicCameraSetupDto
            {
                ShutterMs = CameraControlViewModel.ShutterMs,
                Fps = CameraControlViewModel.Fps,
                Gain = OptionsPanelViewModel.AdditionalCameraOptions.IsGainSupported
                    ? OptionsPanelViewModel.AdditionalCameraOptions.Gain
                    : null,
                IsSynchronizationActive = MeasurementToolsPanelViewModel.DeviceControlViewModel.IsSynchronizationActive,
                IsAutoShutterEnabled = MeasurementToolsPanelViewModel.DeviceControlViewModel.IsAutoShutterEnabled,
                IsAntiAliasingEnabled = CameraPanelViewModel.ProbesCanvasViewModel.IsAntiAliasingEnabled,
                CameraRotation = CameraPanelViewModel.ImageCanvas.CanvasRotation,
                IsAlignmentGridVisible = CameraPanelViewModel.ProbesCanvasViewModel.IsAlignmentGridVisible,
                AlignmentGrids = CameraPanelViewModel.ProbesCanvasViewModel.AlignmentGrids,
                IsCoordinateSystemShown = CameraPanelViewModel.ProbesCanvasViewModel.IsCoordinateSystemVisible,
                AreSecondaryCamerasShown = CameraPanelViewModel.ProbesCanvasViewModel.AreSecondaryCamerasShown,
                ArePointsMappedToFirstCamera = CameraPanelViewModel.ProbesCanvasViewModel.ArePointsMappedToFirstCamera, 
                LineWidthMultiplier = CameraPanelViewModel.ProbesCanvasViewModel.LineWidthMultiplier
            }));
        }

        /// <summary>
        /// Event handler that starts the asynchronous handler and logs any failure.
        /// </summary>
        private void OnMeasurementNotification(MeasurementNotification ntx)
        {
            OnMeasurementNotificationAsync(ntx).WithLogger(Log);
        }

        /// <summary>
        /// Ignored when no method is loaded. Each status value matches at most one of the branches
        /// below. Every notification updates IsMeasurementStopped.
        /// </summary>
        private async Task OnMeasurementNotificationAsync(MeasurementNotification ntx)
        {
            if (_associatedMethodId == null)
            {
                return;
            }

            IsMeasurementStopped = ntx.IsStopped;
            // On Starting, probe editing features are switched off, and the recording indicator is
            // turned on for a live camera whose recording mode is not Off.
            if (ntx.Status == MeasurementStatusType.Starting)
            {
                // In this case the updated auto-shutter setting has been applied.
                CameraControlViewModel.IsAutoShutterActive = await GetIsAutoShutterEnabled();

                AreProbesExpanded = false;
                CameraPanelViewModel.ProbesCanvasViewModel.EntryProbeType = ProbeTypeDto.None;
                CameraPanelViewModel.ProbesCanvasViewModel.IsBrightnessIndicatorAvailable = false;
                CameraPanelViewModel.ProbesCanvasViewModel.IsCoordinateSystemUnlockAvailable = false;
                CameraPanelViewModel.ProbesCanvasViewModel.IsMultipleProbeSelectionEnabled = false;

                if (!ntx.PlaybackNotCamera)
                {
                    var recordingConfig = await _mediator.Send(new GetRecordingConfig());
                    if (recordingConfig.RecordingMode != RecordingModeDto.Off)
                    {
                        CameraPanelViewModel.ProbesCanvasViewModel.IsRecording = true;
                    }
                }
            }

            // A pause always clears the recording indicator.
            if (ntx.Status == MeasurementStatusType.Paused)
            {
                CameraPanelViewModel.ProbesCanvasViewModel.IsRecording = false;
            }

            // On resume with a live camera, the indicator follows the current recording config,
            // re-read instead of cached.
            if (ntx.Status == MeasurementStatusType.Resumed && !ntx.PlaybackNotCamera)
            {
                var recordingConfig = await _mediator.Send(new GetRecordingConfig());
                if (recordingConfig.RecordingMode != RecordingModeDto.Off)
                {
                    CameraPanelViewModel.ProbesCanvasViewModel.IsRecording = true;
                }
            }

            // On Stopped, the editing features turned off at Starting are restored and the
            // recording indicator is cleared.
            if (ntx.Status == MeasurementStatusType.Stopped)
            {
                // Update shutter as it can be changed by Auto-Shutter.
                if (await GetIsAutoShutterEnabled())
                {
                    await CameraControlViewModel.UpdateShutterMsFromCameraAsync();
                }

                CameraControlViewModel.IsAutoShutterActive = false;
                CameraPanelViewModel.ProbesCanvasViewModel.IsBrightnessIndicatorAvailable = true;
                CameraPanelViewModel.ProbesCanvasViewModel.IsCoordinateSystemUnlockAvailable = true;
                CameraPanelViewModel.ProbesCanvasViewModel.IsRecording = false;
            }
        }

        /// <summary>
        /// Each update of measured values re-checks whether spectrum data exists. Failures are
        /// logged.
        /// </summary>
        private void OnMeasuredValuesUpdatedWithLogger(MeasuredValuesUpdatedNotification ntx)
        {
            UpdateHasSpectrumAsync().WithLogger(Log);
        }

        /// <summary>
        /// Requires both the spectral imaging license feature and spectrum values in the method.
        /// For example, licensed with no values gives false, which also hides the spectrum panel
        /// through HasSpectrum.
        /// </summary>
        private async Task UpdateHasSpectrumAsync()
        {
            if (_associatedMethodId == null)
            {
                throw new InvalidOperationException("Logic error - Method ID must be specified.");
            }

            var request = new GetHasMethodAnySpectrumValues(_associatedMethodId);
            var hasSpectrumValues = await _mediator.Send(request);
            HasSpectrum = _licenseManager.IsFeatureAvailable(Feature.SpectralImaging) & hasSpectrumValues;
        }

        /// <summary>
        /// Lets ReleaseAsync skip closing a method that is already closed.
        /// </summary>
        private void OnMethodClosedNotification(MethodClosedNotification ntx)
        {
            _isMethodClosed = true;
        }

        /// <summary>
        /// Reacts only to imports for the open method, and warns only when probe positions were
        /// reset. The dialog is not awaited.
        /// </summary>
        private void OnReferenceProbesImportedNotification(ReferenceProbesImportedNotification ntx)
        {
            if (ntx.MethodId == _associatedMethodId)
            {
                if (ntx.ProbePositionReset)
                {
                    _dialogService.ShowInfo(CommonStrings.Warning,
                        CommonStrings.ProbesMappedOutsideOfImage).WithLogger(Log);
                }
            }
        }

        /// <summary>
        /// A changed scale compensation factor reopens the method so that the panels reload with
        /// it.
        /// </summary>
        private void OnScaleCompensationFactorChanged(ScaleCompensationFactorChanged ntx)
        {
            OnScaleCompensationFactorChangedAsync().WithLogger(Log);
        }

        private async Task OnScaleCompensationFactorChangedAsync()
        {
            await ReopenMethodAsync();
        }

        /// <summary>
        /// Throws when the device is not ready. After detaching, the main window is activated.
        /// </summary>
        private async Task SetThermalDeviceEmbeddedAsync(bool isEmbedded)
        {
            if (!IsThermalDeviceReady)
            {
                throw new InvalidOperationException("Logic error - thermal device is not ready!");
            }

            await _mediator.Send(new SetPixConnectDeviceEmbedded(isEmbedded));

            if (!isEmbedded)
            {
                System.Windows.Application.Current.MainWindow?.Activate();
            }
        }

        /// <summary>
        /// Does nothing while any dialog is open. Otherwise it starts the update without awaiting
        /// it and logs failures.
        /// </summary>
        public void SetThermalDeviceWindowPosition(int left, int top, int width, int height)
        {
            if (_dialogService.IsDialogOpen)
            {
                return;
            }

            SetThermalDeviceWindowPositionAsync(left, top, width, height)
                .WithLogger(Log);
        }

        /// <summary>
        /// Coalesces position requests. While one is being sent, a newcomer cancels any older
        /// waiter and polls every 50 ms. ContinueWith absorbs the cancellation of Delay, and a
        /// cancelled waiter returns without sending. For example, with A sending and B waiting, a
        /// new C cancels B, so C is sent after A.
        /// </summary>
        private async Task SetThermalDeviceWindowPositionAsync(int left, int top, int width, int height)
        {
            if (!IsThermalDeviceReady)
            {
                throw new InvalidOperationException("Logic error - thermal device is not ready!");
            }

            if (_isWindowPositionChanging)
            {
                _windowPositionChangingCts?.Cancel();

                var cts = new CancellationTokenSource();
                _windowPositionChangingCts = cts;
                while (_isWindowPositionChanging)
                {
                    await Task
                        .Delay(TimeSpan.FromMilliseconds(50), cts.Token)
                        .ContinueWith(tsk => { });
                    if (cts.Token.IsCancellationRequested)
                    {
                        return;
                    }
                }

                // Cleared once the in-flight request finishes. The waiter that reaches this point
                // is the newest, because any newer one would have cancelled it.
                _windowPositionChangingCts = null;
            }

            // Marked before sending and cleared in finally, so a failed request does not leave
            // later callers waiting forever.
            _isWindowPositionChanging = true;
            try
            {
                await _mediator.Send(new SetPixConnectDeviceWindowPosition(left, top, width, height));
            }
            finally
            {
                _isWindowPositionChanging = false;
            }
        }

        /// <summary>
        /// A method with no camera setup counts as auto-shutter disabled.
        /// </summary>
        private async Task<bool> GetIsAutoShutterEnabled()
        {
            var cameraSetup = await _mediator.Send(new GetOpenMethodCameraSetup(_associatedMethodId));
            return cameraSetup != null && cameraSetup.IsAutoShutterEnabled;
        }

        /// <summary>
        /// Returns silently when no method is loaded, and shows a warning when the license lacks
        /// offline post-process. Otherwise it records the reason and requests navigation to the
        /// home page.
        /// </summary>
        private async Task OpenPostProcessAsync()
        {
            if (_associatedMethodId == null)
            {
                return;
            }

            if (!_licenseManager.IsFeatureAvailable(Feature.OfflinePostProcess))
            {
                await _dialogService.ShowInfo(CommonStrings.OpenOfflineMethodTitle, CommonStrings.OpenOfflineMethodWarning);
                return;
            }

            // Post-process should be opened only after the navigation is confirmed, because it
            // causes the page to close and navigation to HomePage.
            _navigationReason = NavigationFromReason.OpenPostProcess;

            _regionManager.RequestNavigate("MainContent",
                MainContentNames.HomePage);
        }

        /// <summary>
        /// Same flow as post-process, but checks the high-speed and dynamic recorder license
        /// feature.
        /// </summary>
        private async Task OpenDynamicRecorderAsync()
        {
            if (_associatedMethodId == null)
            {
                return;
            }

            if (!_licenseManager.IsFeatureAvailable(Feature.HighSpeedAndDynamicRecorder))
            {
                await _dialogService.ShowInfo(CommonStrings.OpenDynamicRecorderTitle,
                    CommonStrings.OpenDynamicRecorderWarning);
                return;
            }

            // Opening the recorder should be performed only after the navigation is confirmed, because it
            // causes the page to close and navigation to HomePage.
            _navigationReason = NavigationFromReason.OpenDynamicRecorder;

            _regionManager.RequestNavigate("MainContent",
                MainContentNames.HomePage);
        }

        /// <summary>
        /// With more than one camera or pair, a synchronization mode other than MasterSecondary
        /// only produces a warning. Navigation is still requested afterwards.
        /// </summary>
        private async Task OpenHighSpeedRecorderAsync()
        {
            if (_associatedMethodId == null)
            {
                return;
            }

            if (!_licenseManager.IsFeatureAvailable(Feature.HighSpeedAndDynamicRecorder))
            {
                await _dialogService.ShowInfo(CommonStrings.OpenHighSpeedRecorderTitle,
                    CommonStrings.OpenHighSpeedRecorderWarning);
                return;
            }

            // Opening the recorder should be performed only after the navigation is confirmed, because it
            // causes the page to close and navigation to HomePage.
            if (CameraOrPairCount > 1)
            {
                var settings = await _mediator.Send(new GetGlobalCameraSettings());
                if (settings.SynchronizationMode != SynchronizationModeDto.MasterSecondary)
                {
                    await _dialogService.ShowInfo(
                        CommonStrings.OpenHighSpeedRecorderTitle, CommonStrings.OpenRecorderSynchronizationWarning);
                }
            }

            _navigationReason = NavigationFromReason.OpenHighSpeedRecorder;

            _regionManager.RequestNavigate("MainContent",
                MainContentNames.HomePage);
        }

        /// <summary>
        /// Calibrates without asking when automated shading calibration is supported. Otherwise it
        /// asks first and calibrates only on an affirmative answer.
        /// </summary>
        private async Task HandleShadingCalibrationAsync(AdditionalCameraOptions additionalCameraOptions)
        {
            bool calibrateShading = true;
            if (!additionalCameraOptions.IsAutomatedShadingCalibrationSupported)
            {
                string shadingMsg = CommonStrings.CalibrateShadingQuestion + Environment.NewLine
                                                                           + Environment.NewLine +
                                                                           CommonStrings.CalibrateShadingInfo;
                calibrateShading = (await _dialogService.ShowQuestion(CommonStrings.CalibrateShading, shadingMsg)).IsAffirmative();
            }

            if (calibrateShading)
            {
                await additionalCameraOptions.CalibrateShadingAsync(_mediator, _dialogService);
            }
        }

        /// <summary>
        /// Why the page is being left. It selects the dialog texts and the workflow that runs after
        /// release.
        /// </summary>
        private enum NavigationFromReason
        {
            CloseMethod,
            OpenPostProcess,
            OpenDynamicRecorder,
            OpenHighSpeedRecorder
        }

        #region INotifyPropertyChanged

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Starts as read-only until OnNavigatedTo applies the flag from the navigation context.
        /// </summary>
        private bool _isReadOnly = true;
        private int _cameraOrPairCount;
        private bool _isScaleValidationEnabled;
        private bool _is3d;
        private bool _isMeasurementStopped;

        /// <summary>
        /// CallerMemberName fills in the calling property's name when no name is passed.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
