/*
 * Holds the grid points found in one stereo frame, one set per camera, behind IDetectedStereoGrids
 * so that only this assembly can read them. The constructor rejects null for either camera, so
 * both properties are always set.
 */
using Privenex.Application.Requests.Calibration.Services;
using GalriNor.Calibration.GridDetection;
using System;

namespace Privenex.Application.Calibration.Services
{
	/// <summary>
	/// Contains computed positions of circles in the grid on both computed images.
	/// </summary>
	public class DetectedStereoGrids : IDetectedStereoGrids
	{
		#region Constructors

		internal DetectedStereoGrids(CalibrationGridPoints firstCameraGrid, CalibrationGridPoints secondCameraGrid)
		{
			FirstCameraGrid = firstCameraGrid ?? throw new ArgumentNullException(nameof(firstCameraGrid));
			SecondCameraGrid = secondCameraGrid ?? throw new ArgumentNullException(nameof(secondCameraGrid));
		}

		#endregion

		#region Internal Properties

		internal CalibrationGridPoints FirstCameraGrid { get; }
		internal CalibrationGridPoints SecondCameraGrid { get; }

		#endregion
	}
}
