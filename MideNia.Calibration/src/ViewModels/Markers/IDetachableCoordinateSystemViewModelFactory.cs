/*
 * Builds a DetachableCoordinateSystemViewModel from points pt0, ptX and ptXy, a coordinates
 * mapper, a camera pair index and a template side.
 */
using GalriNor.Types.Geometry;

namespace MideNia.Calibration.ViewModels.Markers
{
  public interface IDetachableCoordinateSystemViewModelFactory
  {
    DetachableCoordinateSystemViewModel Create(
      Point3D pt0,
      Point3D ptX,
      Point3D ptXy,
      GalriNor.Types.Calibration.IDisplayCoordinatesMapper mapper,
      int cameraPairIndex,
      int templateSide);
  }
}
