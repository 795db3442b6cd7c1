using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Privenex.Application.Requests.HighSpeed;
using Privenex.Application.Requests.HighSpeed.Commands;
using Privenex.Application.Requests.HighSpeed.Notifications;
using Privenex.Application.Requests.HighSpeed.Queries;
using Privenex.Application.Requests.Measurement.Queries;
using Privenex.Infrastructure;
using MideNia.Common.Controls.ViewModel;
using MideNia.Measurement.Resources;
using Privenex.WpfUtils.Tasks;
using MediatR;
using Prism.Commands;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.Measurement.ViewModels.HighSpeed
{
    /// <summary>
    /// View model for the high-speed tools panel.
    /// </summary>
    public class HighSpeedToolsPanelViewModel : INotifyPropertyChanged, IHighSpeedToolsPanelViewModel
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(HighSpeedToolsPanelViewModel));
        private readonly IDialogService _dialogService;
        private readonly IMediator _mediator;
        private double _fps;
        private double _recordTimeLengthSec;
        private int _frameCount;
        private string _allShuttersPerSecond;
        private int _maxFrameCount;
        private bool _isRecordingRunning;
        private bool _isAcquisitionTriggered;
        private int _preTriggerLengthPercent;
        private bool _isActivated;
        private string _methodId;
        private bool _is3D;

        /// <summary>
        /// Initializes a new instance of the <see cref="HighSpeedToolsPanelViewModel"/> class.
        /// </summary>
        public HighSpeedToolsPanelViewModel(IDialogService dialogService, IMediator mediator)
        {
            _dialogService = dialogService;
            _mediator = mediator;

            PrepareRecordCommand = new DelegateCommand(
                    () => OnPrepareRecordAsync().WithLogger(Log, dialogService),
                    () => !IsRecordingRunning && FrameCount > 0)
                .ObservesProperty(() => IsRecordingRunning)
                .ObservesProperty(() => FrameCount);

            TriggerAcquisitionCommand = new DelegateCommand(
                    () => OnTriggerAcquisitionAsync().WithLogger(Log, dialogService),
                    () => !IsAcquisitionTriggered)
                .ObservesProperty(() => IsAcquisitionTriggered);

            StopRecordCommand = new DelegateCommand(
                    () => OnStopRecordAsync().WithLogger(Log, dialogService),
                    () => IsRecordingRunning)
                .ObservesProperty(() => IsRecordingRunning);
        }

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets the target frame rate in Hz.
        /// </summary>
        public double Fps
        {
            get => _fps;
            private set
            {
                _fps = value;
                // The time bounds depend on Fps, so bindings to them are refreshed here as well.
                OnPropertyChanged(nameof(RecordTimeLengthSecMin));
                OnPropertyChanged(nameof(RecordTimeLengthSecMax));
                OnPropertyChanged(nameof(Fps));

                // Fps has no equality guard and always re-derives the time from the current frame
                // count. Example: 500 frames at 1000 Hz gives 0.5 s. At Fps 0 the division yields
                // infinity, or NaN when FrameCount is also 0.
                RecordTimeLengthSec = FrameCount / value;
            }
        }

        /// <summary>
        /// Gets a semicolon-separated list of available shutter speeds (1/exposure).
        /// </summary>
        public string AllShuttersPerSecond
        {
            get => _allShuttersPerSecond;
            private set
            {
                if (string.Equals(_allShuttersPerSecond, value, StringComparison.Ordinal))
                {
                    return;
                }

                _allShuttersPerSecond = value;
                OnPropertyChanged(nameof(AllShuttersPerSecond));
            }
        }

        /// <summary>
        /// Gets or sets the recorded time length in seconds (computed: FrameCount / Fps).
        /// </summary>
        public double RecordTimeLengthSec
        {
            get => _recordTimeLengthSec;
            set
            {
                if (_recordTimeLengthSec == value)
                {
                    return;
                }

                _recordTimeLengthSec = value;
                OnPropertyChanged(nameof(RecordTimeLengthSec));
                // This setter and FrameCount's setter call each other. The loop ends only because
                // each one returns early when its value is unchanged. The count is rounded to the
                // nearest frame, so 0.0999 s at 1000 Hz gives 100 frames, and one frame at 49 Hz,
                // whose time times 49 is just below 1, stays one frame.
                FrameCount = (int)Math.Round(value * Fps);
            }
        }

        /// <summary>
        /// Gets the minimum recorded time length in seconds.
        /// </summary>
        public double RecordTimeLengthSecMin => 1.0 / Fps;

        /// <summary>
        /// Gets the maximum recorded time length in seconds.
        /// </summary>
        public double RecordTimeLengthSecMax => MaxFrameCount / Fps;

        /// <summary>
        /// Gets or sets a frame count.
        /// </summary>
        public int FrameCount
        {
            get => _frameCount;
            set
            {
                if (_frameCount == value)
                {
                    return;
                }

                _frameCount = value;
                OnPropertyChanged(nameof(FrameCount));
                // This is the other half of the mutual update with RecordTimeLengthSec. It can set
                // the time to a value not representable in whole frames, which then sets
                // FrameCount again through rounding. Example: 3 frames at 3 Hz gives 1.0 s and
                // back to 3 frames.
                RecordTimeLengthSec = value / Fps;
            }
        }

        /// <summary>
        /// Gets the maximum frame count.
        /// </summary>
        public int MaxFrameCount
        {
            get => _maxFrameCount;
            private set
            {
                if (_maxFrameCount == value)
                {
                    return;
                }

                _maxFrameCount = value;
                // The maximum time bound depends on MaxFrameCount and is refreshed here.
                OnPropertyChanged(nameof(RecordTimeLengthSecMax));
                OnPropertyChanged(nameof(MaxFrameCount));
            }
        }

        /// <summary>
        /// Gets a value indicating whether a recording is in progress.
        /// </summary>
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
                OnPropertyChanged(nameof(IsRecordingRunning));
            }
        }

        /// <summary>
        /// Gets a value indicating whether the acquisition is triggered.
        /// </summary>
        public bool IsAcquisitionTriggered
        {
            get => _isAcquisitionTriggered;
            private set
            {
                if (_isAcquisitionTriggered == value)
                {
                    return;
                }

                _isAcquisitionTriggered = value;
                OnPropertyChanged(nameof(IsAcquisitionTriggered));
            }
        }

        /// <summary>
        /// Gets or sets the length of pre-trigger part of the record in percent.
        /// </summary>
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
                // The formatted string is derived from this value and must be refreshed along with
                // it.
                OnPropertyChanged(nameof(PreTriggerLengthPercentString));
                OnPropertyChanged(nameof(PreTriggerLengthPercent));
            }
        }

        /// <summary>
        /// Gets the pre-trigger percent with suffix.
        /// </summary>
        public string PreTriggerLengthPercentString => string.Format(
            Strings.PreTriggerLengthFormat,
            PreTriggerLengthPercent);

        /// <inheritdoc />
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

        /// <inheritdoc />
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

        /// <inheritdoc />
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

        #region Commands

        /// <summary>
        /// Gets the command for preparing the recording
        /// according to the frame count and the pre-trigger length.
        /// </summary>
        public ICommand PrepareRecordCommand { get; }

        /// <summary>
        /// Gets the command for software trigger the recorder.
        /// </summary>
        public ICommand TriggerAcquisitionCommand { get; }

        /// <summary>
        /// Gets the command for stopping the recording.
        /// </summary>
        public ICommand StopRecordCommand { get; }

        #endregion

        /// <inheritdoc />
        public async Task OnActivateAsync()
        {
            // MethodId must be set before activation because it selects the camera setup to query.
            if (MethodId is null)
            {
                throw new InvalidOperationException("Logic error - MethodId must be initialized.");
            }

            // query the method
            try
            {
                var cameraSetup = await _mediator.Send(
                    new GetMethodCameraSetup(MethodId, Is3D));

                // Each shutter time in milliseconds becomes a rounded rate label, joined with ';'.
                // Example: 0.5 ms gives "2000 1/s".
                AllShuttersPerSecond = string.Join(";", cameraSetup.ShutterMs.Select(FormatShutterMsToPerSecond));

                var highSpeedMaxLength = await _mediator.Send(new GetHighSpeedMaxFrameCount());
                MaxFrameCount = highSpeedMaxLength;
                
                // update UI
                Fps = cameraSetup.Fps;
                // Fps must be assigned before FrameCount. FrameCount's setter divides by Fps and
                // RecordTimeLengthSec's setter multiplies by it. With Fps still 0, the time would
                // become infinity and the frame count would come from an infinite product.
                FrameCount = MaxFrameCount;
            }
            finally
            {
                // The finally block resets the recorder state and subscribes even when a query
                // throws. This way the panel still receives recorder notifications after a failed
                // load. The exception still propagates to the caller.
                IsRecordingRunning = false;
                IsAcquisitionTriggered = false;
                PreTriggerLengthPercent = 50;
                
                // OnDeactivateAsync removes this subscription. Activating twice without
                // deactivating in between would subscribe again.
                EventNotifier.SubscribeUi<HighSpeedRecorderNotification>(OnRecorderNotification);
            }
        }

        private static string FormatShutterMsToPerSecond(double shutterMs)
        {
            // Adding 0.5 before the int cast rounds positive results to the nearest integer.
            // Example: 3 ms gives 333.83, then 333. A shutter of 0 ms divides to infinity before
            // the cast.
            var shutterPerSecond = (int)(1000 / shutterMs + 0.5);
            return $"{shutterPerSecond} 1/s";
        }

        /// <inheritdoc />
        public Task OnDeactivateAsync()
        {
            EventNotifier.Unsubscribe<HighSpeedRecorderNotification>(OnRecorderNotification);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="propertyName">The name of the changed property.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Commands implementation

        /// <summary>
        /// The guard repeats the command's CanExecute condition for callers that bypass the
        /// command.
        /// </summary>
        private async Task OnPrepareRecordAsync()
        {
            if (IsRecordingRunning)
            {
                throw new InvalidOperationException("Recording is already running.");
            }

            using (_dialogService.ShowProgressDialog(
                       Strings.PreparingCameras,
                       cancellable: true))
            {
                // The pre-trigger share is split off by truncation, and the remainder goes to
                // post-trigger frames. Together they always equal FrameCount. Example: 999 frames
                // at 50 % gives 499 pre and 500 post.
                var preLength = PreTriggerLengthPercent / 100.0;
                var preFrames = (int)(FrameCount * preLength);
                var postFrames = FrameCount - preFrames;
                await _mediator.Send(new PrepareHighSpeedAcquisition(preFrames, postFrames));
            }

            // The trigger is re-enabled only after prepare completes. If the send throws, the flag
            // stays unchanged.
            IsAcquisitionTriggered = false;
        }

        private async Task OnTriggerAcquisitionAsync()
        {
            if (IsAcquisitionTriggered)
            {
                throw new InvalidOperationException("The acquisition is already triggered.");
            }
            
            await _mediator.Send(new TriggerHighSpeedAcquisition());

            // The flag is set only after the trigger request returns, so a failed send leaves the
            // trigger enabled.
            IsAcquisitionTriggered = true;
        }

        private async Task OnStopRecordAsync()
        {
            if (!IsRecordingRunning)
            {
                throw new InvalidOperationException("Recording is already stopped.");
            }

            using (_dialogService.ShowProgressDialog(
                       Strings.DynamicRecorder_StoppingCameras,
                       cancellable: true))
            {
                // IsRecordingRunning is not cleared here. It changes only when a recorder
                // notification arrives.
                await _mediator.Send(new StopHighSpeedAcquisition());
            }
        }

        /// <summary>
        /// Updates internal properties from the recorder notification.
        /// </summary>
        /// <param name="ntx">The recorder notification.</param>
        private void OnRecorderNotification(HighSpeedRecorderNotification ntx)
        {
            // Recorder notifications are the only source of a true running state. They drive the
            // Prepare and Stop commands' availability.
            IsRecordingRunning = ntx.IsRunning;
        }

        #endregion
    }
}
