using System;
using System.Collections.Concurrent;
using JetBrains.Annotations;

namespace GalriNor.Types.Utilities
{
    /// <summary>
    /// Implements a thread-safe cache, which does not necessarily evaluate the same key twice.
    /// </summary>
    /// <typeparam name="TKey">The type of the key.</typeparam>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    [PublicAPI]
    public class LazyConcurrentDictionary<TKey, TValue>
    {
        private readonly Func<TKey, TValue> _valueFactory;

        /// <summary>
        /// The wrapped Cache we use to create new values for all requested keys.
        /// </summary>
        protected readonly ConcurrentDictionary<TKey, Lazy<TValue>> TheDictionary =
            new ConcurrentDictionary<TKey, Lazy<TValue>>();

        /// <summary>
        /// Initializes a new instance of the <see cref="LazyConcurrentDictionary{TKey,TValue}"/> class.
        /// </summary>
        /// <param name="valueFactory">The method which creates the value for a key.</param>
        public LazyConcurrentDictionary(Func<TKey, TValue> valueFactory)
        {
            _valueFactory = valueFactory ?? throw new ArgumentNullException(nameof(valueFactory));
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
        /// <returns>The value for the <paramref name="key"/>.</returns>
        [CanBeNull]
        public virtual TValue GetOrAdd([NotNull] TKey key)
        {
            // GetOrAdd may build several Lazy wrappers in a race, but only the stored one is
            // returned, and its Value runs the factory at most once, so the factory is not called
            // twice for one key.
            return
                TheDictionary.GetOrAdd(key, k => new Lazy<TValue>(() => _valueFactory(k)))
                    .Value; // Note: Lazy<> is thread-safe!
        }

        /// <summary>
        /// Returns the type name and the count of cached items.
        /// </summary>
        public override string ToString() =>
            typeof(LazyConcurrentDictionary<TKey, TValue>).Name + ": "
            + $"Items = {TheDictionary.Count}";
    }
}
