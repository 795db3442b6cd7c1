namespace Privenex.Domain.Devices.Channels
{
	/// <summary>
	/// Output channel.
	/// </summary>
	public interface IOutputChannel : IDeviceChannel
	{
		/// <summary>
		/// Last value of the output.
		/// </summary>
		double? LastValue { get; }

		/// <summary>
		/// Output channel enabled.
		/// </summary>
		bool Enabled { get; }

		/// <summary>
		/// Updates the value directly.
		/// </summary>
		/// <param name="value"></param>
		void UpdateValue(double? value);
	}
}
