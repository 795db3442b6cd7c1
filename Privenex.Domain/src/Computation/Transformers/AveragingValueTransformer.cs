/*
 * Computes a moving average over a trailing time window. Timestamped samples are kept in a queue,
 * and those at or before the window start are dropped. An interval of zero turns averaging off,
 * and inputs are then returned unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Privenex.Domain.Computation.Transformers
{
	internal class AveragingValueTransformer
	{
		private readonly double _averagingInterval;
		readonly Queue<KeyValuePair<double, double>> _valueByTimestampQueue = new Queue<KeyValuePair<double, double>>();
		private double? _lastTimestamp;

		private bool IsAveragingEnabled => _averagingInterval > 0;

		public AveragingValueTransformer(double averagingInterval)
		{
			if (averagingInterval < 0)
				throw new ArgumentOutOfRangeException(nameof(averagingInterval));

			_averagingInterval = averagingInterval;
		}

		public double? Transform(double timestamp, double? inputValue)
		{
			// Timestamps must strictly increase even when averaging is off, because this check
			// runs before the enabled test.
			if (_lastTimestamp != null && timestamp <= _lastTimestamp.Value)
			{
				throw new ArgumentOutOfRangeException(nameof(timestamp), 
					$"Cannot transform value '{inputValue}' with timestamp {timestamp} " +
					$"because it is on or before {_lastTimestamp.Value}.");
			}
			_lastTimestamp = timestamp;

			if (!IsAveragingEnabled) return inputValue;

			// Null inputs are not queued, so they leave the average unchanged but still advance
			// the last timestamp.
			if (inputValue != null )
				_valueByTimestampQueue.Enqueue(new KeyValuePair<double, double>(timestamp, inputValue.Value));

			var startTime = timestamp - _averagingInterval;
			// Example with interval 2: samples at 1 and 2, then a call at 3 queues 3 and drops the
			// sample at 1, since 1 <= 3 − 2. The result is the mean of the samples at 2 and 3.
			while (_valueByTimestampQueue.Count > 0 && _valueByTimestampQueue.Peek().Key <= startTime)
				_valueByTimestampQueue.Dequeue();

			// Null is returned when the window holds no non-null sample.
			if (_valueByTimestampQueue.Count == 0) return null;

			return _valueByTimestampQueue.Sum(pair => pair.Value) / _valueByTimestampQueue.Count;;
		}
	}
}
