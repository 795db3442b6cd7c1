/*
 * Wraps one camera's intrinsic model as a single-camera IComputedCalibration, forwarding
 * focal-length state and reprojection errors from the model; it has no working distance, and it
 * refuses any scale compensation by throwing.
 */
using System;
using System.Collections.Generic;
using Privenex.Application.Requests.Calibration.Services;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Types;

namespace Privenex.Application.Calibration.Services
{
	public class CameraModelCalibration : IComputedCalibration
	{
		internal CameraModelCalibration(ICameraModelExt cameraModel)
		{
			CameraModel = cameraModel ?? throw new ArgumentNullException(nameof(cameraModel));
		}

		/// <summary>
		/// CameraPoseCalibrationService3DBase unwraps this property to get the intrinsics of each
		/// of its two cameras.
		/// </summary>
		internal ICameraModelExt CameraModel { get; }

		public int CameraCount => 1;

		public bool IsFocalLengthCalibrated => CameraModel.FocalLengthCalibrated;

		public double RmsReprojectionErrorPx => CameraModel.ReprojectionErrorPx;
		public IReadOnlyList<double> ImageReprojectionErrorsPx => CameraModel.RmsReprojectionErrorsPx;

		// A camera model alone maps onto no plane: it has no working distance and no scale.
		public double WorkingDistance => 0;
		public void ChangeScaleCompensationFactor(double scaleCompensationFactor) =>
			throw new NotSupportedException("A camera model has no scale to compensate.");
	}
}
