// Stand-in for CameraLibrary, which no registry here serves: the camera library and camera groups. Enumerating finds no hardware camera on this machine; folder cameras are added on request, and a group of them grabs, records and plays image sets.
using CameraLibrary.Common.Devices;
using CameraLibrary.Common.ImageSource;
using CameraLibrary.Common.ImageSource.PlayerRecorder;
using CameraLibrary.Common.ImageSource.RandomAccess;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;

namespace CameraLibrary.Common
{
    [Flags]
    public enum CameraTypes { None = 0, Ids = 1, Flir = 2, W3Flir = 4, XimeaDevice = 8 }

    public interface ICameraLibrary
    {
        IReadOnlyList<ICameraDevice> AvailableCameras { get; }
        void EnumerateCameras(CameraTypes cameraTypes);
        void AddFolderCamera(string id, string folder, string fileMask, CameraImagesPlayStyle playStyle, int cachedImageCount);
        void RemoveFolderCamera(string id);
        void Release();
        /// <summary>Raised when a hardware camera drops off or comes back; folder cameras never do.</summary>
        event EventHandler<CameraConnectionEventArgs> CameraDisconnected;
        event EventHandler<CameraConnectionEventArgs> CameraReconnected;
    }

    public class CameraConnectionEventArgs : EventArgs
    {
        public CameraConnectionEventArgs(string cameraId, string cameraModelName) { CameraId = cameraId; CameraModelName = cameraModelName; }
        public string CameraId { get; }
        public string CameraModelName { get; }
    }

    /// <summary>
    /// Grabs one image from every camera per frame on a background task, raising NewImage for each
    /// set; saves the sets while recording and plays recorded sets back.
    /// </summary>
    public class CameraGroup : IRecordableCameraGroup
    {
        private readonly IReadOnlyList<ICameraDevice> _cameras;
        private readonly IImagePlayerRecorderFactory _factory;
        private IImagePlayerRecorderSettings _settings;
        private ImagePlayerRecorder _recorder;
        private bool _recording;
        private CancellationTokenSource _acquisitionCts;
        private Task _acquisition = Task.CompletedTask;
        private double _fps = 25;
        private IReadOnlyList<Rectangle2I> _aoi;
        private int _groupId;

        public CameraGroup(IReadOnlyList<ICameraDevice> cameras, IImagePlayerRecorderFactory factory)
        {
            _cameras = cameras;
            _factory = factory;
            _aoi = cameras.Select(c => new Rectangle2I(c.MaxResolution)).ToArray();
        }

        public event EventHandler<MultiCameraImageEventArgs> NewImage;
        public event EventHandler SavingQueueFull { add { } remove { } }
        public event EventHandler SavingQueueEmpty { add { } remove { } }
        public event EventHandler ReplacedImageDropped { add { } remove { } }
        public event EventHandler NotificationImagesDropped { add { } remove { } }
        public event EventHandler SavingImagesDropped { add { } remove { } }

        public int CameraCount => _cameras.Count;
        public int InfoCameraIndex => 0;
        public bool IsOpen { get; private set; }
        public bool IsRunning => !_acquisition.IsCompleted;
        public int RecordedImageCount => _recorder?.RecordedImageCount ?? 0;
        public bool IsSynchronizable => _cameras.All(c => c is ISynchronizableDevice);
        public bool IsGainSupported => false;
        public bool IsAoiOffsetSupported => false;
        public bool IsShadingCalibrationSupported => false;
        public bool IsAutomatedShadingCalibrationSupported => false;
        public bool IsAutoShutterSupported => false;
        public bool IsAntiAliasingSupported => false;
        public bool HasDynamicRecordingCapability => _cameras.All(c => c is IDynamicCameraDevice);
        public bool HasHighSpeedRecordingCapability => _cameras.All(c => c is IHighSpeedCameraDevice);
        public IReadOnlyList<Size2I> MaxResolution => _cameras.Select(c => c.MaxResolution).ToArray();

        public void Open(bool verboseLogging, bool loadDefaultUserSet) => IsOpen = true;

        public void Close()
        {
            StopAcquisition();
            IsOpen = false;
        }

        public void StartAcquisition()
        {
            if (!IsOpen) throw new InvalidOperationException("The camera group is not open.");
            _acquisitionCts = new CancellationTokenSource();
            var ct = _acquisitionCts.Token;
            _acquisition = Task.Run(() => Acquire(ct));
        }

        public void StopAcquisition()
        {
            _acquisitionCts?.Cancel();
            try { _acquisition.Wait(); } catch (AggregateException) { }
        }

