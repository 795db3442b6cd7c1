// Stand-in for GalriNor.Calibration, which no registry here serves: where the origin and the first X and Y axis points of the grid a plane calibration was fitted to lie in a camera's region of interest.
using GalriNor.Calibration.CoordinateSystem;
using GalriNor.Calibration.Mono2D;
using GalriNor.Types.Geometry;

namespace GalriNor.Calibration.GridDetection
{
    public class DetectedGridPositionInfo
    {
        private DetectedGridPositionInfo(Point2D? imagePoint0Px, Point2D? imagePointXPx, Point2D? imagePointYPx)
        {
            ImagePoint0Px = imagePoint0Px;
            ImagePointXPx = imagePointXPx;
            ImagePointYPx = imagePointYPx;
        }

        public Point2D? ImagePoint0Px { get; }
        public Point2D? ImagePointXPx { get; }
        public Point2D? ImagePointYPx { get; }

        /// <summary>
        /// The grid's origin, X and Y axis points taken to the world by the calibration itself and mapped
        /// into the mapper's region of interest (at its plane offset); a point is null when it falls outside
        /// the region or the calibration holds no detected grid (a coordinate system given by hand).
        /// </summary>
        public static DetectedGridPositionInfo CreateFrom(MonoMapper mapper)
        {
            var grid = mapper.Calibration.Coordinates.GridPoints;
            if (grid == null)
                return new DetectedGridPositionInfo(null, null, null);
            var full = mapper.Calibration.ToMapper(null, CoordinateSystemOffset.Zero);
            var infos = grid.ConvertToPointInfos().ToList();
            Point2D? Find(CalibrationGridPointType type)
            {
                var info = infos.FirstOrDefault(i => i.PointType == type);
                if (info == null)
                    return null;
                var px = mapper.WorldToImage(full.ImageToWorld(info.ImagePositionPx));
                return mapper.IsInRoi(px) ? px : null;
            }
            return new DetectedGridPositionInfo(Find(CalibrationGridPointType.OriginPoint), Find(CalibrationGridPointType.GridXAxisPoint), Find(CalibrationGridPointType.GridYAxisPoint));
        }
    }
}
