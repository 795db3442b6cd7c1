using GalriNor.Types.Geometry;
using JetBrains.Annotations;

namespace GalriNor.Types.Calibration.Stereo3D
{
	/// <summary>
	/// Interface for mapping between stereo camera image coordinates and physical world points.
	/// 
	/// Provides bidirectional coordinate transformations for 3D stereo vision systems,
	/// enabling both 3D point reconstruction from stereo image pairs and projection of
	/// 3D world points to image coordinates using stereo camera calibration data and
	/// providing additional data for downstream mappers.
	/// </summary>
	/// <remarks>
	/// Implemented by mapper classes that handle coordinate transformations using calibration data.
	/// Specialized for stereo (3D) systems where two cameras are used to reconstruct 3D points.
	/// Multiple mapper instances can be cascaded for multi-stage coordinate transformations.
	/// </remarks>
	/// <seealso cref="Geometry.ICoordinateTransform"/>
	[PublicAPI]
	public interface IDisplayCoordinatesMapper3D : IDisplayCoordinatesMapper
	{
		/// <summary>
		/// Gets or sets whether Image-To-World coordinate mapping is performed
		/// using the first or second camera in each pair.
		/// </summary>
		/// <value>True when mapping first camera images and false when mapping second camera images.</value>
		/// <remarks>Mapping a physical world point to image coordinates always operates on the first camera in a pair.</remarks>
		bool MapToFirstPairedCamera { get; set; }

		/// <summary>Gets whether this mapper has correlation/estimation options available.</summary>
		/// <value>True when correlation options are available, false otherwise.</value>
		bool HasCorrelationOptions { get; }

		//-//

		/// <summary>
		/// Adjusts a world point with stereo coordinate mapper specific console functions.
		/// </summary>
		/// <param name="pt">The reference to the physical world point being transformed.</param>
		/// <param name="pt1Px">Image point pair according coordinates (unadjusted image points).</param>
		void AdjustWorldPoint(ref Point3D pt, CameraPointPx pt1Px);
	}
}
