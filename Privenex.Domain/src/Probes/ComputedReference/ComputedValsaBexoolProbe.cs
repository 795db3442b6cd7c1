/*
 * Keeps a fixed-length set of control points from the reference probe, plus two arrays of the same
 * length that AdjustReference fills. AdjustReference maps every reference point into a single
 * camera image and uses the first point's camera to build a ValsaBexoolComputer. The computer then
 * estimates positions from the pixel coordinates and fills the projected points. As a side effect,
 * AdjustReference leaves Calibration, Computer and SwapXy set on the instance. The copy and update
 * methods move control points in and out, and each needs a list whose length equals
 * GetReferencePointCount(false).
 */
using Privenex.Domain.Computation;
using Privenex.Domain.Methods.ValueConverters;
using Privenex.Domain.Probes.Reference;
using Privenex.Domain.Probes.Services;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;

namespace Privenex.Domain.Probes.ComputedReference;

/// <summary>
/// Represents a definition of a bridge tool probe (line segment) that defines an area of an image
/// to track (using a group of tracking points).
/// Provides additional details for computation based on the reference probe <see cref="ValsaBexoolProbe"/>
/// </summary>
public class ComputedValsaBexoolProbe : ComputedReferenceProbe
{
    private readonly ValsaBexoolProbe _probe;

    private readonly Point3D?[] _referencePoints;

    private readonly Point3D?[] _referenceEstimatedPoints;

    private readonly Point3D?[] _referenceProjectedPoints;

    public IReadOnlyList<Point3D?> ReferencePoints => _referencePoints;

    internal IReadOnlyList<Point3D?> ReferenceEstimatedPoints => _referenceEstimatedPoints;

    internal IReadOnlyList<Point3D?> ReferenceProjectedPoints => _referenceProjectedPoints;

    internal bool SwapXy { get; set; }

    /// <summary>
    /// Creates a new instance of a probe on basis of a reference probe. The created instance is
    /// "computable" (i.e. all reference points have correct coordinates) if
    /// <see cref="AdjustReference"/> returns <strong>true</strong>.
    /// </summary>
    public ComputedValsaBexoolProbe(ValsaBexoolProbe probe)
        : base(probe)
    {
        _probe = probe ?? throw new ArgumentNullException(nameof(probe));

        // A nullable copy lets single points be cleared or replaced, and its length fixes the
        // point count for this instance.
        _referencePoints = probe.ControlPoints.Cast<Point3D?>().ToArray();

        // Both arrays start with every entry null and get values only when AdjustReference reaches
        // the estimation step and succeeds.
        _referenceEstimatedPoints = new Point3D?[probe.ControlPoints.Count];
        _referenceProjectedPoints = new Point3D?[probe.ControlPoints.Count];
    }

    internal int PrimaryPointIndex => _probe.PrimaryPointIndex;

    internal IDisplayCoordinatesMapper? Calibration { get; private set; }

    internal ValsaBexoolComputer? Computer { get; private set; }

    internal override bool AdjustReference(IDisplayCoordinatesMapper calibration, IValueConverter valueConverter,
        ISpecimenAiDetectionService? aiDetectionService, IReadOnlyList<CameraImageB>? referenceCameraImages,
        IReadOnlyList<CameraModel> cameraModels, IReadOnlyList<Rectangle2I> cameraRoIs)
    {
        if (cameraModels == null) throw new ArgumentNullException(nameof(cameraModels));
        if (cameraRoIs == null) throw new ArgumentNullException(nameof(cameraRoIs));

        // Validação dos pontos.
        if (_referencePoints.Any(item => item == null))
        {
            return false;
        }

        // The null check above ensures every item has a value at this point.
        var cameraPoints = _referencePoints.Select(item => calibration.WorldToSingleImage(item!.Value)).ToList();

        if (cameraPoints.Any(item => item == null))
        {
            // Unlike a missing reference point, a point that maps to no camera is thrown as an
            // error instead of returning false.
            throw new InvalidOperationException("Logic error - some of the bridge tool reference points does not map to camera.");
        }

        // The first point's camera alone chooses the camera model and RoI used below.
        var cameraPoint = cameraPoints[0]!.Value;
        int cameraIndex = cameraPoint.CameraIndex;

        // Calibration and Computer are assigned before estimation runs, so they stay set even when
        // estimation fails and the method returns false.
        Calibration = calibration;

        Computer = new ValsaBexoolComputer(cameraModels[cameraIndex], cameraRoIs[cameraIndex], _probe.GammaAngleDeg);
        var estimationPoints = cameraPoints.Select(item => item!.Value.PointPx).ToArray();

        (Point3D[], double[], double, bool) estimationResult;

        try
        {
            // Any exception thrown during estimation is turned into a false result instead of
            // being passed on.
            estimationResult = Computer.EstimatePositions(estimationPoints, _probe.Width, _probe.Length, _probe.TryOptimize);
        }
        catch (Exception)
        {
            return false; // Computation invalid.
        }

        // Item4 is stored as SwapXy and passed on to ComputeDeformedPositions; this method never
        // reads Item2 or Item3.
        SwapXy = estimationResult.Item4;

        var estimatedPoints = estimationResult.Item1;

        for (int i = 0; i < estimatedPoints.Length; i++)
            _referenceEstimatedPoints[i] = estimatedPoints[i];

        // Fills _referenceProjectedPoints from the estimated points and the reference points,
        // passing null for both trailing arguments.
        Computer.ComputeDeformedPositions(calibration, _referenceEstimatedPoints, _referencePoints,
            _referenceProjectedPoints, estimationResult.Item4, null, null);

        return true;
    }

    internal override int CopyReferencePointsTo(IList<Point3D?> referencePoints)
    {
        // A list that is shorter or longer is rejected before anything is copied, so the caller's
        // list is never partly written.
        if (GetReferencePointCount(false) != referencePoints.Count)
        {
            throw new ArgumentException(@"Number of reference points and provided array length must be the same.");
        }

        for (int i = 0; i < referencePoints.Count; i++)
        {
            referencePoints[i] = _referencePoints[i];
        }

        return referencePoints.Count;
    }

    internal override int UpdateReferencePointsFrom(IReadOnlyList<Point3D?> referencePoints)
    {
        if (GetReferencePointCount(false) != referencePoints.Count)
        {
            throw new ArgumentException(@"Number of reference points and provided array length must be the same.");
        }

        for (int i = 0; i < _referencePoints.Length; i++)
        {
            // Only the control points are replaced; the estimated and projected arrays keep their
            // old values until AdjustReference runs again.
            _referencePoints[i] = referencePoints[i];
        }

        return _referencePoints.Length;
    }
}
