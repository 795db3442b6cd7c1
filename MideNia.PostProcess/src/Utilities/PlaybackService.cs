/*
 * Plays back a range of image indices by calling a tick callback at a capped rate, skipping images
 * when the recording rate is above the cap. StartAsync runs the loop until the end is passed with
 * RepeatPlayback off, or until StopAsync sets the stop flag. StopAsync then waits on a reset event
 * that StartAsync's finally block sets, so a stop finishes only after the loop has exited.
 * IsRunning, RepeatPlayback and PlaybackSpeed raise PropertyChanged only when their value changes.
 */
namespace MideNia.PostProcess.Utilities
{
    using System;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Threading.Tasks;
    using Nito.AsyncEx;
    
    public class PlaybackService : IPlaybackService, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Upper bound on ticks per second; faster recordings are thinned by stepping over images
        /// instead.
        /// </summary>
        private const int MaxPlaybackFps = 10;
        private readonly Stopwatch _stopwatch;
        /// <summary>
        /// StartAsync resets this on entry and sets it on exit, so StopAsync can await the end of
        /// the loop.
        /// </summary>
        private readonly AsyncManualResetEvent _manualResetEvent = new AsyncManualResetEvent();

        private bool isRunning;
        private bool requestStop;
        private bool repeatPlayback = true;
        private double playbackSpeed = 1.0;

        public PlaybackService()
        {
            _stopwatch = new Stopwatch();
        }

        public bool IsRunning
        {
            get => this.isRunning;
            private set
            {
                if (this.isRunning == value)
                {
                    return;
                }

                this.isRunning = value;
                this.OnPropertyChanged();
            }
        }

        public bool RepeatPlayback
        {
            get => this.repeatPlayback;
            set
            {
                if (this.repeatPlayback == value)
                {
                    return;
                }

                this.repeatPlayback = value;
                this.OnPropertyChanged();
            }
        }

        public double PlaybackSpeed
        {
            get => this.playbackSpeed;
            set
            {
                if (this.playbackSpeed == value)
                {
                    return;
                }

                this.playbackSpeed = value;
                this.OnPropertyChanged();
            }
        }

        public async Task StartAsync(int recordingFps, int startIndex, int firstIndex, int lastIndex, Action<int, bool> onTickAction)
        {
            this.IsRunning = true;
            this.requestStop = false;
            this._manualResetEvent.Reset();

            try
            {
                // recordingFps must be nonzero, because zero makes this integer division throw;
                // for example, 30 fps gives min(30, 10) = 10, so ticks come every 100 ms.
                var delayBetweenTicksMs = 1000 / Math.Min(recordingFps, MaxPlaybackFps);
                var playbackStep = 1;

                if (recordingFps > MaxPlaybackFps)
                {
                    // For example, 25 fps gives 2.5 + 0.5 = 3.0, so the loop advances 3 images per
                    // tick.
                    playbackStep = (int)Math.Round((recordingFps / (double)MaxPlaybackFps) + 0.5);
                }

                // An empty or inverted range returns without any tick, and the finally block still
                // clears IsRunning and sets the event.
                var totalActiveImageCount = lastIndex - firstIndex;
                if (totalActiveImageCount <= 0)
                {
                    return;
                }

                // The clamp keeps a single step from jumping past the whole active range.
                if (playbackStep > totalActiveImageCount)
                {
                    playbackStep = totalActiveImageCount;
                }

                // requestStop is checked only at the start of each pass, so a stop takes effect
                // after the current tick and delay.
                for (var currentIndex = startIndex; !this.requestStop; /* empty, we break manually within the loop */)
                {
                    this._stopwatch.Restart();

                    onTickAction.Invoke(currentIndex, true);

                    currentIndex += playbackStep;
                    // Wrapping goes to firstIndex, not startIndex, and continue skips the delay,
                    // so the wrapped image ticks at once.
                    if (currentIndex > lastIndex)
                    {
                        if (!this.RepeatPlayback)
                        {
                            onTickAction.Invoke(lastIndex, false);
                            break;
                        }

                        currentIndex = firstIndex;
                        continue;
                    }

                    // Subtracting the callback's elapsed time keeps ticks on the interval, with a
                    // floor of 1 ms.
                    await Task.Delay(
                        (int)Math.Max(1, delayBetweenTicksMs - this._stopwatch.ElapsedMilliseconds))
                        .ConfigureAwait(true);
                }
            }
            finally
            {
                // This runs on a normal end, an early return or an exception, so StopAsync waiters
                // are always released.
                this.IsRunning = false;
                this._stopwatch.Stop();
                this._manualResetEvent.Set();
            }
        }

        public async Task StopAsync()
        {
            if (!this.IsRunning)
            {
                throw new InvalidOperationException("Playback is not running.");
            }

            // A second call during a pending stop returns at once, without waiting for the loop to
            // end.
            if (this.requestStop)
            {
                return;
            }

            this.requestStop = true;

            await this._manualResetEvent.WaitAsync(CancellationToken.None);
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
