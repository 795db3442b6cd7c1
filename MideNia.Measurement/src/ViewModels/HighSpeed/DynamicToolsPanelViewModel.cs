/*
 * View model for a high-speed recording panel. On activation it queries the camera setup, buffer
 * limits and frame-rate range through the mediator, then sizes the recorder buffer to its maximum.
 * The user picks frames per second, record length and pre-trigger share, and the panel sends
 * start, trigger and stop commands. Setting Fps or RecordTimeLengthSec starts a background buffer
 * resize that is serialized by a semaphore and that updates FrameCount and EstimatedRecordSizeGb.
 * Recorder state arrives through notifications subscribed in OnActivateAsync and removed in
 * OnDeactivateAsync, and MethodId must be set before activation.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Privenex.Application.Requests.Cameras.Dtos;
using Privenex.Application.Requests.HighSpeed.Commands;
using Privenex.Application.Requests.HighSpeed.Queries;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Settings.Queries;
using Privenex.Application.Requests.Measurement.Queries;
using Privenex.Application.Requests.HighSpeed.Notifications;
using Privenex.Infrastructure;
using MideNia.Common.Measurement.ViewModels;
using MideNia.Measurement.Resources;
using MideNia.Measurement.ViewModels.HighSpeed;
using Privenex.WpfUtils;
using Privenex.WpfUtils.Tasks;
using MediatR;
using Nito.Mvvm;
using Prism.Commands;
using Utils.Common.Extensions;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;
using Application = System.Windows.Application;

namespace MideNia.Measurement.ViewModels.HighSpeed
{
    public class DynamicToolsPanelViewModel : IDynamicToolsPanelViewModel
    {
        private readonly IDialogService _dialogService;
        private readonly IMediator _mediator;
        private double _fps;
        private double _recordTimeLengthSec;
        private double _timeMomentMemorySizeMb;
        private int _maxRecordingBufferSizeMb;
        private int _maxFrameCount;
        private double _fpsMax;
        private double _fpsMin;
        private string _shutterMs;
        private double _recordTimeLengthSecMax;
        private double _recordTimeLengthSecMin;
        private double _estimatedRecordSizeGb;
        private int _frameCount;
        private bool _isRecordingRunning;
        private bool _isAcquisitionWaitingForTrigger;
        private bool _isRecordingProgressIndeterminate;
        private int _recordingProgressPercent;
        private int _preTriggerLengthPercent;
        private bool _isActivated;
        private string _methodId;
        private bool _is3D;
        /// <summary>
        /// Upper bound on the resize-and-recheck rounds in UpdateRecordSizeAsync after its first
        /// buffer request.
        /// </summary>
        private const int MaxBufferSizeCorrectionCount = 3;
        /// <summary>
        /// Single-slot semaphore so that only one UpdateRecordSizeAsync runs at a time; updates
        /// started by quick successive setter calls wait here instead of interleaving their buffer
        /// requests.
        /// </summary>
        private readonly SemaphoreSlim _recordSizeLock = new SemaphoreSlim(1, 1);
        private static readonly ILogger Log = LogManager.GetLogger(typeof(DynamicToolsPanelViewModel));

        public DynamicToolsPanelViewModel(IDialogService dialogService, IMediator mediator)
        {
            _dialogService = dialogService;
            _mediator = mediator;

            // Start is enabled only when the recorder is neither running nor waiting for a trigger
            // and there is at least one frame to record. ObservesProperty re-evaluates CanExecute
            // when the named property raises PropertyChanged, which is why the two state setters
            // also raise IsRecordingStopped.
            StartRecordCommand = new DelegateCommand(
                    () => OnStartRecordAsync().WithLogger(Log, dialogService),
                    () => IsRecordingStopped && FrameCount > 0)
                .ObservesProperty(() => IsRecordingStopped)
                .ObservesProperty(() => FrameCount);
            TriggerAcquisitionCommand = new DelegateCommand(
                    () => OnTriggerAcquisitionAsync().WithLogger(Log, dialogService),
                    () => IsAcquisitionWaitingForTrigger)
                .ObservesProperty(() => IsAcquisitionWaitingForTrigger);
            StopRecordCommand = new DelegateCommand(
                    () => OnStopRecordAsync().WithLogger(Log, dialogService),
                    () => IsRecordingRunning)
                .ObservesProperty(() => IsRecordingRunning);
        }

        public double Fps
        {
            get => _fps;
            // This setter has no equality check, so every assignment recomputes the time limits,
            // clamps the record length and schedules a size update. Example: with _maxFrameCount
            // 1000 and value 500, the limits become 0.002 s and 2 s, and a 3 s length is clamped
            // to 2 s. A clamp that changes the length also goes through the RecordTimeLengthSec
            // setter, which schedules a second update.
            set
            {
                _fps = value;
                // FpsPercentage is derived from Fps, so its change must be raised by hand.
                OnPropertyChanged(nameof(FpsPercentage));
                OnPropertyChanged(nameof(Fps));

                UpdateRecordTimeLimits(value);
                RecordTimeLengthSec = Math.Min(RecordTimeLengthSecMax, Math.Max(RecordTimeLengthSecMin, RecordTimeLengthSec));
                // Fire-and-forget; failures are logged with a message and not thrown to the
                // caller. Updates run one at a time when values change quickly.
                NotifyTask.Create(UpdateRecordSizeSerializedAsync)
                          .WithLogger(Log, Strings.DynamicRecorder_EstimateSizeFailed);
            }
        }

        public double FpsMax
        {
            get => _fpsMax;
            private set
            {
                if (_fpsMax == value)
                {
                    return;
                }
                _fpsMax = value;
                OnPropertyChanged(nameof(FpsPercentage));
                OnPropertyChanged(nameof(FpsMax));
            }
        }

        public double FpsMin
        {
            get => _fpsMin;
            private set
            {
                if (_fpsMin == value)
                {
                    return;
                }
                _fpsMin = value;
                OnPropertyChanged(nameof(FpsMin));
            }
        }

        /// <summary>
        /// Before activation sets FpsMax, FpsMax is 0, and double arithmetic then gives NaN or
        /// infinity instead of throwing.
        /// </summary>
        public double FpsPercentage => Fps / FpsMax * 100;

        public string ShutterMs
        {
            get => _shutterMs;
            private set
            {
                if (string.Equals(_shutterMs, value, StringComparison.Ordinal))
                {
                    return;
                }
                _shutterMs = value;
                OnPropertyChanged(nameof(ShutterMs));
            }
        }

        public double RecordTimeLengthSec
        {
            get => _recordTimeLengthSec;
            // Only Fps and UpdateRecordSizeAsync clamp this value to the min and max limits; a
            // direct assignment here is stored as given and only triggers the size update.
            set
            {
                if (_recordTimeLengthSec == value)
                {
                    return;
                }
                _recordTimeLengthSec = value;
                OnPropertyChanged(nameof(RecordTimeLengthSec));
                NotifyTask.Create(UpdateRecordSizeSerializedAsync)
                          .WithLogger(Log, Strings.DynamicRecorder_EstimateSizeFailed);
            }
        }

        public double RecordTimeLengthSecMax
        {
            get => _recordTimeLengthSecMax;
            private set
            {
                if (_recordTimeLengthSecMax == value)
                {
                    return;
                }

                _recordTimeLengthSecMax = value;
                OnPropertyChanged(nameof(RecordTimeLengthSecMax));
            }
        }

        public double RecordTimeLengthSecMin
        {
            get => _recordTimeLengthSecMin;
            private set
            {
                if (_recordTimeLengthSecMin == value)
                {
                    return;
                }

                _recordTimeLengthSecMin = value;
                OnPropertyChanged(nameof(RecordTimeLengthSecMin));
            }
        }

        public double EstimatedRecordSizeGb
        {
            get => _estimatedRecordSizeGb;
            private set
            {
                if (_estimatedRecordSizeGb == value)
                {
                    return;
                }
                _estimatedRecordSizeGb = value;
                OnPropertyChanged(nameof(EstimatedRecordSizeGb));
            }
        }

        public int FrameCount
        {
            get => _frameCount;
            private set
            {
                if (_frameCount == value)
                {
                    return;
                }
                _frameCount = value;
                OnPropertyChanged(nameof(FrameCount));
            }
        }

        /// <summary>
        /// Derived from the two state flags, so each of their setters raises this name as well.
        /// </summary>
        public bool IsRecordingStopped => !IsRecordingRunning && !IsAcquisitionWaitingForTrigger;
        
        public bool IsRecordingRunning
        {
            get => _isRecordingRunning;
            private set
            {
                if (_isRecordingRunning == value)
                {
                    return;
                }
                _isRecordingRunning = value;
                OnPropertyChanged(nameof(IsRecordingStopped));
                OnPropertyChanged(nameof(IsRecordingRunning));
            }
        }

        public bool IsAcquisitionWaitingForTrigger
        {
            get => _isAcquisitionWaitingForTrigger;
            private set
            {
                if (_isAcquisitionWaitingForTrigger == value)
                {
                    return;
                }
                _isAcquisitionWaitingForTrigger = value;
                OnPropertyChanged(nameof(IsRecordingStopped));
                OnPropertyChanged(nameof(IsAcquisitionWaitingForTrigger));
            }
        }

        public bool IsRecordingProgressIndeterminate
        {
            get => _isRecordingProgressIndeterminate;
            private set
            {
                if (_isRecordingProgressIndeterminate == value)
                {
                    return;
                }
                _isRecordingProgressIndeterminate = value;
                OnPropertyChanged(nameof(IsRecordingProgressIndeterminate));
            }    
        }

        public int RecordingProgressPercent
        {
            get => _recordingProgressPercent;
            private set
            {
                if (_recordingProgressPercent == value)
                {
                    return;
                }
                _recordingProgressPercent = value;
                OnPropertyChanged(nameof(RecordingProgressPercent));
            }
        }

        public int PreTriggerLengthPercent
        {
            get => _preTriggerLengthPercent;
            set
            {
                if (_preTriggerLengthPercent == value)
                {
                    return;
                }
                _preTriggerLengthPercent = value;
                OnPropertyChanged(nameof(PreTriggerLengthPercentString));
                OnPropertyChanged(nameof(PreTriggerLengthPercent));
            }
        }

        /// <summary>
        /// Recomputed on every read from the resource format string; PreTriggerLengthPercent raises
        /// its change.
        /// </summary>
        public string PreTriggerLengthPercentString => string.Format(Strings.PreTriggerLengthFormat, PreTriggerLengthPercent);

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

        public ICommand StartRecordCommand { get; }
        public ICommand TriggerAcquisitionCommand { get; }
        public ICommand StopRecordCommand { get; }

        /// <summary>
        /// Loads the limits and starting values, and then always resets the state flags and
        /// subscribes to recorder notifications, even if a query throws.
        /// </summary>
        public async Task OnActivateAsync()
        {
            if (MethodId == null)
            {
                throw new InvalidOperationException("Logic error - MethodId must be initialized.");
            }

            try
            {
                // Each shutter value is formatted with four decimals in the current culture and
                // joined with semicolons, e.g. 0.5 and 1.25 give "0.5000;1.2500".
                var cameraSetup = await _mediator.Send(new GetMethodCameraSetup(MethodId, Is3D)).ConfigureAwait(true);
                ShutterMs = string.Join(";", cameraSetup.ShutterMs.Select(s => s.ToString("F4")));

                // The order matters: the buffer is set to its full allowed size before
                // GetDynamicBufferFrameCount is read, so _maxFrameCount holds the capacity at the
                // largest buffer.
                _maxRecordingBufferSizeMb = await GetMaxRecordingBufferSizeMb(_mediator).ConfigureAwait(true);
                _timeMomentMemorySizeMb = await _mediator.Send(new GetDynamicTimeMomentMemorySizeMb()).ConfigureAwait(true);
                await _mediator.Send(new SetDynamicBufferSize(_maxRecordingBufferSizeMb)).ConfigureAwait(true);
                _maxFrameCount = await _mediator.Send(new GetDynamicBufferFrameCount()).ConfigureAwait(true);

                var fpsInfo = await _mediator.Send(new GetDynamicRecorderFps()).ConfigureAwait(true);
                FpsMin = fpsInfo.Min;
                FpsMax = fpsInfo.Max;

                // The backing fields are written directly so the Fps and RecordTimeLengthSec
                // setters don't start size updates during activation. The record length starts at
                // its maximum, _maxFrameCount / fps.
                UpdateRecordTimeLimits(cameraSetup.Fps);
                _fps = cameraSetup.Fps;
                _recordTimeLengthSec = RecordTimeLengthSecMax;
                OnPropertyChanged(nameof(Fps));
                OnPropertyChanged(nameof(FpsPercentage));
                OnPropertyChanged(nameof(RecordTimeLengthSec));

                FrameCount = _maxFrameCount;
                // Example: 0.5 MB per time moment and 1000 frames give 500 MB, capped at the
                // allowed buffer size and then converted to gigabytes.
                EstimatedRecordSizeGb = CalculateBufferSizeMbFromFrameCount(FrameCount).Convert(MemoryUnit.Megabyte, MemoryUnit.Gigabyte);
            }
            finally
            {
                IsRecordingRunning = false;
                IsAcquisitionWaitingForTrigger = false;
                PreTriggerLengthPercent = 0;

                EventNotifier.SubscribeUi<DynamicRecorderNotification>(OnRecorderNotification);
                EventNotifier.SubscribeUi<DynamicRecorderProgressNotification>(OnRecorderProgressChanged);
            }
        }

        public Task OnDeactivateAsync()
        {
            EventNotifier.Unsubscribe<DynamicRecorderNotification>(OnRecorderNotification);
            EventNotifier.Unsubscribe<DynamicRecorderProgressNotification>(OnRecorderProgressChanged);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Recorder state is not changed here; IsRecordingRunning and the trigger wait flag change
        /// only when a DynamicRecorderNotification arrives.
        /// </summary>
        private async Task OnStartRecordAsync()
        {
            if (IsRecordingRunning)
            {
                throw new InvalidOperationException("Recording is already running.");
            }

            using (_dialogService.ShowProgressDialog(MideNia.Common.Resources.Strings.StartingCameras))
            {
                // Example: 1000 frames at 25% give 250 pre-trigger and 750 post-trigger frames.
                // The cast truncates, so 33% of 1001 gives 330 and 671, and the two parts always
                // add up to FrameCount.
                var preTriggerPercentage = PreTriggerLengthPercent / 100.0;
                var preTriggerFrames = (int) (FrameCount * preTriggerPercentage);
                var postTriggerFrames = FrameCount - preTriggerFrames;

                await _mediator.Send(new StartDynamicAcquisition(Fps, preTriggerFrames, postTriggerFrames));
            }
        }

        private async Task OnTriggerAcquisitionAsync()
        {
            if (!IsAcquisitionWaitingForTrigger)
            {
                throw new InvalidOperationException("Recording is not waiting for trigger acquisition.");
            }

            // The flags are cleared only after the trigger request has finished, so a failed send
            // leaves the panel waiting for a trigger.
            await _mediator.Send(new TriggerDynamicAcquisition()).ConfigureAwait(true);
            IsAcquisitionWaitingForTrigger = false;
            IsRecordingProgressIndeterminate = false;
        }

        private async Task OnStopRecordAsync()
        {
            if (IsRecordingStopped)
            {
                throw new InvalidOperationException("Recording is already stopped.");
            }

            using (_dialogService.ShowProgressDialog(Strings.DynamicRecorder_StoppingCameras))
            {
                await _mediator.Send(new StopDynamicAcquisition()).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// A running recorder is treated as armed and waiting for a trigger, with indeterminate
        /// progress until the first progress notification arrives. A stop resets the percentage to
        /// 0.
        /// </summary>
        private void OnRecorderNotification(DynamicRecorderNotification nt)
        {
            IsRecordingRunning = nt.IsRunning;
            IsAcquisitionWaitingForTrigger = IsRecordingRunning;
            IsRecordingProgressIndeterminate = true;

            if (!IsRecordingRunning)
            {
                RecordingProgressPercent = 0;
            }
        }

        /// <summary>
        /// Any progress report means the trigger has happened, so the wait flag is cleared and the
        /// bar becomes determinate.
        /// </summary>
        private void OnRecorderProgressChanged(DynamicRecorderProgressNotification nt)
        {
            IsAcquisitionWaitingForTrigger = false;
            RecordingProgressPercent = nt.Progress;
            IsRecordingProgressIndeterminate = false;
        }

        /// <summary>
        /// The minimum is the duration of one frame and the maximum is the duration of a full
        /// buffer. Example: 1000 frames at 250 fps give 0.004 s and 4 s. An fps of 0 gives infinity
        /// for both.
        /// </summary>
        private void UpdateRecordTimeLimits(double fps)
        {
            RecordTimeLengthSecMin = 1 / fps;
            RecordTimeLengthSecMax = _maxFrameCount / fps;
        }

        private async Task UpdateRecordSizeAsync()
        {
            // Example: 2 s at 500 fps gives 1000 wanted frames, which are converted into a
            // megabyte request and sent to the recorder before its actual capacity is read back.
            var frameCount = (int) Math.Round(RecordTimeLengthSec * Fps);
            var bufferSizeMb = CalculateBufferSizeMbFromFrameCount(frameCount);
            await _mediator.Send(new SetDynamicBufferSize(bufferSizeMb)).ConfigureAwait(true);
            var maxFrameCount = await _mediator.Send(new GetDynamicBufferFrameCount()).ConfigureAwait(true);

            // Make correction until frame count is the same as the set value
            var correctionCount = 0;
            while (correctionCount < MaxBufferSizeCorrectionCount)
            {
                // Grows the buffer in proportion to the shortfall while the recorder reports fewer
                // frames than wanted and the buffer is below its cap. Example: 500 MB holding 950
                // of 1000 frames becomes ceil(500 × 1000 / 950) = 527 MB. The maxFrameCount > 0
                // check keeps the ratio from dividing by zero.
                if (maxFrameCount > 0 && maxFrameCount < frameCount && (bufferSizeMb < _maxRecordingBufferSizeMb))
                {
                    bufferSizeMb = Math.Min((int) Math.Ceiling((double) bufferSizeMb * frameCount / maxFrameCount), _maxRecordingBufferSizeMb);
                    await _mediator.Send(new SetDynamicBufferSize(bufferSizeMb)).ConfigureAwait(true);
                    maxFrameCount = await _mediator.Send(new GetDynamicBufferFrameCount()).ConfigureAwait(true);
                    correctionCount++;
                }
                else
                {
                    break;
                }
            }

            // Reduce frame count only when correction was done and buffer size is at it's max
            if (correctionCount > 0 && maxFrameCount < frameCount && bufferSizeMb >= _maxRecordingBufferSizeMb)
            {
                _maxFrameCount = maxFrameCount;
                UpdateRecordTimeLimits(Fps);
                _recordTimeLengthSec = Math.Min(RecordTimeLengthSec, RecordTimeLengthSecMax);
                OnPropertyChanged(nameof(RecordTimeLengthSec));
            }

            // The frame count shown is the smaller of the wanted and the available frames, and the
            // size estimate is derived from that count.
            FrameCount = Math.Min(maxFrameCount, frameCount);
            EstimatedRecordSizeGb = CalculateBufferSizeMbFromFrameCount(FrameCount).Convert(MemoryUnit.Megabyte, MemoryUnit.Gigabyte);
        }

        /// <summary>
        /// Wraps UpdateRecordSizeAsync with the semaphore and releases it in finally, so a failed
        /// update doesn't block later ones.
        /// </summary>
        private async Task UpdateRecordSizeSerializedAsync()
        {
            await _recordSizeLock.WaitAsync().ConfigureAwait(true);
            try
            {
                await UpdateRecordSizeAsync().ConfigureAwait(true);
            }
            finally
            {
                _recordSizeLock.Release();
            }
        }

        /// <summary>
        /// Rounds up to whole megabytes and caps at the allowed buffer size. Example: 0.75 MB × 3
        /// frames = 2.25, which becomes 3 MB.
        /// </summary>
        private int CalculateBufferSizeMbFromFrameCount(int frameCount)
        {
            return Math.Min((int) Math.Ceiling(_timeMomentMemorySizeMb * frameCount), _maxRecordingBufferSizeMb);
        }

        /// <summary>
        /// The recording buffer may use half the configured maximum buffer memory, truncated to an
        /// integer, e.g. 4097 MB gives 2048 MB.
        /// </summary>
        private static async Task<int> GetMaxRecordingBufferSizeMb(IMediator mediator)
        {
            var settings = await mediator.Send(new GetGeneralSettings()).ConfigureAwait(true);
            return (int)(settings.MaxBufferMemoryMb / 2d);
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every caller here passes the name explicitly with nameof, so one setter can also raise
        /// changes for derived properties.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
