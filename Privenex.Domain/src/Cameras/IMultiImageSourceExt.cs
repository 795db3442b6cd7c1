using CameraLibrary.Common.ImageSource;

namespace Privenex.Domain.Cameras
{
	/// <summary>
	/// Extension of campatibility interface between cameras and computed.
	/// This extends the part suitable for computer listeners.
	/// </summary>
	public interface IMultiImageSourceExt : IMultiImageSource
	{
		/// <summary>
		/// Toggles a special mode necessary for computation methods in post-processing mode.
		/// Suppresses memory limit of queue, if computer listeners are no able to process the processing queue.
		/// </summary>
		/// <param name="unrestrictedModeEnabled"></param>
		void ToggleUnrestrictedRecordingMode(bool unrestrictedModeEnabled);
	}
}
