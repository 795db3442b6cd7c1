using System.Collections.Generic;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Methods;
using GalriNor.Calibration.Mono2D;

namespace Privenex.Domain.Computation
{
	/// <summary>
	/// Factory of IPositiosTracker.
	/// </summary>
	interface IPositionsTrackerFactory
	{
		/// <summary>
		/// Creates the 2D move-align-track algorithm.
		/// </summary>
		IPositionsTracker Create2D(JoinedMonoMapper calibration2D, Method method, IReadOnlyList<MonoCalibration> calibrationsForScaleCorrection);

		/// <summary>
		/// Creates the 3D move-align-track algorithm.
		/// </summary>
		/// <param name="calibration3D"></param>
		/// <param name="method"></param>
		/// <returns></returns>
		IPositionsTracker Create3D(GalriNor.Calibration.Stereo3D.JoinedStereoMapper calibration3D, Method method);
	}
}
