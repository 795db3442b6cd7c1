using System.Collections.Generic;
using GalriNor.Types.Grid;

namespace GalriNor.Types.Utilities
{
    /// <summary>
    /// A list container that when disposed, disposes all contained disposables and ensures any reference-counting is properly handled.
    /// </summary>
    public class RetainableList<T> : DisposableList<T>, IReferenceCountable<RetainableList<T>> where T : class, IReferenceCountable<T>
    {
        /// <summary>
        /// A list whose items are reference counted; disposal of the items is handled by the base
        /// list.
        /// </summary>
        public RetainableList() { }
        public RetainableList(int capacity) : base(capacity) { }
        /// <summary>
        /// With retain set, every passed item is retained once, so the list holds its own reference
        /// beside the caller's.
        /// </summary>
        public RetainableList(IEnumerable<T> disposables, bool retain = false) : base(disposables)
        {
            if (retain)
            {
                Retain();
            }
        }

        /// <summary>
        /// Calls <see cref="IReferenceCountable{T}.Retain()"/> on all the items in the list and returns this.
        /// </summary>
        public RetainableList<T> Retain()
        {
            // Each item gets exactly one more reference per call, so calling twice needs two
            // matching releases.
            foreach (var item in List)
            {
                item.Retain();
            }
            return this;
        }

        public override string ToString() => $"{typeof(RetainableList<T>).Name}: ItemCount={Count}";
    }
}
