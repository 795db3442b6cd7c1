using System;
using System.Collections.Concurrent;
using JetBrains.Annotations;

namespace GalriNor.Types.Utilities
{
    /// <summary>
    /// Implements a thread-safe cache, which does not necessarily evaluate the same key twice.
    /// Also, all <see cref="IDisposable.Dispose"/>able values, which were created in the cache,
    /// are disposed if this instance is <see cref="Dispose()">disposed</see>.
    /// </summary>
    /// <typeparam name="TKey">The type of the key.</typeparam>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    [PublicAPI]
    public sealed class LazyConcurrentDisposableDictionary<TKey, TValue> : LazyConcurrentDictionary<TKey, TValue>, IDisposable
        where TValue : IDisposable
    {
        private bool _isDisposed;

        /// <inheritdoc />
        public LazyConcurrentDisposableDictionary(Func<TKey, TValue> valueFactory) : base(valueFactory)
        {
        }

        /// <summary>
        /// Attempts to return the existing value with the specified key, or creates it.
        /// If the value is still being created on another thread then this method
        /// waits for the value factory to complete.
        /// </summary>
        /// <param name="key">The key of the element.</param>
        /// <exception cref="ArgumentNullException"><paramref name="key"/> is null.</exception>
        /// <exception cref="OverflowException">
        /// The dictionary already contains the maximum number of elements 
        /// (<see cref="F:System.Int32.MaxValue" />).</exception>
        /// <exception cref="ObjectDisposedException">This instance is disposed.</exception>
        /// <returns>The value for the <paramref name="key"/>.</returns>
        [CanBeNull]
        public override TValue GetOrAdd([NotNull] TKey key)
        {
            // The check and the add are not atomic, so a value created during or after Dispose on
            // another thread is not disposed.
            CheckNotDisposed();
            return base.GetOrAdd(key);
        }

        private void CheckNotDisposed()
        {
            if (_isDisposed) throw new ObjectDisposedException(ToString());
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // A second call does nothing, so values are disposed at most once through this method.
            if (_isDisposed) return;

            foreach (var lazy in TheDictionary.Values)
            {
                // Only values already created are disposed; reading Value on an uncreated Lazy
                // would run the factory just to dispose the result.
                if (lazy.IsValueCreated) lazy.Value?.Dispose();
            }

            _isDisposed = true;
        }

        /// <inheritdoc />
        public override string ToString() =>
            GetType().Name + ": "
            + $"Items = {TheDictionary.Count}; Disposed = {_isDisposed}";
    }
}
