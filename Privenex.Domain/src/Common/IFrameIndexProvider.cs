namespace Privenex.Domain.Common
{
	/// <summary>
	/// Gives access to the image frame index.
	/// </summary>
	public interface IFrameIndexProvider
	{
		/// <summary>
		/// Frame index.
		/// </summary>
		int FrameIndex { get; }
	}
}
