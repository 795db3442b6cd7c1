using Privenex.Application.Requests.Calibration.Dtos;
using GalriNor.Types.Calibration;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using System.Collections.Generic;

namespace Privenex.Application.Requests.Calibration.Services
{
    /// <summary>
    /// Stereo calibration of two cameras; members with a 0 or 1 suffix refer to the first and
    /// second camera of the pair.
    /// </summary>
    public interface IComputedCalibration3D : IComputedCalibration
    {
        IComputedCameraModel Model0 { get; }
        IComputedCameraModel Model1 { get; }
        double RmsReprojectionErrorPx { get; }
        IReadOnlyList<double> ImageReprojectionErrorsPx { get; }
        double DistanceBetweenCameras { get; }
        double StereoAngleDeg { get; }
        double? MaxEpipolarErrorPx { get; }
        /// <summary>
        /// Both regions of interest are in pixels of the first and second camera image
        /// respectively, and results depend on them.
        /// </summary>
        double GetPixelSize(Rectangle2I roi0Px, Rectangle2I roi1Px);
        /// <summary>
        /// The offset parameter defaults to zero, which leaves the coordinate system where it was
        /// computed.
        /// </summary>
        DetachableCoordinateSystemDto GetCoordinateSystem(Rectangle2I roi0Px, Rectangle2I roi1Px, bool useRawMapper, double offsetTowardsCamera = 0);
        /// <summary>
        /// A coordinate system placed in view of both cameras, its axes sized from the estimated pixel size.
        /// </summary>
        DetachableCoordinateSystemDto GetCoordinateSystem(Rectangle2I roi0Px, Rectangle2I roi1Px, double estimatedPixelSize);
        /// <summary>
        /// A line in view of both cameras, e.g. the starting position of a caliper.
        /// </summary>
        Line3D GetArbitraryLine(Rectangle2I roi0Px, Rectangle2I roi1Px);
        /// <summary>
        /// Returns the scale factor and average pixel size, then resets the factor to 1.
        /// </summary>
        (double scaleFactor, double avgPixelSize) GetAndClearScaleFactorWithAvgPixelSize();
        /// <summary>
        /// Triangulation through the calibration's own mapper, coordinate system included; the Raw
        /// forms below leave it out.
        /// </summary>
        Point3D TriangulateWorldPosition(Point2D imagePt0, Point2D imagePt1, Rectangle2I roi0Px, Rectangle2I roi1Px);
        Point3D[] TriangulateWorldPositions(IReadOnlyList<ImagePointPairPx> pointPairs, Rectangle2I roi0Px, Rectangle2I roi1Px);
        Point3D TriangulateWorldPositionRaw(Point2D imagePt0, Point2D imagePt1, Rectangle2I roi0Px, Rectangle2I roi1Px);
        /// <summary>
        /// Returns one triangulated point per input pair, so the output has the same length and
        /// order as the pairs.
        /// </summary>
        Point3D[] TriangulateWorldPositionsRaw(IReadOnlyList<ImagePointPairPx> pointPairs, Rectangle2I roi0Px, Rectangle2I roi1Px);
        /// <summary>
        /// Clone methods return a new calibration rather than changing this instance.
        /// </summary>
        IComputedCalibration3D CloneWithScale(double scaleFactor);
        IComputedCalibration3D CloneWithRawCoordinateSystem(DetachableCoordinateSystemDto coordinateSystemDto);
        IComputedCalibration3D CloneWithIncrementalCoordinateSystem(DetachableCoordinateSystemDto coordinateSystemDto, double offsetFromCamera = 0);
    }
}
