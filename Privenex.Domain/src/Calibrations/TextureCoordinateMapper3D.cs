/*
 * Turns a world point into normalized texture coordinates in the first camera of whichever stereo
 * pair the point maps into. It uses one area-of-interest size per unique camera and the same
 * pixel-center and Y-flip rule as the mono mapper.
 */
using GalriNor.Calibration.Stereo3D;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Privenex.Domain.Calibrations
{
  public class TextureCoordinateMapper3D : ITextureCoordinateMapper
  {
    private readonly JoinedStereoMapper _joinedStereoMapper;
    private readonly IStereoCameraIndexMapper _cameraIndexMapper;
    private readonly IReadOnlyList<Rectangle2I> _aois;

    public TextureCoordinateMapper3D(JoinedStereoMapper calibration, IReadOnlyList<Rectangle2I> aois)
    {
      _joinedStereoMapper = calibration ?? throw new ArgumentNullException(nameof(calibration));
      _aois = aois ?? throw new ArgumentNullException(nameof(aois));
      _cameraIndexMapper = calibration.CreateCameraIndexMapper();
      // Requires exactly one area of interest per unique camera, in the index mapper's camera
      // order.
      if (_cameraIndexMapper.UniqueCameraIds.Count != aois.Count)
        throw new ArgumentException("Camera count mismatch");
    }


    public Point2D? MapToRelativeCoordinates(Point3D worldPoint, out int cameraIndex)
    {
      var mappedPoint = _joinedStereoMapper.WorldToPrimaryImagePx(worldPoint);
      if (mappedPoint == null)
      {
        // A point that reaches no primary image gives a null result and camera index -1.
        cameraIndex = -1;
        return null;
      }

      // The pair index selects the pair's first camera, whose area-of-interest size and
      // first-image point Pt0Px are then used.
      int pairIndex = mappedPoint.Value.Item1;
      cameraIndex = _cameraIndexMapper.GetCameraIndex(pairIndex, firstNotSecond: true);

      Size2I imgSize = _aois[cameraIndex].Size;
      Point2D imgPt = mappedPoint.Value.Item2.Pt0Px;

      double normX = TextureCoordinateMapper2D.GetNormalizedCoord(imgPt.X, imgSize.Width);
      double normY = TextureCoordinateMapper2D.GetNormalizedCoord(imgSize.Height - imgPt.Y - 1, imgSize.Height);
      
      return new Point2D(normX, normY);
    }

  }
}
