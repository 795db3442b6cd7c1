namespace Privenex.Domain.Devices.Channels
{
	/// <summary>
	/// Incremental output channel.
	/// </summary>
	public interface IIncrementalOutputChannel: IOutputChannel
	{
		/// <summary>
		/// Size of one increment by one unit step.
		/// </summary>
		double IncrementSize { get; set; }
	}
}
