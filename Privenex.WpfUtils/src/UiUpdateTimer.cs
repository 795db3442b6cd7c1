/*
 * Raises Tick on the dispatcher at a configurable rate and tells handlers whether a new whole
 * second or minute has passed since construction. Timer ticks are skipped while the previous
 * Tick's handlers are still awaiting their deferrals.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Threading;
using Privenex.Infrastructure;

namespace Privenex.WpfUtils
{
    public class UiUpdateTimer : IUiUpdateTimer
    {
        private readonly DispatcherTimer _timer = new DispatcherTimer(DispatcherPriority.Render);
        private readonly DateTime _referenceTime;
        private long _secondsElapsed;
        private long _minutesElapsed;
        private bool _isTickInProgress;

        public event EventHandler<UiUpdateTimerEventArgs>? Tick;

        public UiUpdateTimer()
        {
            _timer.Tick += TimerOnTick;
            _referenceTime = DateTime.Now;
        }

        /// <summary>
        /// The timer is stopped before each change. A frequency of 4 gives a 250 ms interval, and a
        /// frequency of zero or less leaves the timer stopped.
        /// </summary>
        public void SetRefreshRate(double frequency)
        {
            _timer.Stop();
            if (frequency > 0)
            {
                _timer.Interval = TimeSpan.FromSeconds(1 / frequency);
                _timer.Start();
            }
        }

        private async void TimerOnTick(object? sender, EventArgs eventArgs)
        {
            EventHandler<UiUpdateTimerEventArgs>? tick = Tick;
            if (tick == null)
            {
                return;
            }

            if (_isTickInProgress)
            {
                // ignore a tick because previous tick has not been processed yet
                return;
            }

            _isTickInProgress = true;

            DateTime now = DateTime.Now;
            bool secondsElapsed = false;
            // Counts whole seconds since construction, truncated. Each flag compares against the
            // count stored by the last processed tick, so ticks at 0.9 s and 1.2 s give false and
            // then true. A change that happens during skipped ticks is still reported on the next
            // processed one.
            long secondsFromReferenceTime = (long)(now - _referenceTime).TotalSeconds;
            if (_secondsElapsed != secondsFromReferenceTime)
            {
                _secondsElapsed = secondsFromReferenceTime;
                secondsElapsed = true;
            }

            bool minutesElapsed = false;
            long minutesFromReferenceTime = (long)(now - _referenceTime).TotalMinutes;
            if (_minutesElapsed != minutesFromReferenceTime)
            {
                _minutesElapsed = minutesFromReferenceTime;
                minutesElapsed = true;
            }

            var args = new UiUpdateTimerEventArgs(secondsElapsed, minutesElapsed);
            tick(this, args);
            // The in-progress flag is cleared only after every deferral taken by the handlers
            // completes; until then, later ticks are skipped.
            await args.WaitForDeferralsAsync().ConfigureAwait(true);

            _isTickInProgress = false;
        }
    }
}
