using Privenex.Domain.Common;

namespace Privenex.Domain.Devices
{
	/// <summary>
	/// Output device configuration, which keeps which channel AD port and measuring type is if use
	/// and if run on application start.
	/// </summary>
	public interface IOutputConfiguration : IDeviceConfiguration
	{
		/// <summary>
		/// Flag informing, that the device should start on application startup.
		/// </summary>
		bool RunOnApplicationStart { get; set; }
	}
}
