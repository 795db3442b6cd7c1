using Privenex.Domain.Devices.Channels;
using System.Collections.Generic;

namespace Privenex.Domain.Devices
{
	/// <summary>
	/// Device with incremental output capabilities - absolute and relative output.
	/// </summary>
	public interface IIncrementalOutputDevice: IOutputDevice
	{
		/// <summary>
		/// Absolute incremental channels.
		/// </summary>
		IReadOnlyCollection<IIncrementalOutputChannel> IncrementalChannels { get; }
	}
}
