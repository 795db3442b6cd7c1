using Privenex.Domain.Cameras;
using Privenex.Domain.Computation;
using Privenex.Domain.Methods;
using CameraLibrary.Common;
using CameraLibrary.Common.Dynamic;
using CameraLibrary.Common.HighSpeed;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Privenex.Domain.Common
{
	/// <summary>
	/// Interface of the PRIVENEX domain application.
	/// </summary>
	public interface IDomainApp: IDisposable
	{
		/// <summary>
		/// Enumerates available cameras.
		/// </summary>
		/// <param name="initializedCameraTypes"></param>
		/// <param name="demoCameras"></param>
		void EnumerateCameras(CameraTypes initializedCameraTypes, IEnumerable<DemoCamera> demoCameras);

		/// <summary>
		/// Completes when the enumeration is over.
		/// </summary>
		Task EnumerateCamerasFinishedTask { get; }

		/// <summary>
		/// Cameras enabled for communication.
		/// </summary>
		IReadOnlyCollection<CameraDevice> AvailableCameras { get; }

		/// <summary>
		/// Sets camera manager supported recorder type.
		/// </summary>
		/// <param name="cameraManager"></param>
		void SetCameraManager(ICameraGroupManager cameraManager);

		/// <summary>
		/// Sets dynamic recorder.
		/// </summary>
		/// <param name="dynamicRecorderGroup"></param>
		void SetDynamicRecorderGroup(DynamicRecorderGroup dynamicRecorderGroup);

		/// <summary>
		/// Sets high-speed recorder.
		/// </summary>
		/// <param name="highSpeedRecorderGroup"></param>
		void SetHighSpeedRecorderGroup(HighSpeedRecorderGroup highSpeedRecorderGroup);

		/// <summary>
		/// Camera manager supported recorder type.
		/// </summary>
		ICameraGroupManager CameraManager { get; }

		/// <summary>
		/// Dynamic recorder.
		/// </summary>
		DynamicRecorderGroup DynamicRecorderGroup { get; }

		/// <summary>
		/// High-speed recorder.
		/// </summary>
		HighSpeedRecorderGroup HighSpeedRecorderGroup { get; }

		/// <summary>
		/// Inform the domain, that active output devices have been started.
		/// </summary>
		void SetStartActiveOutputDevicesTaskCompleted();

		/// <summary>
		/// Completes when initialization of output devices is completed.
		/// </summary>
		Task StartActiveOutputDevicesFinishedTask { get; }

		/// <summary>
		/// Opened method.
		/// </summary>
		Method Method { get; }

		/// <summary>
		/// Opends the given 2D or 3D method. Call it for the core/entity method class, then calibration is set to 'method file'.
		/// </summary>
		/// <param name="method"></param>
		void OpenMethod(Method method);

		/// <summary>
		/// Re/opens currently opened method (if some).
		/// </summary>
		/// <param name="method"></param>
		void ReopenMethod(Method method);

		/// <summary>
		/// Closes opened 2d/3d method.
		/// </summary>
		void CloseMethod();

		/// <summary>
		/// Currently running computer.
		/// </summary>
		IMethodComputer MethodComputer { get; }

		/// <summary>
		/// Starts measurement in realtime or playback mode. Call this only to start the method, not dynamic/high-speed recording.
		/// Note: Task ends, when images of computer are consumed. Computer has consumed all task input images,
		/// otherwise the task should be given completion status and wait for it from taks.
		/// </summary>
		/// <param name="mode"></param>
		/// <param name="onStarted"></param>
		/// <param name="onStopped"></param>
		Task StartRealtimeMeasurement(MeasurementMode mode, Action onStarted, Action<Exception> onStopped);

		/// <summary>
		/// Starts measurement in offline mode. Call this only to start the method, not dynamic/high-speed recording.
		/// Note: Task ends, when images of computer are consumed. Computer has consumed all task input images,
		/// otherwise the task should be given completion status and wait for it from taks.
		/// </summary>
		/// <param name="onStarted"></param>
		/// <param name="onStopped"></param>
		/// <param name="referenceProgress"></param>
		Task StartOfflineMeasurement(Action onStarted, Action<Exception> onStopped, IProgress<int> referenceProgress);

		/// <summary>
		/// Starts computer result import.
		/// </summary>
		/// <param name="onStarted"></param>
		/// <param name="onStopped"></param>
		void StartResultsImport(Action onStarted, Action<Exception> onStopped);

		/// <summary>
		/// Pauses currently running measurement. While measurement is runing it is not possible to touch the camera or calibration.
		/// </summary>
		void PauseRealtimeMeasurement();

		/// <summary>
		/// Resumes currently paused measurement. While measurement is runing it is not possible to touch the camera or calibration.
		/// </summary>
		void ResumeRealtimeMeasurement();

		/// <summary>
		/// Stops currently running measurement. This call is not blocking, measurement is stopped when the queues of inactive object are empty.
		/// Callbacks are called meanwhile.
		/// </summary>
		void RequestMeasurementStop();
	}
}
