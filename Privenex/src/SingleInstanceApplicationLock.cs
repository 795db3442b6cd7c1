using System;
using System.Threading;

namespace Privenex
{
    /// <summary>
    /// Lets one Privenex run per user session. The lock is a named semaphore of count one, shared
    /// by all processes of the session; unlike a mutex it may be released from any thread (App
    /// releases it from the unhandled-exception handler too), and Windows frees it with the
    /// process, so a crashed instance leaves no stale lock.
    /// </summary>
    internal sealed class SingleInstanceApplicationLock : IDisposable
    {
        private const string LockName = "Privenex.SingleInstanceApplicationLock";

        private readonly object _sync = new object();
        private Semaphore _semaphore;

        public bool HasExclusiveLock { get; private set; }

        public bool TryAcquireExclusiveLock()
        {
            lock (_sync)
            {
                if (HasExclusiveLock)
                {
                    return true;
                }

                _semaphore ??= new Semaphore(1, 1, LockName);
                HasExclusiveLock = _semaphore.WaitOne(TimeSpan.Zero);
                return HasExclusiveLock;
            }
        }

        /// <summary>
        /// Called both on exit and after an unhandled exception, so a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            lock (_sync)
            {
                if (HasExclusiveLock)
                {
                    _semaphore.Release();
                    HasExclusiveLock = false;
                }

                _semaphore?.Dispose();
                _semaphore = null;
            }
        }
    }
}
