/*
 * Keeps only the samples within HistoryLengthSec of the newest one, in two queues that drop the
 * oldest entries as new ones arrive. A window is offered only after at least one sample has been
 * dropped. Retrieval always covers the whole queue.
 */
using System;
using System.Collections.Generic;
using GalriNor.Types.Geometry;
using GalriNor.Types.Utilities;

namespace Privenex.Domain.Probes
{
  internal class TruncatedTrackedPointProbeDataHistory : TrackedPointProbeDataHistoryBase
  {
    private readonly Queue<double> _timestamps = new();
    private readonly Queue<Point3D> _points = new();
    /// <summary>
    /// Becomes true the first time a sample falls out of the window, which means the queue spans
    /// the full history length.
    /// </summary>
    private bool _isReady;


    public TruncatedTrackedPointProbeDataHistory(double historyLengthSec) : base(historyLengthSec)
    {
    }


    private IntegerRange FullRange => new(0, Count - 1);


    internal override IReadOnlyCollection<double> GetTimestamps() => _timestamps;

    internal override IReadOnlyCollection<Point3D> GetPoints() => _points;


    protected override void AddPoint(double timestampSec, Point3D pt)
    {
      _points.Enqueue(pt);
      _timestamps.Enqueue(timestampSec);
      // The sample just enqueued is always inside its own window because HistoryLengthSec is
      // positive, so Peek never runs on an empty queue. For example, with length 2 and times 0, 1,
      // 2, 3, adding 3 drops 0 and leaves 1, 2, 3, since the boundary is kept.
      while (IsDirectionReversed == true ? _timestamps.Peek() > timestampSec + HistoryLengthSec : _timestamps.Peek() < timestampSec - HistoryLengthSec)
      {
        _points.Dequeue();
        _timestamps.Dequeue();
        _isReady = true;
      }
    }


    public override (Range2D TimeRange, T[] Samples) GetHistory<T>(
      IntegerRange iRange,
      int requiredNumSamples,
      Func<Point3D, T> selector)
    {
      if (iRange == EmptyRange)
      {
        return (Range2D.Empty, Array.Empty<T>());
      }

      // Only a range equal to FullRange is accepted. Its bounds are not used afterwards, because
      // every queued point is copied.
      if (iRange != FullRange)
      {
        throw new ArgumentException("This type of history only supports a full range for value retrieval.",
          nameof(iRange));
      }

      double timestampStart = _timestamps.Peek();
      // LastTimestamp equals the newest queued timestamp, because the base class sets it before
      // storing a point.
      var timeRange = new Range2D(timestampStart, LastTimestamp);
      // As in the full history, slots beyond the queued points keep default(T).
      var samples = new T[Math.Max(requiredNumSamples, _points.Count)];
      int nextIndex = 0;
      foreach (var pt in _points)
      {
        samples[nextIndex++] = selector(pt);
      }

      return (timeRange, samples);
    }


    public override IntegerRange GetRange(double timestampSec)
    {
      // Until the window has filled once, there is nothing to return, whatever timestampSec is.
      if (!_isReady)
      {
        return EmptyRange;
      }

      return FullRange;
    }
  }
}
