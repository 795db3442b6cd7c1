using System;

namespace Privenex.Infrastructure
{
    /// <summary>
    /// The periodic UI refresh that view models hook onto.
    /// </summary>
    public interface IUiUpdateTimer
    {
        event EventHandler<UiUpdateTimerEventArgs> Tick;

        /// <summary>
        /// Ticks per second; zero or less stops the timer.
        /// </summary>
        void SetRefreshRate(double frequency);
    }
}
