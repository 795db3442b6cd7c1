// Stand-in for GalriNor.Calibration, which no registry here serves: the stereo-calibration members that Privenex.Application's computed 3D calibration uses (scale, pixel size, pose figures, a mapper over two regions of interest); triangulation and projection are the plain pinhole ones of StereoCalibrationMapper.
using System;
using System.Linq;
using GalriNor.Calibration.CoordinateSystem;
using GalriNor.Types.Geometry;

namespace GalriNor.Calibration.Stereo3D
{
    /// <summary>Maps between the world and the two images of one camera pair.</summary>
    public interface IStereoPointMapperExt : IEpipolarRegionProvider
    {
        Point2D? ProjectWorldPointToCamera(Point3D worldPoint, bool firstCamera);
        double GetWeightForImagePointPx(Point2D imagePointPx, bool firstCamera);
        Point3D GetCloseWorldPosition(ref Point2D imagePt0, ref Point2D? imagePt1);
        Point3D TriangulateWorldPosition(Point2D imagePt0, Point2D imagePt1);
        Point3D[] TriangulateWorldPositionsMt(Point2D[] imagePts0, Point2D[] imagePts1);
    }

    public partial class StereoCalibration
    {
        private double? _avgPixelSize;

        /// <summary>The scale applied to world lengths (the world scale).</summary>
        public double ScaleCompensationFactor { get => WorldScale; set => WorldScale = value; }

        /// <summary>The average world size of a pixel; computed from the calibration until set.</summary>
        public double AvgPixelSize { get => _avgPixelSize ?? ToMapper().AveragePixelSize; set => _avgPixelSize = value; }

        public Size2I FullImageSize0Px => CameraModel0.FullImageSizePx;
        public Point3D CoordinateSystemOrigin => WorldOrigin;
        public double DistanceBetweenCameras => StereoPose.TVec3.Length * WorldScale;

        /// <summary>The angle between the optical axes of the two cameras, in degrees.</summary>
        public double StereoAngleDeg => Math.Acos(Math.Clamp((StereoPose.Mat3X3.Trace() - 1) / 2, -1, 1)) * 180 / Math.PI;

        public IStereoPointMapperExt CreateMapper(Rectangle2I roi0Px, Rectangle2I roi1Px) => ToMapper(default, (roi0Px, roi1Px));

        public StereoCalibration Clone() =>
            new StereoCalibration(CameraModel0, CameraModel1, StereoPose)
            {
                WorldScale = WorldScale, WorldUnitName = WorldUnitName, CoordinateSystem = CoordinateSystem, RmsReprojectionErrorPx = RmsReprojectionErrorPx,
                GridUnitDistance = GridUnitDistance, IsIndependent = IsIndependent
            };
    }

    public partial class StereoCalibrationMapper : IStereoPointMapperExt
    {
        public Point2D? ProjectWorldPointToCamera(Point3D worldPoint, bool firstCamera) => WorldToImage(worldPoint, firstCamera);

        /// <summary>1 inside the camera's region of interest, 0 outside.</summary>
        public double GetWeightForImagePointPx(Point2D imagePointPx, bool firstCamera)
        {
            var roi = firstCamera ? _roi0 : _roi1;
            var size = (firstCamera ? Calibration.CameraModel0 : Calibration.CameraModel1).FullImageSizePx;
            double w = roi.Width > 0 ? roi.Width : size.Width, h = roi.Height > 0 ? roi.Height : size.Height;
            return imagePointPx.X >= 0 && imagePointPx.Y >= 0 && imagePointPx.X < w && imagePointPx.Y < h ? 1 : 0;
        }

        /// <summary>Triangulates the pair (the second point defaults to the first) and moves both image points onto the world point's projections.</summary>
        public Point3D GetCloseWorldPosition(ref Point2D imagePt0, ref Point2D? imagePt1)
        {
            var world = Triangulate(imagePt0, imagePt1 ?? imagePt0);
            imagePt0 = WorldToImage(world, true) ?? imagePt0;
            imagePt1 = WorldToImage(world, false) ?? imagePt1;
            return world;
        }

        public Point3D TriangulateWorldPosition(Point2D imagePt0, Point2D imagePt1) => Triangulate(imagePt0, imagePt1);

        public Point3D[] TriangulateWorldPositionsMt(Point2D[] imagePts0, Point2D[] imagePts1) =>
            imagePts0.Select((p, i) => Triangulate(p, imagePts1[i])).ToArray();
    }

    public partial class JoinedStereoMapper
    {
        public static JoinedStereoMapper CreateRaw(System.Collections.Generic.IReadOnlyList<StereoCalibration> calibrations, System.Collections.Generic.IReadOnlyList<(Rectangle2I, Rectangle2I)> roisPairs) =>
            Create(CoordinateSystemOffset.Zero, calibrations, roisPairs);
    }
}
