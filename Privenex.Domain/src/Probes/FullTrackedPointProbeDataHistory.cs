/*
 * Keeps every tracked point sample together with its timestamp in two parallel lists that are
 * never trimmed, so any window of past samples can be read back later. GetRange turns a timestamp
 * into an index window covering the last HistoryLengthSec seconds, and GetHistory copies the
 * points in such a window through a selector.
 */
using System;
using System.Collections.Generic;
using GalriNor.Types.Geometry;
using GalriNor.Types.Utilities;

namespace Privenex.Domain.Probes
{
  internal class FullTrackedPointProbeDataHistory : TrackedPointProbeDataHistoryBase
  {
    /// <summary>
    /// Index i here and in _points always refers to the same sample, because AddPoint appends to
    /// both lists.
    /// </summary>
    private readonly List<double> _timestamps = new();
    private readonly List<Point3D> _points = new();


    public FullTrackedPointProbeDataHistory(double historyLengthSec) : base(historyLengthSec)
    {
    }


    internal override IReadOnlyCollection<double> GetTimestamps() => _timestamps;

    internal override IReadOnlyCollection<Point3D> GetPoints() => _points;


    protected override void AddPoint(double timestampSec, Point3D pt)
    {
      _points.Add(pt);
      _timestamps.Add(timestampSec);
    }


    public override (Range2D TimeRange, T[] Samples) GetHistory<T>(
      IntegerRange iRange,
      int requiredNumSamples,
      Func<Point3D, T> selector)
    {
      // EmptyRange is default(IntegerRange), so the empty range GetRange returns is caught here.
      if (iRange == EmptyRange)
      {
        return (Range2D.Empty, Array.Empty<T>());
      }

      // The end index is exclusive, so the last sample sits at End - 1.
      var timeRange = new Range2D(_timestamps[iRange.Start], _timestamps[iRange.End - 1]);
      // The array can be longer than the window. For example, a window of 3 samples with
      // requiredNumSamples 8 gives 8 slots, and slots 3 to 7 keep default(T).
      var samples = new T[Math.Max(requiredNumSamples, iRange.Length)];
      for (int i = iRange.Start; i < iRange.End; i++)
      {
        samples[i - iRange.Start] = selector(_points[i]);
      }

      return (timeRange, samples);
    }


    public override IntegerRange GetRange(double timestampSec)
    {
      if (Count == 0)
      {
        return EmptyRange;
      }

      int rFrom;
      int rTo;
      // A null direction (fewer than two samples) takes the forward branch. In reverse, the window
      // runs from timestampSec + HistoryLengthSec down to timestampSec.
      if (IsDirectionReversed == true)
      {
        rFrom = _timestamps.GetLeftBracketIndexRev(timestampSec + HistoryLengthSec);
        rTo = _timestamps.GetLeftBracketIndexRev(timestampSec);
      }
      else
      {
        rFrom = _timestamps.GetLeftBracketIndex(timestampSec - HistoryLengthSec);
        rTo = _timestamps.GetLeftBracketIndex(timestampSec);
      }

      if (rFrom >= 0 && rTo >= 0)
      {
        // rTo is included in the window, so the exclusive end is rTo + 1.
        return new IntegerRange(rFrom, rTo + 1);
      }

      return EmptyRange;
    }
  }
}
