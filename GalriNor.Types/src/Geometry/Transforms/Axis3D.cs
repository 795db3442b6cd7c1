namespace GalriNor.Types.Geometry.Transforms
{
	/// <summary>Specifies the Cartesian axis, the <see cref="Point3D"/> coordinates can correspond to.</summary>
	/// <remarks>Note: To be distinguished for the angle the axis is rotated around.</remarks>
	public enum Axis3D
	{
		/// <summary>The X axis: in OpenGL X to the right side of the screen.</summary>
		X = 0,

		/// <summary>The Y axis: in OpenGL Y on the screen top.</summary>
		Y = 1,

		/// <summary>The Z axis: in OpenGL Z towards the observer.</summary>
		/// <remarks>Note: Not the viewing direction, but the potential <see cref="Planes.ParametricPlane3D"/> orthogonal.</remarks>
		Z = 2
	}
}
