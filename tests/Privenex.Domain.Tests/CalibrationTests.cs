/*
 * Checks how a 2D calibration maps between image pixels and world coordinates, and the average
 * pixel size it reports. It checks that the scale compensation factor scales both of these. It
 * also checks which camera sets a calibration accepts: at least one camera, and all with the same
 * world scale. Compatibility between calibrations compares camera ids in order.
 */
using GalriNor.Calibration.CoordinateSystem;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Calibration.Mono2D;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using Privenex.Domain.Calibrations;
using Xunit;

namespace Privenex.Domain.Tests;

public class CalibrationTests
{
    // 0.1 mm per pixel, origin at pixel (50, 40).
    private static MonoCalibration Camera(string id, double scale = 1) =>
        new(new CameraModel(id, new Size2I(100, 80), new CameraMatrix(1000, 1000, 50, 40)),
            new MonoCoordinates { A = 0.1, E = 0.1, C = -5, F = -4, WorldScale = scale, CsPose = new CsPose { WorkingDistance = 500 } });

    /// <summary>
    /// A single region of interest covering the whole 100x80 image, one entry for the one camera.
    /// </summary>
    private static readonly Rectangle2I[] Roi = { new(0, 0, 100, 80) };

    [Fact]
    public void MapsImageToWorldAndBack_AndScaleCompensationScalesLengths()
    {
        var calibration = new Calibration2D("c", new[] { Camera("cam0") }, null);
        var mapper = calibration.CreateJoinedMapper(CoordinateSystemOffset.Zero, Roi).PrimaryCameraMapper;

        // With 0.1 mm per pixel and the origin at pixel (50, 40), pixel (60, 40) maps to ((60 -
        // 50) * 0.1, (40 - 40) * 0.1) = (1.0, 0.0).
        var world = mapper.SingleImageToWorld(new CameraPointPx(0, new Point2D(60, 40)))!.Value.wPt;
        Assert.Equal(1.0, world.X, 9);
        Assert.Equal(0.0, world.Y, 9);
        var back = mapper.WorldToSingleImage(world)!.Value.PointPx;
        Assert.Equal(60, back.X, 9);
        Assert.Equal(0.1, calibration.GetAveragePixelSize(0), 9);

        // A factor of 2 doubles world lengths: the same pixel maps to 2.0 instead of 1.0, and the
        // pixel size goes from 0.1 to 0.2.
        calibration.ChangeScaleCompensationFactor(2);
        var scaled = calibration.CreateJoinedMapper(CoordinateSystemOffset.Zero, Roi).PrimaryCameraMapper
            .SingleImageToWorld(new CameraPointPx(0, new Point2D(60, 40)))!.Value.wPt;
        Assert.Equal(2.0, scaled.X, 9);
        Assert.Equal(0.2, calibration.GetAveragePixelSize(0), 9);
    }

    [Fact]
    public void RejectsCamerasWithDifferentScales_AndComparesCameraIds()
    {
        Assert.Throws<ArgumentException>(() => new Calibration2D("c", new[] { Camera("a"), Camera("b", 2) }, null));
        // An empty camera list is rejected as well.
        Assert.Throws<ArgumentException>(() => new Calibration2D("c", Array.Empty<MonoCalibration>(), null));
        var ab = new Calibration2D("c", new[] { Camera("a"), Camera("b") }, null);
        Assert.True(ab.CheckCompatibilityWith(new Calibration2D("d", new[] { Camera("a"), Camera("b") }, null)));
        // The same two ids in reverse order are not compatible, so the comparison depends on
        // camera order.
        Assert.False(ab.CheckCompatibilityWith(new Calibration2D("d", new[] { Camera("b"), Camera("a") }, null)));
    }
}
