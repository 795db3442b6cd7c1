namespace Privenex.Domain.Devices
{
	/// <summary>
	/// Mercury device for performance test.
	/// </summary>
	public interface IMercuryRtOutputDevice
	{
		/// <summary>
		/// Enables notifications, when the mercury device recieves probe/value data.
		/// </summary>
		void EnableValueNotifications();

		/// <summary>
		/// Enables notification about the measurement ended.
		/// </summary>
		void EnableStoppedNotification();

		/// <summary>
		/// Enables notification about the measurement loaded and initialized.
		/// </summary>
		void EnableLoadedNotification();
	}
}
