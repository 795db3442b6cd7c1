using GalriNor.Types.Geometry;

namespace GalriNor.Types.PolygonArea
{
	/// <summary>
	/// Generator to determine which circles or squares form a path covering the specified rectangular region
	/// with distances between centers in a way that only the specified perimeter parts on
	/// both sides are not completely covered between two centers.
	/// </summary>
	public interface ICoverageGenerator
	{
		/// <summary>Type of this instance.</summary>
		CoverageGeneratorType Type { get; }

		//-//

		/// <summary>Executes the generator and returns circle centers covering the desired area.</summary>
		/// <param name="boundingBox">Rectangular region where the polygon's points reside.</param>
		/// <param name="extent">Search length in each direction to expand the region by.</param>
		ICoverageResult Compute(Rectangle2D boundingBox, double extent);
	}
}
