/*
 * Builds player/recorder settings for images in a given working directory.
 */
using CameraLibrary.Common.ImageSource.PlayerRecorder;

namespace Privenex.Domain.Cameras;

public interface IImagePlayerRecorderSettingsFactory
{
	IImagePlayerRecorderSettings Create(string workingDirectory);
}
