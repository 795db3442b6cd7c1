using Privenex.Domain.Devices.Channels;
using System;

namespace Privenex.Domain.Devices
{
	/// <summary>
	/// Output device. May output analog current/voltage or digital signals.
	/// </summary>
	public interface IOutputDevice : IIoDevice<IOutputConfiguration, IOutputChannel>, IDisposable
	{
		/// <summary>
		/// Description of the device.
		/// </summary>
		string Description { get; }
		/// <summary>
		/// Flushes outputs.
		/// </summary>
		void Flush();
	}
}
