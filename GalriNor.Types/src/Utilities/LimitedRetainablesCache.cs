/*
 * Keeps at most MaxCacheSize items in a fixed array of index-addressed slots and evicts the slot
 * that was least recently set. Set stores the Retain() result of an item through UpdateItemValue,
 * which first disposes any previous occupant, then moves the index to the back of the _indexes
 * list. When that list grows past MaxCacheSize, the front index is cleared. TryGet hands out
 * another Retain() of a cached item, or null for an empty slot, and does not change the eviction
 * order. Dispose clears every slot in the same way.
 */
using System;
using GalriNor.Types.Grid;
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace GalriNor.Types.Utilities
{
	public sealed class LimitedRetainablesCache<T> : IDisposable where T : class, IReferenceCountable<T>
	{
		public int TotalLength => _items.Length;
		public int MaxCacheSize { get; }

		private readonly T[] _items;
		private readonly LinkedList<int> _indexes;

		public LimitedRetainablesCache(int totalLength, int maxCacheSize)
		{
			if (maxCacheSize < 1)
				throw new ArgumentOutOfRangeException(nameof(maxCacheSize), $"Max cache size of {maxCacheSize} must be at least 1.");
			if (maxCacheSize > totalLength)
				throw new ArgumentOutOfRangeException(nameof(maxCacheSize), $"Max cache size of {maxCacheSize} must not be greater than {totalLength}.");

			_items = new T[totalLength];
			_indexes = new LinkedList<int>();

			MaxCacheSize = maxCacheSize;
		}


		/// <summary>
		/// A negative or too large request falls back to the full item count, and a result of 0
		/// yields null. With 10 items, -1 gives a cache of 10, 4 gives 4, and 0 returns null.
		/// </summary>
		public static LimitedRetainablesCache<T> TryCreate(int actualItemCount, int requestedCacheCount)
		{
			int andThenLimited;
			if (requestedCacheCount < 0 || requestedCacheCount > actualItemCount)
				andThenLimited = actualItemCount;
			else
				andThenLimited = requestedCacheCount;

			if (andThenLimited > 0)
				return new LimitedRetainablesCache<T>(actualItemCount, andThenLimited);

			return null;
		}

		public T TryGet(int index)
		{
			return _items[index]?.Retain();
		}

		public void Set(int index, T item)
		{
			// if there is a free slot; do not remove another
			var replacement = UpdateItemValue(index, item);

			// make this item MRU
			if (replacement)
				_indexes.Remove(index);
			_indexes.AddLast(index);

			// evict excessing items
			if (_indexes.Count > MaxCacheSize)
			{
				// _indexes holds each cached slot index once, oldest first, so its front is the
				// least recently set slot.
				var lruIndex = _indexes.First!.Value;
				_indexes.RemoveFirst();

				UpdateItemValue(lruIndex, null);
			}
		}

		/// <returns>True if it was an item replacement, false otherwise (added into chache or set to null explicitly)</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private bool UpdateItemValue(int i, [CanBeNull] T newItem)
		{
			var replacement = false;
			var oldItem = _items[i];
			if (oldItem != null)
			{
				oldItem.Dispose();
				replacement = true;
			}
			_items[i] = newItem?.Retain();

			return replacement;
		}

		public void Dispose()
		{
			for (var i = 0; i < _items.Length; i++)
				UpdateItemValue(i, null);
			_indexes.Clear();
		}
	}
}
