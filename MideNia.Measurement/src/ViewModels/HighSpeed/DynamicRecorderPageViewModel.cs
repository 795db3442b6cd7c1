/*
 * Hosts a recording page whose three child panels (tools, range selector, camera) are bound to one
 * method ID received on navigation. OnNavigatedTo hands that ID and the 3D flag to the panels,
 * activates them and subscribes to recorder notifications. Each notification updates the stored
 * time-moment count, and the save command is enabled only when that count is positive and a
 * non-empty range is selected. ConfirmNavigationRequest blocks leaving while recording and offers
 * to save pending data. OnNavigatedFrom releases the panels, closes the recorder and then reopens
 * the method in realtime or post-process mode, depending on the reason stored by the command that
 * started navigation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Privenex.Application.Requests.HighSpeed.Commands;
using Privenex.Application.Requests.HighSpeed.Notifications;
using Privenex.Application.Requests.HighSpeed.Queries;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Infrastructure;
using MideNia.Common.Commands;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Measurement.ViewModels;
using MideNia.Common.Workflow;
using MideNia.Measurement.Resources;
using Privenex.WpfUtils;
using Privenex.WpfUtils.Tasks;
using GalriNor.Types.Geometry;
using MediatR;
using Nito.AsyncEx;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using Sentinel.Licensing;
using Utils.Common.Extensions;
using Utils.Logger;
using Utils.Wpf.Interfaces.Dialogs;
using Utils.Wpf.Ui.Dialogs;
using IDialogService = Utils.Wpf.Ui.Dialogs.IDialogService;
using Utils.Wpf.Ui.Dialogs.ViewModels;
using CommonStrings = MideNia.Common.Resources.Strings;

namespace MideNia.Measurement.ViewModels.HighSpeed
{
    public class DynamicRecorderPageViewModel : IDynamicRecorderPageViewModel, INotifyPropertyChanged
    {
        private readonly IMediator _mediator;
        private readonly IDialogService _dialogService;
        private readonly IUiWorkflowManager _uiWorkflowManager;
        private readonly IRegionManager _regionManager;
        private readonly ILicenseManager _licenseManager;
        private readonly IDynamicToolsPanelViewModel _toolsPanel;
        private readonly IDynamicRecordRangeSelectorViewModel _recordRangeSelector;
        private readonly IDynamicCameraPanelViewModel _cameraPanel;

        /// <summary>
        /// Set in OnNavigatedTo and cleared in OnNavigatedFrom; while it is null, the navigate-back
        /// and post-process actions do nothing and the save paths throw.
        /// </summary>
        private string? _associatedMethodId;
        private bool _is3D;
        /// <summary>
        /// Chosen by OnNavigateBack or PostProcessData just before navigation is requested, and
        /// read in ConfirmNavigationRequest and OnNavigatedFrom. OnNavigatedTo resets it to
        /// CloseRecorder.
        /// </summary>
        private NavigationFromReason _navigationReason;
        /// <summary>
        /// Backing field for StoredTimeMomentCount; zero means nothing is waiting to be saved.
        /// </summary>
        private int _storedTimeMomentCount;

        public DynamicRecorderPageViewModel(
            IMediator mediator,
            IDialogService dialogService,
            IUiWorkflowManager uiWorkflowManager,
            IRegionManager regionManager,
            ILicenseManager licenseManager,
            IDynamicToolsPanelViewModel toolsPanel,
            IDynamicRecordRangeSelectorViewModel recordRangeSelector,
            IDynamicCameraPanelViewModel cameraPanel,
            IApplicationCommands appCommands)
        {
            _mediator = mediator;
            _dialogService = dialogService;
            _uiWorkflowManager = uiWorkflowManager;
            _regionManager = regionManager;
            _licenseManager = licenseManager;
            _toolsPanel = toolsPanel;
            _recordRangeSelector = recordRangeSelector;
            _cameraPanel = cameraPanel;
            NavigateBackCommand = new DelegateCommand(OnNavigateBack);
            // The async save runs fire-and-forget with its exceptions logged. CanExecute is
            // queried again whenever a change notification for IsReadyForSave is raised.
            SaveRecordCommand = new DelegateCommand(() => OnSaveRecordAsync().WithLogger(Log), () => IsReadyForSave)
                .ObservesProperty(() => IsReadyForSave);
            var closingCommand = new DelegateCommand<IDeferralSource>(OnAppClosing);
            // Joining the application-wide closing command lets this page release its panels and
            // close the recorder before shutdown completes.
            appCommands.AppClosingCommand.RegisterCommand(closingCommand);
            // Moving the range selector shows the camera images for the chosen index.
            recordRangeSelector.SelectedValueChanged += RecordRangeSelectorOnSelectedValueChanged;
        }

        /// <inheritdoc/>
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <inheritdoc/>
        public IRecorderToolsPanelViewModel ToolsPanel => _toolsPanel;

        /// <inheritdoc/>
        public IRecorderRangeSelectorViewModel RecordRangeSelector => _recordRangeSelector;

        /// <inheritdoc/>
        public IRecorderCameraPanelViewModel CameraPanel => _cameraPanel;

        /// <inheritdoc/>
        public IRecorderStorageControlPanelViewModel? StorageControlPanel => null;

        /// <summary>
        /// A new array is built on each access. ToolsPanel comes first because OnAppClosing checks
        /// only the first entry's IsActivated.
        /// </summary>
        private IReadOnlyList<IMethodSpecificViewModel> ActivatableViewModels =>
            new IMethodSpecificViewModel[] { ToolsPanel, RecordRangeSelector, CameraPanel };

        public ICommand NavigateBackCommand { get; }

        public ICommand SaveRecordCommand { get; }

        /// <summary>
        /// Both conditions must hold. For example, 5 stored moments with an Empty range gives
        /// false, and 0 moments with any range also gives false.
        /// </summary>
        private bool IsReadyForSave => StoredTimeMomentCount > 0
                                       && RecordRangeSelector.SelectedRange != IntegerRange.Empty;

        /// <summary>
        /// Gets the number of stored time moments since last reset.
        /// </summary>
        public int StoredTimeMomentCount
        {
            get => _storedTimeMomentCount;
            private set
            {
                // Skipping equal values avoids repeated notifications and repeated CanExecute
                // queries.
                if (_storedTimeMomentCount == value)
                    return;

                _storedTimeMomentCount = value;
                // Raising IsReadyForSave is what makes the save command's ObservesProperty
                // re-evaluate CanExecute.
                RaisePropertyChanged(nameof(IsReadyForSave));
                RaisePropertyChanged(nameof(StoredTimeMomentCount));
            }
        }

        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Reads the method ID and the 3D flag from the navigation parameters.
            _associatedMethodId = NavigationPropertyNames.GetMethodId(navigationContext, out var mode, out _, out _is3D);

            if (_associatedMethodId == null)
                throw new InvalidOperationException("Logic error - method ID must be assigned.");

            try
            {
                // The panels need the ID and 3D flag before activation, since ActivateAllAsync
                // runs with whatever values are set here.
                foreach (var viewModel in ActivatableViewModels)
                {
                    viewModel.MethodId = _associatedMethodId;
                    viewModel.Is3D = _is3D;
                }

                await ActivatableViewModels.ActivateAllAsync();
            }
            catch (Exception ex)
            {
                // An activation failure is logged and shown in a dialog rather than rethrown,
                // because this async void handler has no caller to catch it.
                await Log.DialogTaskExceptionAsync(ex, _dialogService, Strings.OpenDynamicRecorderFailed);
            }
            finally
            {
                // This runs even when activation failed, so the default leave reason and the
                // notification subscription are always in place once the page is shown.
                _navigationReason = NavigationFromReason.CloseRecorder;
                EventNotifier.SubscribeUi<DynamicRecorderNotification>(OnRecorderNotification);
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        /// <summary>
        /// Call <see cref="IUiWorkflowManager.CloseDynamicRecorderAsync"/>.
        /// </summary>
        public async void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Unsubscribing first stops notifications from changing the count while the panels are
            // being released.
            EventNotifier.Unsubscribe<DynamicRecorderNotification>(OnRecorderNotification);
            try
            {
                await ReleaseAsync();

                // Only OpenPostProcess and OpenRealtime trigger a follow-up. CloseRecorder just
                // releases.
                if (_navigationReason == NavigationFromReason.OpenPostProcess && _associatedMethodId != null)
                {
                    await _uiWorkflowManager.OpenMethodForPostProcessAsync(_associatedMethodId, null, _is3D);
                }

                if (_navigationReason == NavigationFromReason.OpenRealtime && _associatedMethodId != null)
                {
                    await _uiWorkflowManager.OpenMethodAsync(_associatedMethodId, _is3D);
                }
            }
            catch (Exception ex)
            {
                await Log.DialogTaskExceptionAsync(ex, _dialogService, Strings.CloseDynamicRecorderFailed);
            }

            // Reset after the try/catch, so the next visit starts with save disabled and no
            // method, even if release failed.
            StoredTimeMomentCount = 0;
            _associatedMethodId = null;
        }

        public async void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
        {
            // Leaving is refused while recording runs, and the caller is told not to continue.
            if (ToolsPanel.IsRecordingRunning)
            {
                await _dialogService.ShowInfo(Strings.DynamicRecordingInProgressTitle, Strings.DynamicRecordingInProgress);
                continuationCallback(false);
                return;
            }

            // Leaving for post-process is only set up after a save, so the pending-record question
            // is skipped in that case.
            if (IsReadyForSave && _navigationReason != NavigationFromReason.OpenPostProcess)
            {
                // The name offered here is built from the current time and is used as-is if the
                // user answers Yes.
                var newRecordName = DateTime.Now.ToCompactString(" ");
                var questionText = string.Format(Strings.DynamicRecording_SaveRecordQuestionFormat, newRecordName);
                var settings = new QuestionDialogSettings { ShowTriState = true };
                var questionResult = await _dialogService.ShowQuestion(Strings.DynamicRecordIsPending, questionText, settings);

                switch (questionResult)
                {
                    case DialogResult.No:
                        continuationCallback(false);
                        break;

                    case DialogResult.Yes:
                        // Passing true suppresses the post-process question, since the page is
                        // already being left.
                        await SaveRecordAsync(newRecordName, true);
                        continuationCallback(true);
                        break;

                    // Cancel is the third choice of the tri-state dialog: leave without saving
                    // and discard the pending record.
                    case DialogResult.Cancel:
                        continuationCallback(true);
                        break;

                    default:
                        throw new ArgumentOutOfRangeException(nameof(questionResult), "Only Yes/No or Cancel is expected.");
                }
            }
            else
            {
                continuationCallback(true);
            }
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Deactivates every panel and then closes the recorder. The finally block clears each
        /// panel's MethodId and Is3D even if either await throws, and the exception still
        /// propagates to the caller.
        /// </summary>
        private async Task ReleaseAsync()
        {
            try
            {
                await ActivatableViewModels.DeactivateAllAsync();
                await _uiWorkflowManager.CloseDynamicRecorderAsync();
            }
            finally
            {
                foreach (var viewModel in ActivatableViewModels)
                {
                    viewModel.MethodId = null;
                    viewModel.Is3D = false;
                }
            }
        }

        private async void OnAppClosing(IDeferralSource deferralSource)
        {
            // Holding the deferral until the method returns keeps application shutdown waiting for
            // the release.
            using var deferral = deferralSource.GetDeferral();
            try
            {
                // Release runs only if the first panel is still active, so closing the app after
                // leaving the page does not release twice.
                if (ActivatableViewModels.First().IsActivated)
                {
                    await ReleaseAsync();
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged here, because no dialog can follow during shutdown.
                Log.Error("Release failed.", ex);
            }
        }

        private async Task SaveRecordAsync(string? recordName, bool isClosingDynamicRecorder)
        {
            if (_associatedMethodId == null)
                throw new InvalidOperationException("Logic error - method ID must be assigned.");

            // The progress dialog gets this source, so cancelling the dialog cancels the save
            // request.
            using var cts = new System.Threading.CancellationTokenSource();

            var range = RecordRangeSelector.SelectedRange;

            // Disposing the progress dialog closes it once the save finishes or throws.
            using (var progressDialog = _dialogService.ShowProgressDialog(CommonStrings.Saving, isIndeterminate: false, cts))
            {
                await _mediator.Send(new SaveDynamicRecord(_associatedMethodId, recordName, _is3D, range, progressDialog), cts.Token);
            }


            // No post-process question is asked when the page is closing or the PostProcess
            // feature is not licensed.
            if (isClosingDynamicRecorder || !_licenseManager.IsFeatureAvailable(Feature.PostProcess))
            {
                return;
            }

            var postProcessQuestion = await _dialogService.ShowQuestion(Strings.PostProcessDynamicRecordTitle, Strings.PostProcessRecodQuestion);

            if (postProcessQuestion.IsAffirmative())
            {
                // An affirmative answer sets the leave reason to OpenPostProcess and navigates
                // away, and OnNavigatedFrom then opens post-processing.
                PostProcessData();
            }
        }

        /// <summary>
        /// Notifications arrive through a synchronous callback, so the async work is
        /// fire-and-forget with its exceptions logged.
        /// </summary>
        private void OnRecorderNotification(DynamicRecorderNotification ntx)
        {
            OnRecorderNotificationAsync(ntx).WithLogger(Log);
        }

        private async Task OnRecorderNotificationAsync(DynamicRecorderNotification ntx)
        {
            // For example, a running recorder sets the count to 0 and disables save. After it
            // stops, the count is queried, say 120, which enables save once a range is selected.
            var storedTimeMomentCount = ntx.IsRunning
                ? 0 // Reset the number of stored time moments when dynamic recording is running.
                : await _mediator.Send(new GetDynamicStoredTimeMomentCount());

            StoredTimeMomentCount = storedTimeMomentCount;
        }

        private void RecordRangeSelectorOnSelectedValueChanged(object? sender, int index)
        {
            // A negative index is ignored and not passed to the camera panel.
            if (index >= 0)
            {
                CameraPanel.ShowImages(index).WithLogger(Log);
            }
        }

        /// <summary>
        /// Navigation here targets the home page. The realtime reopen happens later in
        /// OnNavigatedFrom, driven by the reason set here.
        /// </summary>
        private void OnNavigateBack()
        {
            if (_associatedMethodId == null)
                return;

            _navigationReason = NavigationFromReason.OpenRealtime;
            _regionManager.RequestNavigate("MainContent", MainContentNames.HomePage);
        }

        /// <summary>
        /// Same navigation as OnNavigateBack. Only the stored reason differs, which makes
        /// OnNavigatedFrom open post-processing instead.
        /// </summary>
        private void PostProcessData()
        {
            if (_associatedMethodId == null)
                return;

            _navigationReason = NavigationFromReason.OpenPostProcess;
            _regionManager.RequestNavigate("MainContent", MainContentNames.HomePage);
        }

        private async Task OnSaveRecordAsync()
        {
            if (_associatedMethodId == null)
                throw new InvalidOperationException("Logic error - method must be specified.");

            // Loads the method's offline file info to collect the names of records that already
            // exist.
            var query = new GetOfflineMethodFileInfo(_associatedMethodId, _is3D, false, true);
            var fileInfo = await _mediator.Send(query);
            var existingRecordNames = new List<string>(fileInfo.Records.Select(r => r.Name));

            var defaultName = DateTime.Now.ToCompactString(" ");
            // The dialog receives a time-based default name and the existing record names.
            var dialogVm = new SaveRecordDialogViewModel(defaultName, existingRecordNames);

            // A negative dialog result ends the command without saving.
            if ((await _dialogService.ShowCustomDialog(dialogVm)).IsNegative())
            {
                return;
            }

            // Passing false lets SaveRecordAsync go on to ask about post-processing.
            await SaveRecordAsync(dialogVm.RecordName, false);
        }

        private static readonly ILogger Log = LogManager.GetLogger(typeof(DynamicRecorderPageViewModel));

        /// <summary>
        /// Tells OnNavigatedFrom what to open after the recorder is released.
        /// </summary>
        private enum NavigationFromReason
        {
            CloseRecorder,
            OpenRealtime,
            OpenPostProcess,
        }
    }
}
