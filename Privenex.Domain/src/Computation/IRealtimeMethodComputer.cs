using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using System;
using Privenex.Domain.Cameras;
using Privenex.Domain.Methods.Values;

namespace Privenex.Domain.Computation
{
	/// <summary>
	/// Computer controller for realtime, manages repositories.
	/// </summary>
	public interface IRealtimeMethodComputer: IMethodComputer
	{
		/// <summary>
		/// Returns true if the computed queue is being processed.
		/// </summary>
		bool IsComputedQueueInUse { get; }

		/// <summary>
		/// Notifies when the computation queue is full.
		/// </summary>
		event EventHandler ComputationQueueFull;

		/// <summary>
		/// Notifies when the computation queue is empty.
		/// </summary>
		event EventHandler ComputationQueueEmpty;

		/// <summary>
		/// Pauses the computation of an upstream.
		/// </summary>
		void Pause();
		/// <summary>
		/// Resumes the computation of an upstream.
		/// </summary>
		void Resume();

		/// <summary>
		/// Gets last images of using last computed item.
		/// </summary>
		/// <param name="cameraIndexes"></param>
		/// <returns></returns>
		DisposableList<CameraImageB> GetLastImages(int[] cameraIndexes);

		/// <summary>
		/// Gets recent computation time in milli secondss.
		/// </summary>
		double GetRecentComputationTimeMs();

		/// <summary>
		/// Toggle the tare of the specified value.
		/// </summary>
		/// <param name="valueId"></param>
		/// <returns></returns>
		void ToggleTare(ProbeValueId valueId);
	}
}
