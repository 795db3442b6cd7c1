using Privenex.Domain.Devices.Channels;
using System;

namespace Privenex.Domain.Devices
{
	/// <summary>
	/// Input device. May recieve analog current/voltage or digital inputs.
	/// </summary>
	public interface IInputDevice : IIoDevice<IInputConfiguration, IInputChannel>, IDisposable
	{
		/// <summary>
		/// Analog input device.
		/// </summary>
		bool IsAnalog { get; }

		/// <summary>
		/// Reads all channels.
		/// </summary>
		void ReadChannels();
	}
}
