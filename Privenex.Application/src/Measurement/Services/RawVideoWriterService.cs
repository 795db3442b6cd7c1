/*
 * Exports recorded camera images as AVI video, one file per camera, and finds which candidate
 * FourCC codecs can actually open a video stream. GetSupportedCodecs tries every candidate on a
 * temporary file and caches the ones that work. SaveRecordToVideo checks the target directory, the
 * codec and the recording, and opens one greyscale stream per camera. It then resamples the
 * recording to the requested frame rate by writing, for each output frame time, the nearest
 * recorded image of every camera.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CameraLibrary.Common.ImageSource.RandomAccess;
using GalriNor.Common.Utilities;
using Privenex.Domain.Cameras;
using GalriNor.Types.Geometry;
using Utils.Wpf.Interfaces.Dialogs;

namespace Privenex.Application.Measurement.Services
{
    public class RawVideoWriterService : IRawVideoWriterService
    {
        /// <summary>
        /// Candidate FourCC codes. SaveRecordToVideo accepts only these or null, and
        /// GetSupportedCodecs narrows them to the ones whose stream creation succeeds.
        /// </summary>
        private static readonly IReadOnlyList<string> AllCodecs = new[]
        {
            "\0\0\0\0",
            "DIB",
            "IV50",
            "IV41",
            "H261",
            "PIM1",
            "IV32",
            "MP42",
            "MP43",
            "H263",
            "H264",
            "MPG4",
            "MSVC",
            "CVID",
            "XVID",
            "MJPG",
            "IYUB",
            "DIVX"
        };

        private static readonly string VideoFileExtension = ".avi";

        private readonly IRecordedImagesAccessorFactory _imagesAccessorFactory;
        private readonly IOfflineImagePlayerRecorderSettingsFactory _settingsFactory;
        private IReadOnlyList<string> _supportedCodecs;

        public RawVideoWriterService(IRecordedImagesAccessorFactory imagesAccessorFactory, IOfflineImagePlayerRecorderSettingsFactory settingsFactory)
        {
            _imagesAccessorFactory = imagesAccessorFactory;
            _settingsFactory = settingsFactory;
        }

        public IReadOnlyList<string> GetSupportedCodecs()
        {
            // The codec test runs once; later calls return the cached list.
            if (_supportedCodecs != null) return _supportedCodecs;

            var videoFilePath = Path.GetTempFileName();
            videoFilePath = Path.ChangeExtension(videoFilePath, VideoFileExtension);
            var resolution = new Size2I(1920, 1280);

            var supportedCodecs = new List<string>();

            foreach (var fourCc in AllCodecs)
            {
                try
                {
                    // A codec counts as supported if a 1920 by 1280, 30 fps stream can be created
                    // for it; any exception skips that codec.
                    using (var stream = GreyscaleVideoStream.CreateToFile(videoFilePath, fourCc, resolution, 30))
                    {
                        supportedCodecs.Add(fourCc);
                    }
                }
                catch (Exception)
                {
                    // Ignore.
                }
            }

            // The path was given the .avi extension, so this removes the test video; File.Delete
            // does not throw if no stream ever created the file.
            System.IO.File.Delete(videoFilePath);

            _supportedCodecs = supportedCodecs;
            return supportedCodecs;
        }

        public void SaveRecordToVideo(string videoFilePath,
            string workingDirectory,
            string fourCc,
            int cameraCount,
            int fps,
            CancellationToken cancellationToken,
            IProgressDialog progress)
        {
            var videoDir = Path.GetDirectoryName(videoFilePath);
            var baseFileName = Path.GetFileNameWithoutExtension(videoFilePath);

            if (!Directory.Exists(videoDir))
            {
                throw new ArgumentException(
                    "The specified directory was not found.",
                    nameof(videoFilePath));
            }

            // A null FourCC is passed on to stream creation. A non-null one must appear in the
            // candidate list, even if GetSupportedCodecs found it unsupported.
            if (fourCc != null && !AllCodecs.Contains(fourCc))
            {
                throw new ArgumentException(
                    "The specified FourCC represents none of the available codecs.",
                    nameof(fourCc));
            }

            var settings = _settingsFactory.Create(workingDirectory);
            var accessor = _imagesAccessorFactory.Create(cameraCount, settings);
            if (accessor.FramesCount == 0)
            {
                throw new ArgumentException("The specified directory does not contain any images.", nameof(workingDirectory));
            }

            var lastFrameInfo = accessor.GetImageInfo(accessor.FramesCount - 1);
            var fpsFrameTime = 1d / fps;
            // The output frame count follows the last image's timestamp. For example, at 25 fps
            // the frame time is 0.04 s, so a last timestamp of 4.0 s gives 100 frames.
            var framesTotal = (int)(lastFrameInfo.TimeStampSec / fpsFrameTime);

            var streams = new GreyscaleVideoStream[cameraCount];
            try
            {
                for (var cameraIndex = 0; cameraIndex < cameraCount; cameraIndex++)
                {
                    // Several cameras get an index suffix, so run.avi with two cameras becomes
                    // run_0.avi and run_1.avi, while a single camera writes run.avi. The extension
                    // of the given path is always replaced by .avi.
                    var cameraSuffix = (cameraCount > 1)
                        ? string.Format("_{0}", cameraIndex)
                        : string.Empty;
                    var videoCameraFile = string.Concat(Path.Combine(videoDir, baseFileName), cameraSuffix, VideoFileExtension);
                    if (File.Exists(videoCameraFile))
                    {
                        File.Delete(videoCameraFile);
                    }

                    var resolution = accessor.ResolutionsPx[cameraIndex];
                    streams[cameraIndex] = GreyscaleVideoStream.CreateToFile(
                        videoCameraFile,
                        fourCc,
                        resolution,
                        fps);
                }

                if (progress != null)
                {
                    progress.Min = 0;
                    progress.Max = framesTotal;
                }

                for (var frame = 0; frame < framesTotal; frame++)
                {
                    // Cancellation stops writing without an exception; the finally block still
                    // disposes every stream that was opened.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }

                    // Frame k maps to the recorded image nearest to k times the frame time, so
                    // recorded images may repeat or be skipped to match the output rate.
                    var imageIndex = accessor.GetNearestImageIndex(frame * fpsFrameTime);
                    using (var images = accessor.GetImages(imageIndex))
                    {
                        if (images == null)
                        {
                            throw new NullReferenceException("Image(s) not found.");
                        }

                        for (var cameraIndex = 0; cameraIndex < cameraCount; cameraIndex++)
                        {
                            streams[cameraIndex].WriteNextImage(images[cameraIndex].Image);
                        }

                        if (progress != null)
                        {
                            // Progress counts written frames and reaches framesTotal after the
                            // last one.
                            progress.Value = frame + 1;
                        }
                    }
                }
            }
            finally
            {
                for (var cameraIndex = 0; cameraIndex < cameraCount; cameraIndex++)
                {
                    // The null check covers streams that were never created because opening an
                    // earlier one threw.
                    streams[cameraIndex]?.Dispose();
                }
            }
        }
    }
}
