// Stand-in for CameraLibrary, which no registry here serves: image sets of several cameras, the recording settings and the reader of recorded image sets (one PGM file per camera and frame).
using CameraLibrary.Common.ImageSource.PlayerRecorder;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;

namespace CameraLibrary.Common.ImageSource
{
    /// <summary>One image of each camera, taken together.</summary>
    public class MultiCameraImageEventArgs : EventArgs
    {
        public MultiCameraImageEventArgs(IReadOnlyList<CameraImageB> images, int groupId, double groupAbsoluteTimeStampSec, double groupRelativeTimeStampSec, bool isPlayback)
        {
            Images = images;
            GroupId = groupId;
            GroupAbsoluteTimeStampSec = groupAbsoluteTimeStampSec;
            GroupRelativeTimeStampSec = groupRelativeTimeStampSec;
            IsPlayback = isPlayback;
        }

        public IReadOnlyList<CameraImageB> Images { get; }
        public int GroupId { get; }
        public double GroupAbsoluteTimeStampSec { get; }
        public double GroupRelativeTimeStampSec { get; }
        public bool IsPlayback { get; }
    }

    public interface IMultiImageSource
    {
        event EventHandler<MultiCameraImageEventArgs> NewImage;
    }
}

namespace CameraLibrary.Common.ImageSource.PlayerRecorder
{
    public interface IImagePlayerRecorderSettings
    {
        string WorkingDirectoryPath { get; }
        double? RecordingFps { get; }
        int PreTriggerBufferSize { get; }
        int BufferSize { get; }
        string ImageFileMask { get; }
    }

    public class ImagePlayerRecorderSettings : IImagePlayerRecorderSettings
    {
        public ImagePlayerRecorderSettings(string recordedSourceDirPath, double? playbackTargetFps, int preBufferSize, int savingBufferSize, string recordedImageFileMask)
        {
            WorkingDirectoryPath = recordedSourceDirPath;
            RecordingFps = playbackTargetFps;
            PreTriggerBufferSize = preBufferSize;
            BufferSize = savingBufferSize;
            ImageFileMask = recordedImageFileMask;
        }

        public string WorkingDirectoryPath { get; }
        public double? RecordingFps { get; }
        public int PreTriggerBufferSize { get; }
        public int BufferSize { get; }
        public string ImageFileMask { get; }
    }

    /// <summary>Saves and replays the image sets of a camera group in its working directory.</summary>
    public interface IImagePlayerRecorderFactory
    {
        ImagePlayerRecorder Create(IImagePlayerRecorderSettings settings, int cameraCount);
    }

    public class ImagePlayerRecorderFactory : IImagePlayerRecorderFactory
    {
        public ImagePlayerRecorder Create(IImagePlayerRecorderSettings settings, int cameraCount) => new ImagePlayerRecorder(settings, cameraCount);
    }

    /// <summary>Writes each image set as frameNNNNNN_camC.pgm and a line "frame&lt;TAB&gt;time" in frames.tsv.</summary>
    public class ImagePlayerRecorder
    {
        private readonly int _cameraCount;
        private int _frame;

        public ImagePlayerRecorder(IImagePlayerRecorderSettings settings, int cameraCount)
        {
            Settings = settings;
            _cameraCount = cameraCount;
        }

        public IImagePlayerRecorderSettings Settings { get; }
        public int RecordedImageCount => _frame;

        public void Save(IReadOnlyList<CameraImageB> images, double timeStampSec)
        {
            Directory.CreateDirectory(Settings.WorkingDirectoryPath);
            for (int c = 0; c < _cameraCount; c++)
                ImageFile.WritePgm(Path.Combine(Settings.WorkingDirectoryPath, RecordedImages.FileName(_frame, c)), images[c].Image);
            File.AppendAllText(Path.Combine(Settings.WorkingDirectoryPath, RecordedImages.IndexFileName), $"{_frame}\t{timeStampSec.ToString(System.Globalization.CultureInfo.InvariantCulture)}\n");
            _frame++;
        }
    }

    public static class RecordedImages
    {
        public const string IndexFileName = "frames.tsv";
        public static string FileName(int frame, int camera) => $"frame{frame:D6}_cam{camera}.pgm";
    }
}

namespace CameraLibrary.Common.ImageSource.RandomAccess
{
    public readonly struct RecordedImageInfo
    {
        public RecordedImageInfo(int id, double timeStampSec) { Id = id; TimeStampSec = timeStampSec; }
        public int Id { get; }
        public double TimeStampSec { get; }
    }

    public interface IRecordedImagesAccessor : IDisposable
    {
        int FramesCount { get; }
        int CameraCount { get; }
        /// <summary>Image size of each camera, read from the first recorded set.</summary>
        IReadOnlyList<Size2I> ResolutionsPx { get; }
        RecordedImageInfo GetImageInfo(int frameIndex);
        /// <summary>The frame whose time stamp, counted from the first frame, is nearest to the given time.</summary>
        int GetNearestImageIndex(double timeSec);
        /// <summary>Keeps only the listed frames (in that order), renumbered from 0; reports the count of frames removed so far.</summary>
        void CropImages(IReadOnlyList<int> keptFrameIndices, IProgress<int> progress);
        RetainableList<CameraImageB> GetImages(int frameIndex);
        RetainableList<CameraImageB> GetImages(int frameIndex, IReadOnlyList<int> cameraIndices);
    }

