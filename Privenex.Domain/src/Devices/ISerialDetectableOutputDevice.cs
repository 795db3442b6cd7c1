using Privenex.Domain.Devices.Channels;

namespace Privenex.Domain.Devices
{
	/// <summary>
	/// IOutputDevice detectable by autodetect on COM port.
	/// </summary>
	public interface ISerialDetectableOutputDevice : IOutputDevice
	{
		/// <summary>
		/// Device connected via COM port (SerialConnection).
		/// </summary>
		bool IsConnectedViaComPort { get; }

		/// <summary>
		/// Gets the response with device name, time and data.
		/// </summary>
		/// <returns></returns>
		SerialDeviceInfo GetDeviceInfo();
	}
}
