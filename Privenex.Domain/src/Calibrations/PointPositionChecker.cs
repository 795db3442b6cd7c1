/*
 * Tests whether world points project into a camera image by wrapping one projection predicate
 * picked by the factory method. The predicate comes from any single-image display mapper, the
 * primary camera of a mono mapper, or the primary image of a stereo mapper. The internal helpers
 * move points onto the calibrated surface by projecting them into an image and back into the
 * world.
 */
using GalriNor.Calibration.Mono2D;
using GalriNor.Calibration.Stereo3D;
using GalriNor.Types.Calibration;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using System;

namespace Privenex.Domain.Calibrations
{
  public class PointPositionChecker : IPointPositionChecker
  {
    private readonly Func<Point3D, bool> _pointMapsToImage;

    private PointPositionChecker(Func<Point3D, bool> pointMapsToImage)
    {
      _pointMapsToImage = pointMapsToImage;
    }


    public static PointPositionChecker Create(IDisplayCoordinatesMapper mapper)
    {
      return new PointPositionChecker(
        pt => mapper.WorldToSingleImage(pt).HasValue);
    }

    public static PointPositionChecker Create(JoinedMonoMapper mapper)
    {
      return Create(mapper.PrimaryCameraMapper);
    }


    public static PointPositionChecker Create(JoinedStereoMapper mapper)
    {
      return new PointPositionChecker(
        pt => mapper.WorldToPrimaryImagePx(pt).HasValue);
    }


    public bool MapsOutsideOfImage(Point3D pt)
    {
      return !_pointMapsToImage(pt);
    }

    public bool MapsOutsideOfImage(Line3D line)
    {
      // A line counts as outside when either endpoint fails to map.
      return MapsOutsideOfImage(line.Pt0) || MapsOutsideOfImage(line.Pt1);
    }


    internal static Point3D? SnapToSurface(IDisplayCoordinatesMapper3D mapper, Point3D pt)
    {
      var imgPt = mapper.WorldToSingleImage(pt);

      // Returns null when the point reaches no image or the image point has no world point;
      // otherwise returns the first item of the back-projection.
      return (imgPt == null) ? null :
        mapper.SingleImageToWorld(imgPt.Value)?.Item1;
    }

    internal static Line3D? SnapToSurface(IDisplayCoordinatesMapper3D mapper, Line3D line)
    {
      var pt0 = SnapToSurface(mapper, line.Pt0);
      var pt1 = SnapToSurface(mapper, line.Pt1);

      // The snapped line is null unless both endpoints snap.
      return (pt0 != null && pt1 != null) ? new Line3D(pt0.Value, pt1.Value) : null;
    }
  }
}
