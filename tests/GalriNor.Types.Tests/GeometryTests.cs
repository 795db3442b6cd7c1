/*
 * Checks the geometry types: 2D segment intersection, distance and projection, and
 * point-in-polygon on a concave shape. It also covers 3D line crossings within a distance
 * tolerance, plane construction and signed distance, line–plane intersection, and how an
 * axis-angle rotation folds large angles.
 */
using System;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Geometry.Planes;
using GalriNor.Types.Geometry.Transforms;
using Xunit;

namespace GalriNor.Types.Tests;

public class GeometryTests
{
    [Fact]
    public void Lines2D_IntersectAndMeasureDistances()
    {
        var a = new Line2D(0, 0, 2, 2);
        var b = new Line2D(0, 2, 2, 0);
        // The diagonals of the square (0, 0)–(2, 2) cross at its centre.
        Assert.True(a.GetSegmentIntersection(b)!.Value.AlmostEqual(new Point2D(1, 1)));
        // (0, 2) lies |0 − 2| / √2 = √2 from the line y = x.
        Assert.Equal(Math.Sqrt(2), a.GetDistanceToPoint(new Point2D(0, 2)), 9);
        // The foot of the perpendicular from (0, 2) onto y = x is (1, 1).
        Assert.True(a.GetProjectedPoint(new Point2D(0, 2)).AlmostEqual(new Point2D(1, 1)));
        Assert.Equal(5, new Point2D(0, 0).DistanceTo(new Point2D(3, 4)), 9);
    }

    [Fact]
    public void Lines2D_ParallelOrApartSegmentsDoNotIntersect()
    {
        var a = new Line2D(0, 0, 1, 0);
        // y = 0 and y = 1 are parallel, so there is no crossing at all.
        Assert.Null(a.GetSegmentIntersection(new Line2D(0, 1, 1, 1)));
        // The infinite lines cross at (3, 0), outside segment a.
        Assert.Null(a.GetSegmentIntersection(new Line2D(3, -1, 3, 1)));
        // This call gives the crossing of the infinite lines and reports through inside whether it
        // falls within the segments.
        var p = a.GetIntersection(new Line2D(3, -1, 3, 1), out var inside, out _, out _);
        Assert.False(inside);
        Assert.True(p!.Value.AlmostEqual(new Point2D(3, 0)));
    }

    [Fact]
    public void Point2D_InsideConcavePolygonOnAnEdgesExtendedLine()
    {
        // (0.5, 1) lies inside the L, on the line through edge (2, 1)-(1, 1) but beyond its ends.
        var l = new[] { new Point2D(0, 0), new Point2D(2, 0), new Point2D(2, 1), new Point2D(1, 1), new Point2D(1, 2), new Point2D(0, 2) };
        Assert.True(new Point2D(0.5, 1).IntersectWithPolygon(l));
        // (1.5, 1) lies on the edge from (2, 1) to (1, 1) itself, and the test expects a boundary
        // point to count as outside.
        Assert.False(new Point2D(1.5, 1).IntersectWithPolygon(l));
    }

    [Fact]
    public void Lines3D_AndPlanes_IntersectAndMeasureDistances()
    {
        var x = new Line3D(new Point3D(-1, 0, 0), new Point3D(1, 0, 0));
        var y = new Line3D(new Point3D(0, -1, 0), new Point3D(0, 1, 0));
        // The x and y axes cross at the origin.
        Assert.True(x.GetIntersection(y)!.Value.AlmostEqual(Point3D.Zero));
        var skew = new Line3D(new Point3D(0, -1, 2), new Point3D(0, 1, 2));
        // The second line runs at z = 2, two units from the x axis, which is beyond the 1-unit
        // tolerance.
        Assert.Null(x.GetIntersection(skew, maxLinesDistance: 1));

        var plane = NormalizedPlane3D.CreateFromPoints(new Point3D(0, 0, 5), new Point3D(1, 0, 5), new Point3D(0, 1, 5));
        // These three points span z = 5. The test expects (7, 7, 3), two units below, to give −2.
        Assert.Equal(-2, plane.SignedDistanceTo(new Point3D(7, 7, 3)), 9);
        // The line given by z = 1 and z = 2 must still meet z = 0 at (1, 1, 0), so it is treated
        // as unbounded.
        var hit = ParametricPlane3D.PlaneXy.GetIntersection(ParametricLine3D.CreateFromPoints(new Point3D(1, 1, 1), new Point3D(1, 1, 2)), out _);
        Assert.True(hit.AlmostEqual(new Point3D(1, 1, 0)));
    }

    [Fact]
    public void Lines3D_ParallelWithRoundingResidueDoNotIntersect()
    {
        var a = new Line3D(new Point3D(0, 0, 0), new Point3D(1.1, 0.7, 0.3));
        // The second direction (3.3, 2.1, 0.9) is three times the first. The lines are distinct
        // parallels, but floating-point multiples differ in their last bits, and they must still
        // not be reported as crossing.
        Assert.Null(a.GetIntersection(new Line3D(new Point3D(0, 1, 0), new Point3D(3.3, 3.1, 0.9))));
    }

    [Fact]
    public void AxisAngle_FoldsAnglesAboveHalfTurn()
    {
        // 1.5π about +z equals 0.5π about −z. The angle is brought to at most a half turn by
        // flipping the axis.
        var axis = AxisAngle.Create(Vector3D.UnitZ, 1.5 * Math.PI);
        Assert.Equal(0.5 * Math.PI, axis.Angle, 9);
        Assert.True(axis.Axis.AlmostEqual(-Vector3D.UnitZ));
    }
}
