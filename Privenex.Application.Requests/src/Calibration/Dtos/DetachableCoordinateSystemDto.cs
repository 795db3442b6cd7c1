/*
 * Holds the 3D points of a coordinate system; the start points of the X and XY directions are
 * optional.
 */
using GalriNor.Types.Geometry;

namespace Privenex.Application.Requests.Calibration.Dtos {
    public class DetachableCoordinateSystemDto {
        public Point3D Pt0 { get; set; }

        public Point3D? StartPtX { get; set; }

        public Point3D EndPtX { get; set; }

        public Point3D? StartPtXy { get; set; }

        public Point3D EndPtXy { get; set; }
    }
}
