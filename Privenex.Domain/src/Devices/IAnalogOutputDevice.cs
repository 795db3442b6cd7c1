using Privenex.Domain.Devices.Channels;
using System.Collections.Generic;

namespace Privenex.Domain.Devices
{
	/// <summary>
	/// Analog output device. May output analog current/voltage signals.
	/// </summary>
	public interface IAnalogOutputDevice : IOutputDevice
	{
		/// <summary>
		/// Analog channels.
		/// </summary>
		IReadOnlyCollection<IAnalogOutputChannel> AnalogChannels { get; }

	}
}
