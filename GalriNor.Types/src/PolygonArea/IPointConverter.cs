using GalriNor.Types.Geometry;
using JetBrains.Annotations;


namespace GalriNor.Types.PolygonArea
{
	/// <summary>Interface wrapper around a 2D to 3D conversion and reverse.</summary>
	/// <remarks>
	/// For planar polygons using only XY values: (x,y,0) and (x,y).
	/// <br/>One Use-Case example is to re-project a polygon to the XY plane before generating coverage for a spiral - resulting in a (0..maxX, 0..maxY) 2D plane, then use the converter to project the results back to the original polygon plane.
	/// </remarks>
	public interface IPointConverter
	{
		/// <summary>
		/// The overloads differ only by argument type. Passing a Point2D or a Point3D selects the
		/// direction.
		/// </summary>
		[Pure] Point3D Convert(Point2D pt);
		[Pure] Point2D Convert(Point3D pt);
	}
}
