using System;
using JetBrains.Annotations;

namespace GalriNor.Types.Utilities
{
    /// <summary>
    /// This struct is used to pass an index information by a queue or an iterator method.
    /// </summary>
    public struct IndexInfo
    {
        /// <summary>
        /// The value pointing to the actually checked/examined index.
        /// </summary>
        [PublicAPI]
        public readonly int Current;

        /// <summary>
        /// The value pointing to the next index, which is planned to be checked/examined after
        /// the <see cref="Current"/> index is handled; or <c>null</c> if <see cref="Current"/>
        /// is the end of the index chain.
        /// </summary>
        [PublicAPI]
        public int? Next;

        /// <summary>
        /// Initializes a new instance of the <see cref="IndexInfo"/> struct.
        /// </summary>
        /// <param name="current">The <see cref="Current"/> value</param>
        /// <param name="next">The <see cref="Next"/> value</param>
        public IndexInfo(int current, int? next)
        {
            // Next is a mutable field while Current is readonly, so only Next can change after
            // construction.
            Current = current;
            Next = next;
        }

        /// <summary>
        /// A debugging helper.
        /// </summary>
        /// <returns>See <see cref="M:System.Object.ToString"/>.</returns>
        [PublicAPI]
        public override string ToString() => $"Current={Current} Next={Next}";
    }
}
