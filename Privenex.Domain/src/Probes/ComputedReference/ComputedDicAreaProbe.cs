/*
 * Keeps a working copy of a DIC area probe's reference points and builds tensor and edge computers
 * over them. Points are copied in and out one for one by index, and AdjustReference never changes
 * them. Both factory methods receive the points as they stand when called, so a computer created
 * after UpdateReferencePointsFrom sees the updated points. The map-value ranges and the scale
 * modifier hold global display state next to the points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privenex.Domain.Computation;
using Privenex.Domain.Methods.ValueConverters;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Probes.Reference;
using Privenex.Domain.Probes.Services;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Common.Deformations;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using MoreLinq;

namespace Privenex.Domain.Probes.ComputedReference;

public class ComputedDicAreaProbe : ComputedReferenceProbe
{
    private readonly DicAreaProbe _probe;

    /// <summary>
    /// Starts empty; each map value type can map to a range, or to null.
    /// </summary>
    public Dictionary<MapValueType, Range2D?> GlobalMinMaxMapValues { get; } = [];

    internal MapScaleModifier GlobalMapScaleModifier { get; set; } = new();

    public IReadOnlyList<Point3D?> ReferencePoints => _referencePoints;
    private readonly Point3D?[] _referencePoints;

    public ComputedDicAreaProbe(DicAreaProbe probe) : base(probe)
    {
        _probe = probe ?? throw new ArgumentNullException(nameof(probe));

        // Nullable entries allow individual points to be cleared through
        // UpdateReferencePointsFrom.
        _referencePoints = probe.ReferencePoints.Cast<Point3D?>().ToArray();

    }
    public MapValueType MapValueType => _probe.MapValueType;
    public bool StrainValuesSupported => _probe.StrainValuesSupported;

    internal override int CopyReferencePointsTo(IList<Point3D?> referencePoints)
    {
        if (this.GetReferencePointCount() != referencePoints.Count)
        {
            throw new ArgumentException("Number of reference points and provided array length must be the same.");
        }

        // The loop runs over the caller's list, whose length the check above has matched to this
        // probe's point count.
        for (int i = 0; i < referencePoints.Count; i++)
        {
            referencePoints[i] = _referencePoints[i];
        }

        return referencePoints.Count;
    }

    internal override int UpdateReferencePointsFrom(IReadOnlyList<Point3D?> referencePoints)
    {
        if (this.GetReferencePointCount() != referencePoints.Count)
        {
            throw new ArgumentException("Number of reference points and provided array length must be the same.");
        }

        for (int i = 0; i < _referencePoints.Length; i++)
        {
            _referencePoints[i] = referencePoints[i];
        }

        return _referencePoints.Length;
    }

    internal override bool AdjustReference(IDisplayCoordinatesMapper calibration,
        IValueConverter valueConverter,
        ISpecimenAiDetectionService aiDetectionService,
        IReadOnlyList<CameraImageB> referenceCameraImages,
        IReadOnlyList<CameraModel> cameraModels,
        IReadOnlyList<Rectangle2I> cameraRoIs)
    {
        // This probe type has no automatic detection, so the reference is never adjusted.
        return false;
    }

    internal TensorComputer CreateAreaDeformationComputer(IValueConverter valueConverter)
    {
        // The averaging point count sets the surface point count, and the plane direction comes
        // from the converter's direction towards the camera. 2D tensors are computed only when the
        // probe is not 3D.
        var options = new TensorComputerOptions
        {
            Tensor = _probe.TensorType,
            FillHoles = _probe.AreGapsFilled,
            Regression = _probe.RegressionType,
            SurfaceOptions =
            {
                PointCount = _probe.AveragingPointCount,
                PreferredPlaneDirection = valueConverter.TowardsCameraDirection
            },
            Tensors2DComputed = !Is3D
        };

        return new TensorComputer(_referencePoints, options, valueConverter.ThreadCount);
    }

    internal AreaEdgeComputer CreateAreaEdgeComputer()
    {
        // Pairs the mesh triangles from the wrapped probe with the current reference points.
        return new AreaEdgeComputer(_probe.Mesh.Triangles, _referencePoints);
    }
}
