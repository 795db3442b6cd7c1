/*
 * Adapts a caller-supplied comparison delegate to IEqualityComparer: Equals settles identical
 * references, nulls and differing runtime types itself, so the delegate only ever sees two
 * non-null values of the same type.
 */
using System.Collections.Generic;

using JetBrains.Annotations;

namespace GalriNor.Types.Utilities;

public class ApproximateEqualityComparer<T> : IEqualityComparer<T>
{
	#region Private fields
	private readonly ComparerDelegate _comparerFunc;
	#endregion
	#region Construction
	public ApproximateEqualityComparer([NotNull]ComparerDelegate comparerFunc)
	{
		this._comparerFunc = comparerFunc;
	}
	#endregion
	#region Overridden or got functions
	public bool Equals(T x, T y)
	{
		if(ReferenceEquals(x, y))
			return true;
		if(ReferenceEquals(x, null))
			return false;
		if(ReferenceEquals(y, null))
			return false;
		if(x.GetType() != y.GetType())
			return false;
		return _comparerFunc(x, y);
	}

	/// <summary>
	/// Giving every object the same hash sends hash-based collections to Equals for each candidate.
	/// </summary>
	public int GetHashCode(T obj)
	{
		return 0;
	}
	#endregion
	#region Nested classes, interfaces and enums
	public delegate bool ComparerDelegate([NotNull]T x, [NotNull]T y);
	#endregion
}
