using System.Runtime.CompilerServices;
using GalriNor.Types.Geometry.Planes;
using JetBrains.Annotations;

namespace GalriNor.Types.Geometry.Transforms
{
	public readonly partial struct AffineTransform3D
	{
		/// <summary>
		/// Constructs the transformation from the three columns of the linear part and the translation.
		/// </summary>
		public AffineTransform3D(Vector3D xCol, Vector3D yCol, Vector3D zCol, Vector3D tVec3)
			: this(new Mat3D(xCol, yCol, zCol), tVec3)
		{
		}

		/// <inheritdoc />
		[MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
		public Point3D Map(Point3D pt) => (Point3D)(Mat3 * (Vector3D)pt + TVec3);

		/// <summary>
		/// Maps a direction: only the linear part acts, the translation is ignored.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
		public Vector3D Map(Vector3D vec) => Mat3 * vec;

		/// <summary>
		/// Maps the anchor point; the normal goes through the inverse transpose of the linear part,
		/// so it stays perpendicular to the mapped plane.
		/// </summary>
		[Pure]
		public ParametricPlane3D MapPlane(ParametricPlane3D plane)
		{
			var normal = Mat3.Invert().Transpose() * plane.Normal;
			return plane.Is1Normalized
				? ParametricPlane3D.Create1Normalized(Map(plane.P0), normal)
				: new ParametricPlane3D(Map(plane.P0), normal);
		}

		/// <summary>
		/// The transformation that applies <paramref name="other" /> first and then this one.
		/// </summary>
		[Pure]
		public AffineTransform3D Compose(in AffineTransform3D other)
			=> new AffineTransform3D(Mat3 * other.Mat3, Mat3 * other.TVec3 + TVec3);
	}
}
