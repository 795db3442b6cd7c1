/*
 * Fills an array with distinct random indices in the range 0 to length-1 using Floyd's sampling,
 * drawing one random number per slot.
 */
using System;

namespace GalriNor.Types.Utilities
{
    public static class RandomSampler
    {
        public static void SampleFloyd(this Random rng, int length, int[] indices)
        {
            if (indices.Length > length)
            {
                throw new ArgumentOutOfRangeException(nameof(indices), "Sample size cannot exceed population size.");
            }

            var offset = length - indices.Length;
            for (var index = 0; index < indices.Length; index++)
            {
                var n = offset + index;
                var r = rng.Next(0, n + 1);

                // If r was already taken by an earlier slot, that slot gets n instead. No earlier
                // step could have produced n, so all values stay distinct.
                var i = Array.IndexOf(indices, r, 0, /* up to my 'index' */ index);
                if (i >= 0)
                {
                    indices[i] = n;
                }
                indices[index] = r;
            }
        }
    }
}
