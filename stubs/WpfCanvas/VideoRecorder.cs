// Stand-in for WpfCanvas, which no registry here serves: records what the canvas shows; with no video codec here, each captured frame is written as a numbered PNG beside the requested video file.
using System;
using System.IO;
using System.Windows.Media.Imaging;
using WpfCanvas.Common;

namespace WpfCanvas
{
    public class CanvasVideoRecorder
    {
        private readonly CanvasControl _canvas;
        private string _filePath;
        private int _frameIndex;

        public CanvasVideoRecorder(CanvasControl canvas) => _canvas = canvas;

        public bool IsRecording => _filePath != null;
        public int FramesPerSecond { get; private set; }
        public VideoEncoder Encoder { get; private set; }
        public string Codec { get; private set; }

        public void Start(string filePath, int framesPerSecond, VideoEncoder encoder, string codec)
        {
            if (IsRecording) throw new InvalidOperationException("A recording is already running.");
            _filePath = filePath ?? throw new ArgumentNullException(nameof(filePath));
            FramesPerSecond = framesPerSecond;
            Encoder = encoder;
            Codec = codec;
            _frameIndex = 0;
        }

        public void CaptureImage()
        {
            if (!IsRecording) throw new InvalidOperationException("No recording is running.");
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(_canvas.RenderDisplayedImage()));
            var framePath = Path.ChangeExtension(_filePath, null) + $"_{_frameIndex++:D6}.png";
            using var stream = File.Create(framePath);
            encoder.Save(stream);
        }

        public void Stop() => _filePath = null;
    }
}
