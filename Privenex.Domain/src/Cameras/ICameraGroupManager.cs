using CameraLibrary.Common.Dynamic;
using CameraLibrary.Common.HighSpeed;
using GalriNor.Types.Geometry;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using CameraLibrary.Common.ImageSource;
using CameraLibrary.Common.ImageSource.PlayerRecorder;

namespace Privenex.Domain.Cameras
{
	/// <summary>
	/// Camera manager, which manages a set of available cameras.
	/// </summary>
	public interface ICameraGroupManager : IMultiImageSourceExt
	{
		/// <summary>
		/// Returns true if the cameras are running.
		/// </summary>
		bool IsCameraRunning { get; }

		/// <summary>
		/// True = images are being saved.
		/// </summary>
		bool IsRecording { get; }

#region Must be overridden to check configurations, because the connected cameras have different set of functionalities.
		/// <summary>
		/// Returns true if the current combination of cameras allows synchronization.
		/// </summary>
		bool AreCamerasSynchronizable { get; }

		/// <summary>
		/// Returns true if the synchronization is active.
		/// </summary>
		bool IsSynchronizationActive { get; }

		/// <summary>
		/// Returns true if the current combination of cameras support auto shutter setting.
		/// </summary>
		bool IsAutoShutterSupported { get; }

		/// <summary>
		/// Returns true if the current combination of cameras support anti aliasing setting.
		/// </summary>
		bool IsAntiAliasingSupported { get; }
		/// <summary>
		/// Returns true if the current combination of cameras support gain setting.
		/// </summary>
		bool IsGainSupported { get; }

		/// <summary>
		/// Returns true if the current combination of cameras support active setting of custom AOI.
		/// </summary>
		bool IsAoiOffsetSupported { get; }

		/// <summary>
		/// Returns true if the current combination of cameras support shading calibration.
		/// </summary>
		bool IsShadingCalibrationSupported { get; }

		/// <summary>
		/// Returns true if the current combination of cameras support automated shading calibration.
		/// </summary>
		bool IsAutomatedShadingCalibrationSupported { get; }

		/// <summary>
		/// Returns true when trigger is set and all active cameras are high-speed cameras.
		/// </summary>
		bool HasDynamicRecordingCapability { get; }

		/// <summary>
		/// Returns true when high-speed cameras are in use.
		/// </summary>
		bool HasHighSpeedRecordingCapability { get; }
#endregion

		/// <summary>
		/// Returns true when thermal cameras are in use.
		/// </summary>
		bool HasThermalCameras { get; }

		/// <summary>
		/// Gets the temperature range mapped to image values; null without thermal cameras.
		/// </summary>
		Range2D? GetMappedTemperatureRange();

		/// <summary>
		/// Sets the temperature range mapped to image values on the thermal cameras.
		/// </summary>
		void SetMappedTemperatureRange(Range2D range);

		/// <summary>
		/// Sets the radiation parameters on the thermal cameras.
		/// </summary>
		void SetRadiationParameters(float emissivity, float transmittance, float? ambientTemperature);

		/// <summary>
		/// Dropped images while saving.
		/// </summary>
		int DroppedImageCount { get; }

		/// <summary>
		/// Recorded images while saving.
		/// </summary>
		int RecordedImageCount { get; }

		/// <summary>
		/// Currently selected cameras.
		/// </summary>
		IReadOnlyList<CameraDevice> Cameras { get; }

		/// <summary>
		/// Opens selected cameras.
		/// </summary>
		/// <param name="verboseLogging"></param>
		/// <param name="loadDefaultUserSet"></param>
		/// <returns></returns>
		Task OpenCameras(bool verboseLogging, bool loadDefaultUserSet);

		/// <summary>
		/// Start grabbing.
		/// </summary>
		void StartCameras();

		/// <summary>
		/// Stop grabbing.
		/// </summary>
		void StopCameras();

		/// <summary>
		/// Starts a test, during which it is possible to grab images to LastImages queue.
		/// </summary>
		void EnableTest();

		/// <summary>
		/// Stops test mode, during which it is possible to grab images to LastImages queue.
		/// </summary>
		void DisableTest();

		/// <summary>
		/// Changes working directory.
		/// </summary>
		/// <param name="settings"></param>
		void ChangeWorkingDirectory(IImagePlayerRecorderSettings settings);

		/// <summary>
		/// Starts recording.
		/// </summary>
		void StartRecording();

		/// <summary>
		/// Pauses recording.
		/// </summary>
		void PauseRecording();

		/// <summary>
		/// Resumes recording.
		/// </summary>
		void ResumeRecording();

		/// <summary>
		/// Stops saving of images.
		/// </summary>
		/// <param name="onRecordingStopped"></param>
		void StopRecording(Action onRecordingStopped);

		/// <summary>
		/// Gets the load of the saving buffer in percent.
		/// </summary>
		/// <returns></returns>
		int GetSavingBufferPercentageLoad();

