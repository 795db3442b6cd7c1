// Stand-in for GalriNor.Calibration, which no registry here serves: the grid-description, camera-info and pose members that Privenex.Application's calibration assemblers read and write; plain data.
using System.Collections.Generic;
using System.Runtime.Serialization;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Transforms;

namespace GalriNor.Calibration.Common.CalibrationSetup
{
    public partial class CalibrationGridInfo
    {
        public bool HasFiducialMarkers { get; private set; }
        public bool LightBackground { get; set; }
        public bool MirrorY { get; set; }
        public Size2I GridSize { get; private set; }
        public double UnitDistance => GridUnitDistance;
        public int ResolutionDecimationFactor { get; set; } = 1;
        public Range2D CircleDiameterRangePercent { get; set; }

        public static CalibrationGridInfo CreateFiducial(double unitDistance, string unitName, Size2I gridSize, int gridType) =>
            new CalibrationGridInfo(unitDistance, unitName, gridType) { HasFiducialMarkers = true, GridSize = gridSize };

        public static CalibrationGridInfo CreateRegular(double unitDistance, string unitName, Size2I gridSize, int gridType) =>
            new CalibrationGridInfo(unitDistance, unitName, gridType) { GridSize = gridSize };
    }
}

namespace GalriNor.Calibration.GridDetection
{
    public static class FiducialMarkerDetector
    {
        public static Size2I DefaultFiducialMarkerGridSize => new Size2I(17, 13);
    }
}

namespace GalriNor.Calibration.Intrinsics
{
    public partial class CameraInfo
    {
        public CameraInfo() { }

        public CameraInfo(string cameraId, string cameraModelName)
        {
            CameraId = cameraId;
            CameraModelName = cameraModelName;
        }

        [DataMember] public string CameraId { get; set; }
    }

    public partial class CameraMatrix
    {
        /// <summary>Horizontal, vertical and diagonal field of view in degrees, taking the principal point as the image centre.</summary>
        public (double Horizontal, double Vertical, double Diagonal) CalculateFoVDegrees()
        {
            double tx = Cx / Fx, ty = Cy / Fy;
            static double Deg(double t) => 2 * System.Math.Atan(t) * 180 / System.Math.PI;
            return (Deg(tx), Deg(ty), Deg(System.Math.Sqrt(tx * tx + ty * ty)));
        }
    }

    public partial class CameraModelInfo
    {
        [DataMember] public double[] ImageReprojectionErrorsPx { get; set; } = new double[0];
    }
}

namespace GalriNor.Calibration.Pose
{
    public partial class ObjectPose
    {
        /// <summary>The transform from camera to world coordinates: the inverse of the object's pose in the camera.</summary>
        public RigidTransform3D CameraToWorld => Transform.Invert();
    }
}

namespace GalriNor.Calibration.Common.CameraLayout
{
    /// <summary>Where the cameras of a calibration stand relative to each other.</summary>
    public interface ICameraLayout
    {
    }
}
