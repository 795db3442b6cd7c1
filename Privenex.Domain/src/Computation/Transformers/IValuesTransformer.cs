using Privenex.Domain.Methods.Values;
using System;
using System.Collections.Generic;

namespace Privenex.Domain.Computation.Transformers
{
	/// <summary>
	/// Transforms computation values.
	/// </summary>
	/// <typeparam name="TKey"></typeparam>
	public interface IValuesTransformer<TKey> where TKey: IEquatable<TKey>
	{
		/// <summary>
		/// Toggles tare for the given key.
		/// </summary>
		/// <param name="valueKey"></param>
		void ToggleTare(TKey valueKey);

		/// <summary>
		/// Transforms values. May set filtered value to null, if previous value is needed.
		/// </summary>
		/// <param name="timestamp">Seconds since the begin of measurement.</param>
		void Transform(double timestamp, IDictionary<TKey, ComputedValue> valuesByKey);
	}
}
