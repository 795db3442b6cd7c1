namespace Privenex.Domain.Computation
{
	/// <summary>
	/// Probe detection algorithm options.
	/// </summary>
	public interface IProbeDetectionOptions
	{
		/// <summary>
		/// Does detection at start.
		/// </summary>
		bool DetectAtStart { get; set; }
	}
}
