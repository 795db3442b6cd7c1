/*
 * Computes, for each segment of a 3D interpolating curve, the signed curvature of the curve
 * projected onto one coordinate plane, chosen by subclasses through two velocity and two
 * acceleration components. Compute writes the inherited segment values and then recomputes ranges;
 * a null curve sets every value to null instead.
 */
using System;

using Privenex.Domain.Methods.Values;
using GalriNor.Common.CurveFitting;
using GalriNor.Types;
using GalriNor.Types.Geometry.Transforms;

namespace Privenex.Domain.Probes.Services;

internal abstract class SegmentCurvatureDataBase : SegmentValueDataBase
{
    protected abstract double GetVelocity1(Vector3D velocity);

    protected abstract double GetVelocity2(Vector3D velocity);

    protected abstract double GetAcceleration1(Vector3D acceleration);

    protected abstract double GetAcceleration2(Vector3D acceleration);


    protected SegmentCurvatureDataBase(UnifiedMinMaxValueProvider unifiedMinMaxValueProvider, ColoredSegmentValueType valueType,
        int segmentCount)
        : base(unifiedMinMaxValueProvider, valueType, segmentCount)
    {
    }


    public void Compute(InterpolatingCurve3D curve)
    {
        if (curve == null)
        {
            // Array.Clear resets the nullable entries to null, not zero.
            Array.Clear(SegmentValuesInternal, 0, SegmentValuesInternal.Length);
            RecomputeRanges();
            return;
        }

        for (var i = 0; i < SegmentValuesInternal.Length; i++)
        {
            SegmentValuesInternal[i] = ComputeSegmentValue(curve, i);
        }

        RecomputeRanges();
    }

    protected virtual double? ComputeSegmentValue(InterpolatingCurve3D curve, int index)
    {
        // Derivatives are taken at each segment's midpoint parameter, e.g. 2.5 for segment 2.
        var first = curve.Differentiate(index + 0.5); //velocity
        var second = curve.Differentiate2(index + 0.5); //acceleration

        var v1 = GetVelocity1(first);
        var v2 = GetVelocity2(first);

        var a1 = GetAcceleration1(second);
        var a2 = GetAcceleration2(second);

        // Plane curvature (v1·a2 − v2·a1)/(v1² + v2²)^1.5; e.g. v=(0,1), a=(−1,0) on a unit circle
        // gives 1. Zero velocity gives 0/0, i.e. NaN.
        var num = v1 * a2 - v2 * a1;
        var den = Math.Pow(v1 * v1 + v2 * v2, 1.5);

        return num / den;
    }
}
