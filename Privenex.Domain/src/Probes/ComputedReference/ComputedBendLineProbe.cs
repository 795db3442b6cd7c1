using Privenex.Domain.Methods;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Methods.ValueConverters;
using Privenex.Domain.Probes.Reference;
using Privenex.Domain.Probes.Reference.Common;
using Privenex.Domain.Probes.Services;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Common.CurveFitting;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Grid;
using Utils.Common;

namespace Privenex.Domain.Probes.ComputedReference;

/// <summary>
/// Represents a definition of a line probe (line segment) that defines an area of an image to track
/// (using a group of tracking points).
/// Provides additional details for computation based on the reference probe <see cref="BendLineProbe"/>
/// </summary>
public class ComputedBendLineProbe : ComputedLineProbe, ISegmentedLineProbe
{
    private readonly BendLineProbe _probe;
    private readonly Point3D?[] _referenceInnerPoints;
    private readonly double _initialDeflection;
    private readonly CachedValue<double?> _cachedReferenceLength;
    private readonly CachedValue<InterpolatingCurve3D?> _cachedCurve;
    private readonly CachedValue<double?> _cachedMaxDeflection;

    /// <summary>
    /// Gets the references to the inner points (sorted) composing the segments of the polyline
    /// that represents the bending. The first point <see cref="ComputedLineProbe.ReferenceLine"/>
    /// .<see cref="Line3D.Pt0"/> and the last point
    /// <see cref="ComputedLineProbe.ReferenceLine"/>.<see cref="Line3D.Pt1"/> are not included.
    /// </summary>
    public IReadOnlyList<Point3D?> ReferenceInnerPoints => _referenceInnerPoints;

    /// <summary>
    /// Creates a new instance of a probe on basis of a reference probe. The created instance is
    /// "computable" (i.e. all reference points have correct coordinates) if
    /// <see cref="AdjustReference"/> returns <strong>true</strong>.
    /// </summary>
    /// <param name="referenceProbe">The <see cref="BendLineProbe"/> to compute from.</param>
    public ComputedBendLineProbe(BendLineProbe referenceProbe)
        : base(referenceProbe)
    {
        _probe = referenceProbe ?? throw new ArgumentNullException(nameof(referenceProbe));
        // The inner points are copied into an array, so edits made here do not change the
        // reference probe.
        _referenceInnerPoints = referenceProbe.ReferenceInnerPoints.ToArray();
        _initialDeflection = referenceProbe.InitialDeflection;
        // Length, curve and maximum deflection are computed lazily and must all be reset whenever
        // any reference point changes.
        _cachedReferenceLength = new(ComputeReferenceLength);
        _cachedCurve = new(CreateNaturalCurve);
        _cachedMaxDeflection = new(ComputeReferenceMaxDeflection);
    }

    /// <summary>
    /// Gets the value of current length that will be used in current computations.
    /// Updated at frame (reference) scale.
    /// </summary>
    /// <remarks>
    /// The value is updated and then cached until the reference frame is changed.
    /// </remarks>
    public override double? AdjustedL0 => _cachedReferenceLength.Value;

    /// <summary>
    /// Largest distance of the bend from the straight line between its end points at the reference
    /// frame, or null when it cannot be computed.
    /// </summary>
    public double? ReferenceMaxDeflection => _cachedMaxDeflection.Value;

    /// <summary>
    /// Gets the method for computing the (computed) length of this instance.
    /// </summary>
    public BendLineComputationMethod ComputationMethod => _probe.ComputationMethod;

    /// <summary>
    /// Gets the preferred way of how user shall color the segments of this bending line when
    /// the line is displayed. The value is intended for GUI, no special algorithm is built to automatically
    /// use this value.
    /// </summary>
    public ColoredSegmentValueType ColoredSegmentValueType => _probe.ColoredSegmentValueType;

    /// <summary>
    /// Gets the number of linear segments including both sides (start and end points of the polyline)
    /// and the bends (inner points).
    /// </summary>
    public int SegmentCount => ReferenceInnerPoints.Count + 1;

    internal override int CopyReferencePointsTo(IList<Point3D?> referencePoints)
    {
        int index = base.CopyReferencePointsTo(referencePoints);

        // Let's be compatible with privenex - bend line has the inner points included
        // after the endpoints (straight line).
        for (var i = 0; i < ReferenceInnerPoints.Count; i++)
        {
            // Layout: end points first as written by the base, then inner points; for 3 inner
            // points the base's 2 slots are followed by indices 2 to 4.
            referencePoints[i + index] = ReferenceInnerPoints[i];
        }

        return index + ReferenceInnerPoints.Count;
    }

    internal override int UpdateReferencePointsFrom(IReadOnlyList<Point3D?> referencePoints)
    {
        int index = base.UpdateReferencePointsFrom(referencePoints);
        // Be compatible with privenex - bend line with the inner points included
        // after the end points (straight).

        for (int i = 0; i < _referenceInnerPoints.Length; i++)
        {
            _referenceInnerPoints[i] = referencePoints[i + index];
        }

        // The cached values depend on the inner points just replaced.
        _cachedReferenceLength.Reset();
        _cachedCurve.Reset();
        _cachedMaxDeflection.Reset();
        return index + _referenceInnerPoints.Length;
    }

