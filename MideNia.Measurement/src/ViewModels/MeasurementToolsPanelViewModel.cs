/*
 * Backs a measurement tool panel: it exposes commands to start, pause, resume and stop a live
 * measurement, to play back and save recorded images, and to configure data and video export,
 * recording rate, batch computing, notes and result saving. Most work goes out as MediatR
 * requests, while live start, pause, resume and stop go through the UI workflow manager; resulting
 * state returns as MeasurementNotification events that set the running, paused and stopped flags,
 * and those flags drive every command's CanExecute. MethodId must be set before OnActivateAsync,
 * which loads licenses, recording, export and method configuration and then subscribes to
 * notifications; OnDeactivateAsync unsubscribes and stops whatever is still running. A UI timer
 * polls drive usage once a second while recording is selected and stops the measurement when the
 * disk turns critical. One async lock serializes the start and stop transitions of both live
 * measurement and playback.
 */
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Application.Requests.Devices.Commands;
using Privenex.Application.Requests.Devices.Dtos;
using Privenex.Application.Requests.Devices.Queries;
using MediatR;
using Privenex.Application.Requests.Measurement.Commands;
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Measurement.Queries;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Application.Requests.Scripts.Queries;
using Privenex.Application.Requests.Measurement.Notifications;
using Privenex.Application.Requests.Methods.Notifications;
using Privenex.Application.Requests.PostProcessMeasurement.Commands;
using Privenex.Application.Requests.PostProcessMeasurement.Queries;
using Privenex.Infrastructure;
using Privenex.Infrastructure.Notifications;
using MideNia.Common;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Devices;
using MideNia.Common.Dialogs.ViewModels;
using MideNia.Common.Measurement.ViewModels;
using MideNia.Common.Services;
using MideNia.Common.Workflow;
using Privenex.WpfUtils.Tasks;
using Nito.AsyncEx;
using Prism.Commands;
using Sentinel.Licensing;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;
using Utils.Wpf.Ui.Dialogs.ViewModels;
using Strings = MideNia.Measurement.Resources.Strings;

// ReSharper disable ExplicitCallerInfoArgument

namespace MideNia.Measurement.ViewModels
{
    // Class is complex, but it does not make sense to split it into multiple classes
    // ReSharper disable once ClassTooBig
    public class MeasurementToolsPanelViewModel : IMeasurementToolsPanelViewModel
    {
        /// <summary>
        /// Shared by live start, live stop and playback start/stop, so their
        /// check-the-flag-then-send sequences cannot interleave; each method re-checks its state
        /// flag after taking the lock, so a second click that waited on the lock returns without a
        /// duplicate request.
        /// </summary>
        private readonly AsyncLock _startStopAsyncLock = new AsyncLock();
        private readonly Utils.Wpf.Ui.Dialogs.IDialogService _dialogService;
        /// <summary>
        /// Created once and reused by UiTimerOnTick, so while the disk status stays the same the
        /// DriveUsageBrush setter sees an equal brush and raises no change notification.
        /// </summary>
        private readonly Brush _normalBrush = new SolidColorBrush(Colors.Green);
        private readonly Brush _cautionBrush = new SolidColorBrush(Colors.DarkOrange);
        private readonly Brush _criticalBrush = new SolidColorBrush(Colors.Red);
        private readonly MediatR.IMediator _mediator;
        private readonly IUiWorkflowManager _uiWorkflowManager;
        private readonly Sentinel.Licensing.ILicenseManager _licenseManager;
        private readonly IApiCommandAvailabilityService _apiCommandAvailabilityService;
        private static readonly ILogger Log = LogManager.GetLogger(typeof(MeasurementToolsPanelViewModel));
        /// <summary>
        /// Set when a drive-usage poll throws; while it is true every timer tick returns at once.
        /// Only OnMessageQueueDismissedNotification clears it, so polling resumes after the error
        /// message has been dismissed.
        /// </summary>
        private bool _loopErrorOccurred;
        /// <summary>
        /// True when no explicit recording rate is stored, so the rate follows CameraFps; linking
        /// also turns the one-in-N mode off.
        /// </summary>
        private bool _isRecordingFpsLinked;
        /// <summary>
        /// When true, RecordingFpsOrPeriod holds a whole-number period N (one frame in N) instead
        /// of a rate in frames per second.
        /// </summary>
        private bool _isRecordingFpsOneInN;
        private double _cameraFps;
        /// <summary>
        /// Either frames per second or a period, depending on _isRecordingFpsOneInN;
        /// CommitRecordingConfigAsync converts a period to a rate before sending it.
        /// </summary>
        private double _recordingFpsOrPeriod;
        private bool _isReadOnly;
        /// <summary>
        /// Last status read by the timer, reset to Unknown on activation. StartMeasurementAsync
        /// uses it to ask or refuse when recording, and the timer compares it with the new status
        /// to detect the Normal-to-Caution and Normal/Caution-to-Critical transitions.
        /// </summary>
        private DiskUsageStatus _lastDiskStatus;
        private RecordingModeDto _recordingMode;
        /// <summary>
        /// Set by StopMeasurementAsync when PostProcessing recording is selected, and read and
        /// cleared by OnMeasurementStoppedAsync, which then offers to rename or discard the new
        /// record. A stop reported only through a notification leaves it false, so no rename dialog
        /// appears.
        /// </summary>
        private bool _renameRecordAfterStop;
        /// <summary>
        /// Set by the timer just before it stops a measurement because the drive became critical;
        /// OnMeasurementStoppedAsync shows the out-of-space info once and clears it.
        /// </summary>
        private bool _showOutOfSpaceInfoAfterStop;
        /// <summary>
        /// Remembered across SavePlaybackToVideoAsync calls, and only after the options dialog was
        /// confirmed, so the next dialog opens with the previous file and codec.
        /// </summary>
        private string _lastVideoFilePath;
        private string _lastCodec;

        /// <summary>
        /// Validates all dependencies, then binds each command to its async handler. WithLogger
        /// logs a failure and, when given the dialog service and a message, reports it to the user.
        /// ObservesCanExecute makes each command re-query the named property when PropertyChanged
        /// is raised for it, which is why the state setters below also raise the Can* names that
        /// derive from them.
        /// </summary>
        public MeasurementToolsPanelViewModel(
            MediatR.IMediator mediator,
            IDialogService dialogService,
            IDeviceControlViewModel deviceControlViewModel,
            IUiUpdateTimer uiTimer,
            IUiWorkflowManager uiWorkflowManager,
            ILicenseManager licenseManager,
            IApiCommandAvailabilityService apiCommandAvailabilityService)
        {
            if (uiTimer == null)
            {
                throw new ArgumentNullException(nameof(uiTimer));
            }

            if (uiWorkflowManager == null)
            {
                throw new ArgumentNullException(nameof(uiWorkflowManager));
            }

            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            _uiWorkflowManager = uiWorkflowManager ?? throw new ArgumentNullException(nameof(uiWorkflowManager));
            _licenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));
            _apiCommandAvailabilityService = apiCommandAvailabilityService ?? throw new ArgumentNullException(nameof(apiCommandAvailabilityService));
            DeviceControlViewModel = deviceControlViewModel ?? throw new ArgumentNullException(nameof(deviceControlViewModel));

