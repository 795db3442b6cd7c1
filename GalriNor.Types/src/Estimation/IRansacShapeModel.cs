using System.Runtime.CompilerServices;


namespace GalriNor.Types.Estimation
{
	/// <summary>
	/// Interface for utility classes that have distance computation capabilities to a point.
	/// </summary>
	public interface IRansacShapeModel<in TPoint> where TPoint : struct
	{
		/// <summary>
		/// The distance is absolute, so which side the point lies on is lost.
		/// </summary>
		double GetAbsDistanceToPoint(TPoint pi);
	}
}
