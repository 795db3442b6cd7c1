/*
 * Tracks a net probe: one possibly-null position per reference point of a ComputedNetProbe. Strain
 * and displacement data are recomputed from those positions on every update. Min, max and average
 * strain and delta-length values are computed lazily and cached per value type until
 * ResetCachedProperties clears them. Display points are built lazily by mapping tracked points
 * through MotionRemover. They are dropped on each update and rebuilt on the next read. Deep
 * cloning copies the positions, the strain and displacement data, and any cached values into a
 * fresh instance made from the same reference probe.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privenex.Domain.Methods;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Probes.ComputedReference;
using Privenex.Domain.Probes.Reference;
using Privenex.Domain.Probes.Services;
using GalriNor.Types.Geometry;
using GalriNor.Types.Utilities;
using Utils.Common;
using ComputedValue = Privenex.Domain.Methods.Values.ComputedValue;

namespace Privenex.Domain.Probes
{
  internal class TrackedNetProbe : TrackedProbe, IComputedNetProbe
  {
    private readonly NetProbeStrainData _strainData;
    private readonly NetProbeDisplacementData _displacementData;
    /// <summary>
    /// Holds one lazy entry per value type that NetProbe.NetProbeValueTypes returns. The keys are
    /// fixed at construction, so asking for any other type makes the indexer throw
    /// KeyNotFoundException.
    /// </summary>
    private readonly IDictionary<ComputedValueType, CachedValue<double?>> _cachedComputedValues;
    private readonly ComputedNetProbe _referenceNetProbe;
    /// <summary>
    /// The length is fixed at the reference point count. A null entry means that point has no
    /// tracked position.
    /// </summary>
    private readonly Point3D?[] _trackedPoints;
    private TrackedNetProbe _previous;
    /// <summary>
    /// Null until GetDisplayPoints builds it, and reset to null on every position update.
    /// </summary>
    private Point3D?[] _displayPoints;


    public TrackedNetProbe(ComputedNetProbe probe, UnifiedMinMaxValueProvider unifiedMinMaxValueProvider)
      : base(probe)
    {
      _referenceNetProbe = probe;
      // UpdatePositionsImpl requires its input to have exactly this many points.
      int numReferencePoints = probe.GetReferencePointCount(false);
      _trackedPoints = new Point3D?[numReferencePoints];
      _strainData = new NetProbeStrainData(unifiedMinMaxValueProvider, probe);
      _displacementData = new NetProbeDisplacementData(unifiedMinMaxValueProvider, probe);
      // Must come after _referenceNetProbe is assigned, because building the dictionary reads
      // StrainValuesSupported from it.
      _cachedComputedValues = CreateCachedValuesDictionary();
      UnifiedMinMaxValueProvider = unifiedMinMaxValueProvider;
    }


    IDictionary<ComputedValueType, CachedValue<double?>> CreateCachedValuesDictionary()
    {
      var dictionary = new Dictionary<ComputedValueType, CachedValue<double?>>();
      foreach (var valueType in NetProbe.NetProbeValueTypes(_referenceNetProbe.StrainValuesSupported))
      {
        // Each lambda captures its own valueType and runs only on the first read of Value after a
        // reset.
        dictionary[valueType] = new CachedValue<double?>(() => ComputeValue(valueType));
      }

      return dictionary;
    }


    public IReadOnlyList<Point3D?> ReferencePoints => _referenceNetProbe.ReferencePoints;

    public IReadOnlyList<Point3D?> TrackedPoints => _trackedPoints;

    public IReadOnlyList<double?> SegmentStrainValues => _strainData.Values;

    public UnifiedMinMaxValueProvider UnifiedMinMaxValueProvider { get; }

    public override TrackedProbe Previous
    {
      get => _previous;
      set
      {
        // Accepts null or another TrackedNetProbe; any other subtype is rejected.
        if (value is not null && !(value is TrackedNetProbe))
        {
          throw new ArgumentException("TrackedNetProbe expected.");
        }

        _previous = (TrackedNetProbe)value;
      }
    }


    protected override void DeepCloneFields(TrackedProbe deepClone)
    {
      base.DeepCloneFields(deepClone);
      TrackedNetProbe probeClone = (TrackedNetProbe)deepClone;
      // The clone's array was sized from the same reference probe, so both arrays have the same
      // length.
      Array.Copy(_trackedPoints, probeClone._trackedPoints, _trackedPoints.Length);
      _strainData.CloneFields(probeClone._strainData);
      _displacementData.CloneFields(probeClone._displacementData);
      foreach (var pair in _cachedComputedValues)
      {
        // Relies on the clone having the same value-type keys; a missing key would throw
        // KeyNotFoundException.
        probeClone._cachedComputedValues[pair.Key].SetValueIfCached(pair.Value);
      }
    }


    protected override TrackedProbe CreateNewInstance()
    {
      return new TrackedNetProbe(_referenceNetProbe, UnifiedMinMaxValueProvider);
    }


    /// <summary>
    /// After this call, the next read of each value recomputes it from the current strain data.
    /// UpdatePositionsImpl itself does not clear these caches.
    /// </summary>
    protected internal override void ResetCachedProperties()
    {
      foreach (var comp in _cachedComputedValues.Values)
      {
        comp.Reset();
      }
    }


    protected override int UpdatePositionsImpl(IReadOnlyList<Point3D?> trackedPositions,
      bool areComputationalObjectsCreated, bool arePositionsImported)
    {
      if (_trackedPoints.Length != trackedPositions.Count)
      {
        throw new ArgumentException("Number of reference points and provided array length must be the same.");
      }

      for (int i = 0; i < _trackedPoints.Length; i++)
      {
        _trackedPoints[i] = trackedPositions[i];
      }

      // Cleared before recomputing so that GetDisplayPoints rebuilds from the new positions rather
      // than returning stale ones.
      _displayPoints = null;
      _strainData.Compute(_trackedPoints);
      _displacementData.Compute(_trackedPoints);

      return _trackedPoints.Length;
    }


    protected internal override int UpdateTrackerPoints(
      IList<Point3D?> movedPoints,
      IList<Point3D?> resetPoints,
      ICollection<int> clearIndexes)
    {
      // Returns the point count and leaves all three collections untouched.
      return _trackedPoints.Length;
    }


    protected override void CommitLastUpdateImpl()
    {
    }


    public IReadOnlyList<Point3D?> GetDisplayPoints()
    {
      // Without a MotionRemover, the raw tracked points are returned. If every tracked point is
      // null, nothing is cached, and this check runs again on the next call.
      if (MotionRemover is not null && _displayPoints is null)
      {
        if (TrackedPoints.Any(pt => pt.HasValue))
        {
          _displayPoints = TrackedPoints.ConvertAllToArray(pt => MotionRemover.InverseTransform(pt));
        }
      }

      return _displayPoints ?? TrackedPoints;
    }


    public Range2D GetValueRange(MapScaleRangeType scaleType)
    {
      // Only None, Strain and Displacement yield a range. The other known segment types throw
      // NotSupportedException, and unknown values throw ArgumentOutOfRangeException.
      return _referenceNetProbe.ColoredEdgeValueType switch
        {
          ColoredSegmentValueType.None => MapScaleModifier.GetDefaultZeroBasedMinimalRange(),
          ColoredSegmentValueType.Strain => _strainData.GetValueRange(scaleType),
          ColoredSegmentValueType.Displacement => _displacementData.GetValueRange(scaleType),
          ColoredSegmentValueType.Deflection
            => throw new NotSupportedException("This value is not supported."),
          ColoredSegmentValueType.CurvatureXy => throw new NotSupportedException("This value is not supported."),
          ColoredSegmentValueType.CurvatureXz => throw new NotSupportedException("This value is not supported."),
          ColoredSegmentValueType.CurvatureYz => throw new NotSupportedException("This value is not supported."),
          ColoredSegmentValueType.RadiusXy => throw new NotSupportedException("This value is not supported."),
          ColoredSegmentValueType.RadiusXz => throw new NotSupportedException("This value is not supported."),
          ColoredSegmentValueType.RadiusYz => throw new NotSupportedException("This value is not supported."),
          ColoredSegmentValueType.AbsoluteRadiusXy => throw new NotSupportedException("This value is not supported."),
          ColoredSegmentValueType.AbsoluteRadiusXz => throw new NotSupportedException("This value is not supported."),
          ColoredSegmentValueType.AbsoluteRadiusYz => throw new NotSupportedException("This value is not supported."),
          _ => throw new ArgumentOutOfRangeException(nameof(_referenceNetProbe.ColoredEdgeValueType)),
        };
    }


    public IReadOnlyList<(double? Left, double? Right)> GetEdgeValues()
    {
      // Strain gives the same value for both ends of an edge, while None returns null rather than
      // an empty list. Every other type throws here, including the ones GetValueRange rejects with
      // NotSupportedException.
      return _referenceNetProbe.ColoredEdgeValueType switch
        {
          ColoredSegmentValueType.None => null,
          ColoredSegmentValueType.Strain => _strainData.Values.Select(item => (item, item)).ToList(),
          ColoredSegmentValueType.Displacement => _displacementData.EdgeDisplacements,
          _ => throw new ArgumentOutOfRangeException(nameof(_referenceNetProbe.ColoredEdgeValueType)),
        };
    }


    public override IEnumerable<Point3D?> EnumerateRawPositions()
    {
      return GetDisplayPoints();
    }


    public override ComputedValue GetCurrentValue(ComputedValueType valueType, bool ignoreAveraging)
    {
      double? netProbeValue = GetCurrentNetProbeValueInternal(valueType);
      // The result is never marked as averaged.
      return new ComputedValue { IsAveraged = false, Value = netProbeValue };
    }


    double? GetCurrentNetProbeValueInternal(ComputedValueType valueType)
    {
      return _cachedComputedValues[valueType].Value;
    }


    private double? ComputeValue(ComputedValueType valueType)
    {
      // LINQ Min, Max and Average over nullable doubles skip nulls and return null when no value
      // is present. For example, strains {null, 1, 3} give min 1, max 3 and average 2. Types
      // outside these six, such as the frequency types, throw.
      return valueType switch
        {
          ComputedValueType.MinStrainPercent => _strainData.Values.Min(),
          ComputedValueType.MaxStrainPercent => _strainData.Values.Max(),
          ComputedValueType.AverageStrainPercent => _strainData.Values.Average(),
          ComputedValueType.MinDeltaLength => _strainData.DeltaLengths.Min(),
          ComputedValueType.MaxDeltaLength => _strainData.DeltaLengths.Max(),
          ComputedValueType.AverageDeltaLength => _strainData.DeltaLengths.Average(),
          _ => throw new ArgumentOutOfRangeException(nameof(valueType), valueType,
            $"Computed value type {valueType} not supported for {nameof(TrackedNetProbe)}."),
        };
    }
  }
}
