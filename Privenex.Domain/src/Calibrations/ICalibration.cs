using GalriNor.Calibration.Intrinsics;
using GalriNor.Calibration.Mono2D;
using GalriNor.Calibration.Mono2D.LegacyInfo;
using GalriNor.Calibration.Stereo3D;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Geometry.Transforms;
using System.Collections.Generic;
using Privenex.Domain.Common;
using Privenex.Domain.Computation;
using WorldMappingResult = GalriNor.Types.Calibration.WorldMappingResult;

namespace Privenex.Domain.Calibrations
{
	/// <summary>
	/// Interface of calibrated object (2D or 3D).
	/// </summary>
	public interface ICalibration : ISerializableEntity
	{
		/// <summary>
		/// Issues of the legacy calibration.
		/// </summary>
		/// <returns></returns>
		LegacyCalibrationIssues Issues { get; }

		/// <summary>
		/// Calibration error = point3DReconstructionError + reprojectionError.
		/// </summary>
		double? MaxCoordinateSystemErrorPx { get; }
		/// <summary>
		/// Direction (unit normal) from calibration sensor into the measured space.
		/// For 2D this is the mean camera orientation Y axis; for 3D it is Z axis.
		/// </summary>
		UVector3D TowardsCameraDirection { get; }

		/// <summary>
		/// Number of cameras (2D) or stereo pairs (3D) participating in the measurement.
		/// </summary>
		int CameraOrPairCount { get; }

		/// <summary>
		/// Returns the inner camera model(s) used by live probe projection.
		/// </summary>
		CameraModel[] GetCameraModels();

		/// <summary>
		/// Returns the target-independent calibration record used for checkpoint bundles.
		/// </summary>
		CalibrationInfoBase GetCalibrationInfo();

		/// <summary>
		/// Gets name of the length unit.
		/// </summary>
		/// <returns></returns>
		string GetLengthUnitName();

		/// <summary>
		/// Gets mean pixel size in length unit for camera at given index.
		/// </summary>
		/// <param name="cameraIndex"></param>
		/// <returns></returns>
		double GetAveragePixelSize(int cameraIndex = 0);

		/// <summary>
		/// Gets mean working distance (distance between center of X,Y coordinate system to camera/source)
		/// in length unit for camera at given index.
		/// </summary>
		/// <param name="cameraIndex"></param>
		/// <returns></returns>
		double GetWorkingDistance(int cameraIndex = 0);

		/// <summary>
		/// Changes scale compensation factor.
		/// </summary>
		/// <param name="scaleCompensationFactor"></param>
		void ChangeScaleCompensationFactor(double scaleCompensationFactor);
	}

	/// <summary>
	/// Interface of calibrated 2D object (one or more cameras, sources).
	/// </summary>
	public interface ICalibration2D : ICalibration
	{
		/// <summary>
		/// List of mono world touching all cameras, to sped up calculations.
		/// </summary>
		IReadOnlyList<MonoCalibration> MonoCalibrations { get; }

		/// <summary>
		/// Helper coordinates usable for fallback mapping.
		/// X coordinate contains effective pixel size.
		/// </summary>
		Point2D?[] FallbackCsWorldPoints { get; }


		/// <summary>
		/// Creates a new joined mapper from expander ROI pixels.
		/// </summary>
		/// <param name="csOffset"></param>
		/// <param name="cameraRoIs"></param>
		/// <returns></returns>
		JoinedMonoMapper CreateJoinedMapper(GalriNor.Calibration.CoordinateSystem.CoordinateSystemOffset csOffset,
			IReadOnlyList<Rectangle2I> cameraRoIs);
	}

	/// <summary>
	/// Interface of calibrated 3D object (one or more pair of stereo cameras, sources).
	/// </summary>
	public interface ICalibration3D : ICalibration
	{
		/// <summary>
		/// List of stereo pairs, to sped up calculations.
		/// </summary>
		IReadOnlyList<StereoCalibration> StereoCalibrations { get; }

		/// <summary>
		/// Helper coordinates usable for fallback mapping.
		/// X coordinate contains effective pixel size.
		/// </summary>
		Point2D?[] FallbackCsWorldPoints { get; }


		/// <summary>
		/// List of available pairs of physical cameras to create data source for 3D.
		/// </summary>
		/// <returns></returns>
		StereoCameraPair[] GetStereoPairs();

		/// <summary>
		/// Creates a new joined mapper. Indices of stereo pair calibrations are in ascending order.
		/// </summary>
		/// <param name="csOffset"></param>
		/// <param name="firstCameraRoIs"></param>
		/// <param name="secondCameraRoIs"></param>
		/// <returns></returns>
		JoinedStereoMapper CreateJoinedMapper(GalriNor.Calibration.CoordinateSystem.CoordinateSystemOffset csOffset,
			IReadOnlyList<Rectangle2I> firstCameraRoIs, IReadOnlyList<Rectangle2I> secondCameraRoIs);
	}

	/// <summary>
	/// Checks if given point is out of camera view.
	/// </summary>
	public interface IPointPositionChecker
	{
		/// <summary>
		/// Checks if the world point maps points outside of camera image.
		/// </summary>
		/// <param name="pt"></param>
		/// <returns></returns>
		bool MapsOutsideOfImage(Point3D pt);

		/// <summary>
		/// Checks if the world line maps points outside of camera image.
		/// </summary>
		/// <param name="line"></param>
		/// <returns></returns>
		bool MapsOutsideOfImage(Line3D line);
	}

	/// <summary>
	/// A mapper that can determine the direction of the line (in image plane) corresponding to a given world line.
	/// </summary>
	internal interface IHasMajorImageDirection
	{
		/// <summary>
		/// Determines the direction component of the line (in image plane) corresponding to a given world line when projected in the primary image.
		/// </summary>
		/// <param name="majorWorldDirectionLine">The world line direction = the first axes of the world coordinate system.</param>
		/// <returns>True, if the line is mapped (in the primary image) to a horizontal line, false = vertical, otherwise null.</returns>
		bool? IsWorldLineHorizontal(Line2D? majorWorldDirectionLine);
	}

	/// <summary>
	/// A mapper that can map texture coordinates (coordinates in a primary image).
	/// </summary>
	public interface ITextureCoordinateMapper
	{
		/// <summary>
		/// Maps 3d world point to relative 2d image coordinates.
		/// </summary>
		/// <param name="worldPoint"></param>
		/// <param name="cameraIndex"></param>
		/// <returns></returns>
		Point2D? MapToRelativeCoordinates(Point3D worldPoint, out int cameraIndex);
	}
}
