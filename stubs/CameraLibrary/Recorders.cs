// Stand-in for CameraLibrary, which no registry here serves: recorder groups of cameras that record on their own memory; no such camera exists here, so none is ever created from a device.
using CameraLibrary.Common.ImageSource.PlayerRecorder;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;

namespace CameraLibrary.Common
{
    /// <summary>One camera recording into its own memory: armed, triggered, then read out image by image.</summary>
    public interface IRecorder : IDisposable
    {
        double FpsMin { get; }
        double FpsMax { get; }
        /// <summary>Frames that fit in the camera's memory at the current settings.</summary>
        int MaxFrameCount { get; }
        double ImageSizeMb { get; }
        int ImageCount { get; }
        void Open(Rectangle2I aoi, double fps, double shutterMs, double? gain);
        void Close();
        void SetBufferSizeMb(int sizeMb);
        void Start(double fps, int preTriggerFrameCount, int postTriggerFrameCount);
        /// <summary>Records the post-trigger frames and returns when they are in memory.</summary>
        void Trigger();
        void Stop();
        CameraImageB GetImage(int index);
    }

    /// <summary>The recorders of a group, run together; images are read and saved as sets of one image per camera.</summary>
    public abstract class RecorderGroupBase<TRecorder> : IDisposable where TRecorder : IRecorder
    {
        protected readonly IReadOnlyList<TRecorder> Recorders;
        private double _fps;

        protected RecorderGroupBase(IReadOnlyList<TRecorder> recorders) { Recorders = recorders; }

        public int RecorderCount => Recorders.Count;
        public bool IsOpen { get; private set; }
        public bool IsRunning { get; protected set; }
        public event EventHandler AcquisitionStopped;

        /// <summary>Sets complete on every camera.</summary>
        public int StoredMultiImageCount => Recorders.Count == 0 ? 0 : Recorders.Min(r => r.ImageCount);
        public int RecordedMultiImageCount => StoredMultiImageCount;
        /// <summary>Images some camera holds that miss on another.</summary>
        public int LostImageCount => Recorders.Sum(r => r.ImageCount - StoredMultiImageCount);

        protected void Open(IReadOnlyList<Rectangle2I> aois, double fps, IReadOnlyList<double> shutterMs, double? gain)
        {
            _fps = fps;
            for (int i = 0; i < Recorders.Count; i++) Recorders[i].Open(aois[i], fps, shutterMs[i], gain);
            IsOpen = true;
        }

        public void CloseCameras()
        {
            foreach (var r in Recorders) r.Close();
            IsOpen = IsRunning = false;
        }

        public void DisableSynchronization() { }

        public double GetFpsMin() => Recorders.Max(r => r.FpsMin);
        public double GetFpsMax() => Recorders.Min(r => r.FpsMax);
        public int GetBufferSizeMaxFrames() => Recorders.Min(r => r.MaxFrameCount);
        public int GetMaxFrames() => GetBufferSizeMaxFrames();
        public double GetTotalImagePayloadSizeMb() => Recorders.Sum(r => r.ImageSizeMb);
        public void SetBufferSizeMb(int sizePerCameraMb) { foreach (var r in Recorders) r.SetBufferSizeMb(sizePerCameraMb); }

        protected void Start(double fps, int preTriggerFrameCount, int postTriggerFrameCount)
        {
            if (!IsOpen) throw new InvalidOperationException("The recorder group is not open.");
            foreach (var r in Recorders) r.Start(fps, preTriggerFrameCount, postTriggerFrameCount);
            _fps = fps;
            IsRunning = true;
        }

        protected void Trigger()
        {
            foreach (var r in Recorders) r.Trigger();
            Stopped();
        }

        public void StopAcquisition()
        {
            foreach (var r in Recorders) r.Stop();
            Stopped();
        }

        private void Stopped()
        {
            IsRunning = false;
            AcquisitionStopped?.Invoke(this, EventArgs.Empty);
        }

        public DisposableList<CameraImageB> GetImages(int index)
        {
            if (index < 0 || index >= StoredMultiImageCount) throw new ArgumentOutOfRangeException(nameof(index));
            return new DisposableList<CameraImageB>(Recorders.Select(r => r.GetImage(index)));
        }

