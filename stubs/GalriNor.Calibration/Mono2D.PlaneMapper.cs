// Stand-in for GalriNor.Calibration, which no registry here serves: a camera's full-image pixel to plane mapping, mappers without ROI or offset, and a plane coordinate system fitted to matched image and world points.
using GalriNor.Calibration.CoordinateSystem;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Calibration.Plane;
using GalriNor.Calibration.Plane2D;
using GalriNor.Types.Geometry;

namespace GalriNor.Calibration.Plane
{
    /// <summary>Maps full-image pixels of one camera onto its world plane and back.</summary>
    public partial class PlaneMapper
    {
        private readonly Mono2D.MonoMapper _mapper;

        public PlaneMapper(Mono2D.MonoMapper mapper) { _mapper = mapper; }

        public double AveragePixelSize => _mapper.AveragePixelSize;

        public Point2D ImagePxToWorld(Point2D imagePx) => _mapper.ImageToWorld(new Point2D(imagePx.X - _mapper.RoiPx.X, imagePx.Y - _mapper.RoiPx.Y));

        /// <summary>Null when the world point falls outside the full image.</summary>
        public Point2D? WorldToImagePx(Point2D world)
        {
            if (_mapper == null) return _worldToImagePx(world);
            var roiPx = _mapper.WorldToImage(world);
            var px = new Point2D(roiPx.X + _mapper.RoiPx.X, roiPx.Y + _mapper.RoiPx.Y);
            var size = _mapper.FullImageSizePx;
            return px.X >= 0 && px.Y >= 0 && px.X <= size.Width && px.Y <= size.Height ? px : null;
        }
    }
}

namespace GalriNor.Calibration.Mono2D
{
    public partial class MonoMapper
    {
        public PlaneMapper PlaneMapper => new PlaneMapper(this);
    }

    public static class MonoCalibrationMapperExtensions
    {
        public static MonoMapper ToMapper(this MonoCalibration calibration) => calibration.ToMapper(null, CoordinateSystemOffset.Zero);

        public static JoinedMonoMapper ToJoinedMapper(this IReadOnlyList<MonoCalibration> calibrations) => calibrations.ToJoinedMapper(null, CoordinateSystemOffset.Zero);
    }

    public static partial class MonoCoordinateSystemDetector
    {
        /// <summary>
        /// Fits the plane coordinate system to the image points and the x/y of their world points, then refits it
        /// to the points whose residual is within the limit; those are flagged true. The working distance is the
        /// focal length times the pixel size.
        /// </summary>
        public static (MonoCoordinates cs, bool[] inliers) Detect(CameraModel model, string worldUnitName,
            IReadOnlyList<Point2D> imagePx, IReadOnlyList<Point3D> worldPoints, float maxReProjectionErrorPx)
        {
            if (imagePx.Count < 3)
                throw new InvalidOperationException("At least 3 matched points are needed.");
            var world = worldPoints.Select(p => new Point2D(p.X, p.Y)).ToArray();
            var cs = PlaneFit.Affine(imagePx, world, worldUnitName);
            double pixelSize = Math.Sqrt(Math.Abs(cs.A * cs.E - cs.B * cs.D));
            var inliers = imagePx.Select((p, i) => Math.Sqrt(Math.Pow(cs.A * p.X + cs.B * p.Y + cs.C - world[i].X, 2) + Math.Pow(cs.D * p.X + cs.E * p.Y + cs.F - world[i].Y, 2)) <= maxReProjectionErrorPx * pixelSize).ToArray();
            if (inliers.Count(o => o) >= 3)
                cs = PlaneFit.Affine(imagePx.Where((p, i) => inliers[i]).ToArray(), world.Where((p, i) => inliers[i]).ToArray(), worldUnitName);
            cs.CsPose.WorkingDistance = model.Matrix.Fx * Math.Sqrt(Math.Abs(cs.A * cs.E - cs.B * cs.D));
            return (cs, inliers);
        }
    }
}
