/*
 * Precomputes genFunc at Count = 2^SignificantBits evenly spaced arguments i/Count in [0, 1) and
 * maps an argument back to an index by truncating h*Count. With 2 bits, Count is 4 and the samples
 * are at 0, 0.25, 0.5 and 0.75; h=0.6 gives index 2.
 */
using System;
using GalriNor.Types.Geometry;
using JetBrains.Annotations;
using System.Runtime.CompilerServices;

namespace GalriNor.Types.Utilities
{
	public class LookupTable01<T>
	{
		public int SignificantBits { get; }
		public int Count { get; }
		public T[] Values { get; }

		public LookupTable01(int significantBits, Func<float, T> genFunc)
		{
			this.SignificantBits = significantBits;

			this.Count = 1 << significantBits;
			// One extra slot, copied from the last sample, keeps h = 1 (index Count) in bounds.
			this.Values = new T[Count + 1];
			for (var i = 0; i < Count; i++)
				Values[i] = genFunc(ToH(i));
			// last value one step behind, just to be sure
			this.Values[Count] = this.Values[Count - 1];
		}

		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private float ToH(int index) => index / (float)this.Count;
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int ToIntIndex(float h, int significantBits) => (int)(h * (1 << significantBits));
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public int ToIntIndex(float h) => (int) (h * this.Count);
	}
}
