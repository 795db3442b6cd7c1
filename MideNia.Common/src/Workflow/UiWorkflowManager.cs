/*
 * Bridges UI-facing API calls and application notifications. Public methods send MediatR requests,
 * and the handlers registered in SubscribeEvents react to the resulting notifications by
 * navigating the main content region and closing progress dialogs. For method opening and for
 * dynamic and high-speed recorder initialization, a dialog is shown before the request and stored
 * in a field. That dialog is then disposed in the catch block if the request throws, or by the
 * matching notification handler on success. Calibration bar detection and remote video saving use
 * the same field pattern, but both their start and end arrive as notifications.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Privenex.Application.Requests.Accounts.Queries;
using Privenex.Application.Requests.Calibration.Notifications;
using Privenex.Application.Requests.Devices.Notifications;
using Privenex.Application.Requests.HighSpeed.Commands;
using Privenex.Application.Requests.Measurement.Commands;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Application.Requests.Methods.Notifications;
using Privenex.Application.Requests.PostProcessMeasurement.Commands;
using Privenex.Infrastructure;
using MideNia.Common.Resources;
using Privenex.WpfUtils;
using Privenex.WpfUtils.Tasks;
using JetBrains.Annotations;
using MediatR;
using Prism.Regions;
using Utils.Logger;
using Utils.Wpf.Interfaces.Dialogs;
using Utils.Wpf.Ui.Dialogs;
using IDialogService = Utils.Wpf.Ui.Dialogs.IDialogService;

namespace MideNia.Common.Workflow;

/// <inheritdoc cref="IUiWorkflowManager"/>
public class UiWorkflowManager : IUiWorkflowManager
{
    /// <summary>
    /// Static logger handed to WithLogger for the tasks that handlers start without awaiting.
    /// </summary>
    private static readonly ILogger Log = LogManager.GetLogger(typeof(UiWorkflowManager));
    private readonly IRegionManager _regionManager;
    private readonly IMediator _mediator;
    private readonly IDialogService _dialogService;
    /// <summary>
    /// Each of these fields holds the progress dialog of one pending operation, set when it starts
    /// and reset to null once disposed; null means nothing of that kind is pending.
    /// </summary>
    private IProgressDialog _openMethodProgressDialog;
    private IProgressDialog _openDynamicRecorderProgressDialog;
    private IProgressDialog _openHighSpeedRecorderProgressDialog;
    private IProgressDialog _calibrationBarDetectionProgressDialog;
    private IProgressDialog _remoteSaveVideoProgressDialog;

    /// <summary>
    /// Initializes a new instance of the <see cref="UiWorkflowManager"/> class.
    /// </summary>
    public UiWorkflowManager(IRegionManager regionManager, IMediator mediator, IDialogService dialogService)
    {
        // The constructor rejects null dependencies at once rather than failing later inside a
        // handler.
        _regionManager = regionManager ?? throw new ArgumentNullException(nameof(regionManager));
        _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
    }

    /// <inheritdoc />
    public void SubscribeEvents()
    {
        // Each subscription pairs a notification type with a private handler; without this call no
        // navigation follows the open and initialize requests, and their progress dialogs are
        // never closed.
        EventNotifier.SubscribeUi<MethodRealTimeOpenedNotification>(OnMethodOpened);
        EventNotifier.SubscribeUi<MethodPostProcessOpenedNotification>(OnPostProcessMethodOpened);
        EventNotifier.SubscribeUi<OfflineMethodResultsOpenedNotification>(OnOfflineMethodResultsOpened);
        EventNotifier.SubscribeUi<MethodFailedToOpenRemotelyNotification>(OnMethodFailedToOpenRemotely);
        EventNotifier.SubscribeUi<CalibrationBarDetectionStartingNotification>(OnCalibrationBarDetectionStarting);
        EventNotifier.SubscribeUi<CalibrationBarDetectionFinishedNotification>(OnCalibrationBarDetectionFinished);
        EventNotifier.SubscribeUi<RemoteSaveVideoStarting>(OnRemoteSaveVideoStarting);
        EventNotifier.SubscribeUi<RemoteSaveVideoFinished>(OnRemoteSaveVideoFinished);
        EventNotifier.SubscribeUi<DynamicRecorderInitializedNotification>(OnDynamicRecorderInitialized);
        EventNotifier.SubscribeUi<HighSpeedRecorderInitializedNotification>(OnHighSpeedRecorderInitialized);

        EventNotifier.SubscribeUi<PerformDetailCameraAlignmentNotification>(OnPerformDetailCameraAlignment);
    }

    #region API command handlers
    
    /// <inheritdoc />
    public async Task NavigateToStartPageAsync(bool isFirstRun)
    {
        bool isAdminLoggedIn = await _mediator.Send(new IsAdminLoggedIn()).ConfigureAwait(true);
        // Device selection is chosen only when both flags hold: a first run with an admin logged
        // in gives DeviceSelectionPage, while a first run without an admin, or any later run,
        // gives HomePage.
        string startPage = (isFirstRun && isAdminLoggedIn) ? MainContentNames.DeviceSelectionPage : MainContentNames.HomePage;
        _regionManager.RequestNavigate(RegionNames.MainContent, startPage);
    }

    /// <inheritdoc />
    public async Task OpenMethodAsync(string methodName, bool is3dMethod)
    {
        string title = string.Format(Strings.OpeningMethod, methodName);
        // The dialog is not disposed on success; OnMethodOpenedAsync closes it when
        // MethodRealTimeOpenedNotification arrives, so the field must stay set after this method
        // returns.
        _openMethodProgressDialog = _dialogService.ShowProgressDialog(title, true);
        try
        {
            // ConfigureAwait(true) keeps the catch block on the captured context, where the dialog
            // was created.
            await _mediator.Send(new OpenMethodCommand(methodName, is3dMethod, null, null)).ConfigureAwait(true);
        }
        catch (Exception)
        {
            // On failure no notification will close the dialog, so it is disposed and cleared here
            // before the exception is rethrown unchanged.
            _openMethodProgressDialog.Dispose();
            _openMethodProgressDialog = null;

            throw;
        }
    }

    /// <inheritdoc />
    public async Task OpenMethodForPostProcessAsync(string methodName, string initialRecordName, bool is3dMethod)
    {
        // No progress dialog is shown for post-processing; OnPostProcessMethodOpened performs the
        // navigation when its notification arrives.
        await _mediator.Send(new OpenMethodForPostProcessCommand(methodName, initialRecordName, is3dMethod)).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task OpenOfflineMethodResultsAsync(string methodName, string recordName, string resultsName, bool is3dMethod)
    {
        await _mediator.Send(new OpenOfflineMethodResultsCommand(methodName, recordName, resultsName, is3dMethod)).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task OpenDynamicRecorderForMethodAsync(string methodId, bool is3D)
    {
        string title = string.Format(Strings.OpeningDynamicRecorderForMethod, methodId);
        // Same pattern as OpenMethodAsync, with OnDynamicRecorderInitialized closing the dialog on
        // success; that handler throws if this field is null.
        _openDynamicRecorderProgressDialog = _dialogService.ShowProgressDialog(title, true);
        try
        {
            await _mediator.Send(new InitializeDynamicRecorder(methodId, is3D)).ConfigureAwait(true);
        }
        catch (Exception)
        {
            _openDynamicRecorderProgressDialog.Dispose();
            _openDynamicRecorderProgressDialog = null;

            throw;
        }
    }

    /// <inheritdoc />
    public async Task OpenHighSpeedRecorderForMethodAsync(string methodId, bool is3D)
    {
        string title = string.Format(Strings.OpeningHighSpeedRecorderForMethod, methodId);
        // Mirrors the dynamic recorder path; OnHighSpeedRecorderInitialized disposes this dialog
        // and navigates to the high-speed recorder page.
        _openHighSpeedRecorderProgressDialog = _dialogService.ShowProgressDialog(title, true);
        try
        {
            await _mediator.Send(new InitializeHighSpeedRecorder(methodId, is3D)).ConfigureAwait(true);
        }
        catch (Exception)
        {
            _openHighSpeedRecorderProgressDialog.Dispose();
            _openHighSpeedRecorderProgressDialog = null;

            throw;
        }
    }

    /// <inheritdoc />
    public async Task CloseCurrentMethodAsync(string methodId)
    {
        // The close and measurement methods only forward a request and await it, with no dialog or
        // navigation of their own.
        await _mediator.Send(new CloseMethodCommand(methodId)).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task CloseCurrentPostProcessMethodAsync(string methodId)
    {
        await _mediator.Send(new ClosePostProcessMethodCommand(methodId)).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task CloseDynamicRecorderAsync()
    {
        await _mediator.Send(new ReleaseDynamicRecorder()).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task CloseHighSpeedRecorderAsync()
    {
        await _mediator.Send(new ReleaseHighSpeedRecorder()).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task StartMeasurementAsync()
    {
        await _mediator.Send(new StartMeasurement()).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task PauseMeasurementAsync()
    {
        await _mediator.Send(new PauseMeasurement()).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task ResumeMeasurementAsync()
    {
        await _mediator.Send(new ResumeMeasurement()).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task StopMeasurementAsync()
    {
        await _mediator.Send(new StopMeasurement()).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task StartOfflineMeasurementAsync()
    {
        await _mediator.Send(new StartOfflineMeasurement()).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task StopOfflineMeasurementAsync()
    {
        await _mediator.Send(new StopOfflineMeasurement()).ConfigureAwait(false);
    }

    /// <summary>
    /// Private because it is started only from OnOfflineMethodResultsOpened, not exposed as an API
    /// command.
    /// </summary>
    private async Task StartResultsImportAsync()
    {
        await _mediator.Send(new StartResultsImport()).ConfigureAwait(false);
    }

    #endregion

    #region Event handlers

    private void OnMethodOpened(MethodRealTimeOpenedNotification ntx)
    {
        // Notification handlers return void, so the async work is started and its task passed to
        // WithLogger instead of being awaited.
        OnMethodOpenedAsync(ntx).WithLogger(Log); // ignore fork completion
    }

    private async Task OnMethodOpenedAsync(MethodRealTimeOpenedNotification ntx)
    {
        // Null-conditional because this notification can arrive without a pending OpenMethodAsync
        // call, which leaves the field null.
        _openMethodProgressDialog?.Dispose();
        _openMethodProgressDialog = null;

        // Awaited first so the device and camera warnings are handled before navigation to the
        // measurement page is requested.
        await ShowDeviceErrorsIfAnyAsync(ntx).ConfigureAwait(true);

        // The notification's read-only, 3D, probe reset and remote-opening flags pass straight
        // into the parameters; the second argument is null.
        NavigationParameters parameters = NavigationPropertyNames
            .CreateMethodParameters(ntx.MethodId, null, ntx.IsReadOnly, ntx.Is3D, ntx.ProbePositionReset, ntx.OpenedRemotely);
        _regionManager.RequestNavigate(RegionNames.MainContent, MainContentNames.MeasurementPage, parameters);
    }

    private void OnPostProcessMethodOpened(MethodPostProcessOpenedNotification ntx)
    {
        // Unlike the real-time path, the third argument is fixed to true rather than taken from
        // the notification.
        NavigationParameters parameters = NavigationPropertyNames
            .CreateMethodParameters(ntx.MethodId, null, true, ntx.Is3D, ntx.ProbePositionReset, ntx.OpenedRemotely);
        _regionManager.RequestNavigate(RegionNames.MainContent, MainContentNames.PostProcessEntryPage, parameters);
    }

    private void OnOfflineMethodResultsOpened(OfflineMethodResultsOpenedNotification ntx)
    {
        // The last two flags are fixed to false here, unlike the post-process path, which forwards
        // them from the notification.
        NavigationParameters parameters = NavigationPropertyNames
            .CreateMethodParameters(ntx.MethodId, null, true, ntx.Is3D, false, false);
        _regionManager.RequestNavigate(RegionNames.MainContent, MainContentNames.PostProcessEvaluationPage, parameters);

        // The results import starts after navigation is requested and is not awaited, so this
        // handler returns at once.
        StartResultsImportAsync().WithLogger(Log); // ignore fork completion
    }

    private void OnMethodFailedToOpenRemotely(MethodFailedToOpenRemotelyNotification ntx)
    {
        // A failed remote open falls back to the method main page with no parameters and no
        // dialog.
        _regionManager.RequestNavigate(RegionNames.MainContent, MainContentNames.MethodMainPage);
    }

    private void OnCalibrationBarDetectionStarting(CalibrationBarDetectionStartingNotification ntx)
    {
        // The navigation to the home page, where the check runs, is marked as an API request.
        NavigationParameters parameters = NavigationPropertyNames.WithApiNavigationRequest(new NavigationParameters(), isApiNavigationRequest: true);
        _regionManager.RequestNavigate(RegionNames.MainContent, MainContentNames.HomePage, parameters);

        string title = string.Format(Strings.CheckCalibrationFormat, ntx.CalibrationId);
        // Kept open until OnCalibrationBarDetectionFinished disposes it.
        _calibrationBarDetectionProgressDialog = _dialogService.ShowProgressDialog(title, true);
    }

    private void OnCalibrationBarDetectionFinished(CalibrationBarDetectionFinishedNotification ntx)
    {
        // A finished notification without a matching starting one throws InvalidOperationException
        // from inside the handler.
        if (_calibrationBarDetectionProgressDialog == null)
            throw new InvalidOperationException("Calibration bar detection is not in progress.");

        _calibrationBarDetectionProgressDialog.Dispose();
        _calibrationBarDetectionProgressDialog = null;
    }

    private void OnRemoteSaveVideoStarting(RemoteSaveVideoStarting ntx)
    {
        // Uses a fixed title, unlike the other dialogs, and stays open until
        // OnRemoteSaveVideoFinished.
        _remoteSaveVideoProgressDialog = _dialogService.ShowProgressDialog(Strings.SavingVideo, true);
    }

    private void OnRemoteSaveVideoFinished(RemoteSaveVideoFinished ntx)
    {
        if (_remoteSaveVideoProgressDialog == null)
            throw new InvalidOperationException("Remote video saving is not in progress.");

        _remoteSaveVideoProgressDialog.Dispose();
        _remoteSaveVideoProgressDialog = null;
    }

    private void OnDynamicRecorderInitialized(DynamicRecorderInitializedNotification ntx)
    {
        // Unlike OnMethodOpenedAsync, this handler requires the dialog from
        // OpenDynamicRecorderForMethodAsync and throws when the notification arrives without it.
        if (_openDynamicRecorderProgressDialog == null)
            throw new InvalidOperationException("Dynamic recorder initialization is not in progress.");

        _openDynamicRecorderProgressDialog.Dispose();
        _openDynamicRecorderProgressDialog = null;

        // Opens the recorder page with the third flag true and the last two false; the high-speed
        // recorder handler below does the same.
        NavigationParameters parameters = NavigationPropertyNames
            .CreateMethodParameters(ntx.MethodId, null, true, ntx.Is3D, false, false);
        _regionManager.RequestNavigate(RegionNames.MainContent, MainContentNames.DynamicRecorderPage, parameters);
    }

    private void OnHighSpeedRecorderInitialized(HighSpeedRecorderInitializedNotification ntx)
    {
        if (_openHighSpeedRecorderProgressDialog == null)
            throw new InvalidOperationException("High-speed recorder initialization is not in progress.");

        _openHighSpeedRecorderProgressDialog.Dispose();
        _openHighSpeedRecorderProgressDialog = null;

        NavigationParameters parameters = NavigationPropertyNames
            .CreateMethodParameters(ntx.MethodId, null, true, ntx.Is3D, false, false);
        _regionManager.RequestNavigate(RegionNames.MainContent, MainContentNames.HighSpeedRecorderPage, parameters);
    }

    #endregion

    #region UI Events

    private void OnPerformDetailCameraAlignment(PerformDetailCameraAlignmentNotification ntx)
    {
        // Builds calibration parameters with false as the second argument, then marks them as an
        // API navigation request, the same flag the calibration check sets when it navigates home.
        NavigationParameters parameters = NavigationPropertyNames
            .CreateCalibrationParameters(ntx.CalibrationId, false)
            .WithApiNavigationRequest(isApiNavigationRequest: true);
        _regionManager.RequestNavigate(RegionNames.MainContent, MainContentNames.DetailCameraAlignmentPage, parameters);
    }

    #endregion

    #region Helpers

    private async Task ShowDeviceErrorsIfAnyAsync(MethodRealTimeOpenedNotification ntx)
    {
        // Example: with errors "e1" and "e2", the message is the header, one empty line, then "e1"
        // and "e2" on separate lines.
        if (ntx.InputDeviceErrors.Any())
        {
            string message = Strings.FailedToStartInputDevices + Environment.NewLine + Environment.NewLine
                + string.Join(Environment.NewLine, ntx.InputDeviceErrors);

            await _dialogService.ShowInfo(Strings.Warning, message).ConfigureAwait(true);
        }

        // Checked independently, so when both kinds of error exist two info dialogs are shown,
        // device errors first; a null or empty sync error shows nothing.
        if (!string.IsNullOrEmpty(ntx.CameraSyncError))
        {
            string message = Strings.FailedToEnableCameraSynchronization + Environment.NewLine + Environment.NewLine + ntx.CameraSyncError;

            await _dialogService.ShowInfo(Strings.Warning, message).ConfigureAwait(true);
        }
    }

    #endregion
}
