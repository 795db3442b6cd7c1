using System.Collections.Generic;
using GalriNor.Types.Geometry;

namespace GalriNor.Types.PolygonArea
{
	/// <summary>
	/// Result interface for <see cref="ICoverageGenerator.Compute"/>.
	/// </summary>
	public interface ICoverageResult
	{
		/// <inheritdoc cref="ICoverageGenerator.Compute"/>
		Rectangle2D BoundingBox { get; }

		/// <inheritdoc cref="ICoverageGenerator.Compute"/>
		double SearchRadius { get; }

		//-//

		/// <summary>
		/// Gets all centers that were generated.
		/// </summary>
		IEnumerable<Point2D> GetCenters();

		/// <summary>
		/// Determines if a generated segment around the center contains the specified point.
		/// </summary>
		/// <param name="center">Circle or square center.</param>
		/// <param name="pt">2D point to verify to be inside or outside.</param>
		/// <returns>True if point is within any segment; false otherwise.</returns>
		bool IsInside(Point2D center, Point2D pt);
	}
}