            // Start runs StartMeasurementAsync, whose device, script and disk checks may ask the
            // user before anything starts.
            StartMeasurementCommand = new DelegateCommand(() => StartMeasurementAsync().WithLogger(Log, dialogService, Strings.MeasurementStartFailed))
                .ObservesCanExecute(() => CanStartMeasurement);
            PauseMeasurementCommand = new DelegateCommand(() => PauseMeasurementAsync().WithLogger(Log, dialogService, Strings.MeasurementPauseFailed))
                .ObservesCanExecute(() => CanPauseMeasurement);
            ResumeMeasurementCommand = new DelegateCommand(() => ResumeMeasurementAsync().WithLogger(Log, dialogService, Strings.MeasurementResumeFailed))
                .ObservesCanExecute(() => CanResumeMeasurement);
            StopMeasurementCommand = new DelegateCommand(() => StopMeasurementAsync().WithLogger(Log, dialogService, Strings.MeasurementStopFailed))
                .ObservesCanExecute(() => CanStopMeasurement);
            // The nullable parameter comes from the view; true starts playback, while false and
            // null both request a stop.
            StartStopPlayerCommand = new DelegateCommand<bool?>(startPlayer =>
                    StartStopPlayerAsync(startPlayer).WithLogger(Log, dialogService))
                .ObservesCanExecute(() => CanStartStopPlayer);
            SavePlaybackToVideoCommand = new DelegateCommand(() => SavePlaybackToVideoAsync().WithLogger(Log, dialogService))
                .ObservesCanExecute(() => CanSavePlaybackToVideo);
            // Both export dialogs are available only while no live measurement runs, so export
            // options cannot change mid-measurement.
            ExportDataCommand = new DelegateCommand(() => ExportDataAsync().WithLogger(Log, dialogService)).ObservesCanExecute(() => IsLiveMeasurementStopped);
            ExportVideoCommand = new DelegateCommand(() => ExportVideoAsync().WithLogger(Log, dialogService)).ObservesCanExecute(() => IsLiveMeasurementStopped);
            // The three plane-offset commands share one handler and differ only in the
            // PlaneOffsetTypeDto handed to the dialog and then to the request.
            ChangeDistanceToMeasuringPlaneCommand = new DelegateCommand(() => ChangeDistanceToMeasuringPlaneAsync(PlaneOffsetTypeDto.DistanceToMeasuringPlane).WithLogger(Log, _dialogService))
                .ObservesCanExecute(() => CanChangePlaneOffset);
            ChangeSpecimenThicknessCommand = new DelegateCommand(() => ChangeDistanceToMeasuringPlaneAsync(PlaneOffsetTypeDto.FlatSpecimenThickness).WithLogger(Log, _dialogService))
                .ObservesCanExecute(() => CanChangePlaneOffset);
            ChangeSpecimenDiameterCommand = new DelegateCommand(() => ChangeDistanceToMeasuringPlaneAsync(PlaneOffsetTypeDto.RoundSpecimenDiameter).WithLogger(Log, _dialogService))
                .ObservesCanExecute(() => CanChangePlaneOffset);

            // A weak handler, so the timer's Tick event does not by itself keep this view model
            // alive.
            WeakEventManager<IUiUpdateTimer, UiUpdateTimerEventArgs>.AddHandler(uiTimer, nameof(IUiUpdateTimer.Tick), UiTimerOnTick);

