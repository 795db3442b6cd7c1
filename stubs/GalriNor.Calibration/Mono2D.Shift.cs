// Stand-in for GalriNor.Calibration, which no registry here serves: a plane calibration moved along the camera axis, the coordinate system fitted to a detected grid, and camera layouts applied to plane calibrations.
using GalriNor.Calibration.Common.CameraLayout;
using GalriNor.Calibration.CoordinateSystem;
using GalriNor.Calibration.GridDetection;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Calibration.Mono2D;
using GalriNor.Types.Geometry;

namespace GalriNor.Calibration.CoordinateSystem
{
    public static class CoordinateSystemOffsetExtensions
    {
        extension(CoordinateSystemOffset)
        {
            /// <summary>A shift of the measuring plane away from the camera.</summary>
            public static CoordinateSystemOffset AwayFromCamera(double distance) => CoordinateSystemOffset.TowardsCamera(-distance);
        }
    }
}

namespace GalriNor.Calibration.Mono2D
{
    public static class MonoCalibrationShiftExtensions
    {
        /// <summary>
        /// The calibration of the plane moved by the offset: the working distance changes by the offset and
        /// world lengths by the ratio of the distances, as MonoCalibration.ToMapper maps with an offset.
        /// </summary>
        public static MonoCalibration CreateShifted(this MonoCalibration calibration, CoordinateSystemOffset offset)
        {
            var c = calibration.Coordinates;
            double wd = c.CsPose.WorkingDistance, shiftedWd = wd - offset.DistanceTowardsCamera;
            double f = wd > 0 ? shiftedWd / wd : 1;
            var shifted = new MonoCoordinates
            {
                A = c.A * f, B = c.B * f, C = c.C * f, D = c.D * f, E = c.E * f, F = c.F * f,
                WorldScale = c.WorldScale, WorldUnitName = c.WorldUnitName, ProjectionErrorPx = c.ProjectionErrorPx,
                CalibrationSetup = c.CalibrationSetup, GridPoints = c.GridPoints,
                CsPose = new CsPose { WorkingDistance = wd > 0 ? shiftedWd : wd }
            };
            return new MonoCalibration(calibration.Model, shifted);
        }
    }

    public static partial class MonoCoordinateSystemDetector
    {
        /// <summary>The plane coordinate system of the detected grid: grid position (i, j) lies at (i, j) times the grid unit distance.</summary>
        public static (MonoCoordinates MonoCoord, double ProjectionErrorPx) Detect(CameraModel cameraModel, CalibrationGridPoints gridPoints)
        {
            var gridInfo = gridPoints.GridInfo ?? throw new ArgumentException("The grid points need their grid info.", nameof(gridPoints));
            var world = gridPoints.GridPositions.Select(p => new Point3D(p.X * gridInfo.GridUnitDistance, p.Y * gridInfo.GridUnitDistance, 0)).ToArray();
            var (cs, _) = Detect(cameraModel, gridInfo.UnitName, gridPoints.ImagePointsPx, world, float.MaxValue);
            cs.GridPoints = gridPoints;
            return (cs, cs.ProjectionErrorPx);
        }
    }
}

namespace GalriNor.Calibration.Common.CameraLayout
{
    public static class CameraLayoutExtensions
    {
        /// <summary>Moves calibration i's world origin to the offset of unit i of the layout.</summary>
        public static void ConfigureLayout(this ICameraLayout layout, IReadOnlyList<MonoCalibration> calibrations)
        {
            var units = (layout as CameraUnitLayout)?.Units ?? throw new ArgumentException("Unknown camera layout.", nameof(layout));
            if (calibrations.Count != units.Count)
                throw new ArgumentException("One calibration per camera unit is required.", nameof(calibrations));
            for (int i = 0; i < calibrations.Count; i++)
            {
                var cs = calibrations[i].Coordinates;
                cs.C += units[i].Offset.X / cs.WorldScale;
                cs.F += units[i].Offset.Y / cs.WorldScale;
            }
        }
    }
}
