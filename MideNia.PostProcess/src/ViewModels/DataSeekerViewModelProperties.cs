/*
 * Keeps the seeker's state and translates between view-model indices, the positions shown on the
 * seeker, and domain image indices. OnActivateAsync must run once MethodId is set. It loads the
 * image count, range, direction and step, derives the seeker indices and speed list, then
 * subscribes to measurement and graph notifications, which OnDeactivateAsync removes. Each change
 * of CurrentImageIndex starts a seek notification held in _notifyTask; it executes the shared
 * command, waits for its deferrals and then fetches the timestamp. While a measurement runs, UI
 * timer ticks move the index to the last computed image instead.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Privenex.Application.Requests.Measurement.Notifications;
using Privenex.Application.Requests.Measurement.Queries;
using Privenex.Application.Requests.PostProcessMeasurement.Commands;
using Privenex.Application.Requests.PostProcessMeasurement.Dtos;
using Privenex.Application.Requests.PostProcessMeasurement.Queries;
using Privenex.Infrastructure;
using MideNia.Common.Graph.Notifications;
using Privenex.WpfUtils.Tasks;
using Nito.AsyncEx;
using Nito.Mvvm;
using Prism.Commands;

namespace MideNia.PostProcess.ViewModels
{
    public partial class DataSeekerViewModel
    {
        private string _methodId;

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
                OnPropertyChanged();
            }
        }

        private bool _is3D;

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
                OnPropertyChanged();
            }
        }

        private bool _isActivated;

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
                // CanSeek is derived, so every input to it raises its notification for the
                // commands that observe it.
                OnPropertyChanged(nameof(CanSeek));
                OnPropertyChanged();
            }
        }

        public bool CanSeek => IsActivated && !IsMeasurementRunning && !IsPlaybackRunning;

        public int CurrentImageIndex
        {
            get => _currentImageIndex;
            set
            {
                if (_currentImageIndex == value)
                {
                    return;
                }

                _currentImageIndex = value;
                OnPropertyChanged();
                // Every real change starts a seek notification; code that must move the index
                // without one writes the field and raises the notification itself.
                OnCurrentIndexChanged();
            }
        }

        private int _lastImageIndex;

        public int LastImageIndex
        {
            get => _lastImageIndex;
            private set
            {
                if (_lastImageIndex == value)
                {
                    return;
                }

                _lastImageIndex = value;
                OnPropertyChanged();
            }
        }

        private int _computationRangeStartIndex;

        public int ComputationRangeStartIndex
        {
            get => _computationRangeStartIndex;
            private set
            {
                if (_computationRangeStartIndex == value)
                {
                    return;
                }

                _computationRangeStartIndex = value;
                OnPropertyChanged();
            }
        }

        private int _computationRangeEndIndex;

        public int ComputationRangeEndIndex
        {
            get => _computationRangeEndIndex;
            private set
            {
                if (_computationRangeEndIndex == value)
                {
                    return;
                }

                _computationRangeEndIndex = value;
                OnPropertyChanged();
            }
        }

        private double _currentTimestamp;

        public double CurrentTimestamp
        {
            get => _currentTimestamp;
            private set
            {
                if (_currentTimestamp == value)
                {
                    return;
                }

                _currentTimestamp = value;
                OnPropertyChanged();
            }
        }

        private bool _isComputationRangeSettable;

        public bool IsComputationRangeSettable
        {
            get => _isComputationRangeSettable;
            set
            {
                if (_isComputationRangeSettable == value)
                {
                    return;
                }

                _isComputationRangeSettable = value;
                OnPropertyChanged();
            }
        }

        private bool _isDirectionReversed;

        public bool IsDirectionReversed
        {
            get => _isDirectionReversed;
            private set
            {
                if (_isDirectionReversed == value)
                {
                    return;
                }

                _isDirectionReversed = value;
                OnPropertyChanged();
            }
        }

        private bool _isMeasurementRunning;

        /// <summary>
        /// Private, but it still raises notifications, so StopPlaybackCommand, which observes it,
        /// is requeried.
        /// </summary>
        private bool IsMeasurementRunning
        {
            get => _isMeasurementRunning;
            set
            {
                if (_isMeasurementRunning == value)
                {
                    return;
                }

                _isMeasurementRunning = value;
                OnPropertyChanged(nameof(CanSeek));
                OnPropertyChanged();
            }
        }

        public bool IsPlaybackRunning => _playbackService.IsRunning;

        private IEnumerable<double> _availablePlaybackSpeeds = Array.Empty<double>();

        public IEnumerable<double> AvailablePlaybackSpeeds
        {
            get => _availablePlaybackSpeeds;
            private set
            {
                // Equals on the sequence compares references, so each newly built array counts as
                // a change.
                if (Equals(_availablePlaybackSpeeds, value))
                {
                    return;
                }

                _availablePlaybackSpeeds = value;
                OnPropertyChanged();
            }
        }

        public double SelectedPlaybackSpeed
        {
            get => _playbackService.PlaybackSpeed;
            set
            {
                // The speed lives in the playback service; this exact comparison skips writing the
                // same value again.
                if (SelectedPlaybackSpeed == value)
                {
                    return;
                }

                _playbackService.PlaybackSpeed = value;
                OnPropertyChanged();
            }
        }

        public bool RepeatPlayback
        {
            get => _playbackService.RepeatPlayback;
            set
            {
                if (RepeatPlayback == value)
                {
                    return;
                }

                _playbackService.RepeatPlayback = value;
                OnPropertyChanged();
            }
        }

        public ICommand StartPlaybackCommand { get; }

        public ICommand StopPlaybackCommand { get; }

        public ICommand SetComputationRangeStartCommand { get; }

        public ICommand SetComputationRangeEndCommand { get; }

        public ICommand ReverseComputationDirectionCommand { get; }

        public event PropertyChangedEventHandler PropertyChanged;

        public async Task AbortPlaybackAsync()
        {
            if (!IsPlaybackRunning)
            {
                return;
            }

            await _playbackService.StopAsync().ConfigureAwait(true);
        }

        public async Task OnActivateAsync()
        {
            if (MethodId == null)
            {
                throw new InvalidOperationException("Method must be open.");
            }

            try
            {
                // Order matters here: the image count, direction, reference and step must be
                // stored before DomainIndexToVmIndex runs below, because the mapping reads all of
                // them.
                var imagesInfo = await _mediator
                    .Send(new GetRecordedImagesInfo(MethodId))
                    .ConfigureAwait(true);

                _domainImageCount = imagesInfo.ImageCount;

                var computationRange = await _mediator
                    .Send(new GetComputationRange(MethodId))
                    .ConfigureAwait(true);

                IsDirectionReversed = computationRange.IsDirectionReversed;
                _referenceDomainIndex = computationRange.ReferenceIndex;

                var initialStepSize = await _mediator
                    .Send(new GetComputationStep(MethodId))
                    .ConfigureAwait(true);

                _initalComputationStep = initialStepSize;

                ComputationRangeStartIndex = DomainIndexToVmIndex(computationRange.ReferenceIndex);
                ComputationRangeEndIndex = DomainIndexToVmIndex(computationRange.EndIndex);
                // Written to the field so no seek notification starts during activation; the
                // change is raised at the end.
                _currentImageIndex = ComputationRangeStartIndex;
                // Set after the range indices because, when the range is not settable, the last
                // index is the range end.
                LastImageIndex = GetLastImageIndex(imagesInfo.ImageCount);

                var timestamp = await _mediator
                    .Send(new GetCurrentTimestamp(MethodId, _referenceDomainIndex))
                    .ConfigureAwait(true);

                CurrentTimestamp = timestamp;

                // Preserve speed across activations; reset to 1x only when unavailable.
                var oldPlaybackSpeed = SelectedPlaybackSpeed;
                await PopulateAvailablePlaybackSpeedsAsync().ConfigureAwait(true);
                SelectedPlaybackSpeed = AvailablePlaybackSpeeds.Contains(oldPlaybackSpeed) ? oldPlaybackSpeed : 1;

                OnPropertyChanged(nameof(CurrentImageIndex));
            }
            finally
            {
                // The subscriptions and status query also run when loading fails, so measurement
                // state is still tracked.
                EventNotifier.SubscribeUi<MeasurementNotification>(OnMeasurementNotification);

                var statusDto = await _mediator
                    .Send(new GetMeasurementStatus(MethodId))
                    .ConfigureAwait(true);

                IsMeasurementRunning = statusDto.IsRunning;

                EventNotifier.SubscribeUi<GraphPointSelectedNotification>(OnGraphPointSelected);
            }
        }

        public Task OnDeactivateAsync()
        {
            if (IsPlaybackRunning)
            {
                // This should not happen, because the module logic should stop playback before deactivating the view model.
                throw new InvalidOperationException(
                    "Logic error - playback should be already stopped, because it may otherwise cause race conditions.");
            }

            EventNotifier.Unsubscribe<MeasurementNotification>(OnMeasurementNotification);
            EventNotifier.Unsubscribe<GraphPointSelectedNotification>(OnGraphPointSelected);

            // Reset through the field so deactivation sends no seek notification.
            _currentImageIndex = 0;
            OnPropertyChanged(nameof(CurrentImageIndex));

            return Task.CompletedTask;
        }

        public async Task WaitForSeekToFinish(CancellationToken token)
        {
            try
            {
                // Returns at once when no notification is pending; a cancelled wait is swallowed,
                // so the caller simply resumes.
                if (_notifyTask?.IsNotCompleted ?? false)
                {
                    await _notifyTask.Task.WaitAsync(token);
                }
            }
            catch (TaskCanceledException)
            {
            }
        }

        public async Task<int> GetRecordingFps()
        {
            if (MethodId == null)
            {
                throw new InvalidOperationException("Method must be open.");
            }

            var totalTimeLength = await GetTotalTimeLength();

            if (totalTimeLength <= 0)
            {
                return 0;
            }

            var firstIndex = GetFirstImageIndex();

            // Divides the image count by the length in seconds, adds 0.5 and rounds, e.g. 100
            // images over 3 s give 33.3 + 0.5 = 33.8, returned as 34.
            var recordingFps = (int)Math.Round((LastImageIndex - firstIndex + 1) / totalTimeLength + 0.5);

            return recordingFps;
        }

        private async Task<double> GetTotalTimeLength()
        {
            if (MethodId == null)
            {
                throw new InvalidOperationException("Method must be open.");
            }

            var firstIndex = GetFirstImageIndex();

            var firstImageTimestamp = await _mediator
                .Send(new GetCurrentTimestamp(MethodId, VmIndexToDomainIndex(firstIndex)))
                .ConfigureAwait(true);

            var lastImageTimestamp = await _mediator
                .Send(new GetCurrentTimestamp(MethodId, VmIndexToDomainIndex(LastImageIndex)))
                .ConfigureAwait(true);

            // The absolute value keeps the length positive whichever of the two timestamps is
            // later.
            var totalTimeLength = Math.Abs(lastImageTimestamp - firstImageTimestamp);

            return totalTimeLength;
        }

        private void OnCurrentIndexChanged()
        {
            if (!IsActivated || IsMeasurementRunning)
            {
                return;
            }

            if (_notifyTask?.IsNotCompleted ?? false)
            {
                // Captured so the continuation can tell whether this is still the latest requested
                // index.
                var taskIndex = CurrentImageIndex;

                // Wait until current notification is completed to prevent skipping of
                // notifications or concurrent notifications.
                _notifyTask.Task.ContinueWith(
                    t =>
                    {
                        // Notify only if the index has not changed meanwhile and no other notification is running.
                        if (taskIndex != CurrentImageIndex || _notifyTask.IsNotCompleted)
                        {
                            return;
                        }

                        // Each queued change adds its own continuation. Only the one whose
                        // captured index still matches starts a new notification, so intermediate
                        // indices are skipped; any later continuation finds it running and stops.
                        _notifyTask = NotifyTask.Create(OnCurrentIndexChangedAsync).WithLogger(Log);
                    },
                    TaskScheduler.FromCurrentSynchronizationContext());

                return;
            }

            _notifyTask = NotifyTask.Create(OnCurrentIndexChangedAsync).WithLogger(Log);
        }

        private async Task OnCurrentIndexChangedAsync()
        {
            if (!IsActivated || IsMeasurementRunning)
            {
                return;
            }

            if (MethodId == null)
            {
                throw new InvalidOperationException("Method must be open.");
            }

            var domainIndex = VmIndexToDomainIndex(CurrentImageIndex);

            // Handlers of the shared command can take deferrals from this source. The wait below
            // keeps _notifyTask incomplete until they finish, which the playback callback and
            // WaitForSeekToFinish rely on.
            var deferralManager = new DeferralManager();
            var seekerCurrentValue = new DataSeekerCurrentValue(
                domainIndex, CurrentImageIndex, deferralManager.DeferralSource);

            _dataSeekerChangedCommand.Execute(seekerCurrentValue);

            await deferralManager.WaitForDeferralsAsync().ConfigureAwait(true);

            // The timestamp is requested only after all handlers have finished with the new index.
            var timestamp = await _mediator
                .Send(new GetCurrentTimestamp(MethodId, domainIndex))
                .ConfigureAwait(true);

            CurrentTimestamp = timestamp;
        }

        private async Task CommitComputationRangeToDomainAsync()
        {
            if (MethodId == null)
            {
                throw new InvalidOperationException("Method must be open.");
            }

            // Both ends are converted with the current direction, so
            // ReverseComputationDirectionAsync flips the direction before calling this.
            var startDomainIndex = VmIndexToDomainIndex(ComputationRangeStartIndex);
            var endDomainIndex = VmIndexToDomainIndex(ComputationRangeEndIndex);
            var computationRange = new ComputationRangeDto(startDomainIndex, endDomainIndex);

            await _mediator.Send(new SetComputationRange(MethodId, computationRange)).ConfigureAwait(true);
        }

        private async Task ReverseComputationDirectionAsync()
        {
            // Flipped first, because the commit below maps the indices using the new direction.
            IsDirectionReversed = !IsDirectionReversed;

            // Reverse range
            var oldComputationRangeStartIndex = ComputationRangeStartIndex;
            // The range is mirrored across the seeker, with both new ends computed from the saved
            // values. For example, with LastImageIndex 99, the range 10..40 becomes 59..89.
            var oldComputationRangeEndIndex = ComputationRangeEndIndex;

            (
                ComputationRangeStartIndex,
                ComputationRangeEndIndex
            ) = (
                LastImageIndex - oldComputationRangeEndIndex,
                LastImageIndex - oldComputationRangeStartIndex
            );

            await CommitComputationRangeToDomainAsync().ConfigureAwait(true);

            if (CurrentImageIndex != ComputationRangeStartIndex)
            {
                // Triggers the OnCurrentIndexChanged() method, which notifies the seeker change and updates the timestamp.
                CurrentImageIndex = ComputationRangeStartIndex;
            }
            else
            {
                // The setter raises nothing when the index is unchanged, yet the domain index
                // behind it has flipped, so the notification is run directly.
                await OnCurrentIndexChangedAsync().ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Runs only while a measurement runs, when OnCurrentIndexChanged ignores index changes, so
        /// this handler fetches the timestamp itself.
        /// </summary>
        private async void UiTimerOnTick(object sender, UiUpdateTimerEventArgs eventArgs)
        {
            if (!IsActivated || !IsMeasurementRunning)
            {
                return;
            }

            if (MethodId == null)
            {
                throw new InvalidOperationException("Method must be open.");
            }

            // The deferral is held across the awaits and released when the using block ends,
            // including on the early return.
            using (eventArgs.GetDeferral())
            {
                var lastComputedImageIndex = await _mediator
                    .Send(new GetLastComputedImageIndex(MethodId))
                    .ConfigureAwait(true);

                // A negative index means no image has been computed yet.
                if (lastComputedImageIndex < 0)
                {
                    return;
                }

                CurrentImageIndex = DomainIndexToVmIndex(lastComputedImageIndex);

                var timestamp = await _mediator
                    .Send(new GetCurrentTimestamp(MethodId, lastComputedImageIndex))
                    .ConfigureAwait(true);

                CurrentTimestamp = timestamp;
            }
        }

        private async Task PopulateAvailablePlaybackSpeedsAsync()
        {
            if (MethodId == null)
            {
                throw new InvalidOperationException("Method must be open.");
            }

            var totalTimeLength = await GetTotalTimeLength();
            var firstIndex = GetFirstImageIndex();
            var recordedImageCount = LastImageIndex - firstIndex + 1;
            var recordingFps = totalTimeLength > 0 ? recordedImageCount / totalTimeLength : 0;
            // The minimum speed plays one recorded frame per second, and the maximum plays the
            // whole recording in about one second, never below 1x. For example, 100 images over 4
            // s give 25 fps, so min 0.04 and max 4.
            var minPlaybackSpeed = recordingFps > 0 ? 1.0 / recordingFps : 1;
            var maxPlaybackSpeed = Math.Max(1, totalTimeLength);

            // With the example values this yields 0.04, 0.089, 0.2, 0.447, 1, 2 and 4.
            AvailablePlaybackSpeeds = LogSpacedSpeeds(minPlaybackSpeed, maxPlaybackSpeed, MaxPlaybackSpeedCount);
        }

        private static double[] LogSpacedSpeeds(double minSpeed, double maxSpeed, int count)
        {
            if (count <= 0)
            {
                return Array.Empty<double>();
            }

            // Real-time playback (1x), clamped into the available range, is always included.
            var requestedBase = Math.Max(minSpeed, Math.Min(maxSpeed, 1.0));

            if (count == 1)
            {
                return new[] { requestedBase };
            }

            // Points are spaced evenly in log2 on each side of the base, so neighbouring speeds
            // differ by a constant factor within a side.
            var logMin = Math.Log(minSpeed, 2);
            var logMax = Math.Log(maxSpeed, 2);
            var logBase = Math.Log(requestedBase, 2);

            var lowerLogRange = logBase - logMin;
            var upperLogRange = logMax - logBase;
            var totalLogRange = lowerLogRange + upperLogRange;

            // The entries other than the base are split by each side's share of the log range. In
            // the example, 6 × 4.644 / 6.644 = 4.19 rounds to 4 below and 2 above. When min and
            // max both equal the base, every entry equals the base.
            var lowerCount = totalLogRange > 0
                ? (int)Math.Round((count - 1) * lowerLogRange / totalLogRange)
                : 0;
            var upperCount = (count - 1) - lowerCount;

            var result = new List<double>(count);

            // Starts at the minimum and stops one step short of the base, which is added once
            // after the loop.
            for (var i = 0; i < lowerCount; i++)
            {
                result.Add(Math.Pow(2, logMin + lowerLogRange * i / lowerCount));
            }

            result.Add(requestedBase);

            // Starts one step above the base and ends exactly at the maximum; an empty side skips
            // its loop, so its count is never used as a zero divisor.
            for (var i = 1; i <= upperCount; i++)
            {
                result.Add(Math.Pow(2, logBase + upperLogRange * i / upperCount));
            }

            return result.ToArray();
        }

        private async Task StartPlaybackAsync()
        {
            // If the current index is outside the computation range, clamp it into the range.
            var startImageIndex = Math.Max(
                ComputationRangeStartIndex, Math.Min(CurrentImageIndex, ComputationRangeEndIndex));

            var recordingFps = await GetRecordingFps();
            // At least 1 fps, so very slow speeds play one frame per second, e.g. 25 fps × 0.02 =
            // 0.5 truncates to 0 and becomes 1.
            var playbackFps = Math.Max(1, (int)(recordingFps * SelectedPlaybackSpeed));

            Action<int, bool> onPlaybackStepReachedAction = (i, canSkip) =>
            {
                // Skippable steps are dropped while a seek notification is still running, so
                // playback never queues seeks behind slow handlers; steps that cannot be skipped
                // always set the index.
                if ((_notifyTask?.IsNotCompleted ?? false) && canSkip)
                {
                    return;
                }

                CurrentImageIndex = i;
            };

            await _playbackService.StartAsync(
                playbackFps,
                startImageIndex, ComputationRangeStartIndex, ComputationRangeEndIndex,
                onPlaybackStepReachedAction).ConfigureAwait(true);
        }

        private async Task SeekToReferenceAsync()
        {
            if (MethodId == null)
            {
                throw new InvalidOperationException("Method must be open.");
            }

            // If the index already equals the start, no notification runs, but the timestamp below
            // is still refreshed from the reference.
            CurrentImageIndex = ComputationRangeStartIndex;

            var timestamp = await _mediator.Send(
                new GetCurrentTimestamp(MethodId, _referenceDomainIndex)).ConfigureAwait(true);

            CurrentTimestamp = timestamp;
        }

        /// <summary>
        /// Bounds the recording together with LastImageIndex when its length, frame rate and speeds
        /// are computed.
        /// </summary>
        public int GetFirstImageIndex()
        {
            // In backward/forward measurement, the first VM index is the computation range start index.
            if (!IsComputationRangeSettable)
            {
                return ComputationRangeStartIndex;
            }

            // In bidirectional, the first VM index is always 0.
            return 0;
        }

        private int GetLastImageIndex(int imageCount)
        {
            // In backward/forward measurement, the last VM index is the computation range end index.
            if (!IsComputationRangeSettable)
            {
                return ComputationRangeEndIndex;
            }

            // In bidirectional, the last VM index is the last index of the domain image collection.
            return imageCount - 1;
        }

        private int DomainIndexToVmIndex(int domainIndex)
        {
            // Applies reversal, then the offset, then the step, the reverse order of
            // VmIndexToDomainIndex. For example, with 100 images, reference 20, step 5, forward
            // direction and a range that is not settable, domain 45 gives (45 - 20) / 5 = 5.
            var vmIndex = domainIndex;

            if (IsDirectionReversed)
            {
                vmIndex = _domainImageCount - vmIndex - 1;
            }

            vmIndex -= GetReferenceIndexOffset();

            if (!IsComputationRangeSettable)
            {
                // Integer division drops the remainder, so a domain index off the step grid, e.g.
                // 47, maps to 5 and back to 45.
                vmIndex /= _initalComputationStep;
            }

            return vmIndex;
        }

        private int VmIndexToDomainIndex(int vmIndex)
        {
            var domainIndex = vmIndex;

            if (!IsComputationRangeSettable)
            {
                domainIndex *= _initalComputationStep;
            }

            domainIndex += GetReferenceIndexOffset();

            if (IsDirectionReversed)
            {
                // Reversed example with 100 images, reference 20 and step 5: the offset is 79, so
                // VM 2 gives 10 + 79 = 89, then 100 - 89 - 1 = 10.
                domainIndex = _domainImageCount - domainIndex - 1;
            }

            return domainIndex;
        }

        private int GetReferenceIndexOffset()
        {
            // Every index conversion calls this, so all of them require an open method.
            if (MethodId == null)
            {
                throw new InvalidOperationException("Method must be open.");
            }

            // In bidirectional computation range, VM indices start always at 0.
            if (IsComputationRangeSettable)
            {
                return 0;
            }

            if (!IsDirectionReversed)
            {
                // The reference index offset is the reference index.
                return _referenceDomainIndex;
            }

            // The reference index offset is: imageCount - reference index - 1.
            return _domainImageCount - _referenceDomainIndex - 1;
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
