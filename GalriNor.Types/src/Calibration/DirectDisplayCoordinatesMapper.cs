using GalriNor.Types.Geometry;

namespace GalriNor.Types.Calibration
{
	/// <summary>
	/// Maps image coordinates of a single camera one to one onto a flat world (z = 0), in pixels;
	/// for markers that are drawn and edited in image coordinates only.
	/// </summary>
	public class DirectDisplayCoordinatesMapper : IDisplayCoordinatesMapper
	{
		public bool Is3D => false;

		public string UnitName => "px";

		public int CameraCount => 1;

		public bool PrioritizeMappingToFirstCameraOrPair { get; set; }

		public double GetAveragePixelSize(int cameraIndex) => 1.0;

		public (Point3D wPt, bool is3D)? SingleImageToWorld(CameraPointPx cameraPointPx) =>
			(new Point3D(cameraPointPx.PointPx), false);

		public CameraPointPx? WorldToSingleImage(Point3D worldPhysicalPoint) => WorldToCameraImage(worldPhysicalPoint, 0);

		public CameraPointPx? WorldToCameraImage(Point3D worldPhysicalPoint, int cameraIndex) =>
			new CameraPointPx(cameraIndex, new Point2D(worldPhysicalPoint.X, worldPhysicalPoint.Y));
	}
}
