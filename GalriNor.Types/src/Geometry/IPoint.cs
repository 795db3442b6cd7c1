using JetBrains.Annotations;


// ReSharper disable ArrangeAccessorOwnerBody

namespace GalriNor.Types.Geometry
{
	/// <summary>
    /// Represents a mathematical point.
    /// </summary>
	/// <typeparam name="T">The recursive type of instances.</typeparam>
	public interface IPoint<in T> where T : IPoint<T>
    {
        /// <summary>
        /// Returns squared distance of both points.
        /// </summary>
        /// <param name="pt">The target point.</param>
        /// <returns>Squared distance of both points.</returns>
        [Pure] double SquaredDistanceTo(T pt);
    }
}
