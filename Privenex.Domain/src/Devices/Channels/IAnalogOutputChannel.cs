namespace Privenex.Domain.Devices.Channels
{
	/// <summary>
	/// Analog output channel.
	/// </summary>
	public interface IAnalogOutputChannel : IOutputChannel
	{
		/// <summary>
		/// Minimal value of the output.
		/// </summary>
		decimal MinValue { get; set; }

		/// <summary>
		/// Maximal value of the output.
		/// </summary>
		decimal MaxValue { get; set; }
	}
}
