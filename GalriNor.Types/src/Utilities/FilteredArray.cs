using System;
using System.Collections.Generic;
using System.ComponentModel;
using JetBrains.Annotations;

namespace GalriNor.Types.Utilities
{
    /// <summary>
    /// Utility class to create mapping tables for filtered array operations.
    /// </summary>
    [ImmutableObject(true)]
    public class FilteredArray
    {
        /// <summary>
        /// Gets the count of elements
        /// that are marked as <c>true</c> in the <see cref="ValuesMask"/>.
        /// </summary>
        public int ValidCount { get; }

        /// <summary>
        /// Gets a list of indexes specifying for every given list item the new index.
        /// An item index valued -1 is to be skipped; it does not have a mapping.
        /// </summary>
        public IReadOnlyList<int> ValueIndexes { get; }

        /// <summary>
        /// Gets a list of booleans specifying which elements of the original list are to be included.
        /// Example: Only the first 4 of a list with 10 elements are to be taken by setting
        /// <c>ValuesMask[i] = i &lt; 4</c>.
        /// </summary>
        public IReadOnlyList<bool> ValuesMask { get; }

        /// <summary>
        /// Creates a new instance of the <see cref="FilteredArray"/> class.
        /// </summary>
        /// <param name="validCount">
        /// The count of elements
        /// that are marked as <c>true</c> in the <paramref name="valuesMask"/>.
        /// </param>
        /// <param name="valueIndexes">
        /// A list of indexes specifying for every given list item the new index.
        /// An item index valued -1 is to be skipped; it does not have a mapping.
        /// </param>
        /// <param name="valuesMask">
        /// A list of booleans specifying which elements of the original list are to be included.
        /// Example: Only the first 4 of a list with 10 elements are to be taken by setting
        /// <c>ValuesMask[i] = i &lt; 4</c>.
        /// </param>
        private FilteredArray(int validCount, IReadOnlyList<int> valueIndexes, IReadOnlyList<bool> valuesMask)
        {
            // The instance keeps the given lists as they are; CreateForMask stores the caller's
            // mask list itself.
            ValidCount = validCount;
            ValueIndexes = valueIndexes;
            ValuesMask = valuesMask;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="FilteredArray"/> class based on the given Boolean mask.
        /// </summary>
        /// <param name="mask">
        /// The mask indicating for every element whether it is to be included (<c>true</c>) or skipped (<c>false</c>).
        /// </param>
        /// <returns>The filter map for the specified <see cref="FilteredArray.ValuesMask"/>.</returns>
        [Pure]
        [PublicAPI]
        public static FilteredArray CreateForMask([NotNull] IReadOnlyList<bool> mask)
        {
            // Kept items get consecutive new indexes in original order; e.g. mask T,F,T gives
            // ValueIndexes 0,-1,1 and ValidCount 2.
            var valueIndexes = new int[mask.Count];
            int validCount = 0;
            for (int index = 0; index < mask.Count; index++)
            {
                valueIndexes[index] = mask[index] ? validCount++ : -1;
            }

            return new FilteredArray(validCount, valueIndexes, mask);
        }

        /// <summary>
        /// Creates a new instance of the <see cref="FilteredArray"/> class based on a predicate method;
        /// only item indexes are picked for which the predicate evaluates to true.
        /// </summary>
        /// <typeparam name="T">The generic type of the elements to filter.</typeparam>
        /// <param name="items">The elements to filter.</param>
        /// <param name="predicate">
        /// The predicate to apply to find out whether an item of <typeparamref name="T"/> is to be taken
        /// or skipped.
        /// </param>
        /// <returns>The filter map for the specified <paramref name="predicate"/>.</returns>
        [Pure]
        [PublicAPI]
        public static FilteredArray CreateForPredicate<T>(
            [NotNull] IReadOnlyList<T> items,
            [NotNull] Func<T, int, bool> predicate)
        {
            var valueIndexes = new int[items.Count];
            var valuesMask = new bool[items.Count];
            int validCount = 0;
            for (int index = 0; index < items.Count; index++)
            {
                // The predicate also receives the item's index, so filtering can depend on
                // position.
                if (!predicate(items[index], index))
                {
                    valueIndexes[index] = -1;
                    valuesMask[index] = false;
                }
                else
                {
                    valueIndexes[index] = validCount++;
                    valuesMask[index] = true;
                }
            }

            return new FilteredArray(validCount, valueIndexes, valuesMask);
        }

        /// <summary>
        /// Creates a new instance of the <see cref="FilteredArray"/> class to remove duplicate
        /// values from the array
        /// </summary>
        /// <typeparam name="T">The generic type of the elements to filter.</typeparam>
        /// <param name="duplicateValues">The elements to filter and eliminate duplicates (if any).</param>
        /// <returns>A filter map after removal of duplicate values (restricted to the distinct values).</returns>
        [Pure]
        [PublicAPI]
        public static FilteredArray CreateForDuplicates<T>(
            [NotNull] IReadOnlyList<T> duplicateValues)
        {
            // Uses the default equality comparer for T; a null value in the list makes the
            // dictionary throw.
            var uniqueIndexByValue = new Dictionary<T, int>((duplicateValues).Count);
            var valueIndexes = new int[duplicateValues.Count];
            var uniqueValuesMask = new bool[duplicateValues.Count];
            var countUniqueValues = 0;

            for (int index = 0; index < duplicateValues.Count; index++)
            {
                var value = duplicateValues[index];
                int uniqueIndex;
                // A repeated value maps to the new index of its first occurrence and is left out
                // of the mask; e.g. a,b,a gives ValueIndexes 0,1,0 and mask T,T,F.
                if (uniqueIndexByValue.TryGetValue(value, out uniqueIndex))
                {
                    valueIndexes[index] = uniqueIndex;
                    uniqueValuesMask[index] = false;
                }
                else
                {
                    // This value is unique (so far).
                    uniqueIndex = countUniqueValues++;
                    valueIndexes[index] = uniqueIndex;
                    uniqueValuesMask[index] = true;
                    uniqueIndexByValue.Add(value, uniqueIndex);
                }
            }

            // The dictionary holds one entry per distinct value, so its count equals
            // countUniqueValues.
            return new FilteredArray(uniqueIndexByValue.Count, valueIndexes, uniqueValuesMask);
        }

        /// <summary>
        /// Flattens the given values.
        /// </summary>
        /// <typeparam name="TU">The type of data elements.</typeparam>
        /// <param name="duplicateValues">The data values which were used to build this map.</param>
        /// <returns>The flattened result.</returns>
        [Pure]
        [PublicAPI]
        public TU[] Flatten<TU>([NotNull] IReadOnlyList<TU> duplicateValues)
        {
            var flattened = new TU[ValidCount];
            Flatten(duplicateValues, flattened);
            return flattened;
        }

        /// <summary>
        /// Flattens the given values.
        /// </summary>
        /// <typeparam name="TU">The type of data elements.</typeparam>
        /// <param name="duplicateValues">The data values which were used to build this map.</param>
        /// <param name="flattened">
        /// Receives the flattened result.
        /// Note: The arrays <paramref name="flattened"/> and <paramref name="duplicateValues"/> must not overlap. 
        /// </param>
        [Pure]
        [PublicAPI]
        public void Flatten<TU>([NotNull] IReadOnlyList<TU> duplicateValues, [NotNull] IList<TU> flattened)
        {
            // Both sizes are checked before any write, so a wrong-sized input leaves the target
            // unchanged.
            if (duplicateValues.Count != ValuesMask.Count)
            {
                throw new ArgumentException(
                    $"Expected {ValuesMask.Count} values, got {duplicateValues.Count}.", 
                    nameof(duplicateValues));
            }

            if (flattened.Count != ValidCount)
            {
                throw new ArgumentException(
                    $"Expected {ValidCount} values, got {flattened.Count}.",
                    nameof(flattened));
            }

            // The flattened index advances only on masked entries, so values keep their original
            // order.
            for (int indexOriginal = 0, indexFlattened = 0; indexOriginal < duplicateValues.Count; indexOriginal++)
            {
                if (ValuesMask[indexOriginal])
                {
                    flattened[indexFlattened++] = duplicateValues[indexOriginal];
                }
            }
        }

        /// <summary>
        /// Expands the given values.
        /// </summary>
        /// <typeparam name="TU">The type of data elements.</typeparam>
        /// <param name="uniqueValues">The unique data values which were used to build this map.</param>
        /// <returns>The expanded result (or a unique array if this map does not require expansion).</returns>
        [Pure]
        [PublicAPI]
        public TU[] Expand<TU>([NotNull] IReadOnlyList<TU> uniqueValues)
        {
            var expanded = new TU[ValueIndexes.Count];
            Expand(uniqueValues, expanded);
            return expanded;
        }

        /// <summary>
        /// Expands the given values.
        /// </summary>
        /// <typeparam name="TU">The type of data elements.</typeparam>
        /// <param name="uniqueValues">The unique data values which were used to build this map.</param>
        /// <param name="expanded">
        /// Receives the expanded result.
        /// Note: The arrays <paramref name="expanded"/> and <paramref name="uniqueValues"/> must not overlap. 
        /// </param>
        [Pure]
        [PublicAPI]
        public void Expand<TU>([NotNull] IReadOnlyList<TU> uniqueValues, [NotNull] IList<TU> expanded)
        {
            if (uniqueValues.Count != ValidCount)
            {
                throw new ArgumentException(
                    $"Expected {ValidCount} values, got {uniqueValues.Count}.",
                    nameof(uniqueValues));
            }

            if (expanded.Count != ValueIndexes.Count)
            {
                throw new ArgumentException(
                    $"Expected {ValueIndexes.Count} values, got {expanded.Count}.",
                    nameof(expanded));
            }

            for (int index = 0; index < expanded.Count; index++)
            {
                int uniqueIndex = ValueIndexes[index];
                // A -1 entry has no source value, so default(TU) fills that slot; after
                // CreateForDuplicates no entry is -1, so every position is filled.
                if (uniqueIndex >= 0)
                {
                    expanded[index] = uniqueValues[uniqueIndex];
                }
                else
                {
                    expanded[index] = default(TU);
                }
            }
        }

        /// <summary>
        /// Remaps the indexes by their new position after removing elements.
        /// </summary>
        /// <param name="indexList">The index list to remap to the new positions.</param>
        [Pure]
        [PublicAPI]
        public void RemapIndexes([NotNull] IList<int> indexList)
        {
            for (int i = 0; i < indexList.Count; i++)
            {
                // Each stored index is replaced by its new position; an index of a skipped element
                // becomes -1, and one outside ValueIndexes throws.
                indexList[i] = ValueIndexes[indexList[i]];
            }
        }
    }
}
