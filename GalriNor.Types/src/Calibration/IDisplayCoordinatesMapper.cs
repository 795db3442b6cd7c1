using GalriNor.Types.Geometry;
using JetBrains.Annotations;

namespace GalriNor.Types.Calibration
{
	/// <summary>
	/// Interface for mapping between image camera pixel coordinates and physical world points.
	/// 
	/// Provides bidirectional coordinate transformations for 2D and 3D stereo vision systems,
	/// enabling both point reconstruction and image projection.
	/// </summary>
	/// <remarks>
	/// Implemented by mapper classes that handle coordinate transformations using calibration data.
	/// Supports both 2D single-camera and 3D stereo-camera systems depending on <see cref="Is3D"/> property.
	/// Multiple mapper instances can be cascaded for multi-stage coordinate transformations.
	/// </remarks>
	[PublicAPI]
	public interface IDisplayCoordinatesMapper
	{
		/// <summary>Gets whether this mapper operates in 3D (stereo) or 2D (single camera) mode.</summary>
		/// <value>True for 3D stereo vision systems, false for 2D single-camera systems.</value>
		bool Is3D { get; }

		/// <summary>Gets the unit of measurement used by the physical world coordinate system.</summary>
		/// <value>The unit name of the world coordinate system.</value>
		string UnitName { get; }

		/// <summary>Gets the number of cameras the mapper is managing.</summary>
		/// <value>The number of cameras the mapper is managing.</value>
		int CameraCount { get; }

		/// <summary>Gets or sets whether coordinate mapping prioritizes the first camera in the case of a conflict.</summary>
		/// <value>True when preferring first camera for mapping resolution, and false for preferring the second camera otherwise.</value>
		bool PrioritizeMappingToFirstCameraOrPair { get; set; }

		/// <summary>Gets the average size in a pixel coordinate to a world unit.</summary>
		/// <param name="cameraIndex">The camera index to compute the average from.</param>
		/// <returns>Ratio value between the average of a pixel's x and y size to the world coordinate system unit.</returns>
		double GetAveragePixelSize(int cameraIndex);

		//-//

		/// <summary>Maps image point to physical world coordinate system point.</summary>
		/// <param name="cameraPointPx">An image pixel point, which index specifies it's camera (0..CameraCount-1).</param>
		/// <returns>World point or null, if point could not be reconstructed plus information if the function used 3D calibration data.</returns>
		[Pure] (Point3D wPt, bool is3D)? SingleImageToWorld(CameraPointPx cameraPointPx);

		/// <summary>Maps physical world point to an image point</summary>
		/// <returns>Mapped results point and the camera index the image point belongs to - or null iff unsuccessful.</returns>
		[Pure] CameraPointPx? WorldToSingleImage(Point3D worldPhysicalPoint);

		/// <summary>Maps physical world point to an image point for the specified camera index</summary>
		/// <param name="worldPhysicalPoint">The physical world point to map.</param>
		/// <param name="cameraIndex">The camera index to map to.</param>
		/// <returns>Mapped results point and the camera index the image point belongs to - or null iff unsuccessful.</returns>
		CameraPointPx? WorldToCameraImage(Point3D worldPhysicalPoint, int cameraIndex);
	}
}
