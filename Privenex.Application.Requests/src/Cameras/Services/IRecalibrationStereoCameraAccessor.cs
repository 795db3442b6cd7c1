using GalriNor.Types;
using GalriNor.Types.Grid;
using GalriNor.Types.Geometry;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Utilities;

namespace Privenex.Application.Requests.Cameras.Services;

/// <summary>
/// Allgemeiner Stereo-Kamera-Accessor auch für eng gepackte Methoden.
/// </summary>
public interface IRecalibrationStereoCameraAccessor : IStereoCameraAccessor
{
    (Rectangle2I firstAoI, Rectangle2I secondAoI) GetImageAoIPair(int pairIndex);

    /// <summary>
    /// Liste der zugrundeliegenden 1. oder 2. Bilder aus <see cref="RetainedCameraSet"/>.
    /// </summary>
    RetainableList<CameraImageB> GetImages(bool firstNotSecond);
}
