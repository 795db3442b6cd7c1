using CameraLibrary.Common.ImageSource.PlayerRecorder;

namespace Privenex.Domain.Cameras
{
	/// <summary>
	/// A factory for IImagePlayerRecorderSettings for playback / offline computation.
	/// </summary>
	public interface IOfflineImagePlayerRecorderSettingsFactory
	{
		/// <summary>
		/// Creates a new settings for linking / playback.
		/// </summary>
		/// <param name="workingDirectory"></param>
		/// <returns></returns>
		IImagePlayerRecorderSettings Create(string workingDirectory);
	}
}