        private void Acquire(CancellationToken ct)
        {
            var start = DateTime.UtcNow;
            while (!ct.IsCancellationRequested)
            {
                var images = new List<CameraImageB>();
                double t = (DateTime.UtcNow - start).TotalSeconds;
                foreach (var camera in _cameras)
                {
                    var image = (camera as FolderCamera)?.Grab();
                    if (image == null) return;
                    images.Add(new CameraImageB(_groupId, t, image));
                }
                if (_recording) _recorder.Save(images, t);
                NewImage?.Invoke(this, new MultiCameraImageEventArgs(images, _groupId++, t, t, false));
                ct.WaitHandle.WaitOne(TimeSpan.FromSeconds(1 / _fps));
            }
        }

        public void ChangeWorkingDirectory(IImagePlayerRecorderSettings settings) => _settings = settings;

        public void StartRecording()
        {
            _recorder = _factory.Create(_settings ?? throw new InvalidOperationException("No working directory set."), CameraCount);
            _recording = true;
        }

        public void PauseRecording() => _recording = false;
        public void ResumeRecording() => _recording = _recorder != null;

        public void RequestStopRecording(Action onStopped)
        {
            _recording = false;
            onStopped?.Invoke();
        }

        public int GetSavingBufferPercentageLoad() => 0;

        /// <summary>Raises NewImage for each recorded set of the working directory, in order.</summary>
        public Task PlayAsync(CancellationToken ct) => Task.Run(() =>
        {
            using var accessor = new RecordedImagesAccessor(CameraCount, _settings?.WorkingDirectoryPath ?? throw new InvalidOperationException("No working directory set."));
            for (int i = 0; i < accessor.FramesCount && !ct.IsCancellationRequested; i++)
            {
                var info = accessor.GetImageInfo(i);
                NewImage?.Invoke(this, new MultiCameraImageEventArgs(accessor.GetImages(i), info.Id, info.TimeStampSec, info.TimeStampSec, true));
            }
        }, ct);

        public void SetShutter(IReadOnlyList<double> shutterMs) { }
        public void SetAutoShutter(bool isEnabled) { }
        public void SetAntiAliasing(bool isEnabled) { }
        public void SetFps(double fps) => _fps = Math.Clamp(fps, GetFpsMin(), GetFpsMax());
        public void SetGain(double gain) { }
        public IReadOnlyList<double> GetShutter() => _cameras.Select(_ => 1000 / _fps).ToArray();
        public IReadOnlyList<double> GetShutterMin() => _cameras.Select(_ => 0.0).ToArray();
        public IReadOnlyList<double> GetShutterMax() => _cameras.Select(_ => 1000 / _fps).ToArray();
        public double GetFps() => _fps;
        public double GetFpsMin() => _cameras.Max(c => c.GetFpsMin());
        public double GetFpsMax() => _cameras.Min(c => c.GetFpsMax());
        public double GetGain() => 0;
        public double GetGainMin() => 0;
        public double GetGainMax() => 0;
        public double? GetImageRecordingRate() => _settings?.RecordingFps;
        public IReadOnlyList<Rectangle2I> GetAoi() => _aoi;
        public void SetAoi(IReadOnlyList<Rectangle2I> aoi) => _aoi = aoi.ToArray();
        public void CalibrateShading() => throw new NotSupportedException("Shading calibration is not supported.");
        public void DisableSynchronization() { }
        public void EnableMasterSecondary(int inputPinNumber, bool triggerOnFallingEdge, int outputPinNumber, bool invertPolarity, string masterCameraId) =>
            throw new NotSupportedException("Folder cameras cannot be synchronized.");
        public void EnableExternalTrigger(int inputPinNumber, bool triggerOnFallingEdge) =>
            throw new NotSupportedException("Folder cameras cannot be triggered.");
        public void ResetNewImageData() => _groupId = 0;
        public void ToggleUnrestrictedRecordingMode(bool unrestrictedModeEnabled) { }

        public void Dispose() => Close();
    }
}

namespace CameraLibrary
{
    using global::CameraLibrary.Common;
    using global::CameraLibrary.Common.Devices;

    /// <summary>No camera driver runs here: enumerating finds no hardware camera; folder cameras are the only devices.</summary>
    public class CameraLibrary : ICameraLibrary
    {
        private readonly List<ICameraDevice> _cameras = new();

        public IReadOnlyList<ICameraDevice> AvailableCameras => _cameras;

        public void EnumerateCameras(CameraTypes cameraTypes) => _cameras.RemoveAll(c => c is not FolderCamera);

        public void AddFolderCamera(string id, string folder, string fileMask, CameraImagesPlayStyle playStyle, int cachedImageCount)
        {
            if (_cameras.Any(c => c.Id == id)) throw new InvalidOperationException($"Camera '{id}' already exists.");
            _cameras.Add(new FolderCamera(id, folder, fileMask, playStyle));
        }

        public void RemoveFolderCamera(string id) => _cameras.RemoveAll(c => c is FolderCamera && c.Id == id);

        public void Release() => _cameras.Clear();

        public event EventHandler<CameraConnectionEventArgs> CameraDisconnected { add { } remove { } }
        public event EventHandler<CameraConnectionEventArgs> CameraReconnected { add { } remove { } }
    }
}
