using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;

namespace GalriNor.Types.Utilities
{
    /// <summary>
    /// This class provides a bidirectional iterator method.
    /// </summary>
    [ImmutableObject(true)]
    public class LinearBidirectionalIterator
    {
        /// <summary>
        /// The index at which the iteration starts.
        /// </summary>
        [PublicAPI]
        public int StartI { get; }

        /// <summary>
        /// A value indicating that the <see cref="StartI"/> is less than the <see cref="EndI"/> value.
        /// </summary>
        [PublicAPI]
        public bool IsForward => StartI < EndI;

        /// <summary>
        /// The index increment (1 or <c>-1</c>).
        /// </summary>
        [PublicAPI]
        public int Increment => IsForward ? +1 : -1;

        /// <summary>
        /// The index at which the iteration stops (not visited itself).
        /// </summary>
        [PublicAPI]
        public int EndI { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LinearBidirectionalIterator"/> class.
        /// </summary>
        /// <param name="iStartI">The <see cref="StartI"/> value..</param>
        /// <param name="iEndI">The <see cref="EndI"/> value..</param>
        public LinearBidirectionalIterator(int iStartI, int iEndI)
        {
            // No checks are made; StartI == EndI yields nothing, since IsForward is false and the
            // backward loop does not run.
            StartI = iStartI;
            EndI = iEndI;
        }

        /// <summary>
        /// Iterates this instance.
        /// </summary>
        /// <returns>All indexes which are still to be visited.</returns>
        [PublicAPI]
        public IEnumerable<IndexInfo> Iterate()
        {
            if (IsForward)
            {
                for (int current = StartI; current < EndI; current++)
                {
                    // The last visited index has Next null; e.g. StartI=2, EndI=5 yields 2→3, 3→4,
                    // 4→null.
                    int? next = current < EndI - 1 ? current + 1 : null;
                    yield return new IndexInfo(current, next);
                }
            }
            else
            {
                for (int current = StartI; current > EndI; current--)
                {
                    // Going backward EndI is still excluded; e.g. StartI=5, EndI=2 yields 5, 4, 3.
                    int? next = current > EndI + 1 ? current - 1 : null;
                    yield return new IndexInfo(current, next);
                }
            }
        }
    }
}