		/// <summary>
		/// Starts playback on loaded file. Grab restart is done.
		/// </summary>
		/// <param name="onFinished"></param>
		void StartPlayback(Action<Exception> onFinished);

		/// <summary>
		/// Stops play on opened file. Grab restart is done.
		/// </summary>
		void RequestPlaybackStop();

		/// <summary>
		/// Gets indexes of the given cameras in the camera collection.
		/// </summary>
		/// <param name="cameraIds"></param>
		/// <returns></returns>
		int[] GetCameraIndexes(IReadOnlyList<string> cameraIds);

		/// <summary>
		/// Gets lastly received images of the given cameras. All images should have same indexes.
		/// </summary>
		/// <param name="cameraIndexes"></param>
		/// <returns></returns>
		DisposableList<CameraImageB> GetLastImages(params int[] cameraIndexes);

		/// <summary>
		/// Gets lastly received images of the given cameras. All images should have same indexes.
		/// </summary>
		/// <param name="cameraIds"></param>
		DisposableList<CameraImageB> GetLastImagesById(IReadOnlyList<string> cameraIds);

		/// <summary>
		/// Sets shutter.
		/// </summary>
		/// <param name="shutterMs"></param>
		void SetShutter(IReadOnlyList<double> shutterMs);

		/// <summary>
		/// Turns on/off auto shutter.
		/// </summary>
		/// <param name="isEnabled"></param>
		void SetAutoShutter(bool isEnabled);

		/// <summary>
		/// Turns on/off anti aliasing.
		/// </summary>
		/// <param name="isEnabled"></param>
		void SetAntiAliasing(bool isEnabled);

		/// <summary>
		/// Sets fps.
		/// </summary>
		/// <param name="fps"></param>
		void SetFps(double fps);

		/// <summary>
		/// Sets gain.
		/// </summary>
		/// <param name="gain"></param>
		void SetGain(double gain);

		/// <summary>
		/// Gets shutter for all cameras.
		/// </summary>
		/// <returns></returns>
		IReadOnlyList<double> GetShutter();

		/// <summary>
		/// Gets minimal shutter for all cameras.
		/// </summary>
		/// <returns></returns>
		IReadOnlyList<double> GetShutterMin();

		/// <summary>
		/// Gets maximal shutter for all cameras.
		/// </summary>
		/// <returns></returns>
		IReadOnlyList<double> GetShutterMax();

		/// <summary>
		/// Gets fps.
		/// </summary>
		/// <returns></returns>
		double GetFps();

		/// <summary>
		/// Gets minimal fps.
		/// </summary>
		/// <returns></returns>
		double GetFpsMin();

		/// <summary>
		/// Gets maximal fps.
		/// </summary>
		/// <returns></returns>
		double GetFpsMax();

		/// <summary>
		/// Gets gain.
		/// </summary>
		/// <returns></returns>
		double GetGain();

		/// <summary>
		/// Gets minimal gain.
		/// </summary>
		/// <returns></returns>
		double GetGainMin();

		/// <summary>
		/// Gets maximal gain.
		/// </summary>
		/// <returns></returns>
		double GetGainMax();

		/// <summary>
		/// Measured fps at trigger/master camera.
		/// </summary>
		/// <returns></returns>
		double GetMeasuredFps();

		/// <summary>
		/// Gets fps, which is used for recording and value providers..
		/// </summary>
		/// <returns></returns>
		double? GetRecordingFps();

		/// <summary>
		/// Gets AoIs.
		/// </summary>
		IList<Rectangle2I> GetAoIs();

		/// <summary>
		/// Sets AoI offset.
		/// </summary>
		void SetAoi(IReadOnlyList<Rectangle2I> aoi);

		/// <summary>
		/// Resets AoI offsets.
		/// </summary>
		void ResetAoi();

		/// <summary>
		/// Calibrates shading (used before recording).
		/// </summary>
		void CalibrateShading();

		/// <summary>
		/// Disables cameras synchronization.
		/// </summary>
		void DisableSynchronization();

		/// <summary>
		/// Enables cameras synchronization.
		/// </summary>
		/// <param name="synchronizationMode"></param>
		/// <param name="inputPinNumber"></param>
		/// <param name="triggerOnFallingEdge"></param>
		/// <param name="outputPinNumber"></param>
		/// <param name="invertPolarity"></param>
		/// <param name="masterCameraId"></param>
		void EnableSynchronization(SynchronizationMode synchronizationMode, int inputPinNumber, bool triggerOnFallingEdge, int outputPinNumber, bool invertPolarity, string masterCameraId);

		/// <summary>
		/// Dispose.
		/// </summary>
		void Release();

		int CameraCount { get; }

		void ResetNewImageData();

		event EventHandler SavingQueueFull;

		event EventHandler SavingQueueEmpty;
	}
}
