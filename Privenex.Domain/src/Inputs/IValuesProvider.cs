using Privenex.Domain.Methods.Values;
using System;
using System.Collections.Generic;

namespace Privenex.Domain.Inputs
{
	/// <summary>
	/// Provider of values, such as temperature or pressure.
	/// </summary>
	public interface IValuesProvider : IDisposable
	{
		/// <summary>
		/// Updates last values provided by the provider.
		/// </summary>
		/// <param name="frameId"></param>
		/// <param name="valuesToUpdate"></param>
		void UpdateLastValues(long frameId, IDictionary<ProbeValueId, ComputedValue> valuesToUpdate);
	}
}
