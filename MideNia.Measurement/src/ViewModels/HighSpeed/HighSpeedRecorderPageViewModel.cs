/*
 * Drives a high-speed recorder page. On navigation in, it gives the method id and 3D flag to four
 * child panels, activates them, reads the recorded image count through the mediator, and
 * subscribes to recorder and image-source notifications that keep the count current. Saving asks
 * for a name, sends SaveHighSpeedRecord behind a cancellable progress dialog, and may then offer
 * post-processing. Leaving the page may prompt to save first. It then deactivates the panels and
 * closes the recorder, and only after that opens a realtime or post-process method, based on the
 * reason set by the navigate-back or post-process paths.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Privenex.Application.Requests.HighSpeed.Commands;
using Privenex.Application.Requests.HighSpeed.Notifications;
using Privenex.Application.Requests.HighSpeed.Queries;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Infrastructure;
using MideNia.Measurement.Resources;
using MideNia.Common.Commands;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Measurement.ViewModels;
using MideNia.Common.Workflow;
using Privenex.WpfUtils;
using Privenex.WpfUtils.Tasks;
using GalriNor.Types.Geometry;
using MediatR;
using Nito.AsyncEx;
using Prism.Commands;
using Prism.Regions;
using Sentinel.Licensing;
using Utils.Common.Extensions;
using Utils.Logger;
using Utils.Wpf.Interfaces.Dialogs;
using Utils.Wpf.Ui.Dialogs;
using IDialogService = Utils.Wpf.Ui.Dialogs.IDialogService;
using Utils.Wpf.Ui.Dialogs.ViewModels;

namespace MideNia.Measurement.ViewModels.HighSpeed;

public class HighSpeedRecorderPageViewModel : IHighSpeedRecorderPageViewModel, INotifyPropertyChanged
{
    private readonly IDialogService _dialogService;
    private readonly ILicenseManager _licenseManager;
    private readonly IMediator _mediator;
    private readonly IRegionManager _regionManager;
    private readonly IUiWorkflowManager _uiWorkflowManager;

    private readonly IHighSpeedToolsPanelViewModel _toolsPanel;
    private readonly IHighSpeedRecordRangeSelectorViewModel _recordRangeSelector;
    private readonly IHighSpeedCameraPanelViewModel _cameraPanel;
    private readonly IHighSpeedStorageControlPanelViewModel _storageControlPanel;

    /// <summary>
    /// Taken from the navigation context in OnNavigatedTo and cleared in OnNavigatedFrom; the save
    /// and navigation methods check it for null before acting.
    /// </summary>
    private string? _associatedMethodId;
    private bool _is3D;

    private int _storedFrameCount;

    /// <summary>
    /// Set only after a save with image memory selected; cleared by recorder notifications and on
    /// leaving. It suppresses the pending-record question in ConfirmNavigationRequest.
    /// </summary>
    private bool _isRecordSaved;

    /// <summary>
    /// Reset to CloseRecorder on every navigation in; OnNavigateBack and PostProcessData overwrite
    /// it just before requesting navigation, so OnNavigatedFrom knows which method, if any, to open
    /// after release.
    /// </summary>
    private NavigationFromReason _navigationReason;

    public HighSpeedRecorderPageViewModel(IDialogService dialogService, ILicenseManager licenseManager,
        IMediator mediator, IRegionManager regionManager, IUiWorkflowManager uiWorkflowManager,
        IHighSpeedToolsPanelViewModel toolsPanel, IHighSpeedRecordRangeSelectorViewModel recordRangeSelector,
        IHighSpeedCameraPanelViewModel cameraPanel, IHighSpeedStorageControlPanelViewModel storageControlPanel,
        IApplicationCommands appCommands)
    {
        _dialogService = dialogService;
        _licenseManager = licenseManager;
        _mediator = mediator;
        _regionManager = regionManager;
        _uiWorkflowManager = uiWorkflowManager;

        _toolsPanel = toolsPanel;
        _recordRangeSelector = recordRangeSelector;
        _cameraPanel = cameraPanel;
        _storageControlPanel = storageControlPanel;

        NavigateBackCommand = new DelegateCommand(OnNavigateBack);
        // Execution starts OnSaveRecordAsync without awaiting it and logs failures;
        // ObservesProperty re-queries CanExecute whenever a CanSaveRecord change is raised, which
        // the StoredTimeMomentCount setter does.
        SaveRecordCommand = new DelegateCommand(
            () => { OnSaveRecordAsync().WithLogger(Log); },
            () => CanSaveRecord).ObservesProperty(() => CanSaveRecord);

        // Hooks into the application-wide closing command so an active recorder is released before
        // the app exits.
        var cmd = new DelegateCommand<IDeferralSource>(OnAppClosing);
        appCommands.AppClosingCommand.RegisterCommand(cmd);

        // Each non-negative index chosen in the range selector is shown as images in the camera
        // panel.
        _recordRangeSelector.SelectedValueChanged += RecordRangeSelectorOnSelectedValueChanged;
    }



    private static readonly ILogger Log = LogManager.GetLogger(typeof(HighSpeedRecorderPageViewModel));

    public event PropertyChangedEventHandler? PropertyChanged;

    public IRecorderToolsPanelViewModel ToolsPanel => _toolsPanel;
    public IRecorderRangeSelectorViewModel RecordRangeSelector => _recordRangeSelector;
    public IRecorderCameraPanelViewModel CameraPanel => _cameraPanel;
    public IRecorderStorageControlPanelViewModel StorageControlPanel => _storageControlPanel;

    /// <summary>
    /// Builds a new array on every access. The order matters: OnAppClosing checks only the first
    /// entry, the tools panel, to decide whether a release is needed.
    /// </summary>
    private IReadOnlyList<IMethodSpecificViewModel> ActivatableViewModels => new IMethodSpecificViewModel[]
    {
        ToolsPanel, RecordRangeSelector, CameraPanel, StorageControlPanel
    };

    public ICommand NavigateBackCommand { get; }
    public ICommand SaveRecordCommand { get; }

    /// <summary>
    /// True only with at least one stored time moment and a non-empty selected range, e.g. 0 stored
    /// moments disables saving whatever the range.
    /// </summary>
    private bool CanSaveRecord => StoredTimeMomentCount > 0 &&
                                  RecordRangeSelector.SelectedRange != IntegerRange.Empty;

    public int StoredTimeMomentCount
    {
        get => _storedFrameCount;
        // Equal values raise nothing; a real change raises CanSaveRecord so the save command
        // re-evaluates, then the count itself.
        private set
        {
            if (_storedFrameCount == value) return;

            _storedFrameCount = value;
            OnPropertyChanged(nameof(CanSaveRecord));
            OnPropertyChanged(nameof(StoredTimeMomentCount));
        }
    }

    public async void OnNavigatedTo(NavigationContext navigationContext)
    {
        // The id is required; a missing one throws before the try block, so it is not reported
        // through the failure dialog.
        _associatedMethodId = NavigationPropertyNames.GetMethodId(navigationContext, out _, out _, out _is3D);
        if (_associatedMethodId == null) throw new InvalidOperationException("Logic error - method ID must be assigned.");

        try
        {
            // Panels receive the method id and 3D flag before activation so they activate for the
            // right method.
            foreach (var vm in ActivatableViewModels)
            {
                vm.MethodId = _associatedMethodId;
                vm.Is3D = _is3D;
            }

            await ActivatableViewModels.ActivateAllAsync();

            StoredTimeMomentCount = await _mediator.Send(new GetHighSpeedRecordedImageCount());
        }
        catch (Exception e)
        {
            await Log.DialogTaskExceptionAsync(e, _dialogService, Strings.OpenHighSpeedRecorderFailed);
        }
        finally
        {
            // Runs even when activation failed, so the reason is reset and the subscriptions exist
            // for OnNavigatedFrom to remove.
            _navigationReason = NavigationFromReason.CloseRecorder;

            EventNotifier.SubscribeUi<HighSpeedRecorderNotification>(OnRecorderNotification);
            EventNotifier.SubscribeUi<HighSpeedImageSourceChangedNotification>(OnImageSourceChangedNotification);
        }
    }

    public bool IsNavigationTarget(NavigationContext navigationContext) => true;

    public async void OnNavigatedFrom(NavigationContext navigationContext)
    {
        // Unsubscribing first stops notifications from changing the count while the panels are
        // being released.
        EventNotifier.Unsubscribe<HighSpeedRecorderNotification>(OnRecorderNotification);
        EventNotifier.Unsubscribe<HighSpeedImageSourceChangedNotification>(OnImageSourceChangedNotification);

        try
        {
            await ReleaseAsync();

            // After release recorders related models are closed. We can open post process method.
            if (_navigationReason == NavigationFromReason.OpenPostProcess && _associatedMethodId != null)
                await _uiWorkflowManager.OpenMethodForPostProcessAsync(_associatedMethodId, null, _is3D);

            // After release recorders related models are closed. We can open realtime method.
            if (_navigationReason == NavigationFromReason.OpenRealtime && _associatedMethodId != null)
                await _uiWorkflowManager.OpenMethodAsync(_associatedMethodId, _is3D);
        }
        catch (Exception e)
        {
            await Log.DialogTaskExceptionAsync(e, _dialogService, Strings.CloseHighSpeedRecorderFailed);
        }

        // Page state is cleared whether or not release and the follow-up method opening succeeded.
        StoredTimeMomentCount = 0;
        _associatedMethodId = null;
        _isRecordSaved = false;
    }

    public async void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
    {
        // An active recording blocks navigation after telling the user why.
        if (ToolsPanel.IsRecordingRunning)
        {
            await _dialogService.ShowInfo(Strings.DynamicRecordingInProgressTitle,
                Strings.HighSpeedRecordingInProgress);
            continuationCallback(false); // Abort navigation.
            return;
        }

        // Asks only when there is something savable that was neither saved here nor reported as
        // stored by the storage panel.
        if (CanSaveRecord && !_isRecordSaved && !_storageControlPanel.IsRecordStored)
        {
            // The proposed name is the current time; it appears in the question and is reused as
            // the record name on Yes.
            var newRecordName = DateTime.Now.ToCompactString(" ");
            var formattedMsg = string.Format(Strings.DynamicRecording_SaveRecordQuestionFormat, newRecordName);
            var dlgSettings = new QuestionDialogSettings { ShowTriState = true };
            var questionResult =
                await _dialogService.ShowQuestion(Strings.DynamicRecordIsPending, formattedMsg, dlgSettings);

            switch (questionResult)
            {
                case DialogResult.Cancel:
                    continuationCallback(false); // Abort navigation.
                    break;
                // The tri-state dialog maps "save" to Yes; the record is saved under
                // the proposed timestamp name with the closing flag set, so no post-process
                // question is asked while leaving.
                case DialogResult.Yes:
                    await SaveRecordAsync(newRecordName, true);
                    continuationCallback(true); // Continue navigation.
                    break;
                case DialogResult.No:
                    continuationCallback(true); // Continue navigation.
                    break;
                // Any result other than Yes, No or Cancel throws.
                default:
                    throw new ArgumentOutOfRangeException(nameof(questionResult), "Only Yes/No or Cancel is expected.");
            }
        }
        else
        {
            continuationCallback(true);
        }
    }

    /// <summary>
    /// Deactivates the panels, then closes the recorder. The finally block clears each panel's id
    /// and 3D flag even if a step throws, and the exception still reaches the caller.
    /// </summary>
    private async Task ReleaseAsync()
    {
        try
        {
            await ActivatableViewModels.DeactivateAllAsync();
            await _uiWorkflowManager.CloseHighSpeedRecorderAsync();
        }
        finally
        {
            foreach (var vm in ActivatableViewModels)
            {
                vm.MethodId = null;
                vm.Is3D = false;
            }
        }
    }

    private async void OnAppClosing(IDeferralSource deferralSource)
    {
        // The deferral is held until release finishes, so closing waits for it.
        using (deferralSource.GetDeferral())
        {
            try
            {
                if (ActivatableViewModels.First().IsActivated) await ReleaseAsync();
            }
            catch (Exception e)
            {
                // Failures are only logged, so closing can go on.
                Log.Error("Release failed.", e);
            }
        }
    }

    private async Task SaveRecordAsync(string recordName, bool isClosingHighSpeedRecorder)
    {
        if (_associatedMethodId == null)
            throw new InvalidOperationException("Logic error - method ID must be assigned.");

        // The token source goes to the progress dialog so cancelling there can cancel the mediator
        // request; it is disposed in finally.
        var cts = new CancellationTokenSource();
        try
        {
            // The range is read once, before the progress dialog opens, and sent with the save
            // request.
            var range = RecordRangeSelector.SelectedRange;
            using (var progressDialog = _dialogService.ShowProgressDialog(MideNia.Common.Resources.Strings.Saving, cts: cts))
            {
                await _mediator.Send(
                    new SaveHighSpeedRecord(_associatedMethodId, recordName, _is3D, range, progressDialog),
                    cts.Token);
            }

            // Only a save made with image memory selected counts as saved for the navigation
            // prompt.
            if (_storageControlPanel.IsImageMemorySelected)
                _isRecordSaved = true;

            // No post-process question when saving while leaving the page, or when the
            // MeasurementAdvanced feature is unavailable.
            if (isClosingHighSpeedRecorder || !_licenseManager.IsFeatureAvailable(Feature.MeasurementAdvanced)) return;

            var ppConfirmationDialog = await _dialogService.ShowQuestion(Strings.PostProcessHighSpeedRecordTitle,
                Strings.PostProcessRecodQuestion);
            // An affirmative answer only requests navigation with the OpenPostProcess reason; the
            // method opens later in OnNavigatedFrom, after release.
            if (ppConfirmationDialog.IsAffirmative())
                PostProcessData();
        }
        finally
        {
            cts?.Dispose();
        }
    }

    private void OnRecorderNotification(HighSpeedRecorderNotification ntx)
    {
        OnRecorderNotificationAsync(ntx).WithLogger(Log);
    }

    private async Task OnRecorderNotificationAsync(HighSpeedRecorderNotification ntx)
    {
        // While recording the count is forced to 0, which disables saving; once stopped it is read
        // again. Either way the new recording is treated as unsaved.
        StoredTimeMomentCount = ntx.IsRunning ? 0 : await _mediator.Send(new GetHighSpeedRecordedImageCount());
        _isRecordSaved = false;
    }
    
    private void OnImageSourceChangedNotification(HighSpeedImageSourceChangedNotification ntx)
    {
        OnImageSourceChangedNotificationAsync().WithLogger(Log);
    }

    private async Task OnImageSourceChangedNotificationAsync()
    {
        // A changed image source can change how many images are stored, so the count is read
        // again.
        StoredTimeMomentCount = await _mediator.Send(new GetHighSpeedRecordedImageCount());
    }

    private void RecordRangeSelectorOnSelectedValueChanged(object? sender, int index)
    {
        // Negative indices are ignored.
        if (index >= 0) CameraPanel.ShowImages(index).WithLogger(Log);
    }

    private void OnNavigateBack()
    {
        if (_associatedMethodId == null) return;

        _navigationReason = NavigationFromReason.OpenRealtime;
        // Navigates MainContent to the home page; OnNavigatedFrom then releases the recorder and
        // opens the realtime method.
        _regionManager.RequestNavigate("MainContent", MainContentNames.HomePage);
    }

    private void PostProcessData()
    {
        if (_associatedMethodId == null) return;

        _navigationReason = NavigationFromReason.OpenPostProcess;
        _regionManager.RequestNavigate("MainContent", MainContentNames.HomePage);
    }

    private async Task OnSaveRecordAsync()
    {
        if (_associatedMethodId == null)
            throw new InvalidOperationException("Logic error - method must be specified.");

        // Reads the method's offline file info to get the record names already in use, which the
        // dialog receives with the proposed name.
        var infoQuery = new GetOfflineMethodFileInfo(_associatedMethodId, _is3D, false, true);
        var methodInfo = await _mediator.Send(infoQuery);
        var existingRecords = methodInfo.Records.Select(r => r.Name).ToList();

        var newRecordName = DateTime.Now.ToCompactString(" ");

        var dialogVm = new SaveRecordDialogViewModel(newRecordName, existingRecords);
        var result = await _dialogService.ShowCustomDialog(dialogVm);
        // A negative dialog result ends the save without sending anything.
        if (result.IsNegative()) return;

        // The name typed in the dialog is used, and because the closing flag is false the
        // post-process question may follow.
        await SaveRecordAsync(dialogVm.RecordName, false);
    }

    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Chosen before leaving the page; OnNavigatedFrom opens nothing further for CloseRecorder.
    /// </summary>
    private enum NavigationFromReason
    {
        CloseRecorder,
        OpenRealtime,
        OpenPostProcess
    }
}
