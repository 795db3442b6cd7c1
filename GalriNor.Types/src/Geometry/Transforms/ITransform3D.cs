using JetBrains.Annotations;

namespace GalriNor.Types.Geometry.Transforms
{
	/// <summary>Coordinate Transform Interface for 3D/Rotation point maps.</summary>
	public interface ITransform3D
	{
		/// <summary>The transformation matrix value as point matrix 3x3.</summary>
		Mat3D Mat3X3 { get; }

		//=//

		/// <summary>Transforms the Point3D using the specified adjustment.</summary>
		[Pure] Point3D Map(Point3D pt);

		/// <summary>Transforms the specified plane.</summary>
		[Pure] Planes.ParametricPlane3D MapPlane(Planes.ParametricPlane3D plane);
	}
}
