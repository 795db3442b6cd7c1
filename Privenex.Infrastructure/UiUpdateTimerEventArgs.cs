using System;
using System.Threading.Tasks;
using Nito.AsyncEx;

namespace Privenex.Infrastructure
{
    /// <summary>
    /// A tick's arguments. A handler that works asynchronously takes a deferral, and the timer
    /// waits for all deferrals before it ticks again.
    /// </summary>
    public class UiUpdateTimerEventArgs : EventArgs, IDeferralSource
    {
        private readonly DeferralManager _deferralManager = new DeferralManager();

        public UiUpdateTimerEventArgs(bool isNewSecond, bool isNewMinute)
        {
            IsNewSecond = isNewSecond;
            IsNewMinute = isNewMinute;
        }

        /// <summary>
        /// A new whole second has passed since the timer started.
        /// </summary>
        public bool IsNewSecond { get; }

        /// <summary>
        /// A new whole minute has passed since the timer started.
        /// </summary>
        public bool IsNewMinute { get; }

        public IDisposable GetDeferral() => _deferralManager.DeferralSource.GetDeferral();

        public Task WaitForDeferralsAsync() => _deferralManager.WaitForDeferralsAsync();
    }
}
