using Privenex.Domain.Devices.Channels;
using Privenex.Domain.Methods;
using Privenex.Domain.Methods.ValueConverters;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Probes;
using System.Collections.Generic;

namespace Privenex.Domain.Devices
{
	/// <summary>
	/// Device extended for TSM methods without outputs. The TSM outpus are virtual and shared between all devices.
	/// </summary>
	public interface IExtendedOutputDevice: IOutputDevice
	{
		/// <summary>
		/// Updates probes by method configuration.
		/// </summary>
		/// <param name="converter"></param>
		/// <param name="probes"></param>
		void UpdateProbes(IValueConverter converter, IReadOnlyCollection<IComputedProbe> probes);

		/// <summary>
		/// Updates extended values before existing TSM outputs, displaying the TSM results to the output device and updating the TSM output values.
		/// </summary>
		/// <param name="extendedValues">Value names (without probe id) and doubles * [field index].</param>
		void UpdateValues(IReadOnlyDictionary<string, double?[]> extendedValues);
		/// <summary>
		/// Resets values of all outputs.
		/// </summary>
		void ResetValues();
	}
}