            // Notes can be edited only in the same state that allows a measurement start: no live
            // measurement and no playback.
            EditNotesCommand = new DelegateCommand(() => EditNotesAsync().WithLogger(Log, dialogService)).ObservesCanExecute(() => CanStartMeasurement);
            ToggleBatchComputingModeCommand = new DelegateCommand(() => ToggleBatchComputingModeAsync().WithLogger(Log, dialogService))
                .ObservesCanExecute(() => IsLiveMeasurementStopped);
            ToggleSaveResultsCommand = new DelegateCommand(() => ToggleSaveResultsAsync().WithLogger(Log, dialogService))
                .ObservesCanExecute(() => IsLiveMeasurementStopped);
            OpenSavedResultsCommand = new DelegateCommand(() => OpenSavedResultsAsync().WithLogger(Log, dialogService))
                .ObservesCanExecute(() => HasSavedResults);
        }

        /// <summary>
        /// Assigned from outside; UpdateMethodWithEnteredData runs it before a live start and
        /// before playback so values typed into the panel reach the method first.
        /// </summary>
        public DelegateCommand UpdateReferenceCommand
        {
            get => _updateReferenceCommand;
            set
            {
                if (Equals(_updateReferenceCommand, value)) return;
                _updateReferenceCommand = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand SaveMethodChangesCommand
        {
            get => _saveMethodChangesCommand;
            set
            {
                if (Equals(_saveMethodChangesCommand, value))
                {
                    return;
                }

                _saveMethodChangesCommand = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand SaveMethodCopyAsCommand
        {
            get => _saveMethodCopyAsCommand;
            set
            {
                if (Equals(_saveMethodCopyAsCommand, value))
                {
                    return;
                }

                _saveMethodCopyAsCommand = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand RevertChangesCommand
        {
            get => _revertChangesCommand;
            set
            {
                if (Equals(_revertChangesCommand, value))
                {
                    return;
                }

                _revertChangesCommand = value;
                OnPropertyChanged();
            }
        }
        
        public DelegateCommand ExportDataCommand { get; }
        public DelegateCommand ExportVideoCommand { get; }

        public DelegateCommand OpenDynamicRecorderCommand
        {
            get => _openDynamicRecorderCommand;
            set
            {
                if (Equals(_openDynamicRecorderCommand, value)) return;
                _openDynamicRecorderCommand = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand OpenHighSpeedRecorderCommand
        {
            get => _openHighSpeedRecorderCommand;
            set
            {
                if (Equals(_openHighSpeedRecorderCommand, value)) return;
                _openHighSpeedRecorderCommand = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand ChangeDistanceToMeasuringPlaneCommand { get; }

        /// <summary>
        /// Opens the distance dialog with a starting value and the method's unit, then sends the
        /// chosen distance and offset type for the open method. The request answers whether the
        /// probes still map inside the image; when they do not, an info dialog is shown. A
        /// cancelled dialog sends nothing.
        /// </summary>
        private async Task ChangeDistanceToMeasuringPlaneAsync(PlaneOffsetTypeDto planeOffsetType)
        {
            // The first defined value wins: the explicit distance, else half the flat thickness,
            // else half the round diameter. For example, no distance and a thickness of 4 give 2;
            // with neither distance nor thickness, a diameter of 10 gives 5. Null propagates
            // through each division, so only all three missing leave it null.
            var distance = MethodConfig.DistanceToMeasuringPlane ?? (MethodConfig.SpecimenThickness / 2) ?? (MethodConfig.SpecimenDiameter / 2);
            if (distance == null)
            {
                throw new NullReferenceException("Distance to measuring plane or specimen thickness/diameter must be defined in 2D.");
            }

            var vm = new ChangeDistanceDialogViewModel(distance.Value, MethodConfig.UnitName, planeOffsetType);
            var result = await _dialogService.ShowCustomDialog(vm);

            if (!result.IsAffirmative())
            {
                return;
            }

            // A null MethodId throws InvalidOperationException while the request is built, before
            // anything is sent; the second argument is passed as null.
            var probesStaySame = await _mediator.Send(new ChangeDistanceToMeasuringPlane(
                MethodId ?? throw new InvalidOperationException(),
                null,
                Is3D,
                vm.DistanceToMeasuringPlane, vm.PlaneOffsetType));

            if (!probesStaySame)
            {
                await _dialogService.ShowInfo(Privenex.WpfUtils.Resources.Strings.Error, MideNia.Common.Resources.Strings.ChangeDistanceMapsProbeOutsideOfImageError);
            }
        }

        public DelegateCommand ChangeSpecimenThicknessCommand { get; }

        public DelegateCommand ChangeSpecimenDiameterCommand { get; }

        /// <summary>
        /// Mirrors CanStartMeasurement; the setters of IsLiveMeasurementStopped and
        /// IsPlayBackStopped raise it so bound controls stay in step.
        /// </summary>
        public bool CanUpdateReference => CanStartMeasurement;
        
        public ICommand EditNotesCommand { get; }

        public ICommand ToggleBatchComputingModeCommand { get; }

        public ICommand ToggleSaveResultsCommand { get; }

        public ICommand OpenSavedResultsCommand { get; }

        public bool IsDynamicRecordingSupported
        {
            get => _isDynamicRecordingSupported;
            private set
            {
                if (_isDynamicRecordingSupported == value)
                {
                    return;
                }

                _isDynamicRecordingSupported = value;
                OnPropertyChanged();
            }
        }

        public bool IsHighSpeedRecordingSupported
        {
            get => _isHighSpeedRecordingSupported;
            private set
            {
                if (_isHighSpeedRecordingSupported == value)
                {
                    return;
                }

                _isHighSpeedRecordingSupported = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Raises CanPause, CanResume and CanStop as well, because each of them combines this flag
        /// with the paused or playback flags.
        /// </summary>
        public bool IsLiveMeasurementRunning
        {
            get => _isLiveMeasurementRunning;
            private set
            {
                if (_isLiveMeasurementRunning == value)
                {
                    return;
                }

                _isLiveMeasurementRunning = value;
                OnPropertyChanged(nameof(CanPauseMeasurement));
                OnPropertyChanged(nameof(CanResumeMeasurement));
                OnPropertyChanged(nameof(CanStopMeasurement));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set only when the live status is exactly Paused; raises CanPause and CanResume, which it
        /// switches between.
        /// </summary>
        public bool IsLiveMeasurementPaused
        {
            get => _isLiveMeasurementPaused;
            private set
            {
                if (_isLiveMeasurementPaused == value)
                {
                    return;
                }

                _isLiveMeasurementPaused = value;
                OnPropertyChanged(nameof(CanPauseMeasurement));
                OnPropertyChanged(nameof(CanResumeMeasurement));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts true, so start, export and batch toggles are enabled before the first
        /// notification arrives. Its setter raises every availability property that reads it.
        /// </summary>
        public bool IsLiveMeasurementStopped
        {
            get => _isLiveMeasurementStopped;
            private set
            {
                if (_isLiveMeasurementStopped == value)
                {
                    return;
                }

                _isLiveMeasurementStopped = value;
                OnPropertyChanged(nameof(CanStartMeasurement));
                OnPropertyChanged(nameof(CanUpdateReference));
                OnPropertyChanged(nameof(CanChangePlaneOffset));
                OnPropertyChanged(nameof(CanStartStopPlayer));
                OnPropertyChanged(nameof(CanSavePlaybackToVideo));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Playback state comes only from notifications or status queries flagged
        /// PlaybackNotCamera; it is independent of the live flags.
        /// </summary>
        public bool IsPlayBackRunning
        {
            get => _isPlayBackRunning;
            private set
            {
                if (_isPlayBackRunning == value)
                {
                    return;
                }

                _isPlayBackRunning = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Also starts true; it gates live start and stop and chooses between the playback
        /// play/save and stop buttons.
        /// </summary>
        public bool IsPlayBackStopped
        {
            get => _isPlayBackStopped;
            private set
            {
                if (_isPlayBackStopped == value)
                {
                    return;
                }

                _isPlayBackStopped = value;
                OnPropertyChanged(nameof(CanStartMeasurement));
                OnPropertyChanged(nameof(CanUpdateReference));
                OnPropertyChanged(nameof(CanStopMeasurement));
                OnPropertyChanged(nameof(IsPlaybackPlaySaveVisible));
                OnPropertyChanged(nameof(IsPlaybackStopVisible));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Refreshed after each live stop from GetMethodHasDataForPlayback and cleared on
        /// deactivation; gates both playback and saving playback to video.
        /// </summary>
        public bool HasDataForPlayback
        {
            get => _hasDataForPlayback;
            private set
            {
                if (_hasDataForPlayback == value)
                {
                    return;
                }

                _hasDataForPlayback = value;
                OnPropertyChanged(nameof(CanStartStopPlayer));
                OnPropertyChanged(nameof(CanSavePlaybackToVideo));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set when a measurement starts, true only if result saving is active and the method has
        /// at least one probe; cleared on deactivation. It enables OpenSavedResultsCommand.
        /// </summary>
        public bool HasSavedResults
        {
            get => _hasSavedResults;
            private set
            {
                if (_hasSavedResults == value)
                {
                    return;
                }

                _hasSavedResults = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A live measurement starts only when neither a live measurement nor a playback is active,
        /// so the two never run together through these commands.
        /// </summary>
        public bool CanStartMeasurement => IsLiveMeasurementStopped && IsPlayBackStopped;

        public ICommand StartMeasurementCommand { get; }

        public bool CanPauseMeasurement => IsLiveMeasurementRunning && !IsLiveMeasurementPaused;

        public ICommand PauseMeasurementCommand { get; }

        public bool CanResumeMeasurement => IsLiveMeasurementRunning && IsLiveMeasurementPaused;

        public ICommand ResumeMeasurementCommand { get; }

        /// <summary>
        /// Stopping is blocked while a playback runs, even if a live measurement is reported
        /// running.
        /// </summary>
        public bool CanStopMeasurement => IsLiveMeasurementRunning && IsPlayBackStopped;

        public ICommand StopMeasurementCommand { get; }

        /// <summary>
        /// Plane offsets change only when editing is allowed and no live measurement runs.
        /// </summary>
        public bool CanChangePlaneOffset => !IsReadOnly && IsLiveMeasurementStopped;

        /// <summary>
        /// Run fire-and-forget from the notification handler when status becomes Starting; it needs
        /// an open method and asks whether the method has any probes.
        /// </summary>
        private async Task OnMeasurementStartingAsync()
        {
            if (MethodId == null)
            {
                throw new InvalidOperationException("Method must be open.");
            }

            var hasProbes = await _mediator.Send(new GetHasMethodAnyProbes(MethodId));
            HasSavedResults = IsResultsSavingActive && hasProbes;
        }

        /// <summary>
        /// Run after each stop notification: refreshes playback availability, shows the deferred
        /// out-of-space message once, then handles the newest record according to the recording
        /// mode. A mode outside the enum throws ArgumentOutOfRangeException.
        /// </summary>
        private async Task OnMeasurementStoppedAsync()
        {
            if (MethodId == null)
            {
                throw new InvalidOperationException("Method must be open.");
            }

            var hasData = await _mediator.Send(new GetMethodHasDataForPlayback(MethodId));
            HasDataForPlayback = hasData;

            if (_showOutOfSpaceInfoAfterStop)
            {
                await _dialogService.ShowInfo(MideNia.Common.Resources.Strings.Warning, Strings.DriveOutOfSpaceStopped);
                _showOutOfSpaceInfoAfterStop = false;
            }

            switch (RecordingMode)
            {
                case RecordingModeDto.Off:
                    // nothing to do
                    break;
                case RecordingModeDto.Temporary:
                    // handled by separate button
                    break;
                case RecordingModeDto.PostProcessing:
                    // The latest record of the open method is read in the same 2D or 3D space as
                    // the method.
                    var info = new GetLatestRecordInfo(MethodId, Is3D);
                    var fileInfoDto = await _mediator.Send(info);
                    // A result that is not a MethodRecordInfoDto, or one without recorded data, is
                    // deleted at once and the record counter is left unchanged.
                    if (!(fileInfoDto is MethodRecordInfoDto methodRecordInfoDto) || methodRecordInfoDto.HasRecordedData == false)
                    {
                        // delete the record right away
                        var rq = new DeleteRecord(MethodId, fileInfoDto.Name, Is3D);
                        await _mediator.Send(rq);
                        break;
                    }

                    // Counts each kept post-processing record; decremented again below when the
                    // user discards it in the rename dialog.
                    MethodConfig.RecordedMeasurementCount++;

                    if (_renameRecordAfterStop)
                    {
                        // Fetches the method's file info so the names of all existing records can
                        // be handed to the rename dialog.
                        var request = new GetOfflineMethodFileInfo(MethodId, Is3D, false, true);
                        var dto = await _mediator.Send(request);
                        var allRecordNames = dto.Records.Select(r => r.Name).ToList();

                        // Returns true only when the record was deleted, which is what undoes the
                        // increment above.
                        var discarded = await RenameOrDiscardLatestRecordAsync(allRecordNames);
                        if (discarded)
                        {
                            MethodConfig.RecordedMeasurementCount--;
                        }

                        // Cleared after use so a later stop that did not pass through
                        // StopMeasurementAsync shows no dialog.
                        _renameRecordAfterStop = false;
                    }

                    break;
                default: throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Shows the rename dialog for the newest record, where Discard is the custom close button
        /// and Cancel is labelled Keep. Discard asks for confirmation and deletes the record,
        /// returning true; a declined confirmation keeps it and returns false. An affirmative
        /// result with a changed name renames the record; Keep or an unchanged name changes
        /// nothing. Every path except a confirmed discard returns false.
        /// </summary>
        private async Task<bool> RenameOrDiscardLatestRecordAsync(IReadOnlyList<string> allRecordNames)
        {
            if (MethodId == null)
            {
                throw new InvalidOperationException("Method must be open.");
            }

            var latestRecord = await _mediator.Send(new GetLatestRecordInfo(MethodId, Is3D));
            // Both a latest record and at least one name are required; otherwise
            // InvalidOperationException is thrown.
            if (latestRecord == null || allRecordNames.Count == 0)
            {
                throw new InvalidOperationException("The open method must have records.");
            }

            var vm = new RenameRecordDialogVm(latestRecord.Name, allRecordNames)
            {
                ShowCustomCloseButton = true,
                CustomCloseButtonText = Strings.Discard
            };

            var settings = new DialogSettings { CancelButtonText = Strings.Keep };

            var dr = await _dialogService.ShowCustomDialog(vm, settings);

            if (dr == DialogResult.CustomAction)
            {
                var isNegative = (await _dialogService.ShowQuestion(Strings.DiscardRecordTitle, Strings.DiscardRecordMsg)).IsNegative();
                if (isNegative)
                {
                    return false;
                }

                var request = new DeleteRecord(MethodId, latestRecord.Name, Is3D);
                await _mediator.Send(request);
                return true;
            }

            if (dr.IsAffirmative() && latestRecord.Name != vm.RecordName)
            {
                await _mediator.Send(new RenameRecord(MethodId, latestRecord.Name, vm.RecordName, Is3D));
            }

            return false;
        }

        /// <summary>
        /// Adapts the command's nullable parameter; only true means start, so null behaves like
        /// false.
        /// </summary>
        private Task StartStopPlayerAsync(bool? startNotStop)
        {
            return StartStopPlayerAsync(startNotStop == true);
        }

        /// <summary>
        /// Runs under the shared lock. Start is ignored while playback runs and first pushes
        /// entered data via UpdateMethodWithEnteredData; stop is ignored when playback is already
        /// stopped. Both only send a request; IsPlayBackRunning and IsPlayBackStopped change later,
        /// when the matching notification arrives.
        /// </summary>
        private async Task StartStopPlayerAsync(bool startNotStop)
        {
            using (await _startStopAsyncLock.LockAsync())
            {
                if (startNotStop) //start
                {
                    if (IsPlayBackRunning)
                    {
                        return;
                    }

                    UpdateMethodWithEnteredData();

                    var request = new StartPlayback();
                    await _mediator.Send(request);
                }
                else //stop
                {
                    if (IsPlayBackStopped)
                    {
                        return;
                    }

                    var request = new RequestPlaybackStop();
                    await _mediator.Send(request);
                }
            }
        }

        public DelegateCommand<bool?> StartStopPlayerCommand { get; }

        /// <summary>
        /// Queries supported codecs under a progress dialog, prefills an options dialog, and on
        /// confirmation saves the playback as video while API commands are blocked, then reports
        /// success. A cancelled options dialog returns without saving or remembering anything.
        /// </summary>
        private async Task SavePlaybackToVideoAsync()
        {
            if (MethodId == null)
            {
                throw new InvalidOperationException("Method must be open.");
            }

            // query supported codecs
            IReadOnlyList<string> supportedCodecs;
            using (_dialogService.ShowProgressDialog(Strings.QueryingSupportedCodecs))
            {
                supportedCodecs = await _mediator.Send(new GetSupportedCodecsForPlaybackToVideoSaving());
            }

            // prepare defaults
            var recordsFolder = Path.GetDirectoryName(_lastVideoFilePath) ?? Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // Path.ChangeExtension replaces whatever follows the last dot: MethodId "M1" gives
            // "M1.avi", and "test.v2" gives "test.avi".
            var defaultVideoFileName = Path.ChangeExtension(MethodId, "avi");
            var defaultVideoFilePath = _lastVideoFilePath ?? Path.Combine(recordsFolder, defaultVideoFileName);

            // show options dialog
            var dialog = new PlaybackToVideoOptionsDialogViewModel(_dialogService, supportedCodecs)
            {
                ExportFilePath = defaultVideoFilePath
            };

            // The codec dialog keeps its own default unless a codec was chosen in an earlier save.
            if (_lastCodec != null)
            {
                dialog.SelectedCodec = _lastCodec;
            }

            var dr = await _dialogService.ShowCustomDialog(dialog);
            if (dr.IsNegative())
            {
                return;
            }

            // Remembered only after confirmation, so a cancelled dialog leaves the earlier choices
            // for next time.
            _lastVideoFilePath = dialog.ExportFilePath;
            _lastCodec = dialog.SelectedCodec;

            // save video
            using var apiCommandBlocker = _apiCommandAvailabilityService.BlockApiCommandsScope();

            // The same source is handed to the progress dialog and, as its token, to the save
            // request, tying the request to the dialog for its whole run.
            using var cts = new CancellationTokenSource();
            using (var progressDialog = _dialogService.ShowProgressDialog(Common.Resources.Strings.SavingVideo, false, cts))
            {
                await _mediator.Send(new SavePlaybackToVideo(
                    dialog.ExportFilePath,
                    dialog.SelectedCodec,
                    dialog.FramesPerSecond,
                    progressDialog), cts.Token);
            }

            await _dialogService.ShowInfo(Common.Resources.Strings.Info, Strings.VideoHasBeenSaved);
        }

        public DelegateCommand SavePlaybackToVideoCommand { get; }

        /// <summary>
        /// Saving to video and playing back both need recorded data and no running live
        /// measurement.
        /// </summary>
        private bool CanSavePlaybackToVideo => IsLiveMeasurementStopped && HasDataForPlayback;

        private bool CanStartStopPlayer => IsLiveMeasurementStopped && HasDataForPlayback;

        public bool IsBatchComputationModeSupportedByLicense
        {
            get => _isBatchComputationModeSupportedByLicense;
            private set
            {
                if (_isBatchComputationModeSupportedByLicense == value)
                {
                    return;
                }

                _isBatchComputationModeSupportedByLicense = value;
                OnPropertyChanged();
            }
        }

        public bool IsBatchComputingModeEnabled
        {
            get => _isBatchComputingModeEnabled;
            private set
            {
                if (_isBatchComputingModeEnabled == value)
                {
                    return;
                }

                _isBatchComputingModeEnabled = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Assigned from outside; this view model only stores it and raises the change.
        /// </summary>
        public DelegateCommand PostProcessMethodCommand
        {
            get => _postProcessMethodCommand;
            set
            {
                if (Equals(_postProcessMethodCommand, value))
                {
                    return;
                }

                _postProcessMethodCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Replaced wholesale by RefreshMethodConfig; the setter raises IsResultsSavingActive and
        /// IsRealtimeExportActive because both read from this object.
        /// </summary>
        public MethodConfigViewModel MethodConfig
        {
            get => _methodConfig;
            set
            {
                if (Equals(_methodConfig, value))
                {
                    return;
                }

                _methodConfig = value;
                OnPropertyChanged(nameof(IsResultsSavingActive));
                OnPropertyChanged(nameof(IsRealtimeExportActive));
                OnPropertyChanged(nameof(CanChangePlaneOffset));
                OnPropertyChanged();
            }
        }

        public IDeviceControlViewModel DeviceControlViewModel { get; }

        /// <summary>
        /// Executes UpdateReferenceCommand only when its CanExecute allows it, so entered data is
        /// applied only in a state where a reference update is permitted.
        /// </summary>
        private void UpdateMethodWithEnteredData()
        {
            if (UpdateReferenceCommand.CanExecute())
            {
                UpdateReferenceCommand.Execute();
            }
        }

        /// <summary>
        /// Runs its checks before taking the lock, so the question dialogs do not hold it: running
        /// input and output devices, scripts for custom values, and disk status when recording. Any
        /// refusal returns before anything starts. Inside the lock it re-checks the running flag,
        /// pushes entered data, and hands the start to the workflow manager.
        /// </summary>
        private async Task StartMeasurementAsync()
        {
            // it is intentional to not have these checks in View Model Logic

            if (!await CheckIoDeviceAvailabilityAsync())
            {
                return;
            }

            // check whether custom value scripts are defined where needed
            var selectedValues = await _mediator.Send(new GetComputedValuesConfigs(MethodId));
            var scriptDtos = await _mediator.Send(new GetAllCustomValueScripts());
            // A custom value lacks its script when no script's Name equals the value's ProbeId;
            // for example a custom value with ProbeId "Strain" and scripts named only "Force"
            // triggers the question.
            var existsAnyInputValueWithMissingCustomScript = selectedValues
                .Any(item => item.IsCustomValue && scriptDtos.All(s => s.Name != item.ProbeId));

            if (existsAnyInputValueWithMissingCustomScript)
            {
                var answer = await _dialogService.ShowQuestion(Common.Resources.Strings.Warning, Common.Resources.Strings.CustomValueScriptMissing);
                if (answer.IsNegative())
                {
                    return;
                }
            }

            // if recording, checked whether remaining time on the drive is enough to finish the measurement

            if (IsAnyRecordingSelected)
            {
                if (_lastDiskStatus == DiskUsageStatus.Caution)
                {
                    var answer = await _dialogService.ShowQuestion(Common.Resources.Strings.Warning, Strings.DriveRunningOutOfSpaceQuestion);
                    if (answer.IsNegative())
                    {
                        return;
                    }
                }
                else if (_lastDiskStatus == DiskUsageStatus.Critical)
                {
                    await _dialogService.ShowInfo(Common.Resources.Strings.Warning, Strings.DriveOutOfSpaceUnableToStart);
                    return;
                }
            }

            // finally, everything is checked, we can start the measurement
            using (await _startStopAsyncLock.LockAsync())
            {
                // Rechecked inside the lock so a start that queued behind another start returns
                // instead of starting twice.
                if (IsLiveMeasurementRunning)
                {
                    return;
                }

                UpdateMethodWithEnteredData();

                await _uiWorkflowManager.StartMeasurementAsync();
            }
        }

        /// <summary>
        /// Returns true when every input value finds a running device and channel with matching
        /// names and every configured output does too. The first input failure and the first output
        /// failure each add one message, and each loop stops there, so at most two messages appear,
        /// separated by a blank line, before false is returned.
        /// </summary>
        public async Task<bool> CheckIoDeviceAvailabilityAsync()
        {
            var errStringBuilder = new StringBuilder();

            var selectedValues = await _mediator.Send(new GetComputedValuesConfigs(MethodId));

            var inDevices = await _mediator.Send(new GetRunningInputDevices());
            foreach (var value in selectedValues.Where(item => item.IsInputValue))
            {
                // Devices and channels are matched by exact name; a device without the channel
                // counts as not running.
                var inDevice = inDevices.FirstOrDefault(o => o.DeviceName == value.InputDeviceName);
                var inChannel = inDevice?.Channels.FirstOrDefault(o => o.Name == value.InputChannelName);
                if (inDevice == null || inChannel == null)
                {
                    errStringBuilder.Append(Strings.InputDeviceNotRunning);
                    break;
                }
            }

            var outDevices = await _mediator.Send(new GetRunningOutputDevices());
            foreach (var outputConfig in selectedValues.SelectMany(item => item.Outputs))
            {
                var outDevice = outDevices.FirstOrDefault(o => o.DeviceName == outputConfig.DeviceName);
                var outChannel = outDevice?.ChannelNames.FirstOrDefault(o => o.Name == outputConfig.DeviceChannel);
                if (outDevice == null || outChannel == null)
                {
                    // Two AppendLine calls end the input message and then add an empty line before
                    // the output message.
                    if (errStringBuilder.Length > 0)
                    {
                        errStringBuilder.AppendLine();
                        errStringBuilder.AppendLine();
                    }

                    errStringBuilder.Append(Strings.OutputDeviceNotRunning);
                    break;
                }
            }

            if (errStringBuilder.Length > 0)
            {
                var message = errStringBuilder.ToString();
                await _dialogService.ShowInfo(Common.Resources.Strings.Warning, message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Pause and resume are guarded by the paused flag only; the workflow manager's calls do
        /// the actual state change, reported back through notifications.
        /// </summary>
        private async Task PauseMeasurementAsync()
        {
            if (IsLiveMeasurementPaused)
            {
                return;
            }

            await _uiWorkflowManager.PauseMeasurementAsync();
        }

        private async Task ResumeMeasurementAsync()
        {
            if (!IsLiveMeasurementPaused)
            {
                return;
            }

            await _uiWorkflowManager.ResumeMeasurementAsync();
        }

        /// <summary>
        /// Takes the shared lock and ignores the call when the live measurement is already stopped.
        /// In PostProcessing mode it sets the rename flag before stopping, so
        /// OnMeasurementStoppedAsync offers rename or discard for this stop.
        /// </summary>
        private async Task StopMeasurementAsync()
        {
            using (await _startStopAsyncLock.LockAsync())
            {
                if (IsLiveMeasurementStopped)
                {
                    return;
                }

                if (RecordingMode == RecordingModeDto.PostProcessing)
                {
                    _renameRecordAfterStop = true;
                }

                await _uiWorkflowManager.StopMeasurementAsync();
            }
        }
        
        /// <summary>
        /// Starting resets the dropped-image count and starts OnMeasurementStartingAsync; that
        /// check comes before the playback branch, so it also runs for playback starts. Playback
        /// notifications then update only the playback flags and return, so they never trigger stop
        /// handling. Camera notifications update the live flags, and a stopped one launches
        /// OnMeasurementStoppedAsync fire-and-forget with failures reported to the user.
        /// </summary>
        private void OnMeasurementNotification(MeasurementNotification ntx)
        {
            if (ntx.Status == MeasurementStatusType.Starting)
            {
                DroppedImageCount = 0;
                OnMeasurementStartingAsync().WithLogger(Log);
            }

            if (ntx.PlaybackNotCamera)
            {
                IsPlayBackRunning = ntx.IsRunning;
                IsPlayBackStopped = ntx.IsStopped;
                return;
            }

            IsLiveMeasurementRunning = ntx.IsRunning;
            IsLiveMeasurementPaused = ntx.Status == MeasurementStatusType.Paused;
            IsLiveMeasurementStopped = ntx.IsStopped;

            if (ntx.IsStopped)
            {
                OnMeasurementStoppedAsync().WithLogger(Log, _dialogService, Strings.MeasurementStopFailed);
            }
        }
        
        /// <summary>
        /// Text built by UiTimerOnTick each second while recording is selected; ordinal comparison
        /// skips notifications when the text is unchanged.
        /// </summary>
        public string DriveUsageInfo
        {
            get => _driveUsageInfo;
            private set
            {
                if (string.Equals(_driveUsageInfo, value, StringComparison.Ordinal)) return;
                _driveUsageInfo = value;
                OnPropertyChanged();
            }
        }

        public Brush DriveUsageBrush
        {
            get => _driveUsageBrush;
            private set
            {
                if (Equals(_driveUsageBrush, value)) return;
                _driveUsageBrush = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Also raises IsSavingBufferInCriticalLoad, which derives from it.
        /// </summary>
        public int SavingBufferPercentageLoad
        {
            get => _savingBufferPercentageLoad;
            private set
            {
                if (_savingBufferPercentageLoad == value) return;
                _savingBufferPercentageLoad = value;
                OnPropertyChanged(nameof(IsSavingBufferInCriticalLoad));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Critical from 80 percent upward: 79 is false, 80 is true.
        /// </summary>
        public bool IsSavingBufferInCriticalLoad => SavingBufferPercentageLoad >= 80;

        // keep in sync with DroppedImagesInfo
        public int DroppedImageCount
        {
            // Reset on activation and when a measurement starts, otherwise overwritten each second
            // by the timer from the hardware usage info.
            get => _droppedImageCount;
            set
            {
                if (_droppedImageCount == value) return;
                _droppedImageCount = value;

                OnPropertyChanged(nameof(AnyImageDropped));
                OnPropertyChanged(nameof(DroppedImagesInfo));
                OnPropertyChanged();
            }
        }

        public bool AnyImageDropped => DroppedImageCount > 0;

        // keep in sync with DroppedImageCount
        public string DroppedImagesInfo => $"Dropped Images: {DroppedImageCount}";

        /// <summary>
        /// Linking switches the one-in-N mode off, which sets the value to CameraFps and commits it
        /// if it changed; unlinking commits the current value directly as an explicit rate.
        /// </summary>
        public bool IsRecordingFpsLinked
        {
            get => _isRecordingFpsLinked;
            set
            {
                if (_isRecordingFpsLinked == value) return;

                _isRecordingFpsLinked = value;
                OnPropertyChanged();

                if (value)
                {
                    IsRecordingFpsOneInN = false;
                }
                else
                {
                    CommitRecordingConfigAsync().WithLogger(Log);
                }
            }
        }

        /// <summary>
        /// Has no equality check, so every assignment raises the dependent hint, precision and
        /// bound properties and resets the value: to a period of 1 when enabling, or to CameraFps
        /// when disabling.
        /// </summary>
        public bool IsRecordingFpsOneInN
        {
            get => _isRecordingFpsOneInN;
            set
            {
                _isRecordingFpsOneInN = value;
                OnPropertyChanged(nameof(RecordingFpsOrPeriodHint));
                OnPropertyChanged(nameof(MaxRecordingFpsDecimalPlaces));
                OnPropertyChanged(nameof(MaxRecordingFps));
                OnPropertyChanged(nameof(MinRecordingFps));
                OnPropertyChanged();

                RecordingFpsOrPeriod = value ? 1 : CameraFps;
            }
        }

        /// <summary>
        /// Every change is committed through CommitRecordingConfigAsync, which does nothing until
        /// IsActivated is true.
        /// </summary>
        public double RecordingFpsOrPeriod
        {
            get => _recordingFpsOrPeriod;
            set
            {
                if (_recordingFpsOrPeriod == value) return;

                _recordingFpsOrPeriod = value;
                OnPropertyChanged();

                CommitRecordingConfigAsync().WithLogger(Log);
            }
        }

        public string RecordingFpsOrPeriodHint => IsRecordingFpsOneInN ? Strings.RecordingPeriod : Common.Resources.Strings.RecordingFPS;

        /// <summary>
        /// A period is a whole number from 1 to 999,999; a rate has up to three decimals and lies
        /// between 0 and the current CameraFps.
        /// </summary>
        public double MaxRecordingFpsDecimalPlaces => IsRecordingFpsOneInN ? 0 : 3;

        public double MaxRecordingFps => IsRecordingFpsOneInN ? 999_999 : CameraFps;

        public double MinRecordingFps => IsRecordingFpsOneInN ? 1 : 0;

        /// <summary>
        /// True for Temporary and PostProcessing, the two recording modes.
        /// </summary>
        public bool RecordImages => RecordingMode != RecordingModeDto.Off;

        /// <summary>
        /// Raises every visibility and selection property that reads the mode, then commits the
        /// recording config.
        /// </summary>
        public RecordingModeDto RecordingMode
        {
            get => _recordingMode;
            set
            {
                if (_recordingMode == value)
                {
                    return;
                }

                _recordingMode = value;
                OnPropertyChanged(nameof(RecordImages));
                OnPropertyChanged(nameof(IsPlaybackPlaySaveVisible));
                OnPropertyChanged(nameof(IsPlaybackStopVisible));
                OnPropertyChanged(nameof(IsPlaybackRecordingSelected));
                OnPropertyChanged(nameof(IsPostProcessRecordingSelected));
                OnPropertyChanged(nameof(IsAnyRecordingSelected));
                OnPropertyChanged();

                CommitRecordingConfigAsync().WithLogger(Log);
            }
        }

        /// <summary>
        /// Temporary recording shows play and save while playback is stopped, and stop while it
        /// runs; other modes show neither.
        /// </summary>
        public bool IsPlaybackPlaySaveVisible => RecordingMode == RecordingModeDto.Temporary && IsPlayBackStopped;

        public bool IsPlaybackStopVisible => RecordingMode == RecordingModeDto.Temporary && !IsPlayBackStopped;

        public bool IsPlaybackRecordingSelected => RecordingMode == RecordingModeDto.Temporary;

        public bool IsPostProcessRecordingSelected => RecordingMode == RecordingModeDto.PostProcessing;

        public bool IsAnyRecordingSelected => RecordingMode is RecordingModeDto.Temporary or RecordingModeDto.PostProcessing;

        /// <summary>
        /// True when any of data export, video export or result saving is active.
        /// </summary>
        public bool IsRealtimeExportActive => IsDataExportActive || IsVideoExportActive || IsResultsSavingActive;

        public bool IsDataExportActive
        {
            get => _isDataExportActive;
            private set
            {
                if (_isDataExportActive == value)
                {
                    return;
                }

                _isDataExportActive = value;
                OnPropertyChanged(nameof(IsRealtimeExportActive));
                OnPropertyChanged();
            }
        }

        public bool IsVideoExportActive
        {
            get => _isVideoExportActive;
            private set
            {
                if (_isVideoExportActive == value)
                {
                    return;
                }

                _isVideoExportActive = value;
                OnPropertyChanged(nameof(IsRealtimeExportActive));
                OnPropertyChanged();
            }
        }

        public bool IsSigmaSupportedByLicense
        {
            get => _isSigmaSupportedByLicense;
            private set
            {
                if (_isSigmaSupportedByLicense == value)
                {
                    return;
                }

                _isSigmaSupportedByLicense = value;
                OnPropertyChanged(nameof(IsOpenSavedResultsVisible));
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// The saved-results button shows only when the license feature is present and the results
        /// file can be opened externally.
        /// </summary>
        public bool IsOpenSavedResultsVisible => IsSigmaSupportedByLicense && IsResultsFileAssociationFound;

        private bool IsResultsFileAssociationFound
        {
            get => _isResultsFileAssociationFound;
            set
            {
                if (_isResultsFileAssociationFound == value) return;
                _isResultsFileAssociationFound = value;
                OnPropertyChanged(nameof(IsOpenSavedResultsVisible));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Reads straight from MethodConfig; ToggleSaveResultsAsync changes that object in place
        /// and therefore raises this name by hand.
        /// </summary>
        public bool IsResultsSavingActive => MethodConfig.IsResultsSavingActive;

        /// <summary>
        /// Has no equality check; each assignment raises the plane-offset availability and, when
        /// read-only, makes the device control view model's auto shutter and synchronization
        /// controls unavailable.
        /// </summary>
        public bool IsReadOnly
        {
            get => _isReadOnly;
            set
            {
                _isReadOnly = value;
                OnPropertyChanged(nameof(CanChangePlaneOffset));
                OnPropertyChanged();

                DeviceControlViewModel.IsAutoShutterControlAvailable = value == false;
                DeviceControlViewModel.IsSynchronizationControlAvailable = value == false;
            }
        }

        /// <summary>
        /// Raises MaxRecordingFps because the upper bound of a rate equals the camera rate.
        /// </summary>
        public double CameraFps
        {
            get => _cameraFps;
            set
            {
                if (_cameraFps == value) return;

                _cameraFps = value;
                OnPropertyChanged(nameof(MaxRecordingFps));
                OnPropertyChanged();

                // When linked, the rate follows the camera. When not linked and not in 1-in-N mode,
                // it is clamped so that it never exceeds the new camera rate; a 1-in-N period is
                // kept. For example, 50 fps with the camera dropping to 30 gives 30.
                RecordingFpsOrPeriod = IsRecordingFpsLinked ? value : IsRecordingFpsOneInN ? RecordingFpsOrPeriod : Math.Min(RecordingFpsOrPeriod, value);
            }
        }

        /// <summary>
        /// Identifies the open method for every request; it must be set before OnActivateAsync,
        /// which throws otherwise.
        /// </summary>
        public string MethodId
        {
            get => _method2dId;
            set
            {
                if (string.Equals(_method2dId, value, StringComparison.Ordinal)) return;
                _method2dId = value;
                OnPropertyChanged();
            }
        }

        public bool Is3D
        {
            get => _is3D;
            set
            {
                if (_is3D == value) return;
                _is3D = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// While false, recording settings are not committed and the timer does nothing.
        /// </summary>
        public bool IsActivated
        {
            get => _isActivated;
            set
            {
                if (_isActivated == value) return;
                _isActivated = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Loads license flags and the external-open check first, then in a try block activates
        /// device control and loads recording, export, capability and method settings. The finally
        /// block always subscribes to notifications and applies the current measurement status, so
        /// the panel reflects the real state and keeps receiving updates even when loading fails.
        /// </summary>
        public async Task OnActivateAsync()
        {
            if (MethodId == null)
            {
                throw new InvalidOperationException("AssociatedMethodId must be specified.");
            }

            IsBatchComputationModeSupportedByLicense = _licenseManager.IsFeatureAvailable(Feature.SupportBatchComputingMode);
            IsSigmaSupportedByLicense = _licenseManager.IsFeatureAvailable(Feature.OpenLiveResultsInSigma);

            var willOpenExternally = await _mediator.Send(new GetCanOpenResultsExternally());
            IsResultsFileAssociationFound = willOpenExternally;
            
            try
            {
                await DeviceControlViewModel.OnActivateAsync();
                DeviceControlViewModel.IsActivated = true;
                // Reset so a disk status from an earlier activation cannot block or prompt the
                // next start.
                _lastDiskStatus = DiskUsageStatus.Unknown;
                DroppedImageCount = 0;
                var isBatchComputingModeEnabled = await _mediator.Send(new GetIsBatchComputingModeEnabled(MethodId));
                IsBatchComputingModeEnabled = isBatchComputingModeEnabled;

                var recordingConfig = await _mediator.Send(new GetRecordingConfig());
                RecordingMode = recordingConfig.RecordingMode;

                // A null stored rate means the recording follows the camera. A stored rate of 0.5
                // or less is shown as a rounded period: 0.25 gives 4, 0.5 gives 2, while 0.6 stays
                // a rate of 0.6.
                IsRecordingFpsLinked = recordingConfig.RecordingFps == null;
                if (recordingConfig.RecordingFps != null)
                {
                    IsRecordingFpsOneInN = recordingConfig.RecordingFps <= 0.5;
                    RecordingFpsOrPeriod = IsRecordingFpsOneInN ? Math.Round(1 / recordingConfig.RecordingFps.Value) : recordingConfig.RecordingFps.Value;
                }

                var dataExportOptionsDto = await _mediator.Send(new GetDataExportOptions(MethodId));
                IsDataExportActive = dataExportOptionsDto.Mode != DataExportModeDto.Off;

                var videoExportOptionsDto = await _mediator.Send(new GetVideoExportOptions(MethodId));
                IsVideoExportActive = videoExportOptionsDto.IsExportActive;

                var isCameraUsedInDynamicRecording = await _mediator.Send(new HaveOpenCamerasDynamicRecordingCapability());
                // Each recorder type needs both the camera capability and the recording license
                // feature.
                IsDynamicRecordingSupported = isCameraUsedInDynamicRecording && _licenseManager.IsFeatureAvailable(Feature.RecordingSupport);

                var isCameraUsedForHighSpeedRecording = await _mediator.Send(new HaveOpenCamerasHighSpeedRecordingCapability());
                IsHighSpeedRecordingSupported = isCameraUsedForHighSpeedRecording && _licenseManager.IsFeatureAvailable(Feature.RecordingSupport);

                await RefreshMethodConfig();

                await DeviceControlViewModel.UpdateStateFromDomainAsync(MethodId, IsReadOnly);
            }
            finally
            {
                // Subscribing before reading the status means a change after the read still
                // arrives as a notification.
                EventNotifier.SubscribeUi<MeasurementNotification>(OnMeasurementNotification);

                var measurementStatus = await _mediator.Send(new GetMeasurementStatus(MethodId));
                // We play back only images, not sensor values. Hence, we expect values in latest state (or the have not been deleted completely). 
                // But "Starting" and "Paused" values don't make much sense - only "Running" and "Stopped" are supported right now.
                if (measurementStatus.PlaybackNotCamera)
                {
                    // Playback status sets only the playback flags, mirroring how
                    // OnMeasurementNotification routes the same distinction.
                    IsPlayBackRunning = measurementStatus.IsRunning;
                    IsPlayBackStopped = measurementStatus.IsStopped;
                }
                else
                {
                    IsLiveMeasurementRunning = measurementStatus.IsRunning;
                    IsLiveMeasurementPaused = measurementStatus.Type == MeasurementStatusType.Paused;
                    IsLiveMeasurementStopped = measurementStatus.IsStopped;
                }

                EventNotifier.SubscribeUi<MessageQueueDismissedNotification>(OnMessageQueueDismissedNotification);
                EventNotifier.SubscribeUi<CalibrationParametersChanged>(OnCalibrationParametersChanged);
            }
        }

        /// <summary>
        /// Reloads the open method's config and replaces MethodConfig with a new view model that
        /// uses the mapper's unit; throws when the mapper's 2D or 3D kind differs from Is3D.
        /// </summary>
        private async Task RefreshMethodConfig()
        {
            var dto = await _mediator.Send(new GetOpenMethodConfig(MethodId));
            var mapper = await _mediator.Send(new GetCurrentCoordinatesMapper(MethodId));
            if (mapper.Is3D != Is3D)
            {
                throw new InvalidOperationException("Logic error - the coordinate mapper does not match the associated method.");
            }

            MethodConfig = new MethodConfigViewModel(dto, mapper.UnitName);
        }

        /// <summary>
        /// Unsubscribes first, so stop notifications raised by the shutdown below no longer reach
        /// the handlers here. It then stops a running live measurement and playback and the input
        /// devices; the finally block clears playback and saved-results flags and deactivates
        /// device control even if stopping failed.
        /// </summary>
        public async Task OnDeactivateAsync()
        {
            EventNotifier.Unsubscribe<MeasurementNotification>(OnMeasurementNotification);
            EventNotifier.Unsubscribe<MessageQueueDismissedNotification>(OnMessageQueueDismissedNotification);
            EventNotifier.Unsubscribe<CalibrationParametersChanged>(OnCalibrationParametersChanged);
            try
            {
                if (IsLiveMeasurementRunning)
                {
                    await StopMeasurementAsync();
                }

                if (IsPlayBackRunning)
                {
                    await StartStopPlayerAsync(false);
                }

                await _mediator.Send(new StopInputDevices());
            }
            finally
            {
                HasDataForPlayback = false;
                HasSavedResults = false;
                DeviceControlViewModel.IsActivated = false;
                await DeviceControlViewModel.OnDeactivateAsync();
            }
        }

        /// <summary>
        /// Skipped until activated. Linked mode leaves RecordingFps unset, so null means follow the
        /// camera; a one-in-N period is sent as its reciprocal, for example period 3 becomes 0.333
        /// fps, which OnActivateAsync turns back into period 3; any other value is sent as is.
        /// </summary>
        private async Task CommitRecordingConfigAsync()
        {
            if (!IsActivated)
            {
                return;
            }

            var dto = new RecordingConfigDto { RecordingMode = RecordingMode, };
            if (IsRecordingFpsLinked == false)
            {
                dto.RecordingFps = IsRecordingFpsOneInN ? 1d / RecordingFpsOrPeriod : RecordingFpsOrPeriod;
            }

            await _mediator.Send(new SetRecordingConfig(dto));
        }

        /// <summary>
        /// Ignored when read-only. On confirmation it stores the text in MethodConfig, sends it for
        /// the open method, and then reloads the whole config from the domain.
        /// </summary>
        private async Task EditNotesAsync()
        {
            if (IsReadOnly)
            {
                return;
            }

            var vm = new TextEditDialogViewModel
            {
                Title = Common.Resources.Strings.EditMethodNote,
                Hint = Common.Resources.Strings.Notes,
                Text = MethodConfig.MethodNotes,
            };

            var res = await _dialogService.ShowCustomDialog(vm);

            if (res.IsNegative())
            {
                return;
            }

            MethodConfig.MethodNotes = vm.Text;
            await _mediator.Send(new UpdateMethodNotes(
                MethodId ?? throw new InvalidOperationException(),
                MethodConfig.MethodNotes
            ));

            await RefreshMethodConfig();
        }

        /// <summary>
        /// Flips the local flag first, so the view updates at once, then sends the new value for
        /// the method; ignored when read-only.
        /// </summary>
        private async Task ToggleBatchComputingModeAsync()
        {
            if (IsReadOnly)
            {
                return;
            }

            IsBatchComputingModeEnabled = !IsBatchComputingModeEnabled;

            await _mediator.Send(new SetBatchComputingModeEnabled(
                MethodId,
                IsBatchComputingModeEnabled
            ));
        }

        private async Task ToggleSaveResultsAsync()
        {
            if (IsReadOnly)
            {
                return;
            }

            // Changed in place on MethodConfig, so the dependent properties are raised by hand
            // after the request succeeds.
            MethodConfig.IsResultsSavingActive = !MethodConfig.IsResultsSavingActive;

            await _mediator.Send(new UpdateIsResultsSavingActive(
                MethodId ?? throw new InvalidOperationException(),
                MethodConfig.IsResultsSavingActive
            ));

            OnPropertyChanged(nameof(IsResultsSavingActive));
            OnPropertyChanged(nameof(IsRealtimeExportActive));
        }

        private async Task OpenSavedResultsAsync()
        {
            var request = new OpenLiveSavedResultsFile(MethodId);
            await _mediator.Send(request);
        }

        /// <summary>
        /// Prefills the data export dialog from stored options and, on confirmation, stores the new
        /// options and updates the active flag. The area export option is offered only when the
        /// method has reference DIC areas.
        /// </summary>
        private async Task ExportDataAsync()
        {
            if (MethodId == null)
            {
                throw new InvalidOperationException("Method must be open.");
            }

            var referenceProbes = await _mediator.Send(new GetMethodReferenceProbes(MethodId));

            var options = await _mediator.Send(new GetDataExportOptions(MethodId));

            var exportPath = options.ExportPath;
            // An empty stored path falls back to the Personal folder.
            if (string.IsNullOrEmpty(exportPath))
            {
                exportPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            // An existing directory gets a file name appended, so "C:\Data" with MethodId "M1"
            // becomes "C:\Data\M1.tsv"; a path that is not an existing directory is kept as typed.
            if (Directory.Exists(exportPath))
            {
                var fileName = Path.ChangeExtension(MethodId, "tsv");
                exportPath = Path.Combine(exportPath, fileName);
            }

            var dialog = new DataExportOptionsDialogViewModel(_dialogService, exportPath, true)
            {
                ExportMode = options.Mode,
                DicAreaExportType = options.DicAreaExportType,
                ExportSelectionNotAll = options.ExportSelectionNotAll,
                AppendTimestampToSelectionFilename = options.AppendTimestampToSelectionFilename,
                IsDicAreaExportTypeVisible = referenceProbes.DicAreas.Any()
            };

            var result = await _dialogService.ShowCustomDialog(dialog);
            if (result.IsNegative())
            {
                return;
            }

            options = new DataExportOptionsDto
            {
                Mode = dialog.ExportMode,
                DicAreaExportType = dialog.DicAreaExportType,
                ExportSelectionNotAll = dialog.ExportSelectionNotAll,
                ExportPath = dialog.ExportPath,
                AppendTimestampToSelectionFilename = dialog.AppendTimestampToSelectionFilename
            };

            // Active means any export mode other than Off.
            IsDataExportActive = dialog.ExportMode != DataExportModeDto.Off;

            await _mediator.Send(new SetDataExportOptions(MethodId, options));
        }

        /// <summary>
        /// Prefills the real-time video export dialog from stored options and, on confirmation,
        /// stores the new options and the active flag. A missing encoder shows as the type's
        /// default value.
        /// </summary>
        private async Task ExportVideoAsync()
        {
            if (MethodId == null)
            {
                throw new InvalidOperationException("Method must be open.");
            }

            var options = await _mediator.Send(new GetVideoExportOptions(MethodId));

            var exportFilePath = options.ExportFilePath;
            // Only an empty stored path falls back to the user's Videos folder with MethodId plus
            // ".avi".
            if (string.IsNullOrEmpty(exportFilePath))
            {
                var videosPath = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
                var videoFileName = Path.ChangeExtension(MethodId, "avi");
                exportFilePath = Path.Combine(videosPath, videoFileName);
            }

            var dialog = new RealTimeVideoExportOptionsDialogViewModel(_dialogService)
            {
                IsExportActive = options.IsExportActive,
                AppendTimestampToFilename = options.AppendTimestampToFilename,
                ExportFilePath = exportFilePath,
                SelectedEncoder = options.Encoder.GetValueOrDefault(),
                SelectedCodec = options.Codec
            };

            var result = await _dialogService.ShowCustomDialog(dialog);
            if (result.IsNegative())
            {
                return;
            }

            options = new VideoExportOptionsDto
            {
                IsExportActive = dialog.IsExportActive,
                AppendTimestampToFilename = dialog.AppendTimestampToFilename,
                ExportFilePath = dialog.ExportFilePath,
                Encoder = dialog.SelectedEncoder,
                Codec = dialog.SelectedCodec
            };

            IsVideoExportActive = dialog.IsExportActive;

            await _mediator.Send(new SetVideoExportOptions(MethodId, options));
        }

        /// <summary>
        /// The notifier calls a synchronous handler, so the async work is started here with its
        /// failures logged.
        /// </summary>
        private void OnCalibrationParametersChanged(CalibrationParametersChanged ntx)
        {
            OnCalibrationParametersChangedAsync(ntx).WithLogger(Log);
        }

        /// <summary>
        /// Ignores changes for other methods; for this method it reloads the config and warns when
        /// the change reset probes that fell outside the image.
        /// </summary>
        private async Task OnCalibrationParametersChangedAsync(CalibrationParametersChanged ntx)
        {
            if (MethodId != ntx.MethodId)
            {
                return;
            }

            await RefreshMethodConfig();

            if (ntx.ProbesReset)
            {
                await _dialogService.ShowInfo(MideNia.Common.Resources.Strings.Warning,
                    MideNia.Common.Resources.Strings.ProbesMappedOutsideOfImage);
            }
        }

        private void OnMessageQueueDismissedNotification(MessageQueueDismissedNotification ntx)
        {
            _loopErrorOccurred = false;
        }

        /// <summary>
        /// Runs once per second at most, and only while activated, while recording is selected and
        /// while no earlier poll has failed. The deferral is held for the whole poll. A null usage
        /// result leaves every value unchanged.
        /// </summary>
        private async void UiTimerOnTick(object sender, UiUpdateTimerEventArgs e)
        {
            if (_loopErrorOccurred || !IsActivated || !IsAnyRecordingSelected || !e.IsNewSecond)
            {
                return;
            }

            using (e.GetDeferral())
            {
                try
                {
                    // Asks for usage of the open method, passing whether Temporary recording is
                    // selected.
                    var request = new GetHwResourcesUsageInfo(MethodId, IsPlaybackRecordingSelected, true);
                    var hwResUsageInfo = await _mediator.Send(request);
                    if (hwResUsageInfo == null)
                    {
                        return;
                    }
                    
                    // Hours are floored and capped at 99 and minutes come from the TimeSpan's
                    // minute part: 7 h 5 min gives "07h 05m", and 125 h 30 min gives "99h 30m".
                    var hoursDisp = Math.Min(Math.Floor(hwResUsageInfo.RemainingTime.TotalHours), 99);
                    var timeDispString = $"{hoursDisp:00}h {hwResUsageInfo.RemainingTime.Minutes:D2}m"; //even though the 99 hours is a "silly" limit, it fits the display and lets the Ui layout stay static as the number of hours changes (as with "23h 59m" vs "07h 59m")
                    // With a current record size the resource format is used; otherwise the text
                    // reads like "512GB @ 120.0MB/s = 01h 11m".
                    DriveUsageInfo = hwResUsageInfo.CurrentRecordSizeGb != null ? 
                        string.Format(MideNia.Measurement.Resources.Strings.DriveInfoFormat, hwResUsageInfo.CurrentRecordSizeGb, timeDispString)
                        : $"{hwResUsageInfo.FreeSpaceGb:F0}GB @ {hwResUsageInfo.DataFlowMbps:F1}MB/s = {timeDispString}";

                    // Any status other than the three known ones, such as Unknown, shows the
                    // normal brush.
                    DriveUsageBrush = hwResUsageInfo.Status switch
                    {
                        DiskUsageStatus.Normal => _normalBrush,
                        DiskUsageStatus.Caution => _cautionBrush,
                        DiskUsageStatus.Critical => _criticalBrush,
                        _ => _normalBrush
                    };

                    SavingBufferPercentageLoad = hwResUsageInfo.SavingBufferPercentageLoad;
                    DroppedImageCount = hwResUsageInfo.DroppedImageCount;

                    // Transitions count only during a live measurement. Normal to Caution
                    // publishes one warning; Normal or Caution to Critical marks the info for
                    // after stop and stops the measurement. Critical to Critical and Unknown to
                    // Critical do neither.
                    if (IsLiveMeasurementRunning)
                    {
                        if (_lastDiskStatus == DiskUsageStatus.Normal && hwResUsageInfo.Status == DiskUsageStatus.Caution)
                        {
                            EventNotifier.Publish(new UiUpdateErrorNotification(Strings.DriveRunningOutOfSpace));
                        }
                        else if (_lastDiskStatus is DiskUsageStatus.Normal or DiskUsageStatus.Caution)
                        {
                            if (hwResUsageInfo.Status == DiskUsageStatus.Critical)
                            {
                                _showOutOfSpaceInfoAfterStop = true;
                                // In PostProcessing mode this also sets the rename flag, so the
                                // stop is followed by the out-of-space info and then the rename
                                // dialog.
                                await StopMeasurementAsync();
                            }
                        }
                    }

                    // Stored on every successful poll, running or not, so StartMeasurementAsync
                    // sees the latest status.
                    _lastDiskStatus = hwResUsageInfo.Status;
                }
                catch (Exception ex)
                {
                    // Publishes the error, logs it and sets the loop-error flag, which stops
                    // further polls until the message queue is dismissed.
                    EventNotifier.Publish(new UiUpdateErrorNotification(Strings.UpdateDriveUsageFailed + " " + ex.Message));
                    Log.Error("Failed to update drive usage.", ex);
                    _loopErrorOccurred = true;
                }
            }
        }
        
        public event PropertyChangedEventHandler PropertyChanged;
        private DelegateCommand _updateReferenceCommand;
        private DelegateCommand _saveMethodChangesCommand;
        private DelegateCommand _saveMethodCopyAsCommand;
        private DelegateCommand _revertChangesCommand;
        private DelegateCommand _openDynamicRecorderCommand;
        private DelegateCommand _openHighSpeedRecorderCommand;
        private bool _isDynamicRecordingSupported;
        private bool _isHighSpeedRecordingSupported;
        private bool _isLiveMeasurementRunning;
        private bool _isLiveMeasurementPaused;
        private bool _isLiveMeasurementStopped = true;
        private bool _isPlayBackRunning;
        private bool _isPlayBackStopped = true;
        private bool _hasDataForPlayback;
        private bool _hasSavedResults;
        private bool _isBatchComputationModeSupportedByLicense;
        private bool _isBatchComputingModeEnabled;
        private DelegateCommand _postProcessMethodCommand;
        /// <summary>
        /// Built from an empty DTO and an empty unit name, so MethodConfig and
        /// IsResultsSavingActive are readable before RefreshMethodConfig replaces it.
        /// </summary>
        private MethodConfigViewModel _methodConfig = new MethodConfigViewModel(new Method2dConfigDto(), string.Empty);
        private bool _isDataExportActive;
        private bool _isVideoExportActive;
        private bool _isSigmaSupportedByLicense;
        private bool _isResultsFileAssociationFound;
        private string _driveUsageInfo;
        private Brush _driveUsageBrush;
        private int _savingBufferPercentageLoad;
        private int _droppedImageCount;
        private string _method2dId;
        private bool _is3D;
        private bool _isActivated;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters call it bare for
        /// themselves and pass nameof for the properties that derive from them.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
