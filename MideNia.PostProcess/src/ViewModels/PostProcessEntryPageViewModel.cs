/*
 * Runs the post-processing entry page for one open measurement method. On arrival it loads the
 * method's records, computation step, calibration info and config through MediatR requests. It
 * then gives the method ID and 2D/3D flag to a fixed set of child panel view models and activates
 * them. User commands send further requests and, where needed, reactivate the children or navigate
 * the "MainContent" region. Flags set by those commands decide what ConfirmNavigationRequest asks
 * before the page is left. Event subscriptions are added on arrival and removed on departure or
 * app close.
 */
using Nito.AsyncEx;
using Nito.Mvvm;
using MediatR;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Common.Dtos;
using Privenex.Application.Requests.Common.Services;
using Privenex.Application.Requests.Measurement.Commands;
using Privenex.Application.Requests.Measurement.Notifications;
using Privenex.Application.Requests.Measurement.Queries;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Notifications;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Application.Requests.PostProcessMeasurement.Commands;
using Privenex.Application.Requests.PostProcessMeasurement.Dtos;
using Privenex.Application.Requests.PostProcessMeasurement.Queries;
using Privenex.Application.Requests.Scripts.Dtos;
using Privenex.Application.Requests.Scripts.Queries;
using Privenex.Infrastructure;
using Privenex.Infrastructure.Notifications;
using MideNia.Calibration.ViewModels;
using MideNia.Common.Canvas.ViewModels;
using MideNia.Common.Canvas.ViewModels.Probes.Common;
using MideNia.Common.Commands;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Dialogs.ViewModels;
using MideNia.Common.Measurement.ViewModels;
using MideNia.Common.Navigation;
using MideNia.Common.Notifications;
using MideNia.Common.Options;
using MideNia.Common.Scripts.ViewModels;
using MideNia.Common.Services;
using MideNia.Common.Workflow;
using MideNia.PostProcess.Dialogs;
using MideNia.PostProcess.Resources;
using Privenex.WpfUtils;
using Privenex.WpfUtils.Tasks;
using GalriNor.Common;
using GalriNor.Types.Calibration;
using GalriNor.Types.Calibration.Stereo3D;
using Utils.Common.Extensions;
using Utils.Logger;
using Utils.Wpf.Interfaces.Dialogs;
using Utils.Wpf.Ui.Dialogs;
using IDialogService = Utils.Wpf.Ui.Dialogs.IDialogService;
using Utils.Wpf.Ui.Dialogs.ViewModels;
using DialogResult = Utils.Wpf.Ui.Dialogs.DialogResult;
using ApplicationStrings = MideNia.Common.Resources.Strings;
using TaskExtensions = Privenex.WpfUtils.Tasks.TaskExtensions;

