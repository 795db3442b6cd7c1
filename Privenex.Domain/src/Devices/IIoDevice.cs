using Privenex.Domain.Devices.Channels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Privenex.Domain.Devices
{
	/// <summary>
	/// Common methods of IO devices.
	/// </summary>
	/// <typeparam name="TConfiguration"></typeparam>
	/// <typeparam name="TChannel"></typeparam>
	public interface IIoDevice<in TConfiguration, out TChannel> 
		where TConfiguration: IDeviceConfiguration
		where TChannel: IDeviceChannel
	{
		/// <summary>
		/// Name of the device.
		/// </summary>
		string Name { get; }

		/// <summary>
		/// Device accesses the hardware.
		/// </summary>
		bool IsRunning { get; }

		/// <summary>
		/// Device channels.
		/// </summary>
		IReadOnlyCollection<TChannel> Channels { get; }

		/// <summary>
		/// Enables verbose logging.
		/// </summary>
		/// <param name="isVerbose"></param>
		void SetVerboseLogging(bool isVerbose);

		/// <summary>
		/// Starts inputs.
		/// </summary>
		/// <param name="configuration"></param>
		Task StartAsync(TConfiguration configuration);

		/// <summary>
		/// Stops inputs.
		/// </summary>
		Task StopAsync();

		/// <summary>
		/// Notifies when notification occurs.
		/// </summary>
		event EventHandler<DeviceNotificationEventArgs> NotificationOccurred;
	}

	/// <summary>
	/// Type of notification.
	/// </summary>
	public enum NotificationType
	{
		/// <summary>
		/// Information not normally displayed.
		/// </summary>
		Info = 0,
		/// <summary>
		/// Warning notification.
		/// </summary>
		Warning = 1,
		/// <summary>
		/// Error notification.
		/// </summary>
		Error = 2
	}
}
