using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

namespace GalriNor.Types.Utilities
{
    /// <summary>
    /// A limited queue, which behave like a <see cref="Queue{T}"/>; however it holds
    /// not more elements than <see cref="MaxCount"/>.
    /// Additional <see cref="ICollection{T}"/> methods are provided to ease the distribution
    /// and collection of elements.
    /// </summary>
    /// <typeparam name="T">Any type.</typeparam>
    public class LimitedQueue<T> : ICollection<T>, IReadOnlyCollection<T>, ICollection
    {
        private readonly LinkedList<T> _linkedList;

        /// <inheritdoc />
        /// <summary>
        /// Gets the number of items in the queue.
        /// </summary>
        /// <value>See summary</value>
        public int Count => _linkedList.Count;

        /// <inheritdoc />
        public bool IsReadOnly => false;

        /// <summary>
        /// Gets the queue's capacity.
        /// </summary>
        public int MaxCount { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LimitedQueue{T}"/> class.
        /// </summary>
        /// <param name="maxCount">The max item count.</param>
        /// <exception cref="ArgumentOutOfRangeException">maxCount</exception>
        [PublicAPI]
        public LimitedQueue(int maxCount)
        {
            if (maxCount <= 0) throw new ArgumentOutOfRangeException(nameof(maxCount));

            MaxCount = maxCount;
            _linkedList = new LinkedList<T>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LimitedQueue{T}"/> class
        /// using an existing collection.
        /// </summary>
        /// <param name="collection">The collection.</param>
        /// <exception cref="ArgumentNullException">
        /// If <paramref name="collection"/> is <c>null</c>.
        /// </exception>
        [PublicAPI]
        public LimitedQueue(IEnumerable<T> collection)
        {
            if (collection == null) throw new ArgumentNullException(nameof(collection));

            _linkedList = new LinkedList<T>(collection);
            // The capacity equals the initial item count; an empty collection gives MaxCount 0,
            // and Enqueue then keeps no items.
            MaxCount = _linkedList.Count;
        }

        /// <summary>
        /// Enqueues the specified item.
        /// </summary>
        /// <param name="item">The item to enqueue.</param>
        [PublicAPI]
        public void Enqueue(T item)
        {
            // When full, the oldest item is dropped before adding, so Count never exceeds
            // MaxCount.
            if (MaxCount == 0) return;
            if (_linkedList.Count == MaxCount) _linkedList.RemoveFirst();
            _linkedList.AddLast(item);
        }

        /// <summary>
        /// Returns the item at the beginning of the <see cref="LimitedQueue{T}"/> without dequeuing it.
        /// </summary>
        /// <returns>
        /// The item at the beginning of the <see cref="LimitedQueue{T}"/>.
        /// </returns>
        /// <exception cref="InvalidOperationException">
        /// Cannot get item, the queue is empty.
        /// </exception>
        [PublicAPI]
        [Pure]
        public T Peek()
        {
            var node = _linkedList.First;
            if (node == null) throw new InvalidOperationException("Cannot get item, the queue is empty.");
            return node.Value;
        }

        /// <summary>
        /// Returns the item at the end of the <see cref="LimitedQueue{T}"/> without dequeuing it.
        /// </summary>
        /// <returns>
        /// The item at the end of the <see cref="LimitedQueue{T}"/>.
        /// </returns>
        /// <exception cref="InvalidOperationException">
        /// Cannot get item, the queue is empty.
        /// </exception>
        [PublicAPI]
        [Pure]
        public T PeekLast()
        {
            var node = _linkedList.Last;
            if (node == null) throw new InvalidOperationException("Cannot get item, the queue is empty.");
            return node.Value;
        }

        /// <summary>
        /// Sets the item at the end of the <see cref="LimitedQueue{T}"/>.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// Cannot set item, the queue is empty.
        /// </exception>
        [PublicAPI]
        public void SetLast(T item)
        {
            var node = _linkedList.Last;
            if (node == null) throw new InvalidOperationException("Cannot set item, the queue is empty.");
            // Replaces the newest value in place without changing order or count.
            node.Value = item;
        }

        /// <summary>
        /// Dequeues this instance.
        /// </summary>
        /// <returns>The dequeued item.</returns>
        [PublicAPI]
        public T Dequeue()
        {
            var node = _linkedList.First;
            if (node == null) throw new InvalidOperationException("Cannot dequeue item, the queue is empty.");
            var value = node.Value;
            _linkedList.RemoveFirst();
            return value;
        }

        /// <inheritdoc />
        public void Add(T item)
        {
            // Add goes through Enqueue, so adding to a full queue silently drops the oldest item.
            Enqueue(item);
        }

        /// <inheritdoc />
        public bool Remove(T item)
        {
            // Removes only the first matching item, found by the default equality comparer.
            return _linkedList.Remove(item);
        }

        /// <inheritdoc />
        public void Clear()
        {
            _linkedList.Clear();
        }

        /// <inheritdoc />
        [Pure]
        public bool Contains(T item)
        {
            return _linkedList.Contains(item);
        }

        /// <inheritdoc />
        public void CopyTo(T[] array, int arrayIndex)
        {
            _linkedList.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Gets the array of values in this <see cref="LimitedQueue{T}"/>.
        /// </summary>
        /// <returns>The values.</returns>
        [PublicAPI]
        [Pure]
        public T[] ToArray()
        {
            return _linkedList.ToArray();
        }

        /// <inheritdoc />
        public IEnumerator<T> GetEnumerator()
        {
            return _linkedList.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _linkedList.GetEnumerator();
        }

        void ICollection.CopyTo(Array array, int index)
        {
            ((ICollection)_linkedList).CopyTo(array, index);
        }

        int ICollection.Count => _linkedList.Count;
        int IReadOnlyCollection<T>.Count => _linkedList.Count;
        bool ICollection.IsSynchronized => ((ICollection)_linkedList).IsSynchronized;
        object ICollection.SyncRoot => ((ICollection)_linkedList).SyncRoot;
    }
}
