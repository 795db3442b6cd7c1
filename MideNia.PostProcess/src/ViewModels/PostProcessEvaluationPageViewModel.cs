/*
 * Drives a post-process evaluation page for a single method. OnNavigatedTo reads the method ID and
 * 2D/3D flag from the navigation context and hands them to nine panel view-models. It then loads
 * result info, activates the panels and subscribes to measurement and camera-setup notifications.
 * OnNavigatedFrom and app closing undo this through ReleaseAsync. Each navigation handler holds
 * the global navigation lock and blocks API commands while it runs, and ConfirmNavigationRequest
 * decides whether leaving is allowed, offering to save first. Video export steps the data seeker
 * through every frame and captures the image canvas, while IsVideoExportInProgress and the shared
 * cancellation source keep navigation and the stop command in step with it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Measurement.Commands;
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.Measurement.Notifications;
using Privenex.Application.Requests.Measurement.Queries;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.PostProcessMeasurement.Commands;
using Privenex.Application.Requests.PostProcessMeasurement.Queries;
using Privenex.Infrastructure;
using Privenex.Infrastructure.Notifications;
using MideNia.Common.Canvas.ViewModels;
using MideNia.Common.Commands;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Dialogs.ViewModels;
using MideNia.Common.Graph.ViewModels;
using MideNia.Common.Graph3D.ViewModels;
using MideNia.Common.Measurement.ViewModels;
using MideNia.Common.Navigation;
using MideNia.Common.Notifications;
using MideNia.Common.Services;
using MideNia.Common.Workflow;
using MideNia.PostProcess.Dialogs;
using MideNia.PostProcess.Resources;
using Prism.Regions;
using Sentinel.Licensing;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;
using Privenex.WpfUtils;
using Nito.AsyncEx;
using MediatR;
using Privenex.WpfUtils.Commands;
using Prism.Commands;
using Privenex.WpfUtils.Tasks;

using LoggerExtensions = Privenex.WpfUtils.LoggerExtensions;
using CommonStrings = MideNia.Common.Resources.Strings;

namespace MideNia.PostProcess.ViewModels
{
    /// <summary>
    /// View-model for the methods post-process page. This post-process page can be associated only with a single method.
    /// This view-model was designed in such a way that multiple page instances can be created for the same method ID, 
    /// only one of those page instances is displayed at any given time, so we can also avoid problems with multiple computation requests.
    /// </summary>
    public class PostProcessEvaluationPageViewModel : IPostProcessEvaluationPageViewModel
    {
        /// <summary>
        /// Static logger shared by every instance; it is passed to the WithLogger wrappers and the
        /// error dialogs below.
        /// </summary>
        private static readonly ILogger Log = Utils.Logger.LogManager.GetLogger(typeof(PostProcessEvaluationPageViewModel));

        private readonly IMediator _mediator;
        private readonly IDialogService _dialogService;
        private readonly ILicenseManager _licenseManager;
        private readonly IUiWorkflowManager _uiWorkflowManager;
        private readonly IApiCommandAvailabilityService _apiCommandAvailabilityService;
        /// <summary>
        /// Non-null only inside the recording block of ExportVideoAsync, so the stop command's
        /// null-conditional cancel does nothing when no export is running.
        /// </summary>
        private CancellationTokenSource _videoExportCt;

        private bool _is3DGraphShown;
        private bool _hasSpectrum;
        private bool _isAdjustableGraphShown;
        private bool _isSpectrumShown;
        /// <summary>
        /// The last export path, encoder and codec are remembered per instance and offered as
        /// defaults in the next export dialog; ReleaseAsync does not clear them.
        /// </summary>
        private string _lastExportedVideoFilePath;
        private VideoEncoderDto? _lastVideoEncoder;
        private string _lastVideoCodec;
        /// <summary>
        /// Set in OnNavigatedTo and cleared at the end of OnNavigatedFrom; null means no method is
        /// open, which ExportVideoAsync rejects and OnCameraOrImageSetupChangedAsync silently
        /// ignores.
        /// </summary>
        private string _associatedMethodId;
        /// <summary>
        /// Starts expanded, so until the graph area is collapsed the graph panels' suspension
        /// depends only on their own show flags.
        /// </summary>
        private bool _isGraphExpanded = true;

        [SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope",
            Justification = "Views are disposed through Dispose() method.")]
        public PostProcessEvaluationPageViewModel(IMediator mediator, IDialogService dialogService,
            ILicenseManager licenseManager, IUiWorkflowManager uiWorkflowManager,
            IMeasuredValuesPanelViewModel measuredValuesPanelViewModel,
            IPostProcessCameraPanelViewModel cameraPanelViewModel, IDataSeekerViewModel dataSeekerViewModel,
            IOptionsPanelViewModel optionsPanelViewModel, IGraphPanelViewModel graphPanelViewModel,
            IPostProcessAdjustableGraphPanelViewModel adjustableGraphPanelViewModel,
            IPostProcessSpectrumGraphPanelViewModel spectrumPanelViewModel, IGraph3dPanelViewModel graph3dPanelViewModel,
            IMeasurementToolsPanelViewModel measurementToolsPanelViewModel,
            IApiCommandAvailabilityService apiCommandAvailabilityService, IApplicationCommands appCommands)
        {
            // The application commands are used only here to register the closing handler, so they
            // are checked but not stored.
            if (appCommands == null) throw new ArgumentNullException(nameof(appCommands));
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            _licenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));
            _uiWorkflowManager = uiWorkflowManager ?? throw new ArgumentNullException(nameof(uiWorkflowManager));
            _apiCommandAvailabilityService =
                apiCommandAvailabilityService ?? throw new ArgumentNullException(nameof(apiCommandAvailabilityService));

            MeasuredValuesPanelViewModel = measuredValuesPanelViewModel ?? throw new ArgumentNullException(nameof(measuredValuesPanelViewModel));
            CameraPanelViewModel = cameraPanelViewModel ?? throw new ArgumentNullException(nameof(cameraPanelViewModel));
            DataSeekerViewModel = dataSeekerViewModel ?? throw new ArgumentNullException(nameof(dataSeekerViewModel));
            OptionsPanelViewModel = optionsPanelViewModel ?? throw new ArgumentNullException(nameof(optionsPanelViewModel));
            GraphPanelViewModel = graphPanelViewModel ?? throw new ArgumentNullException(nameof(graphPanelViewModel));
            AdjustableGraphPanelViewModel = adjustableGraphPanelViewModel ?? throw new ArgumentNullException(nameof(adjustableGraphPanelViewModel));
            SpectrumPanelViewModel = spectrumPanelViewModel ?? throw new ArgumentNullException(nameof(spectrumPanelViewModel));
            Graph3dPanelViewModel = graph3dPanelViewModel ?? throw new ArgumentNullException(nameof(graph3dPanelViewModel));
            MeasurementToolsPanelViewModel = measurementToolsPanelViewModel ?? throw new ArgumentNullException(nameof(measurementToolsPanelViewModel));

            // Export runs fire-and-forget; a failure is logged and shown with ExportVideoFailed,
            // and Prism's ObservesCanExecute ties the command's availability to
            // IsMeasurementStopped.
            MeasurementToolsPanelViewModel.ExportVideoCommand = new DelegateCommand(
                () => ExportVideoAsync().WithLogger(Log, dialogService, Strings.ExportVideoFailed)).ObservesCanExecute(() => IsMeasurementStopped);
            MeasurementToolsPanelViewModel.OpenExportedVideoCommand = new DelegateCommand(
                () => OpenExportedVideoAsync().WithLogger(Log, dialogService)).ObservesCanExecute(() => IsMeasurementStopped);
            // Stop only signals the token; ExportVideoAsync notices it between frames or in the
            // awaited waits that take the token.
            MeasurementToolsPanelViewModel.StopVideoExportCommand = new DelegateCommand(() => _videoExportCt?.Cancel());

            // Probe move commands are unused in post-process.
            CameraPanelViewModel.UpdateProbePositionCommand = null;
            // Probes can be neither deleted nor modified here, and the camera panel runs in
            // evaluation mode.
            CameraPanelViewModel.IsProbeDeletionSupported = false;
            CameraPanelViewModel.IsProbeModificationSupported = false;
            CameraPanelViewModel.IsInEvaluationMode = true;

            // Registered on the composite closing command so OnAppClosing can release the panels
            // when the application shuts down.
            var closingCommand = new DelegateCommand<IDeferralSource>(OnAppClosing);
            appCommands.AppClosingCommand.RegisterCommand(closingCommand);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IMeasuredValuesPanelViewModel MeasuredValuesPanelViewModel { get; }
        public IPostProcessCameraPanelViewModel CameraPanelViewModel { get; }
        public IDataSeekerViewModel DataSeekerViewModel { get; }
        public IOptionsPanelViewModel OptionsPanelViewModel { get; }
        public IGraphPanelViewModel GraphPanelViewModel { get; }
        public IPostProcessAdjustableGraphPanelViewModel AdjustableGraphPanelViewModel { get; }
        public IPostProcessSpectrumGraphPanelViewModel SpectrumPanelViewModel { get; }
        public IGraph3dPanelViewModel Graph3dPanelViewModel { get; }
        public IMeasurementToolsPanelViewModel MeasurementToolsPanelViewModel { get; }

        /// <summary>
        /// Taken from the navigation context on each OnNavigatedTo and copied to every activatable
        /// panel.
        /// </summary>
        public bool Is3D { get; private set; }

        public bool IsGraphExpanded
        {
            get => _isGraphExpanded;
            set
            {
                // Changing the expanded state recomputes all three graph panels: a panel runs only
                // while the area is expanded and its own show flag is true. For example,
                // collapsing suspends all three; expanding with IsSpectrumShown false keeps the
                // spectrum panel suspended.
                if (_isGraphExpanded == value)
                {
                    return;
                }

                _isGraphExpanded = value;
                SpectrumPanelViewModel.IsSuspended = !value || !IsSpectrumShown;
                Graph3dPanelViewModel.IsSuspended = !value || !Is3DGraphShown;
                AdjustableGraphPanelViewModel.IsSuspended = !value || !IsAdjustableGraphShown;
            }
        }

        public bool IsAdjustableGraphShown
        {
            get => _isAdjustableGraphShown;
            set
            {
                // Showing the adjustable graph resumes its panel and hiding it suspends the panel.
                if (_isAdjustableGraphShown == value)
                {
                    return;
                }

                _isAdjustableGraphShown = value;
                AdjustableGraphPanelViewModel.IsSuspended = !value;
            }
        }

        /// <summary>
        /// Got spectrum values according to method ID.
        /// </summary>
        public bool HasSpectrum
        {
            get => _hasSpectrum;
            set
            {
                // Losing spectrum data forces IsSpectrumShown off, whose setter then suspends the
                // spectrum panel; gaining spectrum leaves the spectrum hidden until it is shown
                // explicitly.
                if (_hasSpectrum == value)
                {
                    return;
                }

                _hasSpectrum = value;

                if (!value)
                {
                    IsSpectrumShown = false;
                }
            }
        }

        public bool IsSpectrumShown
        {
            get => _isSpectrumShown;
            set
            {
                // Showing the spectrum resumes its panel and hiding it suspends the panel.
                if (_isSpectrumShown == value)
                {
                    return;
                }

                _isSpectrumShown = value;
                SpectrumPanelViewModel.IsSuspended = !value;
            }
        }

        public bool Is3DGraphShown
        {
            get => _is3DGraphShown;
            set
            {
                // Showing the 3D graph resumes its panel and hiding it suspends the panel.
                if (_is3DGraphShown == value)
                {
                    return;
                }

                _is3DGraphShown = value;
                Graph3dPanelViewModel.IsSuspended = !value;
            }
        }

        /// <summary>
        /// Initialized from the measurement status at the end of OnNavigatedTo and updated by
        /// MeasurementNotification; it gates the export commands and the close confirmation.
        /// </summary>
        public bool IsMeasurementStopped { get; private set; }

        /// <summary>
        /// True from the start of the recording block in ExportVideoAsync until its finally block;
        /// while true, ConfirmNavigationRequest vetoes navigation.
        /// </summary>
        public bool IsVideoExportInProgress { get; private set; }

        /// <summary>
        /// Navigating via navigation action bar or navigating elsewhere.
        /// </summary>
        public bool IsBlockingOperationInProgress => !IsMeasurementStopped || IsVideoExportInProgress;

        /// <summary>
        /// Collection of activatable view-models, that are aware of method ID and 2D/3D configuration.
        /// All the view models need to have property <code>MethodId</code> and <code>Is3D</code> assigned.
        /// </summary>
        private IReadOnlyList<IMethodSpecificViewModel> ActivatableViewModels => new IMethodSpecificViewModel[]
        {
            MeasuredValuesPanelViewModel,
            CameraPanelViewModel,
            DataSeekerViewModel,
            OptionsPanelViewModel,
            GraphPanelViewModel,
            AdjustableGraphPanelViewModel,
            SpectrumPanelViewModel,
            Graph3dPanelViewModel,
            MeasurementToolsPanelViewModel
        };

        // async void is necessary because we cannot make await before returning from this method.
        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Both scopes span the whole method, so this handler, OnNavigatedFrom and
            // ConfirmNavigationRequest run one at a time, and API commands stay blocked until
            // initialization and subscriptions finish.
            using (await navigationContext.GetGlobalNavigationLock().LockAsync())
            using (_apiCommandAvailabilityService.BlockApiCommandsScope())
            {
                _associatedMethodId = NavigationPropertyNames.GetMethodId(navigationContext, out _,
                    out var onlyResults, out var is3D);
                // A missing ID throws before any panel or flag of this page is changed.
                if (_associatedMethodId == null) throw new InvalidOperationException("Logic error - method ID must be assigned.");
                
                // Spectrum availability is queried before the panels receive the method ID, so
                // HasSpectrum is known before activation.
                var hasMethodAnySpectrumValues = await _mediator.Send(new GetHasMethodAnySpectrumValues(_associatedMethodId));
                
                Is3D = is3D;
                // The 3D graph starts hidden on each navigation; its setter suspends the 3D panel.
                Is3DGraphShown = false;
                // Spectrum needs both the licensed feature and stored spectrum values; if either
                // is missing, IsSpectrumShown is forced off as well.
                HasSpectrum = _licenseManager.IsFeatureAvailable(Feature.Spectrum) && hasMethodAnySpectrumValues;
                CameraPanelViewModel.ProbesCanvas.IsCoordinateSystemUnlockVisible = false;

                try
                {
                    // A failure in steps 1 to 3 is kept here and shown afterwards with
                    // StartPostProcessFailed. The finally block still wires up handlers and reads
                    // the measurement status, so ReleaseAsync has matching subscriptions to remove
                    // later.
                    Exception exception = null;
                    try
                    {
                        // 1. Assign associated method ID and 3D settings.
                        foreach (var viewModel in ActivatableViewModels)
                        {
                            viewModel.MethodId = _associatedMethodId;
                            viewModel.Is3D = Is3D;
                        }
                        
                        // 2. Load information about the method results.
                        var resultsName = await _mediator.Send(new GetCurrentResultsName(_associatedMethodId));

                        // A null results name skips SetResultsInfo, leaving the tools panel's
                        // results info untouched.
                        if (resultsName != null)
                        {
                            var resultFilePaths = await _mediator.Send(new GetAllMethodResultsOfRecord(_associatedMethodId, Is3D));
                            MeasurementToolsPanelViewModel.SetResultsInfo(resultFilePaths, resultsName);
                        }

                        // 3. Activate all view-models.
                        await ActivatableViewModels.ActivateAllAsync();
                        
                        // Suspension is recomputed after activation from the show flags and the
                        // expanded state; since Is3DGraphShown was just reset, the 3D panel ends
                        // up suspended here.
                        Graph3dPanelViewModel.IsSuspended = !Is3DGraphShown || !IsGraphExpanded;
                        SpectrumPanelViewModel.IsSuspended = !IsSpectrumShown || !IsGraphExpanded;
                    }
                    catch (Exception ex)
                    {
                        exception = ex;
                    }

                    if (exception != null)
                    {
                        await LoggerExtensions.DialogTaskExceptionAsync(Log, exception, _dialogService,
                            Strings.StartPostProcessFailed);
                    }
                }
                finally
                {
                    // Each subscription made here has a matching removal in ReleaseAsync; they are
                    // made in finally so that pairing holds even when activation failed.
                    CameraPanelViewModel.PropertyChanged += CameraPanelViewModelOnPropertyChanged;
                    MeasurementToolsPanelViewModel.PropertyChanged += MeasurementToolsPanelViewModelOnPropertyChanged;

                    EventNotifier.SubscribeUi<MeasurementNotification>(OnMeasurementNotification);
                    // IsMeasurementStopped starts from the current status and afterwards follows
                    // MeasurementNotification.
                    var measurementStatus = await _mediator.Send(new GetMeasurementStatus(_associatedMethodId));
                    IsMeasurementStopped = measurementStatus.IsStopped;

                    // WPF can immediately raise property changed events that are captured on event queue. These event must be
                    // processed before we start listening to events. There might be even situations, when image from camera gets
                    // lost. We must always subscribe to event after initialization is rendered.
                    EventNotifier.SubscribeUi<CameraOrImageSetupChanged>(OnCameraOrImageSetupChanged);
                }
            }
        }

        /// <summary>
        /// Returning true lets Prism reuse this existing instance for any navigation request to
        /// this view instead of creating a new one.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        // async void is necessary because we cannot make await before returning from this method.
        public async void OnNavigatedFrom(NavigationContext navigationContext)
        {
            using (await navigationContext.GetGlobalNavigationLock().LockAsync())
            using (_apiCommandAvailabilityService.BlockApiCommandsScope())
            {
                try
                {
                    // Panels are released while _associatedMethodId is still set, because
                    // OpenMethodAsync below needs it to reopen the same method in real-time mode.
                    await ReleaseAsync();
                    // This flag is set through the tools panel when the user chose to switch to
                    // the real-time method; ConfirmNavigationRequest clears it when that switch is
                    // cancelled.
                    if (MeasurementToolsPanelViewModel.IsNavigatingToRealTimeMethod)
                    {
                        await _uiWorkflowManager.OpenMethodAsync(_associatedMethodId, Is3D);
                    }
                }
                catch (Exception ex)
                {
                    await LoggerExtensions.DialogTaskExceptionAsync(Log, ex, _dialogService);
                }
                finally
                {
                    // Cleared even when release or reopening fails, so later export and
                    // camera-setup handlers treat the page as closed.
                    _associatedMethodId = null;
                }
            }
        }
        
        /// <summary>
        /// Interface that allows us to ask, if the page really should be closed.
        /// </summary>
        public async void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
        {
            // Any exception, including from a dialog or a save, ends in the catch below, which
            // vetoes navigation.
            try
            {
                using (await navigationContext.GetGlobalNavigationLock().LockAsync())
                using (_apiCommandAvailabilityService.BlockApiCommandsScope())
                {
                    // A running export vetoes navigation without any prompt.
                    if (IsVideoExportInProgress)
                    {
                        continuationCallback(false);
                        return;
                    }

                    // API requests, results-only methods and navigation to the entry page are
                    // allowed without prompting. They are checked before the running-measurement
                    // test, so they pass even while a measurement runs.
                    if (navigationContext.IsApiNavigationRequest() || MeasurementToolsPanelViewModel.IsMethodResultsOnly || MeasurementToolsPanelViewModel.IsNavigatingToEntryPage)
                    {
                        continuationCallback(true);
                        return;
                    }

                    // A running measurement shows an info dialog and vetoes navigation.
                    if (!IsMeasurementStopped)
                    {
                        await _dialogService.ShowInfo(CommonStrings.MeasurementRunning, CommonStrings.MeasurementRunningMsg);
                        continuationCallback(false);
                        return;
                    }

                    var title = MeasurementToolsPanelViewModel.IsNavigatingToRealTimeMethod
                        ? Strings.OpenRealTimeMethod
                        : CommonStrings.CloseMethod;
                    var hasProbes = await _mediator.Send(new GetHasMethodAnyProbes(_associatedMethodId));
                    string question; 
                    // The save-question wording applies when results are already saved or the
                    // method has no probes. For example, a method with probes and nothing saved
                    // gets OpenRealTimeMethodQuestion or CloseMethodQuestion, depending on the
                    // navigation target.
                    if (MeasurementToolsPanelViewModel.AreAnyResultsSaved || !hasProbes)
                    {
                        question = MeasurementToolsPanelViewModel.IsNavigatingToRealTimeMethod
                            ? Strings.RealTimeMethodSaveQuestion
                            : CommonStrings.CloseMethodSaveQuestion;
                    }
                    else
                    {
                        question = MeasurementToolsPanelViewModel.IsNavigatingToRealTimeMethod
                            ? Strings.OpenRealTimeMethodQuestion
                            : Strings.CloseMethodQuestion;
                    }

                    // The tri-state dialog offers Yes, No and Cancel, which the switch below maps
                    // to save-and-leave, leave and stay.
                    var dlgSettings = new QuestionDialogSettings() { ShowTriState = true};

                    var dialogResult = await _dialogService.ShowQuestion(title, question, dlgSettings);

                    switch (dialogResult)
                    {
                        case DialogResult.Yes:
                            // The method is saved before navigation is allowed; if the save
                            // throws, the catch vetoes navigation instead.
                            await _mediator.Send(new SaveOpenOfflineMethod(_associatedMethodId));
                            continuationCallback(true);
                            break;
                        case DialogResult.No:
                            continuationCallback(true);
                            break;
                        case DialogResult.Cancel:
                            // Cancelling clears the real-time flag, so a later OnNavigatedFrom
                            // does not open the real-time method.
                            MeasurementToolsPanelViewModel.IsNavigatingToRealTimeMethod = false;
                            continuationCallback(false);
                            break;
                        // Any other result throws, and the catch below turns it into a veto.
                        case DialogResult.CustomAction:
                        default:
                            throw new ArgumentOutOfRangeException($"Result {dialogResult} is not supported.");
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the real-time flag is reset, the error is logged and shown through
                // the synchronous helper, and navigation is refused.
                MeasurementToolsPanelViewModel.IsNavigatingToRealTimeMethod = false;
                LoggerExtensions.DialogTaskException(Log, ex, _dialogService);
                continuationCallback(false);
            }
        }

        /// <summary>
        /// Validates the open method and canvas, asks for export options, then records every frame
        /// from the first image to the last. It restores the previously shown frame afterwards and
        /// offers to open the finished file.
        /// </summary>
        private async Task ExportVideoAsync()
        {
            if (_associatedMethodId == null)
            {
                throw new InvalidOperationException("Method must be open.");
            }
            if (CameraPanelViewModel.ImageCanvas == null)
            {
                throw new InvalidOperationException("Logic error - image canvas must be initialized.");
            }

            var firstImageIndex = DataSeekerViewModel.GetFirstImageIndex();
            // Note: All images might have been deleted.
            var exportedFrameCount = DataSeekerViewModel.LastImageIndex - firstImageIndex + 1;
            
            // Path.GetDirectoryName returns null for a null path, so before the first export the
            // dialog starts in the user's Personal folder.
            var initialDir = Path.GetDirectoryName(_lastExportedVideoFilePath)
                             ?? Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // The suggested file name is the method ID with an .avi extension.
            var suggestedFileName = Path.ChangeExtension(_associatedMethodId, "avi");
            // A previous export path takes precedence over the suggested name.
            var initialExportFilePath = _lastExportedVideoFilePath ?? Path.Combine(initialDir, suggestedFileName);
            var fps = await DataSeekerViewModel.GetRecordingFps();
            // The frame rate is at least 1; for example, a recording fps of 0 is offered as 1.
            var dialog = new PostProcessVideoExportOptionsDialogViewModel(_dialogService, exportedFrameCount)
            {
                ExportFilePath = initialExportFilePath,
                ExportFramesPerSecond = Math.Max(fps, 1),
                SelectedCodec = _lastVideoCodec
            };
            
            // Before the first export the dialog keeps its own default encoder.
            if (_lastVideoEncoder.HasValue)
            {
                dialog.SelectedEncoder = _lastVideoEncoder.Value;
            }

            var dialogResult = await _dialogService.ShowCustomDialog(dialog);
            // Declining returns before API commands are blocked or any export state is touched.
            if (dialogResult.IsNegative())
            {
                return;
            }

            // API commands stay blocked through recording and through the open-file prompt
            // afterwards.
            using (_apiCommandAvailabilityService.BlockApiCommandsScope())
            {
                IsVideoExportInProgress = true;
                // The choices are stored before recording starts, so a failed or cancelled export
                // still keeps them as the next defaults.
                _lastExportedVideoFilePath = dialog.ExportFilePath;
                _lastVideoEncoder = dialog.SelectedEncoder;
                _lastVideoCodec = dialog.SelectedCodec;
                _videoExportCt = new CancellationTokenSource();
                // Saved so the finally block can restore the frame the user was viewing before the
                // export.
                var oldImageIndex = DataSeekerViewModel.CurrentImageIndex;
                // Guards StopVideoRecording so it is called only if StartVideoRecording returned.
                var isRecording = false;
                bool exported;
                try
                {
                    MeasurementToolsPanelViewModel.IsVideoExportInProgress = true;
                    // Playback is stopped first so the seeker moves only under the loop's control.
                    await DataSeekerViewModel.AbortPlaybackAsync();
                    // The stop command can end this wait through the token before recording
                    // begins.
                    await CameraPanelViewModel.ImageCanvas.WaitUntilCanvasVisibleAsync(_videoExportCt.Token);
                    CameraPanelViewModel.ImageCanvas.StartVideoRecording(dialog.ExportFilePath,
                        dialog.ExportFramesPerSecond, dialog.SelectedEncoder, dialog.SelectedCodec);
                    isRecording = true;
                    EventNotifier.Publish(new VideoRecordingChangedNotification(true));
                    Log.Info($"Started video export to {dialog.ExportFilePath}");

                    // LastImageIndex is read on each pass, and cancellation is checked before each
                    // frame; a break leaves exported false.
                    for (var i = firstImageIndex; i <= DataSeekerViewModel.LastImageIndex; i++)
                    {
                        if (_videoExportCt.IsCancellationRequested)
                        {
                            break;
                        }

                        DataSeekerViewModel.CurrentImageIndex = i;
                        await DataSeekerViewModel.WaitForSeekToFinish(_videoExportCt.Token); // To avoid caching, we must wait for the finish.
                        CameraPanelViewModel.ImageCanvas.CaptureImageToVideo();
                        // Integer percent of frames captured; for example, first index 5, 5 frames
                        // and i = 7 give 3 * 100 / 5 = 60.
                        MeasurementToolsPanelViewModel.ProgressValue = (i - firstImageIndex + 1) * 100 / exportedFrameCount;
                    }

                    // A cancel requested after the last frame was captured still counts as not
                    // exported, so no open prompt appears.
                    exported = !_videoExportCt.IsCancellationRequested;
                }
                finally
                {
                    // Recording is stopped and announced before the frame is restored, so the
                    // restore is not captured into the video.
                    if (isRecording)
                    {
                        CameraPanelViewModel.ImageCanvas.StopVideoRecording();
                        EventNotifier.Publish(new VideoRecordingChangedNotification(false));
                    }
                    DataSeekerViewModel.CurrentImageIndex = oldImageIndex;
                    
                    MeasurementToolsPanelViewModel.IsVideoExportInProgress = false;
                    // The source is disposed and cleared, so a later stop command does nothing.
                    _videoExportCt.Dispose();
                    _videoExportCt = null;
                    IsVideoExportInProgress = false;
                }

                // The open prompt appears only after a complete export, and it reuses the same
                // path check as the open command.
                if (exported && (await _dialogService.ShowQuestion(CommonStrings.Info, Strings.VideoExportedFileOpenQuestion)).IsAffirmative())
                {
                    await OpenExportedVideoAsync();
                }
            }
        }

        private async Task OpenExportedVideoAsync()
        {
            // File.Exists returns false for a null path, so this also covers the case where no
            // export has happened yet.
            if (!File.Exists(_lastExportedVideoFilePath))
            {
                await _dialogService.ShowInfo(Strings.NoVideoFileFound, Strings.VideoNotExported);
                return;
            }

            System.Diagnostics.Process.Start(_lastExportedVideoFilePath);
        }

        private async void OnAppClosing(IDeferralSource deferralSource)
        {
            // The deferral stays open until release finishes, so closing can wait for it; release
            // runs only if the page is activated, and failures are only logged.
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

        private void OnCameraOrImageSetupChanged(CameraOrImageSetupChanged cameraOrImageSetupChanged)
        {
            // Notification handler that starts the async save fire-and-forget and logs any
            // failure.
            OnCameraOrImageSetupChangedAsync().WithLogger(Log);
        }

        private async Task OnCameraOrImageSetupChangedAsync()
        {
            // Notifications arriving while no method is open are ignored.
            if (_associatedMethodId == null)
            {
                return;
            }

            if (CameraPanelViewModel.ImageCanvas == null)
                throw new InvalidOperationException("Logic error - SetCanvas() method must be called.");

            // Snapshots the current canvas rotation and probe-canvas display settings and stores
            // them for the method.
            var methodBasicImageSetup = new MethodBasicImageSetupDto
            {
                CameraRotation = CameraPanelViewModel.ImageCanvas.CanvasRotation,
                IsCoordinateSystemShown = CameraPanelViewModel.ProbesCanvas.IsCoordinateSystemVisible,
                AreSecondaryCamerasShown = CameraPanelViewModel.ProbesCanvas.AreSecondaryCamerasShown,
                ArePointsMappedToFirstCamera = CameraPanelViewModel.ProbesCanvas.ArePointsMappedToFirstCamera,
                LineWidthMultiplier = CameraPanelViewModel.ProbesCanvas.LineWidthMultiplier
            };

            await _mediator.Send(new UpdateMethodImageSetup(_associatedMethodId, methodBasicImageSetup));
        }

        private void OnMeasurementNotification(MeasurementNotification ntx)
        {
            // Keeps IsMeasurementStopped current, which drives the export commands and the close
            // confirmation.
            IsMeasurementStopped = ntx.IsStopped;
        }

        private async Task ReleaseAsync()
        {
            // MUST unsubscribe events, because events are subscribed to view-models.
            EventNotifier.Unsubscribe<CameraOrImageSetupChanged>(OnCameraOrImageSetupChanged);
            // Notifications and property handlers are removed before deactivation so none of them
            // reaches panels that are being torn down.
            EventNotifier.Unsubscribe<MeasurementNotification>(OnMeasurementNotification);
            MeasurementToolsPanelViewModel.PropertyChanged -= MeasurementToolsPanelViewModelOnPropertyChanged;
            CameraPanelViewModel.PropertyChanged -= CameraPanelViewModelOnPropertyChanged;

            try
            {
                // All changes will be reset when loading another method.
                await DataSeekerViewModel.AbortPlaybackAsync();
                await ActivatableViewModels.DeactivateAllAsync();
            }
            finally
            {
                // Method ID and 3D flag are cleared in finally, so the panels are detached even
                // when abort or deactivation throws.
                foreach (var viewModel in ActivatableViewModels)
                {
                    viewModel.MethodId = null;
                    viewModel.Is3D = false;
                }
            }
        }

        private void CameraPanelViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Mirrors the camera panel's selected marker into the options panel.
            if (e.PropertyName == nameof(CameraPanelViewModel.SelectedMarkerViewModel))
            {
                OptionsPanelViewModel.SetSelectedMarkerViewModel(CameraPanelViewModel.SelectedMarkerViewModel);
            }
        }
        
        private void MeasurementToolsPanelViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A cleared (null) selection does not trigger a results change.
            if (e.PropertyName == nameof(IMeasurementToolsPanelViewModel.SelectedResults) && MeasurementToolsPanelViewModel.SelectedResults != null)
            {
                ChangeResultsAsync().WithLogger(Log, _dialogService, Strings.ChangeResultsError);
            }
        }

        private async Task ChangeResultsAsync()
        {
            // The server switches results first, then every panel is deactivated and reactivated
            // to reload against them, and only then does the import start.
            await _mediator.Send(new ChangeResults(_associatedMethodId, MeasurementToolsPanelViewModel.SelectedResults));
            await ActivatableViewModels.DeactivateAllAsync();
            await ActivatableViewModels.ActivateAllAsync();
            await _mediator.Send(new StartResultsImport());
        }
    }
}
