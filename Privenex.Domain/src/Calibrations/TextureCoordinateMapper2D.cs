/*
 * Turns a world point into normalized texture coordinates in the primary camera image of a mono
 * calibration, and reports which camera saw the point or -1 when none did.
 */
using GalriNor.Calibration.Mono2D;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using System;

namespace Privenex.Domain.Calibrations
{
  public class TextureCoordinateMapper2D : ITextureCoordinateMapper
  {
    private readonly JoinedMonoMapper _calibration;

    
    public TextureCoordinateMapper2D(JoinedMonoMapper calibration)
    {
      _calibration = calibration ?? throw new ArgumentNullException(nameof(calibration));
    }


    public Point2D? MapToRelativeCoordinates(Point3D worldPoint, out int cameraIndex)
    {
      CameraPointPx? imagePoint = _calibration.PrimaryCameraMapper.WorldToSingleImage(worldPoint);
      if (!imagePoint.HasValue)
      {
        cameraIndex = -1;
        return default(Point2D?);
      }

      cameraIndex = imagePoint.Value.CameraIndex;
      // The ROI size of the camera that saw the point sets the normalization range.
      Size2I imgSize = _calibration.Mappers[cameraIndex].RoiPx.Size;
      Point2D imgPt = imagePoint.Value.PointPx;

      double normX = GetNormalizedCoord(imgPt.X, imgSize.Width);
      // Y is flipped so that 0 is the bottom row: with a height of 100, pixel row 0 becomes 99 and
      // maps to 0.995.
      double normY = GetNormalizedCoord(imgSize.Height - imgPt.Y - 1, imgSize.Height);
      
      return new Point2D(normX, normY);
    }

    internal static double GetNormalizedCoord(double coordPx, int sizePx)
    {
      // Measures to the pixel center: x 0 in a width of 200 gives 0.5 / 200 = 0.0025.
      return (coordPx + 0.5) / sizePx;
    }

  }
}
