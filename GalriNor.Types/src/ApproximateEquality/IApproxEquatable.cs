namespace GalriNor.Types.ApproximateEquality
{
	/// <summary>Defines approximate equality comparison operations for types.</summary>
	/// <typeparam name="T">The type that is being compared for equality.</typeparam>
	public interface IApproxEquatable<T>
	{
		/// <summary>Compares this object to this other one for approximate equality.</summary>
		/// <param name="other">The other item.</param>
		/// <param name="eps">The error tolerance for the calculation of the approximate equality.</param>
		/// <returns>Whether this object and the other object are approximately equal.</returns>
		bool AlmostEqual(T other, double eps);
	}
}
