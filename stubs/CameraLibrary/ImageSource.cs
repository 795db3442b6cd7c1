// Stand-in for CameraLibrary, which no registry here serves: image sets of several cameras, the recording settings, the recorder and the reader of records (a folder and an image list per camera).
using CameraLibrary.Common.ImageSource.PlayerRecorder;
using CameraLibrary.Common.Utilities;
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

    /// <summary>Writes each camera's image as camC/NNNNNN.pgm and adds it to the camera's image list (CameraImageInfoWriter).</summary>
    public class ImagePlayerRecorder
    {
        private readonly ICameraImageInfoWriter[] _writers;
        private int _frame;

        public ImagePlayerRecorder(IImagePlayerRecorderSettings settings, int cameraCount)
        {
            Settings = settings;
            _writers = Enumerable.Range(0, cameraCount).Select(c => new CameraImageInfoWriter(RecordedImages.ImageList(settings.WorkingDirectoryPath, c))).ToArray();
        }

        public IImagePlayerRecorderSettings Settings { get; }
        public int RecordedImageCount => _frame;

        public void Save(IReadOnlyList<CameraImageB> images, double timeStampSec)
        {
            var file = $"{_frame:D6}.pgm";
            for (int c = 0; c < _writers.Length; c++)
            {
                ImageFile.WritePgm(Path.Combine(Directory.CreateDirectory(RecordedImages.CameraFolder(Settings.WorkingDirectoryPath, c)).FullName, file), images[c].Image);
                _writers[c].AddCameraImageInfo(file, _frame, timeStampSec, null);
                _writers[c].SaveAll();
            }
            _frame++;
        }
    }

    /// <summary>A record holds a folder camC per camera and the camera's image list camC_images.tsv beside it.</summary>
    public static class RecordedImages
    {
        public static string CameraFolder(string recordFolder, int camera) => Path.Combine(recordFolder, $"cam{camera}");
        public static string ImageList(string recordFolder, int camera) => Path.Combine(recordFolder, $"cam{camera}_images.tsv");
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

    /// <summary>Reads the records that ImagePlayerRecorder or an import writes; a missing file throws InvalidOperationException.</summary>
    public class RecordedImagesAccessor : IRecordedImagesAccessor
    {
        private readonly string _folder;
        /// <summary>Each camera's image list: the frame's info and the image file in the camera folder.</summary>
        private (RecordedImageInfo Info, string File)[][] _lists;

        public RecordedImagesAccessor(int cameraCount, string folder)
        {
            CameraCount = cameraCount;
            _folder = folder;
            _lists = Enumerable.Range(0, cameraCount).Select(c => RecordedImages.ImageList(folder, c))
                .Select(list => File.Exists(list)
                    ? File.ReadAllLines(list).Where(l => l.Length > 0).Select(l => l.Split('\t', 3))
                        .Select(p => (new RecordedImageInfo(int.Parse(p[0]), double.Parse(p[1], System.Globalization.CultureInfo.InvariantCulture)), p[2])).ToArray()
                    : Array.Empty<(RecordedImageInfo, string)>()).ToArray();
        }

        public int FramesCount => _lists.Length == 0 ? 0 : _lists.Min(l => l.Length);
        public int CameraCount { get; }

        public RecordedImageInfo GetImageInfo(int frameIndex) => _lists[0][frameIndex].Info;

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
            if (FramesCount == 0) throw new InvalidOperationException("Nothing was recorded.");
            double t0 = GetImageInfo(0).TimeStampSec;
            int best = 0;
            for (int i = 1; i < FramesCount; i++)
                if (Math.Abs(GetImageInfo(i).TimeStampSec - t0 - timeSec) < Math.Abs(GetImageInfo(best).TimeStampSec - t0 - timeSec)) best = i;
            return best;
        }

        /// <summary>Deletes the image files of the frames left out and writes each camera's image list anew.</summary>
        public void CropImages(IReadOnlyList<int> keptFrameIndices, IProgress<int> progress)
        {
            int removed = 0;
            foreach (var f in Enumerable.Range(0, FramesCount).Except(keptFrameIndices))
            {
                for (int c = 0; c < CameraCount; c++) File.Delete(Path.Combine(RecordedImages.CameraFolder(_folder, c), _lists[c][f].File));
                progress?.Report(++removed);
            }
            _lists = _lists.Select(l => keptFrameIndices.Select(i => l[i]).ToArray()).ToArray();
            for (int c = 0; c < CameraCount; c++)
            {
                File.Delete(RecordedImages.ImageList(_folder, c));
                var writer = new CameraImageInfoWriter(RecordedImages.ImageList(_folder, c));
                foreach (var (info, file) in _lists[c]) writer.AddCameraImageInfo(file, info.Id, info.TimeStampSec, null);
                writer.SaveAll();
            }
        }

        public RetainableList<CameraImageB> GetImages(int frameIndex) => new RetainableList<CameraImageB>(Read(frameIndex, Enumerable.Range(0, CameraCount).ToArray()));

        public RetainableList<CameraImageB> GetImages(int frameIndex, IReadOnlyList<int> cameraIndices) => new RetainableList<CameraImageB>(Read(frameIndex, cameraIndices));

        private IEnumerable<CameraImageB> Read(int frameIndex, IReadOnlyList<int> cameras)
        {
            if (frameIndex < 0 || frameIndex >= FramesCount) throw new InvalidOperationException($"Frame {frameIndex} was not recorded.");
            var result = new List<CameraImageB>();
            foreach (int c in cameras)
            {
                var (info, name) = _lists[c][frameIndex];
                var file = Path.Combine(RecordedImages.CameraFolder(_folder, c), name);
                if (!File.Exists(file)) throw new InvalidOperationException($"Image file '{file}' is missing.");
                result.Add(new CameraImageB(info.Id, info.TimeStampSec, ImageFile.Read(file)));
            }
            return result;
        }

        public void Dispose() { }
    }
}
