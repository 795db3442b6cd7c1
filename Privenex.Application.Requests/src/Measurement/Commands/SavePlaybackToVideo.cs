/*
 * Command with no result that writes the playback to a video file at the given path. The video is
 * encoded with a FourCC codec code at a whole-number frame rate, and the handler can report
 * progress to the supplied dialog.
 */
using MediatR;

using Utils.Wpf.Interfaces.Dialogs;

namespace Privenex.Application.Requests.Measurement.Commands;

public class SavePlaybackToVideo : IRequest
{
	public SavePlaybackToVideo(string videoFilePath, string fourCc, int framesPerSecond, IProgressDialog progress)
	{
		VideoFilePath = videoFilePath;
		FourCc = fourCc;
		FramesPerSecond = framesPerSecond;
		Progress = progress;
	}

	public string VideoFilePath { get; }
	public string FourCc { get; }
	public int FramesPerSecond { get; }
	public IProgressDialog Progress { get; }
}
