using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;

namespace GalriNor.Types.Utilities
{
    /// <summary>
    /// This class provides an omnidirectional iterator method,
    /// which visits the original index and then alternately the indexes below and above it
    /// at increasing distance.
    /// </summary>
    [ImmutableObject(true)]
    public class AlternatingIterator
    {
        /// <summary>
        /// The first and the main index to iterate.
        /// </summary>
        [PublicAPI]
        public int Idx { get; }

        /// <summary>
        /// The count of all indexes (sequence [0, Count)) which are allowed to be enumerated.
        /// </summary>
        [PublicAPI]
        public int Count { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AlternatingIterator"/> class.
        /// </summary>
        /// <param name="idx">
        /// The initial index from which the iterator iterates to the both sides.
        /// </param>
        /// <param name="count">
        /// The count of values x such that 0 &lt;= x &lt; <paramref name="count"/>.
        /// </param>
        public AlternatingIterator(int idx, int count)
        {
            if (count < 0) throw new ArgumentOutOfRangeException(nameof(count), "Count is negative.");
            // The index is checked only for a nonzero count, so count 0 accepts any idx and
            // Iterate yields nothing.
            if (count > 0 && !IsValid(idx, count)) throw new ArgumentOutOfRangeException(nameof(idx), "Starting index is out of range.");
            Idx = idx;
            Count = count;
        }

        [Pure]
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool IsValid(int idx, int count) => 0 <= idx && idx < count;

        /// <summary>
        /// Iterates this instance.
        /// </summary>
        /// <returns>All indexes which are still to be visited.</returns>
        [PublicAPI]
        public IEnumerable<IndexInfo> Iterate()
        {
            // Next is always null here; the order depends only on distance from Idx.
            if (IsValid(Idx, Count))
            {
                yield return new IndexInfo(Idx, null);
            }
            else yield break;

            var step = 1;
            while (true)
            {
                // Below comes before above at each distance; e.g. Idx=1, Count=4 yields 1, 0, 2,
                // 3.
                var idx0 = Idx - step;
                var idx1 = Idx + step;
                bool foundAny = false;

                if (IsValid(idx0, Count))
                {
                    yield return new IndexInfo(idx0, null);
                    foundAny = true;
                }

                if (IsValid(idx1, Count))
                {
                    yield return new IndexInfo(idx1, null);
                    foundAny = true;
                }

                // The loop stops only when both sides fall outside [0, Count), so every index is
                // visited once.
                if (!foundAny)
                {
                    yield break;
                }

                step++;
            }
        }
    }
}
