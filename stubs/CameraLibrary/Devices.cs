// Stand-in for CameraLibrary, which no registry here serves: camera devices. No camera hardware is driven; the only device is a folder camera that plays the greyscale image files of a folder (binary PGM or 8-bit BMP).
using CameraLibrary.Common.ImageSource;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;

namespace CameraLibrary.Common.Devices
{
    public enum CameraImagesPlayStyle { Loop, Once, BackAndForth }

    public interface ICameraDevice
    {
        string Id { get; }
        string ModelName { get; }
        Size2I MinResolution { get; }
        Size2I MaxResolution { get; }
        double GetFpsMin();
        double GetFpsMax();
        void EnableTest();
        void DisableTest();
    }

    /// <summary>A camera that can run with others on a common trigger.</summary>
    public interface ISynchronizableDevice : ICameraDevice { }

    /// <summary>A camera that records on its own memory.</summary>
    public interface IDynamicCameraDevice : ICameraDevice
    {
        bool IsOpen { get; }
        void Close();
        Dynamic.IDynamicRecorder CreateDynamicRecorder();
    }

    /// <summary>A camera that records at high speed on its own memory.</summary>
    public interface IHighSpeedCameraDevice : ICameraDevice
    {
        bool IsOpen { get; }
        void Close();
        HighSpeed.IHighSpeedRecorder CreateHighSpeedRecorder();
    }

    /// <summary>
    /// Plays the files of a folder that match a mask, in name order, one per grab; with Loop it
    /// starts again after the last.
    /// </summary>
    public class FolderCamera : ICameraDevice
    {
        private readonly string[] _files;
        private readonly CameraImagesPlayStyle _playStyle;
        private int _next, _step = 1;

        public FolderCamera(string id, string folder, string fileMask, CameraImagesPlayStyle playStyle)
        {
            Id = id;
            _playStyle = playStyle;
            _files = Directory.GetFiles(folder, fileMask).OrderBy(f => f, StringComparer.Ordinal).ToArray();
            if (_files.Length == 0) throw new InvalidOperationException($"No image matches '{fileMask}' in '{folder}'.");
            using var first = ImageFile.Read(_files[0]);
            MaxResolution = MinResolution = first.Size;
        }

        public string Id { get; }
        public string ModelName => "Folder camera";
        public Size2I MinResolution { get; }
        public Size2I MaxResolution { get; }
        public int ImageCount => _files.Length;
        public double GetFpsMin() => 1;
        public double GetFpsMax() => 1000;
        public void EnableTest() { }
        public void DisableTest() { }

        /// <summary>The next image, or null after the last one when playing once.</summary>
        public ImageB Grab()
        {
            if (_playStyle == CameraImagesPlayStyle.BackAndForth)
            {
                if (_next < 0 || _next >= _files.Length) { _step = -_step; _next += 2 * _step; }
                _next = Math.Clamp(_next, 0, _files.Length - 1);
                var file = _files[_next]; _next += _step;
                return ImageFile.Read(file);
            }
            if (_next >= _files.Length)
            {
                if (_playStyle != CameraImagesPlayStyle.Loop) return null;
                _next = 0;
            }
            return ImageFile.Read(_files[_next++]);
        }
    }

    /// <summary>A group of cameras run, triggered and recorded together.</summary>
    public interface IRecordableCameraGroup : IMultiImageSource, IDisposable
    {
        int CameraCount { get; }
        int InfoCameraIndex { get; }
        bool IsOpen { get; }
        bool IsRunning { get; }
        int RecordedImageCount { get; }
        bool IsSynchronizable { get; }
        bool IsGainSupported { get; }
        bool IsAoiOffsetSupported { get; }
        bool IsShadingCalibrationSupported { get; }
        bool IsAutomatedShadingCalibrationSupported { get; }
        bool IsAutoShutterSupported { get; }
        bool IsAntiAliasingSupported { get; }
        bool HasDynamicRecordingCapability { get; }
        bool HasHighSpeedRecordingCapability { get; }
        IReadOnlyList<Size2I> MaxResolution { get; }
        event EventHandler SavingQueueFull;
        event EventHandler SavingQueueEmpty;
        event EventHandler ReplacedImageDropped;
        event EventHandler NotificationImagesDropped;
        event EventHandler SavingImagesDropped;
        void Open(bool verboseLogging, bool loadDefaultUserSet);
        void Close();
        void StartAcquisition();
        void StopAcquisition();
        void ChangeWorkingDirectory(ImageSource.PlayerRecorder.IImagePlayerRecorderSettings settings);
        void StartRecording();
        void PauseRecording();
        void ResumeRecording();
        void RequestStopRecording(Action onStopped);
        int GetSavingBufferPercentageLoad();
        Task PlayAsync(CancellationToken ct);
        void SetShutter(IReadOnlyList<double> shutterMs);
        void SetAutoShutter(bool isEnabled);
        void SetAntiAliasing(bool isEnabled);
        void SetFps(double fps);
        void SetGain(double gain);
        IReadOnlyList<double> GetShutter();
        IReadOnlyList<double> GetShutterMin();
        IReadOnlyList<double> GetShutterMax();
        double GetFps();
        double GetFpsMin();
        double GetFpsMax();
        double GetGain();
        double GetGainMin();
        double GetGainMax();
        double? GetImageRecordingRate();
        IReadOnlyList<Rectangle2I> GetAoi();
        void SetAoi(IReadOnlyList<Rectangle2I> aoi);
        void CalibrateShading();
        void DisableSynchronization();
        void EnableMasterSecondary(int inputPinNumber, bool triggerOnFallingEdge, int outputPinNumber, bool invertPolarity, string masterCameraId);
        void EnableExternalTrigger(int inputPinNumber, bool triggerOnFallingEdge);
        void ResetNewImageData();
        void ToggleUnrestrictedRecordingMode(bool unrestrictedModeEnabled);
    }
}
