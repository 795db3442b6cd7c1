/*
 * Checks mapping, composition and inversion of 2D affine, 2D perspective and 3D rigid and affine
 * transforms. It also covers detection of whole-number translations, Rodrigues-vector round-trips,
 * and mapping planes, where the normal must stay perpendicular and unit length.
 */
using System;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Planes;
using GalriNor.Types.Geometry.Transforms;
using Xunit;

namespace GalriNor.Types.Tests;

public class TransformTests
{
    [Fact]
    public void Affine2D_MapsAndComposes()
    {
        var rot = AffineTransform2D.RotationDeg(90);
        var move = AffineTransform2D.Translation(10, 0);
        // 90° turns (1, 0) counter-clockwise to (0, 1).
        Assert.True(rot.Map(new Point2D(1, 0)).AlmostEqual(new Point2D(0, 1)));
        // move * rot rotates first, then translates.
        var both = move * rot;
        // (1, 0) rotates to (0, 1), then moves by 10 to (10, 1).
        Assert.True(both.Map(new Point2D(1, 0)).AlmostEqual(new Point2D(10, 1)));
        // Only a pure translation by whole numbers gives a point. The rotation and the 0.5 shift
        // below give null.
        Assert.Equal(new Point2I(10, 0), move.AsIntegralTranslation());
        Assert.Null(both.AsIntegralTranslation());
        Assert.Null(AffineTransform2D.Translation(0.5, 0).AsIntegralTranslation());
    }

    [Fact]
    public void Perspective2D_MapsComposesAndInverts()
    {
        var persp = PerspectiveTransform2D.Perspective(0.1, 0.2) * AffineTransform2D.Translation(3, 4);
        var pt = new Point2D(2, 5);
        var mapped = persp.Map(pt);
        // The translation first maps (2, 5) to (5, 9). Then w = 0.1 · 5 + 0.2 · 9 + 1 = 3.3, and
        // both coordinates are divided by it.
        var w = 0.1 * 5 + 0.2 * 9 + 1;
        Assert.True(mapped.AlmostEqual(new Point2D(5 / w, 9 / w)));
        Assert.True(persp.Invert().Map(mapped).AlmostEqual(pt));
        // Non-zero perspective terms have no affine equivalent.
        Assert.Null(persp.ToAffine2D());
        Assert.True(AffineTransform2D.Scale(2, 3).ToPerspective2D().ToAffine2D()!.Value.AlmostEqual(AffineTransform2D.Scale(2, 3)));
    }

    [Fact]
    public void Rigid3D_MapsPlanesComposesAndInverts()
    {
        var rigid = RigidTransform3D.Translation(1, 2, 3) * RigidTransform3D.RotationDeg(Axis3D.X, 90);
        // 90° about x turns (0, 1, 0) into (0, 0, 1), and the translation then gives (1, 2, 4).
        Assert.True(rigid.Map(new Point3D(0, 1, 0)).AlmostEqual(new Point3D(1, 2, 4)));
        Assert.True((rigid.Invert() * rigid).AlmostEqual(RigidTransform3D.Identity));
        var plane = rigid.MapPlane(ParametricPlane3D.PlaneXy);
        // The plane's origin point goes wherever the translation puts the origin.
        Assert.True(plane.P0.AlmostEqual(new Point3D(1, 2, 3)));
        // Rotating +z by 90° about x gives −y.
        Assert.True(plane.Normal.AlmostEqual(-Vector3D.UnitY));
        // Rebuilding from the Rodrigues vector and the translation must give the same pose.
        var pose = RigidTransform3D.FromRVecTVec(rigid.RMat3.ToRodriguesVector(), rigid.TVec3);
        Assert.True(pose.AlmostEqual(rigid));
    }

    [Fact]
    public void Affine3D_MapsPlaneNormalsThroughInverseTranspose()
    {
        // Under a shear the mapped normal must follow the inverse transpose to stay perpendicular.
        var shear = AffineTransform3D.FromCoeffs(1, 0, 1, 0, 0, 1, 0, 0, 0, 0, 2, 0) * AffineTransform3D.Translation(0, 0, 1);
        var plane = ParametricPlane3D.Create1Normalized(Point3D.Zero, new Vector3D(1, 1, 1));
        var mapped = shear.MapPlane(plane);
        // (1, −1, 0) is on the plane since 1 − 1 + 0 = 0, so its image must lie on the mapped
        // plane.
        var onPlane = shear.Map(new Point3D(1, -1, 0));
        Assert.Equal(0, mapped.Normal.Dot(onPlane - mapped.P0), 9);
        Assert.Equal(1, mapped.Normal.Length, 9);
    }
}
