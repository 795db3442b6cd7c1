using Privenex.Domain.Methods;
using CameraLibrary.Common.ImageSource.PlayerRecorder;

namespace Privenex.Domain.Cameras
{
	/// <summary>
	/// A factory for IImagePlayerRecorderSettings for recording.
	/// </summary>
	public interface IRealtimeImagePlayerRecorderSettingsFactory
	{
		/// <summary>
		/// Creates a new settings for linking / playback.
		/// </summary>
		/// <param name="workingDirectory"></param>
		/// <param name="cameraManager"></param>
		/// <param name="realtimeMethod"></param>
		/// <returns></returns>
		IImagePlayerRecorderSettings Create(string workingDirectory, ICameraGroupManager cameraManager, RealtimeMethod realtimeMethod);
	}
}
