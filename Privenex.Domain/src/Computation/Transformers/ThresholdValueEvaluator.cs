/*
 * Reports whether a value meets a fixed threshold under the chosen condition, lower-or-equal or
 * greater-or-equal. The None condition never triggers.
 */
using Privenex.Domain.Methods.Values;
using System;

namespace Privenex.Domain.Computation.Transformers
{
	internal class ThresholdValueEvaluator
	{
		private readonly double _thresholdValue;
		private readonly ThresholdConditionType _thresholdCondition;

		public ThresholdValueEvaluator(double thresholdValue, ThresholdConditionType thresholdCondition)
		{
			_thresholdValue = thresholdValue;
			_thresholdCondition = thresholdCondition;
		}

		public bool Evaluate(double? inputValue)
		{
			// A null value never triggers, whatever the condition.
			if (inputValue == null)
				return false;

			bool isTriggered;
			switch (_thresholdCondition)
			{
				case ThresholdConditionType.None:
					isTriggered = false;
					break;
				case ThresholdConditionType.LowerOrEqual:
					// Both bounds are inclusive: with threshold 5, an input of exactly 5 triggers
					// under either condition.
					isTriggered = inputValue.Value <= _thresholdValue;
					break;
				case ThresholdConditionType.GreaterOrEqual:
					isTriggered = inputValue.Value >= _thresholdValue; 
					break;
				default:
					// Any condition value other than the three handled ones throws.
					throw new ArgumentOutOfRangeException(nameof(_thresholdCondition));
			}
			return isTriggered;
		}
	}
}
