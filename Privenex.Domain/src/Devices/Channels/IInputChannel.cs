namespace Privenex.Domain.Devices.Channels
{
	/// <summary>
	/// Input channel.
	/// </summary>
	public interface IInputChannel: IDeviceChannel
	{
		/// <summary>
		/// Default description of the input by its limit, resolution or scale range.
		/// </summary>
		string DefaultDescription { get; }

		/// <summary>
		/// Default unit of the input.
		/// </summary>
		string DefaultUnit { get; }

		/// <summary>
		/// Last value of the input.
		/// </summary>
		double? LastValue { get; }
	}
}
