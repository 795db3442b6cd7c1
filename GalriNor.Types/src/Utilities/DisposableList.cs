/*
 * Wraps a List<T> of disposable items and passes every IList<T> member straight to it, so
 * ordering, indexing and exceptions are those of List<T>. Ownership shows only at Dispose:
 * removing, clearing or overwriting an item through the list leaves that item undisposed and in
 * the caller's hands. Dispose goes through the items in list order and then empties the list.
 * DisposableListNullable adds only the reference-type constraint and forwards its constructors.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace GalriNor.Types.Utilities
{
    /// <summary>
    /// A list that owns its items: disposing the list disposes every item it holds.
    /// </summary>
    public class DisposableList<T> : IList<T>, IReadOnlyList<T>, IDisposable where T : IDisposable
    {
        /// <summary>
        /// Backing store that derived classes can also reach; whatever it holds when Dispose runs
        /// gets disposed.
        /// </summary>
        protected readonly List<T> List;

        public DisposableList() => List = new List<T>();
        public DisposableList(int capacity) => List = new List<T>(capacity);
        public DisposableList(IEnumerable<T> disposables) => List = new List<T>(disposables);

        public T this[int index] { get => List[index]; set => List[index] = value; }
        public int Count => List.Count;
        public bool IsReadOnly => false;

        public void Add(T item) => List.Add(item);
        public void AddRange(IEnumerable<T> items) => List.AddRange(items);
        public void ForEach(Action<T> action) => List.ForEach(action);
        public void Clear() => List.Clear();
        public bool Contains(T item) => List.Contains(item);
        public void CopyTo(T[] array, int arrayIndex) => List.CopyTo(array, arrayIndex);
        public int IndexOf(T item) => List.IndexOf(item);
        public void Insert(int index, T item) => List.Insert(index, item);
        public bool Remove(T item) => List.Remove(item);
        public void RemoveAt(int index) => List.RemoveAt(index);
        public IEnumerator<T> GetEnumerator() => List.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>Disposes all items and empties the list; empty slots (null) are skipped.</summary>
        public void Dispose()
        {
            // If an item's Dispose throws, the loop stops there, the later items stay undisposed
            // and the list is not cleared.
            foreach (var item in List)
            {
                item?.Dispose();
            }
            // Clearing after the loop means a second Dispose call does not dispose the same items
            // again.
            List.Clear();
        }

        public override string ToString() => $"{GetType().Name}: ItemCount={Count}";
    }

    /// <summary>
    /// A <see cref="DisposableList{T}"/> of reference items whose slots may be empty (null).
    /// </summary>
    public class DisposableListNullable<T> : DisposableList<T> where T : class, IDisposable
    {
        public DisposableListNullable() { }
        public DisposableListNullable(int capacity) : base(capacity) { }
        public DisposableListNullable(IEnumerable<T> disposables) : base(disposables) { }
    }
}
