namespace Privenex.Domain.Devices.Channels
{
	/// <summary>
	/// Device channel.
	/// </summary>
	public interface IDeviceChannel
	{
		/// <summary>
		/// User name of the device. Commonly a probe name or device name.
		/// </summary>
		string Name { get; }

		/// <summary>
		/// Resets channel value.
		/// </summary>
		void ResetValue();
	}
}