namespace MideNia.PostProcess.ViewModels
{
    /// <summary>
    /// Besides the page logic, it implements IConfirmNavigationRequest so Prism asks it before
    /// leaving the page. It also implements ICorrespondenceFinderOptionsOwner by passing on the
    /// options panel's correspondence options and the camera panel's mapper and probes.
    /// </summary>
    public class PostProcessEntryPageViewModel : IPostProcessEntryPageViewModel, IConfirmNavigationRequest, INotifyPropertyChanged, ICorrespondenceFinderOptionsOwner
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(PostProcessEntryPageViewModel));

        private readonly IRegionManager _regionManager;
        private readonly IDialogService _dialogService;
        private readonly IMediator _mediator;
        private readonly IUiWorkflowManager _uiWorkflowManager;
        private readonly IApiCommandAvailabilityService _apiCommandAvailabilityService;

        /// <summary>
        /// Set from the navigation context in OnNavigatedTo and not cleared on leaving, so
        /// OnNavigatedFrom and ReleaseAsync can still pass it when closing the method. Several
        /// commands return early or throw while it is null, which is its value before the first
        /// navigation.
        /// </summary>
        private string _associatedMethodId;

        /// <summary>
        /// These flags are set just before a navigation is requested and read by
        /// ConfirmNavigationRequest to pick the question it asks. OnNavigatedTo resets all four,
        /// and a cancelled or failed confirmation resets the three navigation flags.
        /// _isMethodClosed is set by MethodClosedNotification and makes OnNavigatedFrom close the
        /// post-process method.
        /// </summary>
        private bool _isNavigatingToRealTime;
        private bool _isNavigatingToEvaluationPage;
        private bool _isNavigatingToModifyOfflineCalibrationPage;
        private bool _isMethodClosed;

        public PostProcessEntryPageViewModel(
            IRegionManager regionManager,
            IDialogService dialogService,
            IMediator mediator,
            IUiWorkflowManager uiWorkflowManager,
            IMeasuredValuesPanelViewModel measuredValuesPanelViewModel,
            IPostProcessCameraPanelViewModel cameraPanelViewModel,
            IDataSeekerViewModel dataSeekerViewModel,
            IOptionsPanelViewModel optionsPanelViewModel,
            ICustomValuesEditorViewModel customValuesEditorViewModel,
            IApiCommandAvailabilityService apiCommandAvailabilityService,
            IApplicationCommands appCommands
            )
        {
            // appCommands is only used inside the constructor to register the closing handler, so
            // it is checked but not stored.
            if (appCommands == null) throw new ArgumentNullException(nameof(appCommands));

            _regionManager = regionManager ?? throw new ArgumentNullException(nameof(regionManager));
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            _uiWorkflowManager = uiWorkflowManager ?? throw new ArgumentNullException(nameof(uiWorkflowManager));
            _apiCommandAvailabilityService = apiCommandAvailabilityService ?? throw new ArgumentNullException(nameof(apiCommandAvailabilityService));

            MeasuredValuesPanelViewModel = measuredValuesPanelViewModel ?? throw new ArgumentNullException(nameof(measuredValuesPanelViewModel));
            CameraPanelViewModel = cameraPanelViewModel ?? throw new ArgumentNullException(nameof(cameraPanelViewModel));
            DataSeekerViewModel = dataSeekerViewModel ?? throw new ArgumentNullException(nameof(dataSeekerViewModel));
            OptionsPanelViewModel = optionsPanelViewModel ?? throw new ArgumentNullException(nameof(optionsPanelViewModel));
            CustomValuesEditorViewModel = customValuesEditorViewModel ?? throw new ArgumentNullException(nameof(customValuesEditorViewModel));

            // Lets the user pick a computation range in the seeker; CanTrimData and the trim
            // dialog read that range.
            DataSeekerViewModel.IsComputationRangeSettable = true;

            // Range changes are only observed when the seeker raises PropertyChanged; they are
            // re-raised as CanTrimData so TrimDataCommand re-evaluates.
            if (DataSeekerViewModel is INotifyPropertyChanged dataSeekerNotifier)
            {
                dataSeekerNotifier.PropertyChanged += DataSeekerViewModelOnPropertyChanged;
            }

            // A marker selection in the camera panel is passed to the options panel and re-raised
            // under the same property name, which this class exposes as SelectedMarkerViewModel.
            // The delete-probe command is refreshed because its CanExecute may depend on the
            // selection.
            CameraPanelViewModel.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(PostProcessCameraPanelViewModel.SelectedMarkerViewModel))
                {
                    OptionsPanelViewModel.SetSelectedMarkerViewModel(CameraPanelViewModel.SelectedMarkerViewModel);
                    OnPropertyChanged(e.PropertyName);

                    CameraPanelViewModel.DeleteProbeCommand.RaiseCanExecuteChanged();
                }
            };

            CameraPanelViewModel.ProbesCanvas.IsMultipleProbeSelectionShown = true;

            // Registered in the application-wide closing composite command; OnAppClosing takes a
            // deferral so closing waits for the release to finish.
            var appClosingCommand = new DelegateCommand<IDeferralSource>(OnAppClosing);

            appCommands.AppClosingCommand.RegisterCommand(appClosingCommand);

            // Each async command is started without awaiting; WithLogger logs a failure and
            // reports it through the dialog service, using the given message where one is passed.
            NavigateToEvaluationPageCommand = new DelegateCommand(() => NavigateToEvaluationPageAsync().WithLogger(Log, _dialogService));

            SaveChangesCommand = new DelegateCommand(() =>
                SaveChangesAsync(showInfo: true).WithLogger(Log, dialogService, Strings.SaveChangesFailed));

            OpenImageFolderCommand = new DelegateCommand(() => OpenImageFolderAsync().WithLogger(Log, dialogService));

            ToggleSaveResultsCommand = new DelegateCommand(() => ToggleSaveResultsAsync().WithLogger(Log, dialogService));

            RevertChangesCommand = new DelegateCommand(() => RevertChangesAsync().WithLogger(Log, _dialogService, Strings.RevertChangesFailed));

            RenameRecordCommand = new DelegateCommand(() => RenameRecordAsync().WithLogger(Log, _dialogService, ApplicationStrings.RenameRecordFailed));

            // ObservesCanExecute listens for PropertyChanged with the name CanTrimData, so every
            // change to the range, the every-Nth flag or the image count must raise that name.
            TrimDataCommand = new DelegateCommand(() => TrimDataAsync().WithLogger(Log, _dialogService, ApplicationStrings.TrimDataFailed))
                .ObservesCanExecute(() => CanTrimData);

            // HasRealTimeMethod is private, but ObservesProperty only needs the PropertyChanged
            // notification that its setter raises.
            OpenRealTimeMethodCommand = new DelegateCommand(OpenRealTimeMethod, () => HasRealTimeMethod)
                .ObservesProperty(() => HasRealTimeMethod);

            EditNotesCommand = new DelegateCommand(() => EditNotesAsync().WithLogger(Log, dialogService));

            // A null parameter is treated as false, which opens the full calibration wizard
            // instead of the coordinate-system-only page.
            ModifyOffline3dCalibrationCommand = new DelegateCommand<bool?>(isCoordinateSystemOnly =>
            {
                ModifyOffline3dCalibrationAsync(isCoordinateSystemOnly == true)
                    .WithLogger(Log, _dialogService);
            });

            ImportProbesAndTrackingOptionsCommand = new DelegateCommand(() => ImportProbesAndTrackingOptionsAsync().WithLogger(Log, _dialogService));

            // These three commands share one handler and differ only in the plane offset type
            // preselected in the dialog.
            ChangeDistanceToMeasuringPlaneCommand = new DelegateCommand(() => ChangeDistanceToMeasuringPlaneAsync(PlaneOffsetTypeDto.DistanceToMeasuringPlane).WithLogger(Log, _dialogService));

            ChangeSpecimenThicknessCommand = new DelegateCommand(() => ChangeDistanceToMeasuringPlaneAsync(PlaneOffsetTypeDto.FlatSpecimenThickness).WithLogger(Log, _dialogService));

            ChangeSpecimenDiameterCommand = new DelegateCommand(() => ChangeDistanceToMeasuringPlaneAsync(PlaneOffsetTypeDto.RoundSpecimenDiameter).WithLogger(Log, _dialogService));
        }

        public ICommand NavigateToEvaluationPageCommand { get; }

        public ICommand SaveChangesCommand { get; }

        public ICommand OpenImageFolderCommand { get; }

        public ICommand ToggleSaveResultsCommand { get; }

        public ICommand RevertChangesCommand { get; }

        public ICommand RenameRecordCommand { get; }

        public ICommand TrimDataCommand { get; }

        public ICommand OpenRealTimeMethodCommand { get; }

        public ICommand EditNotesCommand { get; }

        public DelegateCommand<bool?> ModifyOffline3dCalibrationCommand { get; }

        public ICommand ImportProbesAndTrackingOptionsCommand { get; }

        public DelegateCommand ChangeDistanceToMeasuringPlaneCommand { get; }

        public DelegateCommand ChangeSpecimenThicknessCommand { get; }

        public DelegateCommand ChangeSpecimenDiameterCommand { get; }

        public IMeasuredValuesPanelViewModel MeasuredValuesPanelViewModel { get; }

        public IPostProcessCameraPanelViewModel CameraPanelViewModel { get; }

        /// <summary>
        /// Starts with an empty 2D config and an empty unit name so bindings have a non-null object
        /// before RefreshMethodConfig loads the real one.
        /// </summary>
        private MethodConfigViewModel _methodConfig = new MethodConfigViewModel(new Method2dConfigDto(), string.Empty);

        public MethodConfigViewModel MethodConfig
        {
            get => _methodConfig;
            set
            {
                if (Equals(_methodConfig, value)) return;

                _methodConfig = value;
                OnPropertyChanged();
            }
        }

        private bool _is3D;

        public bool Is3D
        {
            get => _is3D;

            private set
            {
                if (_is3D == value) return;

                _is3D = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Filled from the calibration's camera list count in OnNavigatedTo.
        /// </summary>
        private int _cameraOrPairCount;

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

        private bool _isResultsSavingActive;

        public bool IsResultsSavingActive
        {
            get => _isResultsSavingActive;
            private set
            {
                if (_isResultsSavingActive == value) return;

                _isResultsSavingActive = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Drives whether OpenRealTimeMethodCommand can execute; OnNavigatedTo sets it from the
        /// real-time method file check.
        /// </summary>
        private bool _hasRealTimeMethod;

        private bool HasRealTimeMethod
        {
            get => _hasRealTimeMethod;
            set
            {
                if (_hasRealTimeMethod == value) return;

                _hasRealTimeMethod = value;
                OnPropertyChanged();
            }
        }

        public IDataSeekerViewModel DataSeekerViewModel { get; }

        public IOptionsPanelViewModel OptionsPanelViewModel { get; }

        public IProbeViewModel SelectedMarkerViewModel => CameraPanelViewModel.SelectedMarkerViewModel;

        public ICustomValuesEditorViewModel CustomValuesEditorViewModel { get; }

        /// <summary>
        /// Builds a new array on every access, so the options panel's current
        /// CorrespondenceFindingModeSelector is always included. The order matters to OnAppClosing,
        /// which checks only the first entry, the measured values panel, to decide whether the set
        /// is activated.
        /// </summary>
        private IReadOnlyList<IMethodSpecificViewModel> ActivatableViewModels => new IMethodSpecificViewModel[]
        {
            MeasuredValuesPanelViewModel, CameraPanelViewModel, DataSeekerViewModel, OptionsPanelViewModel,
            OptionsPanelViewModel.CorrespondenceFindingModeSelector,
            CustomValuesEditorViewModel
        };

        private IEnumerable<FileInfoDto> _availableRecords;

        /// <summary>
        /// Replaced as a whole after loading or renaming records, so the Equals check compares list
        /// references.
        /// </summary>
        public IEnumerable<FileInfoDto> AvailableRecords
        {
            get => _availableRecords;
            private set
            {
                if (Equals(_availableRecords, value)) return;

                _availableRecords = value;
                OnPropertyChanged();
            }
        }

        private FileInfoDto _selectedRecord;

        /// <summary>
        /// Setting a non-null record starts ChangeRecordAsync, which asks whether to save and then
        /// switches the domain to that record. Code that only syncs the selection with the domain
        /// (OnNavigatedTo, RenameRecordAsync) writes _selectedRecord directly and raises the
        /// notification itself, so no switch is started. Setting null, as done on leaving, only
        /// raises the notification.
        /// </summary>
        public FileInfoDto SelectedRecord
        {
            get => _selectedRecord;
            set
            {
                if (value == _selectedRecord) return;

                _selectedRecord = value;
                OnPropertyChanged();

                if (_selectedRecord != null)
                {
                    // Kept as a NotifyTask so the view can bind to the running state and outcome
                    // of the record switch; a failure is logged with the change-record error
                    // message.
                    ChangeRecordTask = NotifyTask.Create(ChangeRecordAsync(_selectedRecord.Name))
                        .WithLogger(Log, Strings.ChangeRecordError);
                }
            }
        }

        private NotifyTask _changeRecordTask;

        public NotifyTask ChangeRecordTask
        {
            get => _changeRecordTask;
            private set
            {
                if (Equals(_changeRecordTask, value)) return;

                _changeRecordTask = value;
                OnPropertyChanged();
            }
        }

        private bool _isComputeEveryNthActive;

        /// <summary>
        /// Raises the dependent names first, then stores the effective step in the domain without
        /// awaiting. UpdateComputationStepFromDomain writes the backing field directly so a value
        /// read from the domain is not sent back.
        /// </summary>
        public bool IsComputeEveryNthActive
        {
            get => _isComputeEveryNthActive;
            set
            {
                if (_isComputeEveryNthActive == value) return;

                _isComputeEveryNthActive = value;
                OnPropertyChanged(nameof(ActualComputationStep));
                OnPropertyChanged(nameof(CanTrimData));
                OnPropertyChanged();

                CommitComputationStepToDomainAsync().WithLogger(Log, _dialogService);
            }
        }

        private int _computationStepUi;

        /// <summary>
        /// Holds the step chosen in the UI even while every-Nth is off, so re-enabling it restores
        /// the previous value; a change is committed to the domain like the flag.
        /// </summary>
        public int ComputationStepUi
        {
            get => _computationStepUi;
            set
            {
                if (_computationStepUi == value) return;

                _computationStepUi = value;
                OnPropertyChanged(nameof(ActualComputationStep));
                OnPropertyChanged(nameof(KeptImageStepSuffix));
                OnPropertyChanged();

                CommitComputationStepToDomainAsync().WithLogger(Log, _dialogService);
            }
        }

        /// <summary>
        /// The step actually used. With every-Nth on and a UI step of 3 it is 3; with every-Nth off
        /// it is 1 whatever the UI holds.
        /// </summary>
        private int ActualComputationStep => IsComputeEveryNthActive ? ComputationStepUi : 1;

        /// <summary>
        /// Picks the label for the UI step: 2 gives the every-second text, 3 the every-third text,
        /// and any other value the generic every-Nth text.
        /// </summary>
        public string KeptImageStepSuffix => ComputationStepUi == 2 ? Strings.EverySecond : ComputationStepUi == 3 ? Strings.EveryThird : Strings.EveryNth;

        /// <summary>
        /// Number of recorded images in the current record, refreshed in OnNavigatedTo and
        /// ReinitializeViewModelsForRecord.
        /// </summary>
        private int _imageCount;

        /// <summary>
        /// True when trimming would remove something. For example, with 100 images, a range of 0 to
        /// 99 and every-Nth off it is false; moving the start to 5 or enabling every-Nth makes it
        /// true.
        /// </summary>
        private bool CanTrimData => DataSeekerViewModel.ComputationRangeStartIndex > 0 ||
                                    DataSeekerViewModel.ComputationRangeEndIndex < _imageCount - 1 ||
                                    IsComputeEveryNthActive;

        /// <summary>
        /// Throws instead of returning null, so callers can rely on the options being present once
        /// the options panel is initialized.
        /// </summary>
        CorrespondenceFinderOptions ICorrespondenceFinderOptionsOwner.CorrespondenceFinderOptions =>
            OptionsPanelViewModel.CorrespondenceFinderOptions
            ?? throw new InvalidOperationException("CorrespondenceFinderOptions should be initialized.");

        /// <summary>
        /// A null mapper passes the cast and reaches the throw; a mapper of another type fails the
        /// cast with InvalidCastException.
        /// </summary>
        IDisplayCoordinatesMapperWithOptions3D ICorrespondenceFinderOptionsOwner.Mapper3D =>
            (IDisplayCoordinatesMapperWithOptions3D)CameraPanelViewModel.ProbesCanvasViewModel.Mapper
            ?? throw new InvalidOperationException("Mapper should be initialized.");

        IEnumerable<ITemplatedMarkerViewModel> ICorrespondenceFinderOptionsOwner.GetAllProbes()
        {
            return CameraPanelViewModel.ProbesCanvasViewModel.GetAllProbes();
        }

        /// <summary>
        /// Leaves the options DTO unchanged; this page adds no customization on update.
        /// </summary>
        void ICorrespondenceFinderOptionsOwner.CustomizeOptionsOnUpdate(CorrespondenceFinderOptionsDto optionsDto)
        {
        }

        /// <summary>
        /// The image canvas may be unset before the camera panel has a canvas, in which case
        /// nothing is refreshed.
        /// </summary>
        void ICorrespondenceFinderOptionsOwner.RefreshCanvas()
        {
            CameraPanelViewModel.ImageCanvas?.RefreshCanvas();
        }

        /// <summary>
        /// Runs under the global navigation lock with API commands blocked, and is async void, so
        /// every failure inside the try is caught and shown. The order matters: Is3D is set before
        /// any request that takes it, the computation step is read before activation, and the
        /// children get MethodId and Is3D before ActivateVmsAsync runs. The config is refreshed
        /// last.
        /// </summary>
        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            using (await navigationContext.GetGlobalNavigationLock().LockAsync())
            using (_apiCommandAvailabilityService.BlockApiCommandsScope())
            {
                // Most of the code would execute twice when navigating to the same page with different arguments (e.g. API based navigation).
                // For the simplicity of the code (to avoid detection of navigation arguments changes), the whole code is executed every time here.
                _isNavigatingToRealTime = false;
                _isNavigatingToEvaluationPage = false;
                _isNavigatingToModifyOfflineCalibrationPage = false;
                _isMethodClosed = false;

                // Only the method ID and the 3D flag are used here; a null ID means the navigation
                // parameters lack a method and loading stops with an exception.
                _associatedMethodId = navigationContext.GetMethodId(out _,
                    out var isRealtimeMethod,
                    out var is3D);

                if (_associatedMethodId == null)
                {
                    throw new InvalidOperationException("Logic error - method ID must be assigned.");
                }

                Is3D = is3D;

                try
                {
                    // Warns once on arrival when the navigation reports that probe positions were
                    // reset.
                    if (navigationContext.IsAnyProbePositionReset())
                    {
                        await _dialogService.ShowInfo(ApplicationStrings.Warning, ApplicationStrings.ProbesMappedOutsideOfImage);
                    }

                    AvailableRecords = await _mediator.Send(new GetAllMethodRecords(_associatedMethodId, Is3D));
                    var currentRecordInfo = await _mediator.Send(new GetCurrentRecordInfo(_associatedMethodId));
                    // First throws if the current record is missing from the list. The backing
                    // field is set directly so that no record switch starts during loading.
                    _selectedRecord = AvailableRecords.First(o => o.Name == currentRecordInfo.Name);
                    OnPropertyChanged(nameof(SelectedRecord));

                    await UpdateComputationStepFromDomain();

                    foreach (var activatableViewModel in ActivatableViewModels)
                    {
                        activatableViewModel.MethodId = _associatedMethodId;
                        activatableViewModel.Is3D = Is3D;
                    }

                    await ActivateVmsAsync();

                    var recordedImagesInfoDto = await _mediator.Send(new GetRecordedImagesInfo(_associatedMethodId));
                    var methodFileInfoDto = await _mediator.Send(new GetBriefMethodFileInfo(_associatedMethodId, SelectedRecord.Name, Is3D));
                    var calibInfoDto = await _mediator.Send(new GetCurrentCameraCalibrationInfo(_associatedMethodId));

                    // Legacy calibration issues are reported through a published error
                    // notification for API navigation, so no modal dialog waits for a user.
                    // Otherwise they are shown as a warning dialog. They are logged in both cases.
                    if (calibInfoDto.Issues != LegacyCalibrationIssuesDto.None)
                    {
                        var calibrationIssuesDescription =
                            ApplicationStrings.LegacyCalibrationHasIssues + Environment.NewLine +
                            calibInfoDto.Issues.GetMultiLineDescription(calibInfoDto.MaxCoordinateSystemErrorPx);

                        if (navigationContext.IsApiNavigationRequest())
                        {
                            EventNotifier.Publish(new GenericErrorNotification(calibrationIssuesDescription));
                        }
                        else
                        {
                            await _dialogService.ShowInfo(ApplicationStrings.Warning, calibrationIssuesDescription);
                        }

                        Log.Warn(calibrationIssuesDescription);
                    }

                    CameraOrPairCount = calibInfoDto.Cameras.Count;
                    IsResultsSavingActive = methodFileInfoDto.IsResultsSavingActive;

                    // Reset first so an offline-only method, or a failing check below, leaves the
                    // real-time command disabled.
                    HasRealTimeMethod = false;

                    if (!methodFileInfoDto.IsOfflineOnly)
                    {
                        // The 2D and 3D requests are both cast to the shared request interface so
                        // the conditional expression has one type to send.
                        var realTimeMethodFileInfoGetter = Is3D
                            ? new GetRealtimeMethodFileInfo3D(_associatedMethodId)
                            : (IRequest<RealtimeMethodFileInfoDto>)new GetRealtimeMethodFileInfo2D(_associatedMethodId);

                        var realtimeMethodFileInfo = await _mediator.Send(realTimeMethodFileInfoGetter);

                        HasRealTimeMethod = realtimeMethodFileInfo.CanBeLoaded;
                    }

                    _imageCount = recordedImagesInfoDto.ImageCount;

                    await RefreshMethodConfig();
                }
                catch (Exception e)
                {
                    await Log.DialogTaskExceptionAsync(e, _dialogService, Strings.PostProcessingMethodLoadingFailed);
                }
                finally
                {
                    // Subscriptions and the MethodLoadedNotification run in finally, so they
                    // happen even when loading failed; OnNavigatedFrom and ReleaseAsync remove the
                    // same handlers.
                    EventNotifier.SubscribeUi<CameraOrImageSetupChanged>(OnCameraOrImageSetupChanged);
                    EventNotifier.SubscribeUi<MethodClosedNotification>(OnMethodClosedNotification);
                    EventNotifier.SubscribeUi<MeasurementNotification>(OnMeasurementNotification);
                    EventNotifier.SubscribeUi<ReferenceProbesImportedNotification>(OnReferenceProbesImportedNotification);
                    EventNotifier.SubscribeUi<Privenex.Application.Requests.Methods.Notifications.CalibrationParametersChanged>(OnCalibrationParametersChanged);

                    EventNotifier.Publish(new MethodLoadedNotification(true));
                }
            }
        }

        /// <summary>
        /// Always reuses this instance, which is why OnNavigatedTo may run again for the same page
        /// with new arguments.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        /// <summary>
        /// Unsubscribes first so no notification is handled while the children are deactivated. The
        /// children's method state is cleared in finally even if deactivation fails. Setting
        /// SelectedRecord to null only raises the notification and starts no record switch. The
        /// method is closed only when a MethodClosedNotification arrived while the page was shown.
        /// </summary>
        public async void OnNavigatedFrom(NavigationContext navigationContext)
        {
            using (await navigationContext.GetGlobalNavigationLock().LockAsync())
            using (_apiCommandAvailabilityService.BlockApiCommandsScope())
            {
                EventNotifier.Unsubscribe<CameraOrImageSetupChanged>(OnCameraOrImageSetupChanged);
                EventNotifier.Unsubscribe<MethodClosedNotification>(OnMethodClosedNotification);
                EventNotifier.Unsubscribe<MeasurementNotification>(OnMeasurementNotification);
                EventNotifier.Unsubscribe<ReferenceProbesImportedNotification>(OnReferenceProbesImportedNotification);
                EventNotifier.Unsubscribe<Privenex.Application.Requests.Methods.Notifications.CalibrationParametersChanged>(OnCalibrationParametersChanged);

                try
                {
                    await DeactivateVmsAsync();
                }
                finally
                {
                    foreach (var activatableViewModel in ActivatableViewModels)
                    {
                        activatableViewModel.MethodId = null;
                        activatableViewModel.Is3D = false;
                    }

                    SelectedRecord = null;

                    if (_isMethodClosed)
                    {
                        await _uiWorkflowManager.CloseCurrentPostProcessMethodAsync(_associatedMethodId);
                    }
                }
            }
        }

        /// <summary>
        /// Decides whether the page may be left. API navigation always proceeds. Going to the
        /// evaluation page first pushes the reference, then proceeds only if the reference images
        /// loaded. Modifying the offline calibration asks, saves and proceeds. Any other target
        /// asks a three-way save question. Every path calls continuationCallback exactly once,
        /// including the catch block.
        /// </summary>
        public async void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
        {
            try
            {
                using (await navigationContext.GetGlobalNavigationLock().LockAsync())
                using (_apiCommandAvailabilityService.BlockApiCommandsScope())
                {
                    if (navigationContext.IsApiNavigationRequest())
                    {
                        continuationCallback(true);
                        return;
                    }

                    if (_isNavigatingToEvaluationPage)
                    {
                        // Read before UpdateReference runs; the reference is still pushed to the
                        // domain even when navigation is then refused.
                        var referenceImagesMissing = CameraPanelViewModel.ProbesCanvas.ImagesFailedToLoad;

                        await UpdateReference();

                        if (referenceImagesMissing)
                        {
                            await _dialogService.ShowInfo(
                                Strings.ReferenceImagesMissing,
                                Strings.ReferenceImagesMissingMsg);
                        }

                        // The flag stays true only when navigation proceeds, so
                        // OnMeasurementNotification keeps ignoring measurement starts while the
                        // evaluation page opens.
                        _isNavigatingToEvaluationPage = !referenceImagesMissing;
                        continuationCallback(_isNavigatingToEvaluationPage);

                        return;
                    }

                    if (_isNavigatingToModifyOfflineCalibrationPage)
                    {
                        var shouldModifyOfflineCalibration =
                            (await _dialogService.ShowQuestion(Strings.ModifyOfflineCalibration, Strings.ModifyOfflineCalibrationQuestion))
                            .IsAffirmative();

                        if (shouldModifyOfflineCalibration)
                        {
                            await SaveChangesAsync(false);

                            continuationCallback(true);
                        }
                        else
                        {
                            continuationCallback(false);

                            // Cleared only on refusal; on acceptance it stays set until the next
                            // OnNavigatedTo resets it.
                            _isNavigatingToModifyOfflineCalibrationPage = false;
                        }

                        return;
                    }

                    // The wording depends on whether the real-time method is being opened or the
                    // method is simply being left.
                    var question = _isNavigatingToRealTime ? Strings.OpenRealTimeMethod : ApplicationStrings.CloseMethod;
                    var msg = _isNavigatingToRealTime ? Strings.RealTimeMethodSaveQuestion : ApplicationStrings.CloseMethodSaveQuestion;
                    var questionDialogSettings = new QuestionDialogSettings { ShowTriState = true };
                    var answer = await _dialogService.ShowQuestion(question, msg, questionDialogSettings);

                    switch (answer)
                    {
                        case DialogResult.Yes:
                            await SaveChangesAsync(false);
                            continuationCallback(true);
                            break;

                        case DialogResult.No:
                            continuationCallback(true);
                            break;

                        case DialogResult.Cancel:
                            // Cancel clears the real-time flag so a later navigation asks the
                            // close-method question instead.
                            _isNavigatingToRealTime = false;
                            continuationCallback(false);
                            break;

                        default:
                            // Any other answer throws, and the catch below then refuses the
                            // navigation.
                            throw new ArgumentOutOfRangeException($"Answer {answer} is not supported.");
                    }
                }
            }
            catch (Exception e)
            {
                // Clears the navigation flags so a failed confirmation does not change the next
                // navigation's question.
                _isNavigatingToModifyOfflineCalibrationPage = false;
                _isNavigatingToEvaluationPage = false;
                _isNavigatingToRealTime = false;

                Log.DialogTaskException(e, _dialogService);
                continuationCallback(false);
            }
        }

        /// <summary>
        /// The deferral holds application closing until it is disposed, so the release and method
        /// close finish first. Release runs only when the first child is activated, which happens
        /// only while this page has been navigated to. Failures are only logged because closing
        /// continues anyway.
        /// </summary>
        private async void OnAppClosing(IDeferralSource deferralSource)
        {
            using (deferralSource.GetDeferral())
            {
                try
                {
                    var firstViewModel = ActivatableViewModels.First();

                    if (firstViewModel.IsActivated)
                    {
                        await ReleaseAsync(true);
                    }
                }
                catch (Exception e)
                {
                    Log.Error("Release failed.", e);
                }
            }
        }

        /// <summary>
        /// Starts every child's activation at once and awaits them as a group, wrapping each task
        /// with the logger. IsActivated is set on the children only after the group finishes, which
        /// OnAppClosing relies on.
        /// </summary>
        private async Task ActivateVmsAsync()
        {
            var tasks = ActivatableViewModels.Select(o => o.OnActivateAsync());

            await TaskExtensions.WhenAll(tasks, o => o.WithLogger(Log, _dialogService));

            foreach (var activatableViewModel in ActivatableViewModels)
            {
                activatableViewModel.IsActivated = true;
            }
        }

        /// <summary>
        /// Mirror of ActivateVmsAsync; IsActivated is cleared only after every deactivation task
        /// has completed.
        /// </summary>
        private async Task DeactivateVmsAsync()
        {
            var tasks = ActivatableViewModels.Select(o => o.OnDeactivateAsync());

            await TaskExtensions.WhenAll(tasks, o => o.WithLogger(Log, _dialogService));

            foreach (var activatableViewModel in ActivatableViewModels)
            {
                activatableViewModel.IsActivated = false;
            }
        }

        /// <summary>
        /// Performs the same teardown as OnNavigatedFrom without taking the navigation lock, and
        /// closes the method only when closeMethod is true. It is called from OnAppClosing.
        /// </summary>
        private async Task ReleaseAsync(bool closeMethod)
        {
            EventNotifier.Unsubscribe<CameraOrImageSetupChanged>(OnCameraOrImageSetupChanged);
            EventNotifier.Unsubscribe<MethodClosedNotification>(OnMethodClosedNotification);
            EventNotifier.Unsubscribe<MeasurementNotification>(OnMeasurementNotification);
            EventNotifier.Unsubscribe<ReferenceProbesImportedNotification>(OnReferenceProbesImportedNotification);
            EventNotifier.Unsubscribe<Privenex.Application.Requests.Methods.Notifications.CalibrationParametersChanged>(OnCalibrationParametersChanged);

            try
            {
                await DeactivateVmsAsync();
            }
            finally
            {
                foreach (var activatableViewModel in ActivatableViewModels)
                {
                    activatableViewModel.MethodId = null;
                    activatableViewModel.Is3D = false;
                }

                SelectedRecord = null;

                if (closeMethod)
                {
                    await _uiWorkflowManager.CloseCurrentPostProcessMethodAsync(_associatedMethodId);
                }
            }
        }

        /// <summary>
        /// Loads the config and the current coordinates mapper, whose unit name labels the config.
        /// A mapper whose dimension differs from Is3D stops with an exception, so a stale 2D/3D
        /// flag cannot produce a mismatched config.
        /// </summary>
        private async Task RefreshMethodConfig()
        {
            var dto = await _mediator.Send(
                new GetOpenMethodConfig(_associatedMethodId));

            var coordinateMapper = await _mediator.Send(
                new GetCurrentCoordinatesMapper(_associatedMethodId));

            if (coordinateMapper.Is3D != Is3D)
                throw new InvalidOperationException("Logic error - the coordinate mapper does not match the associated method.");

            MethodConfig = new Common.Measurement.ViewModels.MethodConfigViewModel(dto, coordinateMapper.UnitName);
        }

        /// <summary>
        /// Collects the probe reference from the camera panel and the computation options from the
        /// options panel and sends them as one update. Correspondence options may be null and are
        /// sent as such; a missing coordinates mapper throws before anything is sent. onlyPosition
        /// false sends the whole reference.
        /// </summary>
        private async Task UpdateReference()
        {
            var updates = CameraPanelViewModel.CreateReferenceDto();
            var computationOptions = OptionsPanelViewModel.MethodComputationOptions.CreateDto();
            var correspondenceFinderOptions = OptionsPanelViewModel.CorrespondenceFinderOptions?.CreateDto();

            var coordinatesMapper = CameraPanelViewModel.CoordinatesMapper
                                        ?? throw new InvalidOperationException("Logic error - coordinates mapper was not assigned yet.");

            var command = new UpdateMethodReference(_associatedMethodId,
                    updates, computationOptions, correspondenceFinderOptions, coordinatesMapper,
                    onlyPosition: false);

            await _mediator.Send(command);
        }

        /// <summary>
        /// The reference is pushed before saving so the saved method includes the current, not yet
        /// sent, canvas edits.
        /// </summary>
        private async Task SaveChangesAsync(bool showInfo)
        {
            await UpdateReference();

            await _mediator.Send(new SaveOpenOfflineMethod(_associatedMethodId));

            if (showInfo)
                await _dialogService.ShowInfo(ApplicationStrings.Info, ApplicationStrings.MethodSavedSuccess);
        }

        /// <summary>
        /// The local flag is flipped first so the UI updates at once; the new value is then sent to
        /// the domain.
        /// </summary>
        private async Task ToggleSaveResultsAsync()
        {
            IsResultsSavingActive = !IsResultsSavingActive;

            await _mediator.Send(
                new UpdateIsResultsSavingActive(_associatedMethodId, IsResultsSavingActive));
        }

        /// <summary>
        /// Returns unless the user confirms. After the method is reopened the children are
        /// deactivated and reactivated so they reload the reverted state.
        /// </summary>
        private async Task RevertChangesAsync()
        {
            if ((await _dialogService.ShowQuestion(ApplicationStrings.RevertChanges, ApplicationStrings.RevertChangesWarning)).IsNegative())
                return;

            await _mediator.Send(new ReopenMethodForPostProcessCommand());

            await DeactivateVmsAsync();
            await ActivateVmsAsync();
        }

        private async Task RenameRecordAsync()
        {
            // The current record names are given to the rename dialog together with the current
            // name.
            var availableRecords = (await
                    _mediator.Send(new GetAllMethodRecords(_associatedMethodId, Is3D)))
                .Select(r => r.Name).ToList();

            var vm = new RenameRecordDialogVm(SelectedRecord.Name, availableRecords);

            // Nothing is sent when the dialog is cancelled or the name is unchanged.
            if (!(await _dialogService.ShowCustomDialog(vm)).IsAffirmative() || SelectedRecord.Name == vm.RecordName)
                return;

            await _mediator.Send(
                new RenameRecord(_associatedMethodId, SelectedRecord.Name, vm.RecordName, Is3D));

            // Reloads the list after renaming and selects the renamed entry through the backing
            // field, so no record switch is started for the same record.
            var records = await _mediator.Send(new GetAllMethodRecords(_associatedMethodId, Is3D));
            AvailableRecords = records;
            _selectedRecord = AvailableRecords.First(o => o.Name == vm.RecordName);
            OnPropertyChanged(nameof(SelectedRecord));
        }

        /// <summary>
        /// Stores the effective step, so turning every-Nth off sends 1 even if the UI step is 3.
        /// </summary>
        private async Task CommitComputationStepToDomainAsync()
        {
            if (_associatedMethodId == null)
                throw new InvalidOperationException("Method must be open.");

            await _mediator.Send(new SetComputationStep(_associatedMethodId, ActualComputationStep));
        }

        /// <summary>
        /// Shows the trim dialog with the record size and the selected range, then trims under a
        /// progress dialog. Afterwards the computation step is read back and the children are
        /// reinitialized for the same record, since trimming changes the images and possibly the
        /// step.
        /// </summary>
        private async Task TrimDataAsync()
        {
            var fileInfo = await _mediator.Send(
                new GetOfflineMethodFileInfo(_associatedMethodId, Is3D, queryRecordSizes: true, includeLegacyRecords: true));

            // First throws if the selected record is not in the file info; the record must also be
            // a MethodRecordInfoDto, otherwise an exception is thrown.
            var recordFileInfo = fileInfo.Records
                .First(o => o.Name == _selectedRecord.Name);

            if (!(recordFileInfo is MethodRecordInfoDto currentRecordInfo)) throw new InvalidOperationException("Logic error - method record info must be of type MethodRecordInfoDto.");

            // A missing size is treated as 0; the size is converted from bytes to MiB. For
            // example, 1,048,576 bytes gives 1.
            var recordSizeMb = (float)((currentRecordInfo.RecordSizeMb ?? 0d).Convert(MemoryUnit.Byte, MemoryUnit.MiB));

            // Range bounds are inclusive, so a start index of 10 and an end index of 49 give 40
            // images.
            var computationRangesCount = DataSeekerViewModel.ComputationRangeEndIndex - DataSeekerViewModel.ComputationRangeStartIndex + 1;
            var trimDataDialogVm = new TrimDataDialogViewModel(_imageCount, recordSizeMb, computationRangesCount, ActualComputationStep);

            if ((await _dialogService.ShowCustomDialog(trimDataDialogVm)).IsNegative())
                return;

            // The progress dialog is passed to the trim command and closed when the using block
            // ends, also on failure.
            using (var progressDialog = _dialogService.ShowProgressDialog(Strings.TrimmingData))
            {
                await _mediator.Send(
                    new TrimRecordedImageData(_associatedMethodId, trimDataDialogVm.KeepNotSelectedRange, progressDialog));
            }

            await UpdateComputationStepFromDomain();
            await ReinitializeViewModelsForRecord(_selectedRecord.Name);
        }

        /// <summary>
        /// A domain step of 1 gives every-Nth off with the UI step reset to 2, its smallest useful
        /// value. A step of 4 gives every-Nth on with UI step 4. Backing fields are written
        /// directly so the setters do not commit the value back; all dependents are then notified
        /// by hand.
        /// </summary>
        private async Task UpdateComputationStepFromDomain()
        {
            var computationStep = await _mediator.Send(new GetComputationStep(_associatedMethodId));

            _isComputeEveryNthActive = computationStep > 1;
            _computationStepUi = computationStep > 1 ? computationStep : 2;
            OnPropertyChanged(nameof(IsComputeEveryNthActive));
            OnPropertyChanged(nameof(ComputationStepUi));
        }

        /// <summary>
        /// Any answer other than affirmative skips saving, but the record is switched either way.
        /// The config is reloaded afterwards for the new record.
        /// </summary>
        private async Task ChangeRecordAsync(string recordName)
        {
            var question = Strings.ChangeRecordSaveQuestion;
            var answer = await _dialogService.ShowQuestion(Strings.ChangeRecord, question);

            if (answer.IsAffirmative())
            {
                await SaveChangesAsync(showInfo: false);
            }

            await ReinitializeViewModelsForRecord(recordName);
            await RefreshMethodConfig();
        }

        /// <summary>
        /// Switches the domain record, rereads the image count that CanTrimData and the trim dialog
        /// use, then deactivates and reactivates the children so they reload the new record's data.
        /// </summary>
        private async Task ReinitializeViewModelsForRecord(string recordName)
        {
            await _mediator.Send(new ChangeRecord(_associatedMethodId, recordName));

            var recordedImagesInfoDto = await _mediator.Send(
                new GetRecordedImagesInfo(_associatedMethodId));

            _imageCount = recordedImagesInfoDto.ImageCount;

            await DeactivateVmsAsync();
            await ActivateVmsAsync();
        }

        /// <summary>
        /// Hands the selected record's path to Process.Start and completes at once; the command
        /// exists only so it fits the shared async command pattern.
        /// </summary>
        private Task OpenImageFolderAsync()
        {
            Process.Start(SelectedRecord.Path);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Does nothing without an open method. The flag makes ConfirmNavigationRequest ask the
        /// real-time save question when the page is left for the home page.
        /// </summary>
        private void OpenRealTimeMethod()
        {
            if (_associatedMethodId == null)
                return;

            _isNavigatingToRealTime = true;

            _regionManager.RequestNavigate("MainContent", MainContentNames.HomePage);
        }

        /// <summary>
        /// Edits the current notes in a dialog and returns if it is cancelled. The local config is
        /// updated at once, the notes are sent, and then the config is reloaded from the domain.
        /// </summary>
        private async Task EditNotesAsync()
        {
            var viewmodel = new TextEditDialogViewModel
            {
                Title = ApplicationStrings.EditMethodNote,
                Hint = ApplicationStrings.Notes,
                Text = MethodConfig.MethodNotes
            };

            if ((await _dialogService.ShowCustomDialog(viewmodel)).IsNegative())
                return;

            MethodConfig.MethodNotes = viewmodel.Text;

            await _mediator.Send(new UpdateMethodNotes(_associatedMethodId, viewmodel.Text));

            await RefreshMethodConfig();
        }

        /// <summary>
        /// Only valid for an open 3D method with a 3D mapper and an assigned image canvas; each
        /// unmet precondition throws, except a missing method ID, which returns. The flag is set
        /// before the first await so that ConfirmNavigationRequest asks the calibration question.
        /// The current image, AoIs, options, stereo estimates, canvas rotation and plane distance
        /// are given to the chosen page.
        /// </summary>
        private async Task ModifyOffline3dCalibrationAsync(bool isCoordinateSystemOnly)
        {
            if (_associatedMethodId == null)
                return;

            if (!Is3D)
                throw new NotSupportedException("Logic error - modify calibration in 2D is not supported.");

            var coordinatesMapper = CameraPanelViewModel.CoordinatesMapper;
            if (!(coordinatesMapper is IDisplayCoordinatesMapper3D mapper3D))
                throw new NotSupportedException("Logic error - the coordinates mapper must be a 3D mapper.");

            if (CameraPanelViewModel.ImageCanvas == null)
                throw new InvalidOperationException("Logic error - SetCanvas() method must be called.");

            _isNavigatingToModifyOfflineCalibrationPage = true;

            var recordedImagesInfo = await _mediator.Send(new GetRecordedImagesInfo(_associatedMethodId));
            var computationOptions = OptionsPanelViewModel.CorrespondenceFinderOptions.CreateDto();
            IReadOnlyList<IStereoEstimates> stereoEstimates = null;

            // Stereo estimates are only available from a mapper that carries options; otherwise
            // null is passed.
            if (mapper3D is IDisplayCoordinatesMapperWithOptions3D mapperWithOptions)
                stereoEstimates = mapperWithOptions.GetStereoEstimates();

            var loadInfo = new GetBriefMethodFileInfo(_associatedMethodId, SelectedRecord.Name, Is3D);
            var methodFileInfoDto = await _mediator.Send(loadInfo);

            // A plane distance is passed only when planar correspondence mode is selected;
            // otherwise it is null.
            var distanceToMeasuringPlane = OptionsPanelViewModel.CorrespondenceFindingModeSelector.IsPlanarModeSelected
                ? methodFileInfoDto.GetDistanceToMeasuringPlane()
                : null;

            var navigationParameters = NavigationPropertyNames.CreateModifyOfflineCalibrationWizardParameters(
                _associatedMethodId,
                _selectedRecord.Name,
                DataSeekerViewModel.CurrentImageIndex,
                recordedImagesInfo.AoIs,
                computationOptions,
                stereoEstimates,
                CameraPanelViewModel.ImageCanvas.CanvasRotation,
                distanceToMeasuringPlane);

            _regionManager.RequestNavigate("MainContent",
                isCoordinateSystemOnly
                    ? MainContentNames.ModifyOffline3dCoordinateSystemPage
                    : MainContentNames.ModifyOffline3dCalibrationWizard,
                navigationParameters);
        }

        /// <summary>
        /// Offers only methods that pass IsOfflineMethodApplicableForImport and warns when none
        /// does. When probes are part of the import and the method already has reference probes,
        /// the user must confirm their removal first. The selected record may be null and is passed
        /// as such.
        /// </summary>
        private async Task ImportProbesAndTrackingOptionsAsync()
        {
            if (_associatedMethodId == null)
                throw new InvalidOperationException("Method must be specified.");

            var getAllMethods = new GetAllPostProcessableMethodInfos(Is3D);
            var methodInfos = await _mediator.Send(getAllMethods);

            var offlineMethodDtos = methodInfos.Where(IsOfflineMethodApplicableForImport).ToList().AsReadOnly();

            if (offlineMethodDtos.Count == 0)
            {
                await _dialogService.ShowInfo(
                    ApplicationStrings.Warning,
                    ApplicationStrings.NoOtherMethodToImportFromWarning);
                return;
            }

            var dialogVm = new ImportProbesOfflineDialogViewModel(offlineMethodDtos, _associatedMethodId, _selectedRecord.Name);

            if ((await _dialogService.ShowCustomDialog(dialogVm)).IsNegative())
                return;

            if (dialogVm.Mode.HasFlag(ImportProbesModeDto.Probes))
            {
                var referenceProbes = await _mediator.Send(new GetMethodReferenceProbes(_associatedMethodId));

                if (referenceProbes.GetAll().Any())
                {
                    if ((await _dialogService.ShowQuestion(ApplicationStrings.Warning, ApplicationStrings.RemoveExistingProbesWarning)).IsNegative())
                        return;
                }
            }

            var importCommand = new ImportProbesAndSettingsFromMethod(
                dialogVm.SelectedMethod.Name,
                dialogVm.SelectedRecord?.Name,
                Is3D,
                dialogVm.Mode);

            await _mediator.Send(importCommand);
        }

        /// <summary>
        /// Uses the first value that is set: the distance itself, else half the specimen thickness,
        /// else half the diameter. For example, with no distance and a thickness of 4 the dialog
        /// starts at 2. A null thickness stays null after division and falls through to the
        /// diameter. The dialog's chosen type and value are sent, and a false reply means probes
        /// would lie outside the image, which is reported as an error.
        /// </summary>
        private async Task ChangeDistanceToMeasuringPlaneAsync(PlaneOffsetTypeDto planeOffsetType)
        {
            var distanceToMeasuringPlane =
                MethodConfig.DistanceToMeasuringPlane
                ?? MethodConfig.SpecimenThickness / 2
                ?? MethodConfig.SpecimenDiameter / 2;

            // All three values missing ends here with an exception before any dialog is shown.
            if (distanceToMeasuringPlane == null)
                throw new NullReferenceException("Distance to measuring plane or specimen thickness/diameter must be defined in 2D.");

            var vm = new ChangeDistanceDialogViewModel(
                distanceToMeasuringPlane.Value,
                MethodConfig.UnitName,
                planeOffsetType);

            if ((await _dialogService.ShowCustomDialog(vm)).IsAffirmative())
            {
                var probesStaySame = await _mediator.Send(
                    new ChangeDistanceToMeasuringPlane(
                        _associatedMethodId, _selectedRecord.Name, Is3D, vm.DistanceToMeasuringPlane, vm.PlaneOffsetType));

                if (!probesStaySame)
                {
                    await _dialogService.ShowInfo(Privenex.WpfUtils.Resources.Strings.Error,
                        ApplicationStrings.ChangeDistanceMapsProbeOutsideOfImageError);
                }
            }
        }

        /// <summary>
        /// Another method qualifies when it has at least one method record. This method qualifies
        /// when it has more than one, so a different record can be the source. For example, this
        /// method with a single record is excluded, and so is another method with none.
        /// </summary>
        private bool IsOfflineMethodApplicableForImport(OfflineMethodFileInfoDto offlineMethodDto)
        {
            if (offlineMethodDto.Name != _associatedMethodId && offlineMethodDto.Records.OfType<MethodRecordInfoDto>().Any())
                return true;

            return offlineMethodDto.Records.OfType<MethodRecordInfoDto>().Count() > 1;
        }

        /// <summary>
        /// Stops with a warning when the computation direction is not supported, and asks for
        /// confirmation when a selected custom value has no script whose name equals its ProbeId.
        /// Only then is the flag set and navigation requested, so ConfirmNavigationRequest takes
        /// the evaluation branch.
        /// </summary>
        private async Task NavigateToEvaluationPageAsync()
        {
            var isBackwardComputationSupported =
                await _mediator.Send(new GetIsComputationDirectionSupported(_associatedMethodId));

            if (!isBackwardComputationSupported)
            {
                await _dialogService.ShowInfo(
                    ApplicationStrings.Warning,
                    Strings.BackwardsDirectionNotSupported);
                return;
            }

            var selectedValues = await _mediator.Send(new GetComputedValuesConfigs(_associatedMethodId));
            var scriptDtos = await _mediator.Send(new GetAllCustomValueScripts());
            var customValuesMissingScripts = selectedValues.Any(item => item.IsCustomValue && scriptDtos.All(s => s.Name != item.ProbeId));

            if (customValuesMissingScripts)
            {
                if ((await _dialogService.ShowQuestion(ApplicationStrings.Warning, ApplicationStrings.CustomValueScriptMissing)).IsNegative())
                    return;
            }

            _isNavigatingToEvaluationPage = true;
            NavigateToEvaluationPage(apiNavigationRequest: false);
        }

        /// <summary>
        /// Without an open method nothing happens; otherwise the current method, record and 3D flag
        /// are passed to the evaluation page, with apiNavigationRequest forwarded into the
        /// parameters.
        /// </summary>
        private void NavigateToEvaluationPage(bool apiNavigationRequest)
        {
            if (_associatedMethodId == null)
                return;

            var parameters = NavigationPropertyNames.CreateMethodParameters(
                _associatedMethodId, _selectedRecord.Name, true, Is3D,
                false, apiNavigationRequest);

            _regionManager.RequestNavigate(
                "MainContent",
                MainContentNames.PostProcessEvaluationPage, parameters);
        }

        /// <summary>
        /// Persists a snapshot of the canvas display settings, such as rotation, coordinate system
        /// and secondary camera visibility, mapping to the first camera and line width. It is
        /// ignored without an open method and throws if the canvas was never assigned.
        /// </summary>
        private async Task OnCameraOrImageSetupChangedAsync()
        {
            if (_associatedMethodId == null)
            {
                return;
            }

            if (CameraPanelViewModel.ImageCanvas == null)
            {
                throw new InvalidOperationException("Logic error - SetCanvas() method must be called.");
            }

            var dto = new MethodBasicImageSetupDto
            {
                CameraRotation = CameraPanelViewModel.ImageCanvas.CanvasRotation,
                IsCoordinateSystemShown = CameraPanelViewModel.ProbesCanvas.IsCoordinateSystemVisible,
                AreSecondaryCamerasShown = CameraPanelViewModel.ProbesCanvas.AreSecondaryCamerasShown,
                ArePointsMappedToFirstCamera = CameraPanelViewModel.ProbesCanvas.ArePointsMappedToFirstCamera,
                LineWidthMultiplier = CameraPanelViewModel.ProbesCanvas.LineWidthMultiplier
            };

            await _mediator.Send(
                new UpdateMethodImageSetup(_associatedMethodId, dto));
        }

        /// <summary>
        /// Follows an offline measurement that starts while this page is shown by opening the
        /// evaluation page as an API navigation request. It is ignored while an evaluation
        /// navigation is already in progress, for other statuses and for real-time measurements.
        /// </summary>
        private void OnMeasurementNotification(MeasurementNotification ntx)
        {
            if (_isNavigatingToEvaluationPage)
                return;

            if (ntx.Status != MeasurementStatusType.Started)
                return;

            if (ntx.IsRealtimeMeasurement)
                return;

            NavigateToEvaluationPage(apiNavigationRequest: true);
        }

        private void OnCameraOrImageSetupChanged(CameraOrImageSetupChanged cameraOrImageSetupChanged)
        {
            // Started without awaiting; failures are only logged.
            OnCameraOrImageSetupChangedAsync().WithLogger(Log);
        }

        /// <summary>
        /// Only records the closure; OnNavigatedFrom closes the post-process method when the page
        /// is left.
        /// </summary>
        private void OnMethodClosedNotification(MethodClosedNotification ntx)
        {
            _isMethodClosed = true;
        }

        private void OnReferenceProbesImportedNotification(ReferenceProbesImportedNotification ntx)
        {
            // Notifications for other methods are ignored.
            if (ntx.MethodId != _associatedMethodId)
                return;

            if (ntx.ProbePositionReset)
            {
                // The warning dialog is not awaited; a failure to show it is only logged.
                _dialogService
                    .ShowInfo(ApplicationStrings.Warning, ApplicationStrings.ProbesMappedOutsideOfImage)
                    .WithLogger(Log);
            }
        }

        private void OnCalibrationParametersChanged(Privenex.Application.Requests.Methods.Notifications.CalibrationParametersChanged ntx)
        {
            OnCalibrationParametersChangedAsync(ntx).WithLogger(Log);
        }

        /// <summary>
        /// Reloads the config only for this page's method, since calibration changes can change its
        /// values or unit.
        /// </summary>
        private async Task OnCalibrationParametersChangedAsync(Privenex.Application.Requests.Methods.Notifications.CalibrationParametersChanged ntx)
        {
            if (_associatedMethodId != ntx.MethodId)
                return;

            await RefreshMethodConfig();
        }

        /// <summary>
        /// Only the range bounds affect trimming, so only they re-raise CanTrimData.
        /// </summary>
        private void DataSeekerViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(IDataSeekerViewModel.ComputationRangeStartIndex) ||
                args.PropertyName == nameof(IDataSeekerViewModel.ComputationRangeEndIndex))
            {
                OnPropertyChanged(nameof(CanTrimData));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name when no name is passed.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