    public interface IRecordedImagesAccessorFactory
    {
        IRecordedImagesAccessor Create(int cameraCount, IImagePlayerRecorderSettings settings);
    }

    public class RecordedImagesAccessorFactory : IRecordedImagesAccessorFactory
    {
        public IRecordedImagesAccessor Create(int cameraCount, IImagePlayerRecorderSettings settings) => new RecordedImagesAccessor(cameraCount, settings.WorkingDirectoryPath);
    }

    /// <summary>Reads image sets written by ImagePlayerRecorder; a missing file throws InvalidOperationException.</summary>
    public class RecordedImagesAccessor : IRecordedImagesAccessor
    {
        private readonly string _folder;
        private RecordedImageInfo[] _frames;

        public RecordedImagesAccessor(int cameraCount, string folder)
        {
            CameraCount = cameraCount;
            _folder = folder;
            var index = Path.Combine(folder, RecordedImages.IndexFileName);
            _frames = File.Exists(index)
                ? File.ReadAllLines(index).Where(l => l.Length > 0).Select(l => l.Split('\t'))
                    .Select(p => new RecordedImageInfo(int.Parse(p[0]), double.Parse(p[1], System.Globalization.CultureInfo.InvariantCulture))).ToArray()
                : Array.Empty<RecordedImageInfo>();
        }

        public int FramesCount => _frames.Length;
        public int CameraCount { get; }

        public RecordedImageInfo GetImageInfo(int frameIndex) => _frames[frameIndex];

        public static bool HaveRecordedData(int cameraCount, IImagePlayerRecorderSettings settings) =>
            Directory.Exists(settings.WorkingDirectoryPath) && new RecordedImagesAccessor(cameraCount, settings.WorkingDirectoryPath).FramesCount > 0;

        public IReadOnlyList<Size2I> ResolutionsPx
        {
            get
            {
                using var images = GetImages(0);
                return images.Select(i => i.Image.Size).ToArray();
            }
        }

        public int GetNearestImageIndex(double timeSec)
        {
            if (_frames.Length == 0) throw new InvalidOperationException("Nothing was recorded.");
            double t0 = _frames[0].TimeStampSec;
            int best = 0;
            for (int i = 1; i < _frames.Length; i++)
                if (Math.Abs(_frames[i].TimeStampSec - t0 - timeSec) < Math.Abs(_frames[best].TimeStampSec - t0 - timeSec)) best = i;
            return best;
        }

        public void CropImages(IReadOnlyList<int> keptFrameIndices, IProgress<int> progress)
        {
            var kept = keptFrameIndices.Select(i => _frames[i]).ToArray();
            var temp = Path.Combine(_folder, "crop.tmp");
            Directory.CreateDirectory(temp);
            for (int n = 0; n < kept.Length; n++)
                for (int c = 0; c < CameraCount; c++)
                    File.Move(Path.Combine(_folder, RecordedImages.FileName(keptFrameIndices[n], c)), Path.Combine(temp, RecordedImages.FileName(n, c)));
            int removed = 0;
            foreach (var f in Enumerable.Range(0, _frames.Length).Except(keptFrameIndices))
            {
                for (int c = 0; c < CameraCount; c++) File.Delete(Path.Combine(_folder, RecordedImages.FileName(f, c)));
                progress?.Report(++removed);
            }
            foreach (var file in Directory.GetFiles(temp)) File.Move(file, Path.Combine(_folder, Path.GetFileName(file)));
            Directory.Delete(temp);
            File.WriteAllLines(Path.Combine(_folder, RecordedImages.IndexFileName),
                kept.Select(k => $"{k.Id}\t{k.TimeStampSec.ToString(System.Globalization.CultureInfo.InvariantCulture)}"));
            _frames = kept;
        }

        public RetainableList<CameraImageB> GetImages(int frameIndex) => new RetainableList<CameraImageB>(Read(frameIndex, Enumerable.Range(0, CameraCount).ToArray()));

        public RetainableList<CameraImageB> GetImages(int frameIndex, IReadOnlyList<int> cameraIndices) => new RetainableList<CameraImageB>(Read(frameIndex, cameraIndices));

        private IEnumerable<CameraImageB> Read(int frameIndex, IReadOnlyList<int> cameras)
        {
            if (frameIndex < 0 || frameIndex >= _frames.Length) throw new InvalidOperationException($"Frame {frameIndex} was not recorded.");
            var info = _frames[frameIndex];
            var result = new List<CameraImageB>();
            foreach (int c in cameras)
            {
                var file = Path.Combine(_folder, RecordedImages.FileName(frameIndex, c));
                if (!File.Exists(file)) throw new InvalidOperationException($"Image file '{file}' is missing.");
                result.Add(new CameraImageB(info.Id, info.TimeStampSec, ImageFile.Read(file)));
            }
            return result;
        }

        public void Dispose() { }
    }
}
