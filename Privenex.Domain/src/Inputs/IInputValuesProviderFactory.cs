using Privenex.Domain.Computation;
using Privenex.Domain.Methods.Values;
using System.Collections.Generic;

namespace Privenex.Domain.Inputs
{
	/// <summary>
	/// A factory of IInputValuesProvider.
	/// </summary>
	public interface IInputValuesProviderFactory
	{
		/// <summary>
		/// Tries to create values provider.
		/// </summary>
		IInputValuesProvider TryCreate(IReadOnlyCollection<ComputedValueConfig> inputValueConfigs);

		/// <summary>
		/// Tries to create values provider for post-processing and optimization. Uses given inputValuesFilePath instead of the default one or one defined by inputValueTypes.
		/// </summary>
		IInputValuesProvider TryCreate(MeasurementMode mode, IReadOnlyCollection<ComputedValueConfig> inputValueConfigs, IReadOnlyCollection<ProbeValueId> inputValueTypes, string inputValuesFilePath);
		/// <summary>
		/// Tries to create values provider for post-processing and optimization. Uses given inputValuesFilePath instead of the default one or one defined by inputValueTypes.
		/// </summary>
		IInputValuesProvider TryCreate(IReadOnlyCollection<ProbeValueId> inputValueTypes, string inputValuesFilePath);
	}
}
