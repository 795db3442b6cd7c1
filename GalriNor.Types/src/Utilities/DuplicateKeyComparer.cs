/*
 * Orders keys by CompareTo but never reports equality: equal keys compare as greater, so a sorted
 * collection using it never sees two keys as the same.
 */
using System;
using System.Collections.Generic;

namespace GalriNor.Types.Utilities
{
    public class DuplicateKeyComparer<TKey> : IComparer<TKey> where TKey : struct, IComparable
    {
        public int Compare(TKey x, TKey y)
        {
            var result = x.CompareTo(y);

            if (result != 0) 
                return result;
            // Handle equality as being greater
            return 1;
        }
    }
}
