using Privenex.Domain.Common;

namespace Privenex.Domain.Devices
{
	/// <summary>
	/// Input device configuration, which keeps which channel AD port and measuring type is if use
	/// and if run on application start.
	/// </summary>
	public interface IInputConfiguration : IDeviceConfiguration
	{
		/// <summary>
		/// Flag, which enables the channel to be active to process incomming signals.
		/// </summary>
		bool IsActive { get; set; }
	}
}
