/*
 * Builds the smallest entities the persistence tests save. These are calibrations of one camera or
 * of one camera pair on 64x48 images, and a camera setup with one full-image area of interest per
 * camera. There are also realtime methods that refer to a calibration by its name only. The 2D
 * method carries a point probe and a line probe in millimetres. The 3D method carries one 3D line
 * probe and one stored stereo estimate, which the tests read back after saving.
 */
using System.Collections.Generic;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Calibration.Mono2D;
using GalriNor.Calibration.Stereo3D;
using GalriNor.Tracking.Search.Stereo;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Geometry.Transforms;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Cameras;
using Privenex.Domain.Methods;
using Privenex.Domain.Measurement;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Probes.Reference;

namespace Privenex.Domain.Persistence.Tests
{
    /// <summary>Small entities of one camera (2D) or one camera pair (3D).</summary>
    internal static class TestData
    {
        /// <summary>
        /// The camera matrix puts the principal point at (32, 24), the centre of the 64x48 image.
        /// </summary>
        public static CameraModel Camera(string id) => new SingleCameraModel(id, new Size2I(64, 48), new CameraMatrix(100, 100, 32, 24));

        public static Calibration2D Calibration2D(string name) =>
            new Calibration2D(name, new[] { new MonoCalibration(Camera("cam0"), new MonoCoordinates()) }, null);

        public static Calibration3D Calibration3D(string name) =>
            new Calibration3D(name, new[] { new StereoCalibration(Camera("cam0"), Camera("cam1"), RigidTransform3D.Identity) }, null);

        /// <summary>
        /// Each camera gets an area of interest covering the whole 64x48 image and a shutter value
        /// of 1. Method2D asks for one camera and Method3D for two, matching the cameras in their
        /// calibrations.
        /// </summary>
        public static CameraSetup Setup(int cameras)
        {
            var aois = new Rectangle2I[cameras];
            var shutters = new double[cameras];
            for (var i = 0; i < cameras; i++) { aois[i] = new Rectangle2I(0, 0, 64, 48); shutters[i] = 1; }
            return new CameraSetup(10, null, shutters, false, false, false, false, null, aois);
        }

        public static RealtimeMethod Method2D(string name, string calibrationName) =>
            new RealtimeMethod(new MethodConfig2D(name, calibrationName, 0, PlaneOffsetType.FlatSpecimenThickness, "notes"), Setup(1),
                new RealtimeMeasurementConfig(), new Probe[] { new PointProbe("P1", false, "mm", new Point3D(1, 2, 0)), Line("L1", false) });

        public static RealtimeMethod Method3D(string name, string calibrationName)
        {
            var config = new MethodConfig3D(name, calibrationName, 0, PlaneOffsetType.DistanceToMeasuringPlane, CorrespondenceFindingMode.Regular, "notes")
            {
                StereoEstimateData = new StereoEstimateData(new[] { new List<IStereoEstimate> { new ComputedStereoPoint(new Point2D(1, 2), new Point3D(3, 4, 5)) } })
            };
            return new RealtimeMethod(config, Setup(2), new RealtimeMeasurementConfig(), new Probe[] { Line("L1", true) });
        }

        /// <summary>
        /// The line runs from the origin to (10, 0, 0).
        /// </summary>
        public static LineProbe Line(string id, bool is3D) => new LineProbe(id, is3D, "mm", 10, new Line3D(new Point3D(0, 0, 0), new Point3D(10, 0, 0)));
    }
}
