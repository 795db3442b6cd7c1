/*
 * Decides whether a world line appears mainly horizontal in the image. The mono variant asks the
 * primary camera mapper, while the stereo variant gives no answer.
 */
using GalriNor.Calibration.Mono2D;
using GalriNor.Calibration.Stereo3D;
using GalriNor.Types.Geometry.Lines;

namespace Privenex.Domain.Calibrations
{
  internal static class ImageDirectionFactory
  {
    public static IHasMajorImageDirection CreateFrom(JoinedMonoMapper calibration2D)
    {
      return new ImageDirectionDeterminer2D(calibration2D);
    }

    public static IHasMajorImageDirection CreateFrom(JoinedStereoMapper c)
    {
      return new ImageDirectionDeterminer3D();
    }

    private class ImageDirectionDeterminer2D : IHasMajorImageDirection
    {
      private readonly JoinedMonoMapper _calibration2D;

      public ImageDirectionDeterminer2D(JoinedMonoMapper calibration2D)
      {
        _calibration2D = calibration2D;
      }


      /// <summary>
      /// A null line gives null; otherwise the result comes from the primary camera alone.
      /// </summary>
      public bool? IsWorldLineHorizontal(Line2D? majorWorldDirectionLine)
      {
        if (majorWorldDirectionLine == null)
          return null;

        return _calibration2D.PrimaryCameraMapper.IsWorldLineMoreHorizontalInImage(majorWorldDirectionLine.Value);
      }
    }

    private class ImageDirectionDeterminer3D : IHasMajorImageDirection
    {
      /// <summary>
      /// Returns null for any line, so callers of the stereo variant always get no direction.
      /// </summary>
      public bool? IsWorldLineHorizontal(Line2D? majorWorldDirectionLine)
      {
        return null;
      }
    }
  }
}
