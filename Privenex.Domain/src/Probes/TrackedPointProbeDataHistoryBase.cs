/*
 * Defines the shared time-ordered buffer of tracked point samples, with concrete subclasses
 * deciding how samples are stored and windowed. The public AddPoint enforces that timestamps move
 * in one direction only, fixes that direction from the first two samples, and fills a missing
 * point with the last known one before handing a non-null point to the storage overload.
 * Subclasses read HistoryLengthSec and IsDirectionReversed to compute windows.
 */
using System;
using System.Collections.Generic;
using Privenex.Domain.Methods.Values;
using GalriNor.Types.Geometry;
using GalriNor.Types.Utilities;

namespace Privenex.Domain.Probes
{
  internal abstract class TrackedPointProbeDataHistoryBase
  {
    public static readonly IReadOnlyCollection<ComputedValueType> RelatedValueTypes =
    [
      ComputedValueType.FrequencyHz, ComputedValueType.FrequencyHzX, ComputedValueType.FrequencyHzY,
      ComputedValueType.FrequencyHzZ,
    ];

    /// <summary>
    /// Equal to default(IntegerRange). Subclasses return it for "no window" and compare against it.
    /// </summary>
    public static readonly IntegerRange EmptyRange = default;

    /// <summary>
    /// Holds the most recent non-null point, used to fill gaps.
    /// </summary>
    private Point3D _lastPoint;


    protected TrackedPointProbeDataHistoryBase(double historyLengthSec)
    {
      if (historyLengthSec <= 0)
      {
        throw new ArgumentOutOfRangeException(nameof(historyLengthSec));
      }

      HistoryLengthSec = historyLengthSec;
    }


    protected bool? IsDirectionReversed { get; private set; }

    protected double HistoryLengthSec { get; }

    protected double LastTimestamp { get; private set; }

    public int Count => GetTimestamps().Count;


    public void AddPoint(double timestampSec, Point3D? pt)
    {
      // With no samples yet, there is nothing to compare against, so the direction stays null.
      if (Count > 0)
      {
        // Direction is taken from the second sample against the first one and then stays fixed, so it
        // is only fixed once two samples exist.
        bool reversed = IsDirectionReversed ?? timestampSec < LastTimestamp;
        // Throws on a timestamp equal to the last one or moving against the fixed direction.
        if (!reversed && timestampSec <= LastTimestamp)
        {
          throw new InvalidOperationException(
            $"Timestamps must be monotone : {LastTimestamp:F3} < {timestampSec:F3}");
        }

        if (reversed && timestampSec >= LastTimestamp)
        {
          throw new InvalidOperationException(
            $"Timestamps must be monotone : {LastTimestamp:F3} > {timestampSec:F3}");
        }

        // Only set after both checks pass. For example, timestamps 10 then 9 fix reverse order,
        // and a later 9.5 then throws.
        IsDirectionReversed = reversed;
      }

      if (pt.HasValue)
      {
        _lastPoint = pt.Value;
      }

      // A null point before any sample is dropped entirely, leaving Count and LastTimestamp
      // unchanged.
      if (pt.HasValue)
      {
        // LastTimestamp is updated before storage, so subclasses see the new timestamp during
        // AddPoint.
        LastTimestamp = timestampSec;
        // Because the argument is a non-nullable Point3D, this call resolves to the abstract
        // storage overload, not back to this method.
        AddPoint(timestampSec, pt.Value);
      }
      else if (Count > 0)
      {
        LastTimestamp = timestampSec;
        // Repeats the last known position, so a gap appears as a stationary point.
        AddPoint(timestampSec, _lastPoint);
      }
    }


    internal abstract IReadOnlyCollection<double> GetTimestamps();

    internal abstract IReadOnlyCollection<Point3D> GetPoints();

    protected abstract void AddPoint(double timestampSec, Point3D pt);


    public abstract (Range2D TimeRange, T[] Samples) GetHistory<T>(IntegerRange iRange, int requiredNumSamples,
      Func<Point3D, T> selector);

    public abstract IntegerRange GetRange(double timestampSec);
  }
}
