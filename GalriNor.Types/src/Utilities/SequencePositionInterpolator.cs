/*
 * Holds time and position samples in two parallel LimitedQueue instances and interpolates a 2D
 * position at a requested time. Add and Clear change both queues together, so the i-th time pairs
 * with the i-th position. GetPosition hands the times to the interpolation provider twice, first
 * with the X values and then with the Y values, one axis at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalriNor.Types.Geometry;
using JetBrains.Annotations;

namespace GalriNor.Types.Utilities
{
    /// <summary>
    /// Interpolates a sequence position using an <see cref="IInterpolationProvider"/> implementation.
    /// </summary>
    public class SequencePositionInterpolator
    {
        /// <summary>
        /// Does the numeric interpolation, and is called once per axis by GetPosition.
        /// </summary>
        private readonly IInterpolationProvider _interpolationProvider;
        private readonly LimitedQueue<double> _times;
        private readonly LimitedQueue<Point2D> _positions;

        /// <summary>
        /// The order/size of the interpolation. Can change over time.
        /// </summary>
        public int MaxOrder => _times.MaxCount;

        /// <summary>
        /// Creates an empty instance.
        /// </summary>
        /// <param name="maxOrder">The order/size of the interpolation. Can change over time</param>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public SequencePositionInterpolator(int maxOrder, IInterpolationProvider interpolationProvider)
        {
            // A zero or negative order is rejected before any queue is built.
            if (maxOrder <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(maxOrder));
            }

            _interpolationProvider = interpolationProvider ?? throw new ArgumentNullException(nameof(interpolationProvider));
            _times = new LimitedQueue<double>(maxOrder);
            _positions = new LimitedQueue<Point2D>(maxOrder);
        }

        public SequencePositionInterpolator(IEnumerable<double> times, IEnumerable<Point2D> positions, IInterpolationProvider interpolationProvider)
        {
            if (times == null)
            {
                throw new ArgumentNullException(nameof(times));
            }

            if (positions == null)
            {
                throw new ArgumentNullException(nameof(positions));
            }

            _interpolationProvider = interpolationProvider ?? throw new ArgumentNullException(nameof(interpolationProvider));
            _times = new LimitedQueue<double>(times);
            _positions = new LimitedQueue<Point2D>(positions);

            // The counts are compared only after both queues have been built from the inputs, so a
            // length mismatch is detected at that point and reported against positions.
            if (_times.Count != _positions.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(positions));
            }
        }

        public void Add(double time, Point2D position)
        {
            _times.Enqueue(time);
            _positions.Enqueue(position);
        }

        [Pure]
        public Point2D GetPosition(double time)
        {
            // The times are copied into a list once and reused for both axes.
            var toList = _times.ToList();
            var x = _interpolationProvider.InterpolateValue(toList, _positions.Select(v => v.X), time);
            var y = _interpolationProvider.InterpolateValue(toList, _positions.Select(v => v.Y), time);
            return new Point2D(x, y);
        }

        /// <summary>
        /// Replaces only the last queued position and leaves its time unchanged. When nothing has
        /// been added yet, it does nothing.
        /// </summary>
        public void SetLastPosition(Point2D position)
        {
            if (_positions.Count > 0)
            {
                _positions.SetLast(position);
            }
        }

        public void Clear()
        {
            _times.Clear();
            _positions.Clear();
        }
    }
}