        /// <summary>Writes the sets of the range as a record (image files and image lists), reporting percent done.</summary>
        public void SaveImages(string directory, IntegerRange range, IProgress<int> progress, CancellationToken ct)
        {
            var recorder = new ImagePlayerRecorder(new ImagePlayerRecorderSettings(directory, _fps, 0, 0, "*.pgm"), RecorderCount);
            for (int i = range.Start; i < range.End; i++)
            {
                ct.ThrowIfCancellationRequested();
                using var images = GetImages(i);
                recorder.Save(images, (i - range.Start) / (_fps > 0 ? _fps : 1));
                progress?.Report((i - range.Start + 1) * 100 / range.Length);
            }
        }

        public void Dispose()
        {
            foreach (var r in Recorders) r.Dispose();
        }
    }
}

namespace CameraLibrary.Common.Dynamic
{
    public interface IDynamicRecorder : IRecorder { }

    public class DynamicRecorderGroup : RecorderGroupBase<IDynamicRecorder>
    {
        private Action _onFinished;

        public DynamicRecorderGroup(IReadOnlyList<IDynamicRecorder> recorders) : base(recorders) { }

        /// <summary>Armed and waiting for a trigger is false; true once the trigger was taken.</summary>
        public bool IsGrabReady { get; private set; }

        public void OpenCameras(IReadOnlyList<double> shutterMs, IReadOnlyList<Rectangle2I> aois, double? gain) => Open(aois, GetDefaultFps(), shutterMs, gain);

        private double GetDefaultFps() => Recorders.Count == 0 ? 0 : Recorders.Min(r => r.FpsMax);

        public void EnableMasterSecondary(int inputPinNumber, bool triggerOnFallingEdge, int outputPinNumber, bool invertPolarity, string masterCameraId) { }
        public void EnableExternalTrigger(int inputPinNumber, bool triggerOnFallingEdge) { }

        public void StartAcquisition(double fps, int preTriggerFrameCount, int postTriggerFrameCount)
        {
            IsGrabReady = false;
            Start(fps, preTriggerFrameCount, postTriggerFrameCount);
        }

        public void TriggerAcquisition(IProgress<int> progress, Action onFinished)
        {
            IsGrabReady = true;
            _onFinished = onFinished;
            Trigger();
            progress?.Report(StoredMultiImageCount);
            _onFinished?.Invoke();
        }
    }
}

namespace CameraLibrary.Common.HighSpeed
{
    public interface IHighSpeedRecorder : IRecorder { }

    public class HighSpeedRecorderGroup : RecorderGroupBase<IHighSpeedRecorder>
    {
        public HighSpeedRecorderGroup(IReadOnlyList<IHighSpeedRecorder> recorders) : base(recorders) { }

        /// <summary>The recorders here keep their images in memory only: no camera storage to store to or read from.</summary>
        public bool IsInternalStorageSupported => false;

        public void OpenCameras(IReadOnlyList<Rectangle2I> aois, double fps, IReadOnlyList<double> shutterMs, double? gain) => Open(aois, fps, shutterMs, gain);

        public void EnableMasterSecondary(int inputPinNumber, bool invertInput, int outputPinNumber, bool invertOutput, bool invertOutputTrigger, bool triggerOnFallingEdge, string masterCameraId) { }
        public void EnableExternalSynchronization(int inputPinNumber, bool invertInput, bool triggerOnFallingEdge) { }

        public void PrepareAcquisition(int preTriggerFrameCount, int postTriggerFrameCount) => Start(GetFpsMax(), preTriggerFrameCount, postTriggerFrameCount);

        public void TriggerAcquisition(bool useSwTriggerOnSecondaryCameras) => Trigger();

        public bool CanStoreCurrentRecord() => false;
        public void StoreCurrentRecord() => throw new NotSupportedException("The cameras have no internal storage.");
        public void EraseInternalStorage() => throw new NotSupportedException("The cameras have no internal storage.");
        public bool TryEnableInternalStorage(int recorderIndex, int segmentIndex) => false;
        public void DisableInternalStorage(int recorderIndex) { }
        public string[] GetInternalStorageSegmentInfo(int recorderIndex) => Array.Empty<string>();
    }
}
