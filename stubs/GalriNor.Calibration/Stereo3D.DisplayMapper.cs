// Stand-in for GalriNor.Calibration, which no registry here serves: the display mapper of a 3D calibration. Camera 2i and 2i+1 form pair i; an image point of a pair's first camera is paired by the pair's point finder and triangulated.
using System.Collections.Generic;
using System.Linq;
using GalriNor.Types.Calibration;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Geometry;

namespace GalriNor.Calibration.Stereo3D
{
    public partial class JoinedStereoMapper
    {
        /// <summary>
        /// Maps display points through a joined stereo mapper, where camera index i belongs to pair
        /// i/2. Only a pair's first (even) camera maps a single image point to the world: the
        /// pair's finder supplies the matching point and the two are triangulated. World points map
        /// back through the pair mappers.
        /// </summary>
        public DisplayCoordinateMapper3D CreatePrimaryCameraMapper(IReadOnlyList<IStereoPairPointFinder> finders) => new DisplayCoordinateMapper3D(this, finders);
    }

    public class DisplayCoordinateMapper3D : IDisplayCoordinatesMapper3D
    {
        private readonly JoinedStereoMapper _joined;
        private readonly IReadOnlyList<IStereoPairPointFinder> _finders;

        public DisplayCoordinateMapper3D(JoinedStereoMapper joined, IReadOnlyList<IStereoPairPointFinder> finders)
        {
            _joined = joined;
            _finders = finders;
        }

        public bool Is3D => true;
        public string UnitName => _joined.WorldUnitName;
        public int CameraCount => 2 * _joined.PairCount;
        public bool PrioritizeMappingToFirstCameraOrPair { get; set; }
        public bool MapToFirstPairedCamera { get; set; }
        public bool HasCorrelationOptions => _finders.Any(f => f.HasCorrelationOptions);

        public double GetAveragePixelSize(int cameraIndex) => _joined.Mappers[cameraIndex / 2].AveragePixelSize;

        public (Point3D wPt, bool is3D)? SingleImageToWorld(CameraPointPx cameraPointPx)
        {
            int pair = cameraPointPx.CameraIndex / 2;
            if (pair >= _joined.PairCount || cameraPointPx.CameraIndex % 2 != 0) return null;
            var other = _finders[pair].FindPointPx(cameraPointPx.PointPx);
            if (other is not { Valid: true } found) return null;
            return (_joined.Mappers[pair].Triangulate(cameraPointPx.PointPx, found.PtPx), true);
        }

        public void AdjustWorldPoint(ref Point3D pt, CameraPointPx pt1Px)
        {
            var mapper = _joined.Mappers[pt1Px.CameraIndex / 2];
            if (mapper.WorldToImage(pt, true) is { } pt0Px) pt = mapper.Triangulate(pt0Px, pt1Px.PointPx);
        }

        public CameraPointPx? WorldToSingleImage(Point3D worldPhysicalPoint) =>
            _joined.WorldToPrimaryImagePx(worldPhysicalPoint) is { } hit ? new CameraPointPx(2 * hit.imageIndex, hit.imagePointPair.Pt0Px) : null;

        public CameraPointPx? WorldToCameraImage(Point3D worldPhysicalPoint, int cameraIndex) =>
            _joined.Mappers[cameraIndex / 2].WorldToImage(worldPhysicalPoint, cameraIndex % 2 == 0) is { } px ? new CameraPointPx(cameraIndex, px) : null;
    }
}
