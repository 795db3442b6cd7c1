using GalriNor.Types.Geometry;
using JetBrains.Annotations;
using System.Collections.Generic;


namespace GalriNor.Types.PolygonArea
{
	/// <summary>
	/// Polygon area computation class that ultimately is supposed to create a triangle mesh to be drawn with OpenGL.
	/// </summary>
	/// <remarks>Simple Triangulation is implemented atm.</remarks>
	[PublicAPI]
	public interface IPolygonTriangulationProvider
	{
		/// <summary>Gets or sets whether polygon points are rotated to the XY plane for computations.</summary>
		bool RotateToMostSignificantXyPlane { get; set; }

		/// <summary>The triangulation computation method.</summary>
		/// <param name="approxPointCount">Approximate vertex count (e.g., extracted from a 3D model's CAD description) to be positioned inside the defined area.</param>
		/// <param name="polygonPoints">The outer rectangular polygon's points. If not closed, the last point gets connected to the first one.</param>
		/// <param name="holePoints">List of 2D point lists defining polygon areas to exclude. If not closed, the last point gets connected to the first one.</param>
		/// <param name="pars">Parameters defining point placement ordering and generation behavior.</param>
		/// <returns>Structure object containing points and point triangle objects.</returns>
		[Pure] PolygonAreaResults Triangulate(int approxPointCount, IReadOnlyList<Point3D> polygonPoints, IReadOnlyCollection<IReadOnlyCollection<Point3D>> holePoints, PolygonAreaParameters pars);

		/// <summary>The triangulation computation method.</summary>
		/// <param name="polygonPoints">The outer rectangular polygon's points. If not closed, the last point gets connected to the first one.</param>
		/// <param name="holePoints">List of 2D point lists defining polygon areas to exclude. If not closed, the last point gets connected to the first one.</param>
		/// <param name="meshPoints">Mesh points to assign within the area, which does not connect to any existing triangle.
		/// Points inside the outer polygon of -only- type <see cref="PolygonPointType.InnerPoint"/> are used - all others are ignored.</param>
		/// <returns>Structure object containing points and triangle objects.</returns>
		[Pure] PolygonAreaResults Triangulate(IReadOnlyCollection<Point3D> polygonPoints, IReadOnlyCollection<IReadOnlyCollection<Point3D>> holePoints, IReadOnlyCollection<Point3D> meshPoints);
	}
}
