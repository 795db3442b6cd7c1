/*
 * Runs computed values through a per-key chain of averaging, taring and threshold evaluation, and
 * replaces each entry in the caller's dictionary with the result. The three stage dictionaries are
 * built once from the configuration maps. Transform uses a key's averager, tarer and evaluator
 * together, and ToggleTare switches a key's taring between calls. The averaging and taring stages
 * keep state per key, so the order of calls across frames matters.
 */
using Privenex.Domain.Methods.Values;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Privenex.Domain.Computation.Transformers
{
	internal class AggregateValuesTransformer<TKey> : IValuesTransformer<TKey> where TKey : IEquatable<TKey>
	{
		private readonly Dictionary<TKey, AveragingValueTransformer> _averagingTransformers;
		private readonly Dictionary<TKey, TaringValueTransformer> _taringTransformers;
		private readonly Dictionary<TKey, ThresholdValueEvaluator> _thresholdEvaluators;

		public AggregateValuesTransformer(
			IDictionary<TKey, double> averagingIntervalsByKey,
			IDictionary<TKey, (double tareValue, bool tareAtStart)> taringConfigByKey,
			IDictionary<TKey, (double thresholdValue, ThresholdConditionType thresholdCondition)> thresholdConfigByKey)
		{
			if (averagingIntervalsByKey == null) throw new ArgumentNullException(nameof(averagingIntervalsByKey));
			
			_averagingTransformers = averagingIntervalsByKey.ToDictionary(
				pair => pair.Key,
				pair => new AveragingValueTransformer(pair.Value));

			_taringTransformers = taringConfigByKey.ToDictionary(
				pair => pair.Key,
				pair => new TaringValueTransformer(pair.Value.tareValue, pair.Value.tareAtStart));

			_thresholdEvaluators = thresholdConfigByKey.ToDictionary(
				pair => pair.Key,
				pair => new ThresholdValueEvaluator(pair.Value.thresholdValue, pair.Value.thresholdCondition));
		}

		/// <summary>
		/// Throws KeyNotFoundException when the key has no taring configuration.
		/// </summary>
		public void ToggleTare(TKey valueKey)
		{
			_taringTransformers[valueKey].ToggleOnOff();
		}

		public void Transform(double timestamp, IDictionary<TKey, ComputedValue> valuesByKey)
		{
			if (valuesByKey == null) throw new ArgumentNullException(nameof(valuesByKey));

			// The keys are copied to an array because the loop assigns into valuesByKey while
			// iterating over it.
			foreach (var valueKey in valuesByKey.Keys.ToArray())
			{
				// Only keys with an averaging entry are processed, and other values pass through
				// untouched. A processed key is also looked up in the taring and threshold maps,
				// so all three maps must contain it.
				if (!_averagingTransformers.ContainsKey(valueKey)) continue;

				var inputValue = valuesByKey[valueKey];

				var averagedValue = _averagingTransformers[valueKey].Transform(timestamp, inputValue.Value);
				var taringTransform = _taringTransformers[valueKey];
				var taredValue = taringTransform.Transform( averagedValue);
				var thresholdEval = _thresholdEvaluators[valueKey];

				// IsAveraged and ErrorMessage carry over from the input. IsTared reflects the
				// tarer's state after it has handled this value.
				var outputValue = new ComputedValue
				{
					IsAveraged = inputValue.IsAveraged,
					IsTared = taringTransform.IsActive,
					IsTriggered = thresholdEval.Evaluate(taredValue),
					Value = taredValue,
					ErrorMessage = inputValue.ErrorMessage
				};

				valuesByKey[valueKey] = outputValue;
			}
		}
	}
}
