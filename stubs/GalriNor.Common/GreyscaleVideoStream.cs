// Stand-in for GalriNor.Common, which no registry here serves: writes 8-bit grey images as the frames of a video file, handed on to OpenCvSharp's VideoWriter (the codecs are those its video back end offers here).
using System;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using OpenCvSharp;

namespace GalriNor.Common.Utilities
{
    public sealed class GreyscaleVideoStream : IDisposable
    {
        private readonly VideoWriter _writer;
        private readonly Size2I _resolution;

        private GreyscaleVideoStream(VideoWriter writer, Size2I resolution)
        {
            _writer = writer;
            _resolution = resolution;
        }

        /// <summary>Opens the file for the FourCC (null or "\0\0\0\0": uncompressed); a codec the back end lacks throws NotSupportedException.</summary>
        public static GreyscaleVideoStream CreateToFile(string filePath, string fourCc, Size2I resolution, int fps)
        {
            int code = fourCc == null || fourCc.Trim('\0').Length == 0 ? 0 : FourCC.FromString(fourCc.PadRight(4));
            var writer = new VideoWriter(filePath, code, fps, new OpenCvSharp.Size(resolution.Width, resolution.Height), false);
            if (!writer.IsOpened())
            {
                writer.Dispose();
                throw new NotSupportedException($"Codec '{fourCc}' cannot write '{filePath}'.");
            }
            return new GreyscaleVideoStream(writer, resolution);
        }

        public void WriteNextImage(ImageB image)
        {
            if (image.Width != _resolution.Width || image.Height != _resolution.Height)
                throw new ArgumentException("The image size differs from the video's.", nameof(image));
            using var copy = image.ToDeepCopy();
            using var mat = Mat.FromPixelData(copy.Height, copy.Width, MatType.CV_8UC1, copy.GetData());
            _writer.Write(mat);
        }

        public void Dispose() => _writer.Dispose();
    }
}
