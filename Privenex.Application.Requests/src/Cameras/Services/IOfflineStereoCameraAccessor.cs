/*
 * Extends stereo camera access and index mapping with areas of interest per pair, and with the
 * images of one camera side, chosen by a bool.
 */
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;


namespace Privenex.Application.Requests.Cameras.Services
{
    public interface IOfflineStereoCameraAccessor : IStereoCameraAccessor, IStereoCameraIndexMapper
    {
        (Rectangle2I, Rectangle2I) GetImageAoIPair(int pairIndex);
        (Rectangle2I, Rectangle2I)[] GetImageAoIPairs();
        RetainableList<CameraImageB> GetImages(bool firstNotSecond);
    }
}
