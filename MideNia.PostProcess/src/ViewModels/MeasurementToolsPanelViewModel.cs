/*
 * Backs a tools panel for one post-processing method, identified by MethodId, while its offline
 * measurement runs and after it stops. The constructor builds Prism commands whose enabled state
 * follows private flags such as IsMeasurementStopped, and weakly subscribes to a UI timer that
 * polls computation progress while the measurement runs. OnActivateAsync refreshes license,
 * file-association and record state through mediator queries and subscribes to measurement,
 * method-closed and 3D progress notifications. OnDeactivateAsync unsubscribes and may close the
 * method through the workflow manager. Most actions send mediator queries or commands keyed by
 * MethodId and use dialogs for confirmation and progress, and setters skip unchanged values while
 * also raising PropertyChanged for the computed properties that depend on them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Privenex.Application.Requests.Common.Dtos;
using Privenex.Application.Requests.Measurement;
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.Measurement.Notifications;
using Privenex.Application.Requests.Measurement.Queries;
using Privenex.Application.Requests.Methods;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Notifications;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Application.Requests.PostProcessMeasurement.Dtos;
using Privenex.Application.Requests.PostProcessMeasurement.Queries;
using Privenex.Infrastructure;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Dialogs.ViewModels;
using MideNia.Common.Measurement.ViewModels;
using MideNia.Common.Workflow;
using MideNia.PostProcess.Resources;
using Privenex.WpfUtils;
using Privenex.WpfUtils.Tasks;
using Prism.Commands;
using Prism.Regions;
using Sentinel.Licensing;
using Utils.Logger;
using Utils.Wpf.Interfaces.Dialogs;
using Utils.Wpf.Ui.Dialogs;
using IDialogService = Utils.Wpf.Ui.Dialogs.IDialogService;
using Utils.Wpf.Ui.Dialogs.ViewModels;
using CommonStrings = MideNia.Common.Resources.Strings;
using IMediator = MediatR.IMediator;

namespace MideNia.PostProcess.ViewModels
{
    /// <summary>
    /// MethodId must be set before activation, deactivation, export, saving, opening saved results
    /// or modify navigation, because those paths throw InvalidOperationException when it is null;
    /// OpenRealTimeMethod instead just returns.
    /// </summary>
    public class MeasurementToolsPanelViewModel : IMeasurementToolsPanelViewModel
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(MeasurementToolsPanelViewModel));
        private readonly IMediator _mediator;
        private readonly IUiWorkflowManager _uiWorkflowManager;
        private readonly IDialogService _dialogService;
        private readonly IRegionManager _regionManager;
        private readonly ILicenseManager _licenseManager;

        /// <summary>
        /// A non-null value makes IsMethodResultsOnly true, which hides the modify controls and the
        /// open-saved-results button.
        /// </summary>
        private string _selectedResults;
        /// <summary>
        /// Null until the first confirmed export; until then ExportDataAsync starts in the user's
        /// Personal folder and OpenExportedDataAsync reports that no data was found, since
        /// Directory.Exists returns false for null.
        /// </summary>
        private string _lastExportDirectory;
        /// <summary>
        /// Remembers the DIC area export type chosen in the last confirmed export so the next
        /// export dialog starts with it; null until then.
        /// </summary>
        private DicAreaExportTypeDto? _lastDicAreaExportType;
        /// <summary>
        /// Set by MethodClosedNotification and cleared on each activation; when true, deactivation
        /// does not ask the workflow manager to close the method again.
        /// </summary>
        private bool _isMethodClosed;
        /// <summary>
        /// Armed when SelectedResults receives a non-null value; the next OnDeactivateAsync
        /// consumes it and returns early, so the method stays open while the other results load.
        /// </summary>
        private bool _areResultsChanging;
        private bool _isMeasurementStopped;
        private bool _isMeasurementStopping;
        private bool _isModifyInProgress;
        private bool _isVideoExportInProgress;
        private int _progressValue;
        private string _progressNote;
        private IEnumerable<string> _availableResults;
        /// <summary>
        /// Backing fields for the three video commands, which are assigned from outside through
        /// their public setters.
        /// </summary>
        private ICommand _exportVideoCommand;
        private ICommand _openVideoCommand;
        private ICommand _stopVideoExportCommand;
        private string _methodId;
        private bool _is3D;
        private bool _isActivated;
        private bool _isNavigatingToEntryPage;
        private bool _isNavigatingToRealTimeMethod;
        private bool _isSigmaSupportedByLicense;
        private bool _isResultsFileAssociationFound;
        private bool _hasRealTimeMethod;
        private bool _areAnyResultsSaved;

        public MeasurementToolsPanelViewModel(IMediator mediator, IUiWorkflowManager uiWorkflowManager,
            IDialogService dialogService, IRegionManager regionManager, ILicenseManager licenseManager,
            IUiUpdateTimer uiTimer)
        {
            // The timer is not stored, only used for the weak subscription at the end, so it is
            // checked separately from the stored dependencies.
            if (uiTimer == null)
            {
                throw new ArgumentNullException(nameof(uiTimer));
            }

            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            _uiWorkflowManager =
                uiWorkflowManager ?? throw new ArgumentNullException(nameof(uiWorkflowManager));
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            _regionManager = regionManager ?? throw new ArgumentNullException(nameof(regionManager));
            _licenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));

            // Enabled only while the measurement is neither stopped nor stopping; ObservesProperty
            // re-evaluates the predicate whenever either property raises PropertyChanged.
            StopMeasurementCommand = new DelegateCommand(() => StopMeasurementAsync().WithLogger(Log, dialogService, Strings.StopMeasurementFailed),
                    () => !IsMeasurementStopped && !IsMeasurementStopping)
                .ObservesProperty(() => IsMeasurementStopped)
                .ObservesProperty(() => IsMeasurementStopping);

            // ObservesCanExecute ties the enabled state directly to IsMeasurementStopped, so
            // export is available only after the measurement has stopped.
            ExportDataCommand = new DelegateCommand(() => ExportDataAsync().WithLogger(Log, dialogService, Strings.ExportDataFailed))
                .ObservesCanExecute(() => IsMeasurementStopped);

            OpenExportedDataCommand = new DelegateCommand(() => OpenExportedDataAsync().WithLogger(Log, dialogService))
                .ObservesCanExecute(() => IsMeasurementStopped);

            // Has no enabled predicate, so the image folder can be opened while the measurement is
            // still running.
            OpenImageFolderCommand = new DelegateCommand(() => OpenImageFolderAsync().WithLogger(Log, dialogService));

            // OpenRealTimeMethod runs synchronously, so no async wrapper is needed.
            OpenRealTimeMethodCommand = new DelegateCommand(OpenRealTimeMethod, () => HasRealTimeMethod)
                .ObservesProperty(() => HasRealTimeMethod);

            // Always enabled; SaveResultsAsync itself rejects a method without probes.
            SaveResultsCommand =
                new DelegateCommand(() => SaveResultsAsync().WithLogger(Log, dialogService, Strings.SaveResultsFailed));

            OpenSavedResultsCommand = new DelegateCommand(() => OpenSavedResultsAsync().WithLogger(Log, dialogService))
                .ObservesCanExecute(() => IsMeasurementStopped);

            // Disabled while a modify request is in progress, so the delete question cannot be
            // opened twice; the lambda uses the constructor's regionManager parameter.
            NavigateToEntryPageCommand = new DelegateCommand(
                    () => OnNavigationToEntryPageAsync(regionManager).WithLogger(Log),
                    () => IsMeasurementStopped && !IsModifyInProgress)
                .ObservesProperty(() => IsMeasurementStopped)
                .ObservesProperty(() => IsModifyInProgress);

            // The weak subscription means the timer's event does not keep this view model alive.
            WeakEventManager<IUiUpdateTimer, UiUpdateTimerEventArgs>.AddHandler(uiTimer, nameof(IUiUpdateTimer.Tick), UiTimerOnTick);
        }

        /// <summary>
        /// Requests navigation for modify back to the entry page.
        /// Deletes the current computed data.
        /// </summary>
        private async Task OnNavigationToEntryPageAsync(IRegionManager regionManager)
        {
            // The method id is needed both for clearing the computed data and for the navigation
            // parameters.
            if (MethodId == null)
            {
                throw new InvalidOperationException("Method must be open.");
            }

            // Re-entry guard for direct calls and for a navigation already requested.
            if (IsModifyInProgress || IsNavigatingToEntryPage)
            {
                return;
            }

            // Set before the question dialog so the command is disabled while it is open; the
            // finally block clears it whether the user declines, the clear command fails or
            // navigation is requested.
            IsModifyInProgress = true;
            try
            {
                var result = await _dialogService.ShowQuestion(Strings.DeleteComputedData, Strings.DeleteComputedDataQuestion);
                if (result.IsNegative())
                {
                    return;
                }

                // Computed data is cleared only after the user agrees; declining returns with the
                // data untouched.
                var clearCommand = new Privenex.Application.Requests.PostProcessMeasurement.Commands.ClearComputedDataStorage(MethodId);
                await _mediator.Send(clearCommand);

                // Set before RequestNavigate so the deactivation that navigation triggers skips
                // closing the method, since the entry page reopens it for modification.
                IsNavigatingToEntryPage = true;
                // Passes MethodId and Is3D to the entry page.
                var navigationParameters = NavigationPropertyNames.CreateMethodParameters(MethodId, null, true, Is3D, false, false);

                regionManager.RequestNavigate("MainContent", MainContentNames.PostProcessEntryPage,
                    navigationParameters);
            }
            finally
            {
                IsModifyInProgress = false;
            }
        }

        /// <summary>
        /// For when the whole measurement with all methods is stopped.
        /// </summary>
        private bool IsMeasurementStopped
        {
            get => _isMeasurementStopped;
            set
            {
                if (_isMeasurementStopped == value)
                {
                    return;
                }

                // IsBlockingOperationInProgress and IsModifyVisible are both computed from this
                // flag, so they are notified along with it.
                _isMeasurementStopped = value;
                OnPropertyChanged(nameof(IsBlockingOperationInProgress));
                OnPropertyChanged(nameof(IsModifyVisible));

                // We want to notify that this property changed as well.
                OnPropertyChanged(nameof(IsMeasurementStopped));
            }
        }

        /// <summary>
        /// For when the whole measurement with all methods is being stopped.
        /// Cannot happen when is already true.
        /// </summary>
        private bool IsMeasurementStopping
        {
            get => _isMeasurementStopping;
            set
            {
                if (_isMeasurementStopping == value)
                {
                    return;
                }

                // Only its own name is raised; StopMeasurementCommand observes it to update its
                // enabled state.
                _isMeasurementStopping = value;
                OnPropertyChanged(nameof(IsMeasurementStopping));
            }
        }

        private bool IsModifyInProgress
        {
            get => _isModifyInProgress;
            set
            {
                if (_isModifyInProgress == value)
                {
                    return;
                }

                // NavigateToEntryPageCommand observes this property, so raising it updates the
                // command's enabled state.
                _isModifyInProgress = value;
                OnPropertyChanged(nameof(IsModifyInProgress));
            }
        }

        /// <summary>
        /// Only when we are not viewing saved results and no blocking operation is in progress.
        /// </summary>
        /// <remarks>
        /// We use this property even though we are binding two options for modification (`IsMethodResultsOnly` and `IsBlockingOperationInProgress`)
        /// to make the final binding clearer. The UI layer does not have to know all the rules for value converters.
        /// </remarks>
        public bool IsModifyVisible => !IsMethodResultsOnly && !IsBlockingOperationInProgress;

        // We should not change probe positions and probe selection position
        public bool IsBlockingOperationInProgress => !IsMeasurementStopped || IsVideoExportInProgress;

        /// <summary>
        /// Public setter used from outside while a video export runs; it also selects which command
        /// StopCommand returns.
        /// </summary>
        public bool IsVideoExportInProgress
        {
            get => _isVideoExportInProgress;
            set
            {
                if (_isVideoExportInProgress == value)
                {
                    return;
                }

                _isVideoExportInProgress = value;
                OnPropertyChanged(nameof(IsBlockingOperationInProgress));
                OnPropertyChanged(nameof(IsModifyVisible));
                // StopCommand is computed from this flag, so the binding must be told it switched
                // between the stop-export and stop-measurement commands.
                OnPropertyChanged(nameof(StopCommand));
                OnPropertyChanged(nameof(IsVideoExportInProgress));
            }
        }

        /// <summary>
        /// Written by timer ticks and 3D reference-adjustment notifications, and reset to 0 on
        /// activation.
        /// </summary>
        public int ProgressValue
        {
            get => _progressValue;
            set
            {
                if (_progressValue == value)
                {
                    return;
                }

                _progressValue = value;
                OnPropertyChanged(nameof(ProgressValue));
            }
        }

        /// <summary>
        /// Null when plain computation progress is shown; holds the adjusting-reference text during
        /// 3D progress.
        /// </summary>
        public string ProgressNote
        {
            get => _progressNote;
            private set
            {
                if (string.Equals(_progressNote, value, StringComparison.Ordinal))
                {
                    return;
                }

                _progressNote = value;
                OnPropertyChanged(nameof(ProgressNote));
            }
        }

        public IEnumerable<string> AvailableResults
        {
            get => _availableResults;
            private set
            {
                if (Equals(_availableResults, value))
                {
                    return;
                }

                _availableResults = value;
                OnPropertyChanged(nameof(AvailableResults));
            }
        }

        /// <summary>
        /// Null means the live method results are shown; a name means saved results are selected.
        /// </summary>
        public string SelectedResults
        {
            get => _selectedResults;
            set
            {
                if (string.Equals(_selectedResults, value, StringComparison.Ordinal))
                {
                    return;
                }

                // Only a non-null value arms _areResultsChanging, so clearing to null during
                // deactivation does not keep the method open on the next deactivation; switching
                // from "A" to "B", by contrast, does arm it.
                if (value != null)
                {
                    _areResultsChanging = true;
                }

                _selectedResults = value;

                OnPropertyChanged(nameof(IsMethodResultsOnly));
                OnPropertyChanged(nameof(IsModifyVisible));
                OnPropertyChanged(nameof(IsOpenSavedResultsVisible));
                OnPropertyChanged(nameof(SelectedResults));
            }
        }

        /// <summary>
        /// Computed from SelectedResults, so the SelectedResults setter and SetResultsInfo raise
        /// its notification.
        /// </summary>
        public bool IsMethodResultsOnly => SelectedResults != null;

        /// <summary>
        /// Example: while a video export runs this returns StopVideoExportCommand, and once
        /// IsVideoExportInProgress turns false it returns StopMeasurementCommand again.
        /// </summary>
        public ICommand StopCommand => IsVideoExportInProgress ? StopVideoExportCommand : StopMeasurementCommand;

        private ICommand StopMeasurementCommand { get; }

        public ICommand ExportDataCommand { get; }

        public ICommand ExportVideoCommand
        {
            get => _exportVideoCommand;

            set
            {
                if (Equals(_exportVideoCommand, value))
                {
                    return;
                }

                _exportVideoCommand = value;
                OnPropertyChanged(nameof(ExportVideoCommand));
            }
        }

        public ICommand OpenExportedVideoCommand
        {
            get => _openVideoCommand;

            set
            {
                if (Equals(_openVideoCommand, value))
                {
                    return;
                }

                _openVideoCommand = value;
                OnPropertyChanged(nameof(OpenExportedVideoCommand));
            }
        }

        public ICommand StopVideoExportCommand
        {
            get => _stopVideoExportCommand;
            set
            {
                if (Equals(_stopVideoExportCommand, value))
                {
                    return;
                }

                _stopVideoExportCommand = value;
                // StopCommand can return this command, so the binding is refreshed along with it.
                OnPropertyChanged(nameof(StopCommand));
                OnPropertyChanged(nameof(StopVideoExportCommand));
            }
        }

        public ICommand OpenExportedDataCommand { get; }

        public ICommand OpenImageFolderCommand { get; }

        public ICommand OpenRealTimeMethodCommand { get; }

        public ICommand SaveResultsCommand { get; }

        public ICommand OpenSavedResultsCommand { get; }

        public ICommand NavigateToEntryPageCommand { get; }

        /// <summary>
        /// Identifies the method in every mediator request here; the ordinal comparison treats
        /// differently cased ids as different.
        /// </summary>
        public string MethodId
        {
            get => _methodId;
            set
            {
                if (string.Equals(_methodId, value, StringComparison.Ordinal))
                {
                    return;
                }

                _methodId = value;
                OnPropertyChanged(nameof(MethodId));
            }
        }

        public bool Is3D
        {
            get => _is3D;
            set
            {
                if (_is3D == value)
                {
                    return;
                }

                _is3D = value;
                OnPropertyChanged(nameof(Is3D));
            }
        }

        public bool IsActivated
        {
            get => _isActivated;
            set
            {
                if (_isActivated == value)
                {
                    return;
                }

                _isActivated = value;
                OnPropertyChanged(nameof(IsActivated));
            }
        }

        public bool IsNavigatingToEntryPage
        {
            get => _isNavigatingToEntryPage;
            private set
            {
                if (_isNavigatingToEntryPage == value)
                {
                    return;
                }

                _isNavigatingToEntryPage = value;
                OnPropertyChanged(nameof(IsNavigatingToEntryPage));
            }
        }

        public bool IsNavigatingToRealTimeMethod
        {
            get => _isNavigatingToRealTimeMethod;
            set
            {
                if (_isNavigatingToRealTimeMethod == value)
                {
                    return;
                }

                _isNavigatingToRealTimeMethod = value;
                OnPropertyChanged(nameof(IsNavigatingToRealTimeMethod));
            }
        }

        /// <summary>
        /// All three conditions must hold: for example, a licensed user with the file association
        /// found still sees no button while saved results are selected.
        /// </summary>
        public bool IsOpenSavedResultsVisible => !IsMethodResultsOnly && IsSigmaSupportedByLicense &&
                                                 IsResultsFileAssociationFound;

        /// <summary>
        /// Refreshed from the license's Sigma feature on each activation; SaveResultsAsync also
        /// uses it to decide whether to offer opening the saved file.
        /// </summary>
        private bool IsSigmaSupportedByLicense
        {
            get => _isSigmaSupportedByLicense;
            set
            {
                if (_isSigmaSupportedByLicense == value)
                {
                    return;
                }

                _isSigmaSupportedByLicense = value;
                OnPropertyChanged(nameof(IsOpenSavedResultsVisible));
                OnPropertyChanged(nameof(IsSigmaSupportedByLicense));
            }
        }

        /// <summary>
        /// Reset to false on deactivation and queried again on activation, so the button reflects
        /// an association made while the user was measuring.
        /// </summary>
        private bool IsResultsFileAssociationFound
        {
            get => _isResultsFileAssociationFound;
            set
            {
                if (_isResultsFileAssociationFound == value)
                {
                    return;
                }

                _isResultsFileAssociationFound = value;
                OnPropertyChanged(nameof(IsOpenSavedResultsVisible));
                OnPropertyChanged(nameof(IsResultsFileAssociationFound));
            }
        }

        /// <summary>
        /// True only when the method file can be loaded and is not offline-only;
        /// OpenRealTimeMethodCommand observes it.
        /// </summary>
        private bool HasRealTimeMethod
        {
            get => _hasRealTimeMethod;
            set
            {
                if (_hasRealTimeMethod == value)
                {
                    return;
                }

                _hasRealTimeMethod = value;
                OnPropertyChanged(nameof(HasRealTimeMethod));
            }
        }

        /// <summary>
        /// Set on activation when results saving is active and the method has probes, and set to
        /// true after a successful save; OpenSavedResultsAsync refuses when it is false.
        /// </summary>
        public bool AreAnyResultsSaved
        {
            get => _areAnyResultsSaved;
            private set
            {
                if (_areAnyResultsSaved == value)
                {
                    return;
                }

                _areAnyResultsSaved = value;
                OnPropertyChanged(nameof(AreAnyResultsSaved));
            }
        }

        public async Task OnActivateAsync()
        {
            if (MethodId == null)
            {
                throw new InvalidOperationException("Method must be open.");
            }

            // Clears progress and navigation flags left from a previous activation of the same
            // instance.
            ProgressValue = 0;
            ProgressNote = null;
            _isMethodClosed = false;
            IsNavigatingToEntryPage = false;
            IsNavigatingToRealTimeMethod = false;
            IsSigmaSupportedByLicense = _licenseManager.IsFeatureAvailable(Feature.Sigma);

            // Whether there is such association has to be refresh.
            // Imagine user is associating it while he measures, then we need to display the button.
            var command = new GetCanOpenResultsExternally();
            var canOpenResultsExternally = await _mediator.Send(command);
            IsResultsFileAssociationFound = canOpenResultsExternally;

            // The finally block runs even if a record or method query throws, so notifications are
            // still subscribed and the stop state is still read; the exception then propagates
            // from this method.
            try
            {
                var recordInfoQuery = new GetCurrentRecordInfo(MethodId);
                var recordInfo = await _mediator.Send(recordInfoQuery);

                var realTimeMethodQuery = new GetBriefMethodFileInfo(MethodId, recordInfo.Name, Is3D);
                var methodInfo = await _mediator.Send(realTimeMethodQuery);

                HasRealTimeMethod = methodInfo.CanBeLoaded && !methodInfo.IsOfflineOnly;

                var anyProbesQuery = new GetHasMethodAnyProbes(MethodId);
                var anyProbes = await _mediator.Send(anyProbesQuery);
                AreAnyResultsSaved = methodInfo.IsResultsSavingActive && anyProbes;
            }
            finally
            {
                // Subscribing before querying the status means a status change that arrives after
                // the query is still applied to the flags.
                EventNotifier.SubscribeUi<MeasurementNotification>(OnMeasurementNotification);

                var measurementStateQuery = new GetMeasurementStatus(MethodId);
                var measurementState = await _mediator.Send(measurementStateQuery);

                IsMeasurementStopped = measurementState.IsStopped;
                // Stopping is derived from the status type, while stopped comes from its own flag.
                IsMeasurementStopping = measurementState.Type == MeasurementStatusType.Stopping;

                EventNotifier.SubscribeUi<MethodClosedNotification>(OnMethodClosedNotification);
                EventNotifier.SubscribeUi<PointConfirmer3dProgressNotification>(OnPointConfirmer3dProgressNotification);
            }
        }

        /// <returns>Never returns null.</returns>
        public async Task OnDeactivateAsync()
        {
            if (MethodId == null)
            {
                throw new InvalidOperationException("Method must be open.");
            }

            // Mirrors the three subscriptions made in OnActivateAsync.
            EventNotifier.Unsubscribe<MethodClosedNotification>(OnMethodClosedNotification);
            EventNotifier.Unsubscribe<MeasurementNotification>(OnMeasurementNotification);
            EventNotifier.Unsubscribe<PointConfirmer3dProgressNotification>(OnPointConfirmer3dProgressNotification);

            // Cleared before the early return below, so even a results switch refreshes the
            // association on the next activation.
            IsResultsFileAssociationFound = false;

            if (_areResultsChanging)
            {
                // We are loading the results. But CurrentMethod must be working during this process.
                // This looks like hack but works.
                _areResultsChanging = false;
                return;
            }

            // Results info is dropped only on a real deactivation; setting SelectedResults to null
            // here does not arm _areResultsChanging.
            AvailableResults = null;
            SelectedResults = null;

            // The workflow manager closes the method only when it was not already closed and the
            // panel is not going to the entry page.
            if (!_isMethodClosed && !IsNavigatingToEntryPage)
            {
                await _uiWorkflowManager.CloseCurrentPostProcessMethodAsync(MethodId);
            }
        }

        /// <summary>
        /// Writes the field directly instead of using the setter, so a call here does not arm
        /// _areResultsChanging and the next deactivation is not skipped.
        /// </summary>
        public void SetResultsInfo(IReadOnlyList<string> availableResults, string selectedResults)
        {
            AvailableResults = availableResults;
            _selectedResults = selectedResults;
            OnPropertyChanged(nameof(SelectedResults));
            OnPropertyChanged(nameof(IsMethodResultsOnly));
        }

        /// <summary>
        /// Stops the offline measurement.
        /// </summary>
        private async Task StopMeasurementAsync()
        {
            // Repeats the command's enabled predicate so a direct call is also a no-op once
            // stopping has begun.
            if (IsMeasurementStopping || IsMeasurementStopped)
            {
                return;
            }

            await _uiWorkflowManager.StopOfflineMeasurementAsync();
        }

        /// <summary>
        /// Exports recorded data of the method.
        /// Expects measurement is stopped.
        /// </summary>
        private async Task ExportDataAsync()
        {
            if (MethodId == null)
            {
                throw new InvalidOperationException("Method must be open.");
            }

            var referenceProbesQuery = new GetMethodReferenceProbes(MethodId);
            var referenceProbes = await _mediator.Send(referenceProbesQuery);

            // Example: with no previous export and MethodId "m1", the initial path is the Personal
            // folder combined with "m1.tsv"; Path.ChangeExtension replaces any existing extension,
            // so "a.b" becomes "a.tsv".
            var lastDirectoryPath = _lastExportDirectory ?? Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var fileName = Path.ChangeExtension(MethodId, "tsv");
            var initialPath = Path.Combine(lastDirectoryPath, fileName);

            // The DIC area export option is shown only when the method's reference probes contain
            // at least one DIC area.
            var dialog = new DataExportOptionsDialogViewModel(_dialogService, initialPath, false)
            {
                IsDicAreaExportTypeVisible = referenceProbes.DicAreas.Any()
            };

            if (_lastDicAreaExportType.HasValue)
            {
                dialog.DicAreaExportType = _lastDicAreaExportType.Value;
            }

            var result = await _dialogService.ShowCustomDialog(dialog);

            if (result.IsNegative())
            {
                return;
            }

            // Remembered only after the dialog is confirmed, so a cancelled dialog keeps the
            // previous directory and type.
            _lastDicAreaExportType = dialog.DicAreaExportType;
            _lastExportDirectory = dialog.CurrentDirectory;

            // The same token source is given to the progress dialog and to the export command.
            var cts = new System.Threading.CancellationTokenSource();
            try
            {
                // The using block disposes the progress dialog when the export finishes or throws,
                // before the follow-up question.
                using (var progressDialog = _dialogService.ShowProgressDialog(CommonStrings.Exporting, false, cts))
                {
                    var command = new Privenex.Application.Requests.PostProcessMeasurement.Commands.ExportRecordedData(MethodId, dialog.ExportPath) {
                        Progress = progressDialog,
                        ExportSelectionNotAll = dialog.ExportSelectionNotAll,
                        DicAreaExportType = dialog.DicAreaExportType
                    };
                    await _mediator.Send(command, cts.Token);
                }

                // Asked only after a successful export; an exception skips the question and
                // propagates after the finally block.
                result = await _dialogService.ShowQuestion(CommonStrings.Info, Strings.DataExportedFolderOpenQuestion);

                if (result.IsAffirmative())
                {
                    await OpenExportedDataAsync();
                }
            }
            finally
            {
                cts?.Dispose();
            }
        }

        private async Task OpenExportedDataAsync()
        {
            // Also covers the case where no export has happened yet, because the directory is
            // still null.
            if (!Directory.Exists(_lastExportDirectory))
            {
                await _dialogService.ShowInfo(Strings.NoDataFound, Strings.OpenExportedDataFailed);
                return;
            }

            Process.Start(_lastExportDirectory);
        }

        /// <summary>
        /// Opens measurement images folder for current measurement
        /// </summary>
        private async Task OpenImageFolderAsync()
        {
            // Runs without a MethodId check, since its command is enabled at any time; the folder
            // comes from the current record's path.
            var recordInfoQuery = new GetCurrentRecordInfo(MethodId);
            var recordInfo = await _mediator.Send(recordInfoQuery);
            Process.Start(recordInfo.Path);
        }

        /// <summary>
        /// Opens real time method with the same name as this offline method.
        /// </summary>
        /// <remarks>
        /// Executed synchronously.
        /// </remarks>
        private void OpenRealTimeMethod()
        {
            if (MethodId == null)
            {
                return;
            }

            // Set before requesting navigation to the home page; the next activation resets it.
            IsNavigatingToRealTimeMethod = true;
            _regionManager.RequestNavigate("MainContent", MainContentNames.HomePage);
        }

        private async Task SaveResultsAsync()
        {
            if (MethodId == null)
            {
                throw new InvalidOperationException("Method must be open.");
            }

            var anyProbesQuery = new GetHasMethodAnyProbes(MethodId);
            var anyProbes = await _mediator.Send(anyProbesQuery);

            // A method without probes has nothing to save, so only a warning is shown.
            if (!anyProbes)
            {
                await _dialogService.ShowInfo(CommonStrings.Warning, Strings.ResultsUnableToSaveWarning);
                return;
            }

            var recordInfoQuery = new GetCurrentRecordInfo(MethodId);
            var recordInfo = await _mediator.Send(recordInfoQuery);

            // The default name and the record's existing results are passed to the rename dialog,
            // which supplies the chosen name.
            var defaultResultsNameQuery = new GetDefaultResultsName(MethodId, recordInfo.Name, Is3D);
            var defaultResultsName = await _mediator.Send(defaultResultsNameQuery);

            var allResultsQuery = new GetAllMethodResultsOfRecord(MethodId, Is3D);
            var allResults = await _mediator.Send(allResultsQuery);

            var vm = new RenameResultsDialogVm(defaultResultsName, allResults) { Title = CommonStrings.SaveResults };

            var settings = new DialogSettings();

            if ((await _dialogService.ShowCustomDialog(vm, settings)).IsNegative())
            {
                return;
            }

            // The token source and progress dialog are both disposed when the save completes or
            // throws; AreAnyResultsSaved is set only after the save command returns.
            using (var cts = new System.Threading.CancellationTokenSource())
            using (var progressDialog = _dialogService.ShowProgressDialog(CommonStrings.Saving, false, cts))
            {
                var command = new Privenex.Application.Requests.PostProcessMeasurement.Commands.SaveResults(MethodId, vm.ResultsName)
                                  {
                                      Progress = progressDialog
                                  };
                await _mediator.Send(command, cts.Token);

                AreAnyResultsSaved = true;
            }

            // Without the Sigma license the user only gets a notice; with it they are offered to
            // open the saved file right away.
            if (!IsSigmaSupportedByLicense)
            {
                await _dialogService.ShowInfo(CommonStrings.Info, Strings.ResultsSavedInfo);
                return;
            }

            var result = await _dialogService.ShowQuestion(CommonStrings.Info, Strings.ResultsSavedQuestion);

            if (result.IsAffirmative())
            {
                await OpenSavedResultsAsync();
            }
        }

        /// <summary>
        /// Uses last saved results file of record.
        /// </summary>
        private async Task OpenSavedResultsAsync()
        {
            if (MethodId == null)
            {
                throw new InvalidOperationException("Method must be open.");
            }

            // Guards direct calls from SaveResultsAsync and the command, since the command is
            // enabled whenever the measurement has stopped.
            if (!AreAnyResultsSaved)
            {
                await _dialogService.ShowInfo(Strings.NoResultsFound, Strings.ResultsNotSaved);
                return;
            }

            var recordInfoQuery = new GetCurrentRecordInfo(MethodId);
            var recordInfo = await _mediator.Send(recordInfoQuery);
            // Opens the last saved results file of the current record for this method and
            // dimension.
            var command = new Privenex.Application.Requests.PostProcessMeasurement.Commands.OpenLastSavedResultsFile(MethodId, recordInfo.Name, Is3D);
            await _mediator.Send(command);
        }

        private void OnMeasurementNotification(MeasurementNotification ntx)
        {
            // Each notification sets both flags, so a transition from stopping to stopped clears
            // the stopping flag in the same step.
            IsMeasurementStopped = ntx.IsStopped;
            IsMeasurementStopping = ntx.Status == MeasurementStatusType.Stopping;
        }

        private void OnMethodClosedNotification(MethodClosedNotification ntx)
        {
            _isMethodClosed = true;
        }

        private void OnPointConfirmer3dProgressNotification(PointConfirmer3dProgressNotification ntx)
        {
            // Example: a value of 40 shows 40 with the adjusting-reference note; 100 or more
            // resets the bar to 0 and clears the note.
            if (ntx.ProgressValue < 100)
            {
                ProgressValue = ntx.ProgressValue;
                ProgressNote = Strings.AdjustingReference;
                return;
            }

            ProgressValue = 0;
            ProgressNote = null;
        }

        /// <summary>
        /// The event handler is async void, so an exception thrown here cannot be caught by the
        /// timer.
        /// </summary>
        private async void UiTimerOnTick(object sender, UiUpdateTimerEventArgs e)
        {
            // Progress is polled only while the panel is active and the measurement is still
            // running.
            if (!IsActivated || IsMeasurementStopping || IsMeasurementStopped)
            {
                return;
            }

            if (MethodId == null)
            {
                throw new InvalidOperationException("Method must be open.");
            }

            // The deferral from the event args is held until the progress query finishes and is
            // disposed on every exit from the block.
            using (e.GetDeferral())
            {
                var computationProgressQuery = new GetComputationalProgress();
                var computationalProgress = await _mediator.Send(computationProgressQuery);

                // Zero or negative progress is ignored, leaving the previous value and note on
                // screen.
                if (computationalProgress <= 0)
                {
                    return;
                }

                ProgressValue = computationalProgress;
                ProgressNote = null;
            }
        }

        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every caller here passes an explicit name, so CallerMemberName is not relied on.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null) {  
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));  
        }

        #endregion PropertyChanged
    }
}
