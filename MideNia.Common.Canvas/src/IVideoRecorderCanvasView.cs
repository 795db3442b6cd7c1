using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Measurement.Dtos;

namespace MideNia.Common.Canvas
{
    /// <summary>
    /// A canvas view that can also record what it shows into a video.
    /// </summary>
    public interface IVideoRecorderCanvasView : IImageCanvasView
    {
        Task WaitUntilCanvasVisibleAsync(CancellationToken cancellationToken);
        void StartVideoRecording(string filePath, int framesPerSecond, VideoEncoderDto encoder, string codec);
        void CaptureImageToVideo();
        void StopVideoRecording();
    }
}
