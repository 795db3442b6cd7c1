using System;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace GalriNor.Types.Utilities
{
    /// <summary>
    /// Represents a non-blocking exclusive lock. Only one caller can acquire the lock.
    /// </summary>
    [PublicAPI]
    public sealed class SlimTryLock
    {
        /// <summary>
        /// Exclusive access lock.
        /// </summary>
        public sealed class UnLocker : IDisposable
        {
            /// <summary>
            /// Releases the lock on Dispose, so a using block frees it even when the body throws.
            /// </summary>
            private readonly SlimTryLock _slimLock;

            public UnLocker(SlimTryLock slimLock)
            {
                if (slimLock == null)
                {
                    throw new ArgumentNullException(nameof(slimLock));
                }

                // Only wraps a lock that is already held; the wrapper never acquires the lock
                // itself.
                if (!slimLock.Locked)
                {
                    throw new InvalidOperationException("Lock must be locked.");
                }

                _slimLock = slimLock;
            }

            public void Dispose()
            {
                _slimLock.Release();
            }
        }

        /// <summary>
        /// 0 means free and 1 means held; every read and write goes through Interlocked so threads
        /// see one consistent value.
        /// </summary>
        private int _lockAcquired;

        /// <summary>
        /// Indicates whether the lock has been acquired or not.
        /// </summary>
        public bool Locked => Interlocked.CompareExchange(ref _lockAcquired, 0, 0) == 1;

        /// <summary>
        /// Tries to acquire an exclusive lock.
        /// </summary>
        public bool TryAcquire() => Interlocked.CompareExchange(ref _lockAcquired, 1, 0) == 0;

        /// <summary>
        /// Releases an exclusively owned lock.
        /// </summary>
        /// <exception cref="InvalidOperationException"></exception>
        public void Release()
        {
            // Swaps 1 to 0 atomically; a result of 0 means the lock was not held, so releasing
            // twice throws.
            if (Interlocked.CompareExchange(ref _lockAcquired, 0, 1) == 0)
            {
                throw new InvalidOperationException("Lock has been acquired before, TryAcquire() must be successfully called before.");
            }
        }

        /// <summary>
        /// Tries to acquire an exclusive lock, returns <c>null</c> otherwise.
        /// </summary>
        public UnLocker? TryAcquireWithUnLocker() => TryAcquire() ? new UnLocker(this) : null;

        /// <summary>
        /// Runs the delegate inside an exclusive lock or throws an <see cref="InvalidOperationException"/> when the lock could not be acquired.
        /// </summary>
        /// <exception cref="InvalidOperationException"></exception>
        public void RunOne(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            // Fails at once instead of waiting when another caller holds the lock.
            using (TryAcquireWithUnLocker() ?? throw new InvalidOperationException("Another request is already being processed."))
            {
                action();
            }
        }

        /// <summary>
        /// Runs the delegate inside an exclusive lock or throws an <see cref="InvalidOperationException"/> when the lock could not be acquired.
        /// </summary>
        /// <exception cref="InvalidOperationException"></exception>
        public T RunOne<T>(Func<T> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            using (TryAcquireWithUnLocker() ?? throw new InvalidOperationException("Another request is already being processed."))
            {
                return action();
            }
        }

        /// <inheritdoc cref="RunOneAsync{T,TP}"/>
        public async Task RunOneAsync(Func<CancellationToken, Task> func, CancellationToken ct = default)
        {
            if (func == null)
            {
                throw new ArgumentNullException(nameof(func));
            }

            // The unlocker is disposed when the method finishes, after the awaited task completes,
            // so the lock stays held across the whole async work.
            using var unLocker = TryAcquireWithUnLocker();
            if (unLocker is null)
            {
                throw new InvalidOperationException("Another request is already being processed.");
            }

            await func(ct).ConfigureAwait(false);
        }

        /// <inheritdoc cref="RunOneAsync{T,TP}"/>
        public async Task RunOneAsync<TP>(Func<TP, CancellationToken, Task> func, TP param, CancellationToken ct = default)
        {
            if (func == null)
            {
                throw new ArgumentNullException(nameof(func));
            }

            using var unLocker = TryAcquireWithUnLocker();
            if (unLocker is null)
            {
                throw new InvalidOperationException("Another request is already being processed.");
            }

            await func(param, ct).ConfigureAwait(false);
        }

        /// <inheritdoc cref="RunOneAsync{T,TP}"/>
        public async Task<T> RunOneAsync<T>(Func<CancellationToken, Task<T>> func, CancellationToken ct = default)
        {
            if (func == null)
            {
                throw new ArgumentNullException(nameof(func));
            }

            using var unLocker = TryAcquireWithUnLocker();
            if (unLocker is null)
            {
                throw new InvalidOperationException("Another request is already being processed.");
            }

            return await func(ct).ConfigureAwait(false);
        }

        /// <summary>
        /// An async version of <see cref="RunOne(Action)"/> method.
        /// </summary>
        /// <exception cref="InvalidOperationException"></exception>
        public async Task<T> RunOneAsync<T, TP>(Func<TP, CancellationToken, Task<T>> func, TP param, CancellationToken ct = default)
        {
            if (func == null)
            {
                throw new ArgumentNullException(nameof(func));
            }

            using var unLocker = TryAcquireWithUnLocker();
            if (unLocker is null)
            {
                throw new InvalidOperationException("Another request is already being processed.");
            }

            return await func(param, ct).ConfigureAwait(false);
        }
    }
}