    internal override bool AdjustReference(
        IDisplayCoordinatesMapper calibration, IValueConverter valueConverter,
        ISpecimenAiDetectionService? aiDetectionService, IReadOnlyList<CameraImageB>? referenceCameraImages,
        IReadOnlyList<CameraModel> cameraModels, IReadOnlyList<Rectangle2I> cameraRoIs)
    {
        var result = base.AdjustReference(calibration, valueConverter, aiDetectionService, referenceCameraImages,
            cameraModels, cameraRoIs);

        // When inner markers are not edited by mouse, they are regenerated evenly from the line
        // and the initial deflection, so the inner points become valid even if the base adjustment
        // failed.
        if (!_probe.AreInnerMarkersMouseEditable)
        {
            if (ReferenceLine != null)
            {
                var divisionPoints = _probe.GetDivisionPoints(ReferenceLine.Value, ReferenceInnerPoints.Count, _initialDeflection);
                for (int i = 0; i < divisionPoints.Count; i++)
                    _referenceInnerPoints[i] = divisionPoints[i];

                result = true;
            }
        }

        if (result)
        {
            _cachedReferenceLength.Reset();
            _cachedCurve.Reset();
            _cachedMaxDeflection.Reset();
        }
        return result;
    }

    Line3D?[] ISegmentedLineProbe.CreateReferenceSegments()
    {
        // Points run Pt0, inner points, Pt1; with 3 inner points there are 5 points and 4
        // segments.
        var allReferencePoints = new List<Point3D?>(ReferenceInnerPoints.Count + 2) { ReferenceLine?.Pt0 };
        allReferencePoints.AddRange(ReferenceInnerPoints);
        allReferencePoints.Add(ReferenceLine?.Pt1);

        var segments = new Line3D?[allReferencePoints.Count - 1];
        for (int i = 0, j = 1; i < segments.Length; i++, j++)
        {
            var a = allReferencePoints[i];
            var b = allReferencePoints[j];
            // A segment with a missing end stays null while the other segments keep their
            // positions.
            if (a != null && b != null)
                segments[i] = new(a.Value, b.Value);
        }

        return segments;
    }

    private Point3D?[] GetAllReferencePoints()
    {
        var referencePoints = new Point3D?[_referenceInnerPoints.Length + 2];
        referencePoints[0] = ReferenceLine?.Pt0;

        // The inner points go at indices 1 to n, between the two end points.
        Array.Copy(_referenceInnerPoints, 0, referencePoints, 1, _referenceInnerPoints.Length);

        referencePoints[^1] = ReferenceLine?.Pt1;
        return referencePoints;
    }

    private double? ComputeReferenceLength()
    {
        var referencePoints = GetAllReferencePoints();
        return ComputeLength(ReferenceLine, referencePoints, _cachedCurve);
    }

    internal double? ComputeLength(Line3D? line, IReadOnlyList<Point3D?> allPoints, CachedValue<InterpolatingCurve3D?> cachedCurve)
    {
        if (line == null) return null;

        return ComputationMethod switch
        {
            BendLineComputationMethod.EndPoints => line.Value.Length,
            BendLineComputationMethod.LinearSegments => InterpolatingCurve3D.TryGetSegmentsLength(allPoints),
            BendLineComputationMethod.SmoothCurve => cachedCurve.Value?.GetArcLength(1e-8),
            _ => throw new ArgumentOutOfRangeException(nameof(ComputationMethod))
        };
    }

    private InterpolatingCurve3D? CreateNaturalCurve()
    {
        var referencePoints = GetAllReferencePoints();

        // Parabolic interpolation through all points; if the curve cannot be built null is
        // cached.
        return InterpolatingCurve3D.TryCreate(InterpolatingCurveType.Parabolas, referencePoints);
    }

    private double? ComputeReferenceMaxDeflection()
    {
        return ComputeMaxDeflection(ReferenceLine, ReferenceInnerPoints, _cachedCurve);
    }

    internal double? ComputeMaxDeflection(Line3D? line, IReadOnlyList<Point3D?> innerPoints, CachedValue<InterpolatingCurve3D?> cachedCurve)
    {
        if (line == null)
        {
            return null;
        }
        else if (ComputationMethod == BendLineComputationMethod.SmoothCurve)
        {
            // Searches the curve parameter of the point farthest from the chord, with a tolerance
            // of 1e-8 and at most 1000 iterations.
            var t = cachedCurve.Value?.TryGetMaxDistantPointT(line.Value, 1e-8, 1000);
            if (t == null || cachedCurve.Value == null)
            {
                return null;
            }

            var maxDeflected = cachedCurve.Value.Eval(t.Value);
            double result = line.Value.GetDistanceToPoint(maxDeflected);
            return result;
        }
        else
        {
            // LinearSegments or EndPoints.
            return innerPoints.Max(pt =>
            {
                return pt != null
                    ? line.Value.GetDistanceToPoint(pt.Value)
                    : null;
            });
        }
    }
}
