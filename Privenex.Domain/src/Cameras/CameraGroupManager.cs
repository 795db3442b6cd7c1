/*
 * Wraps one recordable camera group built from a list of camera ids and exposes it as a single
 * manager. It covers opening, acquisition, recording, playback, synchronization, thermal settings
 * and camera parameters. The constructor resolves each id against the camera library, keeps the
 * devices in the given order, and subscribes to the group's image and drop events. OnNewImage runs
 * on the group's event path and replaces a cached set of latest images under a lock, which
 * GetLastImages, StopCameras and Release also take. Most setters and getters delegate straight to
 * the group, and Release is the single teardown path that Dispose also uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CameraLibrary.Common;
using CameraLibrary.Common.ImageSource;
using CameraLibrary.Common.ImageSource.PlayerRecorder;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using System.Threading.Tasks;
using Utils.Common;

namespace Privenex.Domain.Cameras
{
	internal sealed class CameraGroupManager : ICameraGroupManager
    {
        /// <summary>
        /// Incremented once per group image event, so GetMeasuredFps reports frames delivered to
        /// this manager.
        /// </summary>
        private readonly EventsPerSecondCounter _fpsCounter;
        /// <summary>
        /// Guards _lastImages, which the image event handler replaces while StopCameras, Release
        /// and GetLastImages read or clear it from other threads.
        /// </summary>
        private readonly object _lockObject = new object();
        private readonly CameraLibrary.Common.Devices.IRecordableCameraGroup _cameraGroup;
        /// <summary>
        /// Only the opened devices that are thermal; an empty array turns every thermal operation
        /// into a no-op.
        /// </summary>
        private readonly CameraLibrary.Common.Devices.IThermalCameraDevice[] _thermalCameras;
        /// <summary>
        /// Latest frame set, one retained image per camera; null before the first frame and after
        /// StopCameras or Release.
        /// </summary>
        private DisposableList<CameraImageB> _lastImages;
        /// <summary>
        /// Non-null exactly while a playback started by StartPlayback has not yet finished.
        /// </summary>
        private CancellationTokenSource _stopPlaybackCts;
        private bool _isDisposed;

        /// <summary>
        /// Validates all arguments before touching the library, so a bad list builds no group and
        /// subscribes to no events.
        /// </summary>
        public CameraGroupManager(
            ICameraLibrary cameraLibrary,
            IImagePlayerRecorderFactory factory,
            IReadOnlyList<string> cameraIds)
        {
            if (cameraLibrary == null)
            {
                throw new ArgumentNullException(nameof(cameraLibrary));
            }

            if (factory == null)
            {
                throw new ArgumentNullException(nameof(factory));
            }

            if (cameraIds == null)
            {
                throw new ArgumentNullException(nameof(cameraIds));
            }

            if (cameraIds.Count <= 0)
            {
                throw new ArgumentException("At least one camera must be used.", nameof(cameraIds));
            }

            // Duplicates are rejected by comparing counts: ["A","B","A"] gives 2 distinct ids
            // against a count of 3, so this throws.
            if (cameraIds.Distinct().Count() != cameraIds.Count)
            {
                throw new ArgumentException("cameraIds must be unique.");
            }

            _fpsCounter = new EventsPerSecondCounter(20);

            var cameraDevices = new List<CameraLibrary.Common.Devices.ICameraDevice>();

            foreach (string cameraId in cameraIds)
            {
                // The lookup goes by exact id equality; the first unknown id throws before the
                // group is built.
                CameraLibrary.Common.Devices.ICameraDevice cameraDevice = cameraLibrary.AvailableCameras.FirstOrDefault(c => c.Id == cameraId) ?? throw new System.InvalidOperationException($"The camera '{cameraId}' has not been found, cannot open.");
                cameraDevices.Add(cameraDevice);
            }
            
            _cameraGroup = new CameraLibrary.Common.CameraGroup(cameraDevices, factory);
            _cameraGroup.NewImage += OnNewImage;
            _cameraGroup.SavingImagesDropped += OnDroppedImages;
            // Cameras keeps the order of cameraIds, which GetCameraIndexes relies on to turn ids
            // into positions.
            Cameras = cameraDevices.Select(c => new CameraDevice(c)).ToList();
            _thermalCameras = cameraDevices.OfType<CameraLibrary.Common.Devices.IThermalCameraDevice>().ToArray();
        }

        public bool IsCameraRunning => _cameraGroup.IsRunning;

        public bool IsRecording { get; private set; }

        public bool AreCamerasSynchronizable => _cameraGroup.IsSynchronizable;

        public bool IsSynchronizationActive { get; private set; }

        public int DroppedImageCount { get; private set; }
        
        public int RecordedImageCount => _cameraGroup.RecordedImageCount;

        public bool IsAutoShutterSupported => _cameraGroup.IsAutoShutterSupported;

        public bool IsAntiAliasingSupported => _cameraGroup.IsAntiAliasingSupported;

        public bool IsGainSupported => _cameraGroup.IsGainSupported;

        public bool IsAoiOffsetSupported => _cameraGroup.IsAoiOffsetSupported;
        
        public bool IsShadingCalibrationSupported => _cameraGroup.IsShadingCalibrationSupported;

        public bool IsAutomatedShadingCalibrationSupported => _cameraGroup.IsAutomatedShadingCalibrationSupported;

		public bool HasDynamicRecordingCapability => _cameraGroup.HasDynamicRecordingCapability;

        public bool HasHighSpeedRecordingCapability => _cameraGroup.HasHighSpeedRecordingCapability;

        public bool HasThermalCameras => _thermalCameras.Length > 0;

        /// <summary>
        /// Reads from the first thermal camera only and returns null when there is none.
        /// </summary>
        public Range2D? GetMappedTemperatureRange() => _thermalCameras.FirstOrDefault()?.GetMappedTemperatureRange();

        public void SetMappedTemperatureRange(Range2D range)
        {
            foreach (var camera in _thermalCameras) camera.SetMappedTemperatureRange(range);
        }

        public void SetRadiationParameters(float emissivity, float transmittance, float? ambientTemperature)
        {
            foreach (var camera in _thermalCameras) camera.SetRadiationParameters(emissivity, transmittance, ambientTemperature);
        }

        /// <summary>
        /// Gets a list of all handled cameras.
        /// </summary>
		public IReadOnlyList<CameraDevice> Cameras { get; }

		/// <summary>
		/// Throws if the group is already open. Opening the group and refreshing every
		/// CameraDevice's info both run on a thread-pool thread, and ConfigureAwait(false) means
		/// code after the await does not return to the caller's context.
		/// </summary>
		public async Task OpenCameras(bool verboseLogging, bool loadDefaultUserSet)
        {
            if (_cameraGroup.IsOpen)
            {
                throw new InvalidOperationException("Camera is already open.");
            }

            // Execute in another thread to not block the main thread.
            // Communication with the camera device is quite slow and might freeze the application.
            await Task.Run(() =>
                {
                    _cameraGroup.Open(verboseLogging, loadDefaultUserSet);
			        foreach (var camera in Cameras)
			        {
				        camera.UpdateInfoForOpenCamera();
                    }
                })
                .ConfigureAwait(false);
        }

        public void StartCameras()
        {
            _cameraGroup.StartAcquisition();
        }

        public void StopCameras()
        {
            // Acquisition is stopped before the cache is cleared. GetLastImages then returns null
            // until a new frame arrives.
            _cameraGroup.StopAcquisition();
            lock (_lockObject)
            {
                _lastImages?.Dispose();
                _lastImages = null;
            }
        }

        public void EnableTest()
        {
            foreach (var camera in Cameras)
            {
				camera.EnableTest();
            }
        }

        public void DisableTest()
        {
            foreach (var camera in Cameras)
            {
				camera.DisableTest();
            }
        }
        
        public void ChangeWorkingDirectory(IImagePlayerRecorderSettings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            // The working directory is created first, so the group always receives a path that
            // exists.
            if (!System.IO.Directory.Exists(settings.WorkingDirectoryPath))
            {
                System.IO.Directory.CreateDirectory(settings.WorkingDirectoryPath);
            }

            _cameraGroup.ChangeWorkingDirectory(settings);
        }

        public void StartRecording()
        {
            if (IsRecording)
            {
                throw new System.InvalidOperationException("Recoding is already running.");
            }

            // The dropped counter is reset at the start of each recording, before the group
            // starts. IsRecording becomes true only if StartRecording returns without throwing.
            DroppedImageCount = 0;

            _cameraGroup.StartRecording();
            IsRecording = true;
        }

        public void PauseRecording()
        {
            if (!IsRecording)
            {
                throw new System.InvalidOperationException("Recording is not running.");
            }

            _cameraGroup.PauseRecording();
        }
        
        public void ResumeRecording()
        {
            if (!IsRecording)
            {
                throw new System.InvalidOperationException("Recording is not running.");
            }

            _cameraGroup.ResumeRecording();
        }

        public void StopRecording(Action onRecordingStopped)
        {
            if (onRecordingStopped == null)
            {
                throw new ArgumentNullException(nameof(onRecordingStopped));
            }

            if (!IsRecording)
            {
                throw new System.InvalidOperationException("Recording is not running.");
            }
            
            // IsRecording stays true until the group invokes this callback. The caller's action
            // runs first, so IsRecording still reads true inside it.
            Action stopRecording = () =>
            {
                onRecordingStopped();
                IsRecording = false;
            };

            _cameraGroup.RequestStopRecording(stopRecording);
        }

        public int GetSavingBufferPercentageLoad()
        {
            return _cameraGroup.GetSavingBufferPercentageLoad();
        }

        /// <summary>
        /// Only one playback may run at a time. The continuation hands onFinished the unwrapped
        /// inner exception on failure and null when the task ends without one, then disposes and
        /// clears the token source so playback can start again.
        /// </summary>
        public void StartPlayback(Action<Exception> onFinished)
        {
            if (_stopPlaybackCts != null)
            {
                throw new System.InvalidOperationException("Playback is still running.");
            }

            _stopPlaybackCts = new CancellationTokenSource();
            _cameraGroup.PlayAsync(_stopPlaybackCts.Token).ContinueWith(playTask =>
            {
                onFinished?.Invoke(playTask.Exception?.InnerException ?? playTask.Exception);
                _stopPlaybackCts.Dispose();
                _stopPlaybackCts = null;
            });
        }

        public void RequestPlaybackStop()
        {
            // Do not dispose the token source since it may be used later in the callback.
            _stopPlaybackCts?.Cancel();
        }

        /// <summary>
        /// Maps each requested id to its position in Cameras, so the result can feed GetLastImages.
        /// </summary>
        public int[] GetCameraIndexes(IReadOnlyList<string> cameraIds)
        {
            var cameraIndexes = new int[cameraIds.Count];
            for (int i = 0; i < cameraIds.Count; ++i)
            {
                for (int j = 0; j < Cameras.Count; ++j)
                {
                    if (Cameras[j].Id == cameraIds[i])
                    {
                        cameraIndexes[i] = j;
                        break;
                    }
                }
            }
            return cameraIndexes;
        }

        /// <summary>
        /// With no indexes, every cached image is returned; otherwise only the listed positions, in
        /// the order given. Each image is retained into a new DisposableList, so the caller's list
        /// is separate from the cache that OnNewImage later disposes.
        /// </summary>
        public DisposableList<CameraImageB> GetLastImages(params int[] cameraIndexes)
        {
            lock (_lockObject)
            {
                if (_lastImages == null)
                {
                    return null;
                }

                return cameraIndexes.Length > 0 ?
                    // Return a copy of requested images.
                    cameraIndexes.Select(index => _lastImages[index].Retain()).ToDisposableList() :
                    // Return a copy of all camera images.
                    _lastImages.Select(img => img.Retain()).ToDisposableList();
            }
        }

        public DisposableList<CameraImageB> GetLastImagesById(IReadOnlyList<string> cameraIds)
        {
            return GetLastImages(GetCameraIndexes(cameraIds));
        }

        /// <summary>
        /// After the group applies the shutters, every CameraDevice refreshes its info so the
        /// values it shows follow the hardware.
        /// </summary>
        public void SetShutter(IReadOnlyList<double> shutterMs)
        {
            _cameraGroup.SetShutter(shutterMs);

            foreach (var camera in Cameras)
            {
				camera.UpdateInfoForOpenCamera();
            }
        }

        public void SetAutoShutter(bool isEnabled)
        {
            _cameraGroup.SetAutoShutter(isEnabled);
        }

        public void SetAntiAliasing(bool isEnabled)
        {
            _cameraGroup.SetAntiAliasing(isEnabled);
        }

        public void SetFps(double fps)
        {
            _cameraGroup.SetFps(fps);
        }

        public void SetGain(double gain)
        {
            _cameraGroup.SetGain(gain);
        }

        public IReadOnlyList<double> GetShutter()
        {
            return _cameraGroup.GetShutter();
        }

        public IReadOnlyList<double> GetShutterMin()
        {
            return _cameraGroup.GetShutterMin();
        }

        public IReadOnlyList<double> GetShutterMax()
        {
            return _cameraGroup.GetShutterMax();
        }

        public double GetFps()
        {
            return _cameraGroup.GetFps();
        }

        public double GetFpsMin()
        {
            return _cameraGroup.GetFpsMin();
        }

        public double GetFpsMax()
        {
            return _cameraGroup.GetFpsMax();
        }

        public double GetGain()
        {
            return _cameraGroup.GetGain();
        }

        public double GetGainMin()
        {
            return _cameraGroup.GetGainMin();
        }

        public double GetGainMax()
        {
            return _cameraGroup.GetGainMax();
        }

        public double GetMeasuredFps()
        {
            return _fpsCounter.GetEps();
        }

        public double? GetRecordingFps()
        {
            return _cameraGroup.GetImageRecordingRate();
        }

        public IList<Rectangle2I> GetAoIs()
        {
            return _cameraGroup.GetAoi().ToList();
        }

        public void SetAoi(IReadOnlyList<Rectangle2I> aoi)
        {
            _cameraGroup.SetAoi(aoi);

			foreach (var camera in Cameras)
			{
				camera.UpdateInfoForOpenCamera();
			}
		}

        public void ResetAoi()
        {
            // One rectangle per camera is built from the group's maximum resolution. Going through
            // SetAoi means the camera infos are refreshed as well.
            var resetAoi = _cameraGroup.MaxResolution.Select(o => new Rectangle2I(o));
            SetAoi(resetAoi.ToList());
        }

        public void CalibrateShading()
        {
            _cameraGroup.CalibrateShading();
        }

        public void DisableSynchronization()
        {
	        _cameraGroup.DisableSynchronization();
            IsSynchronizationActive = false;
        }

        /// <summary>
        /// Output pin, polarity and master id are used only in master/secondary mode; external
        /// trigger uses just the input pin and edge. An unknown mode throws before the active flag
        /// is set.
        /// </summary>
        public void EnableSynchronization(
            SynchronizationMode synchronizationMode,
            int inputPinNumber,
            bool triggerOnFallingEdge,
            int outputPinNumber,
            bool invertPolarity,
            string masterCameraId)
        {
            switch (synchronizationMode)
            {
                case SynchronizationMode.MasterSecondary:
                    _cameraGroup.EnableMasterSecondary(
                        inputPinNumber,
                        triggerOnFallingEdge,
                        outputPinNumber,
                        invertPolarity,
                        masterCameraId);
                    break;
                case SynchronizationMode.ExternalTrigger:
                    _cameraGroup.EnableExternalTrigger(inputPinNumber, triggerOnFallingEdge);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(synchronizationMode));
            }

            IsSynchronizationActive = true;
        }

        /// <summary>
        /// Repeated calls return at once because of _isDisposed. Acquisition is stopped before the
        /// group is closed, and the handlers are removed before the group is disposed. The image
        /// cache is then freed under the lock.
        /// </summary>
        public void Release()
        {
            if (_isDisposed)
            {
                return;
            }

            if (_cameraGroup.IsRunning)
            {
                _cameraGroup.StopAcquisition();
            }

            if (_cameraGroup.IsOpen)
            {
                _cameraGroup.Close();
            }
            
            _cameraGroup.NewImage -= OnNewImage;
            _cameraGroup.SavingImagesDropped -= OnDroppedImages;
            _cameraGroup.Dispose();
            lock (_lockObject)
            {
                _lastImages?.Dispose();
                _lastImages = null;
            }

            _isDisposed = true;
        }

        /// <summary>
        /// The previous frame set is disposed and replaced with retained copies of the new images.
        /// The FPS count happens outside the lock.
        /// </summary>
        private void OnNewImage(object sender, MultiCameraImageEventArgs e)
        {
            lock (_lockObject)
            {
                _lastImages?.Dispose();
                _lastImages = e.Images.Select(img => img.Retain()).ToDisposableList();
            }

            _fpsCounter.Increment();
        }

        private void OnDroppedImages(object sender, EventArgs e)
        {
            ++DroppedImageCount;
        }

        public void ResetNewImageData()
        {
            _cameraGroup.ResetNewImageData();
        }

        public void ToggleUnrestrictedRecordingMode(bool unrestrictedModeEnabled)
        {
            _cameraGroup.ToggleUnrestrictedRecordingMode(unrestrictedModeEnabled);
        }

        public int CameraCount => _cameraGroup.CameraCount;

        public int InfoCameraIndex => _cameraGroup.InfoCameraIndex;

        /// <summary>
        /// Handlers are attached directly to the group, not to this manager, so they receive the
        /// same event arguments as OnNewImage.
        /// </summary>
        public event EventHandler<MultiCameraImageEventArgs> NewImage
        {
            add => _cameraGroup.NewImage += value;
            remove => _cameraGroup.NewImage -= value;
        }

        public event EventHandler SavingQueueFull
        {
            add => _cameraGroup.SavingQueueFull += value;
            remove => _cameraGroup.SavingQueueFull -= value;
        }

        public event EventHandler SavingQueueEmpty
        {
            add => _cameraGroup.SavingQueueEmpty += value;
            remove => _cameraGroup.SavingQueueEmpty -= value;
        }

        public event EventHandler ReplacedImageDropped
        {
            add => _cameraGroup.ReplacedImageDropped += value;
            remove => _cameraGroup.ReplacedImageDropped -= value;
        }

        public event EventHandler NotificationImagesDropped
        {
            add => _cameraGroup.NotificationImagesDropped += value;
            remove => _cameraGroup.NotificationImagesDropped -= value;
        }

        public void Dispose()
        {
            Release();
        }
    }
}
