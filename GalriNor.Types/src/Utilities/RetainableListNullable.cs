using System.Collections.Generic;
using GalriNor.Types.Grid;

namespace GalriNor.Types.Utilities
{
    /// <summary>
    /// A list container that when disposed, disposes all contained disposables and ensures any reference-counting is properly handled.
    /// </summary>
    /// <remarks>This variant allows for null values in the list.</remarks>
    public class RetainableListNullable<T> : DisposableListNullable<T>, IReferenceCountable<RetainableListNullable<T>> where T : class, IReferenceCountable<T>
    {
        /// <summary>
        /// Same as the non-nullable list, but null slots are kept and skipped when retaining.
        /// </summary>
        public RetainableListNullable() { }
        public RetainableListNullable(int capacity) : base(capacity) { }
        /// <summary>
        /// With retain set, every non-null passed item is retained once, so the list holds its own
        /// reference.
        /// </summary>
        public RetainableListNullable(IEnumerable<T> disposables, bool retain = false) : base(disposables)
        {
            if (retain)
            {
                Retain();
            }
        }

        /// <summary>
        /// Calls <see cref="IReferenceCountable{T}.Retain()"/> on all the non-nullable items in the list and returns this.
        /// </summary>
        public RetainableListNullable<T> Retain()
        {
            foreach (var item in List)
            {
                // Null entries are allowed here and are skipped rather than retained.
                item?.Retain();
            }
            return this;
        }

        public override string ToString() => $"{typeof(RetainableListNullable<T>).Name}: ItemCount={Count}";
    }
}
