/*
 * Abstract base holding the camera info and grid info shared by the 2D and 3D partial grid
 * requests. It declares no IRequest itself, so each subclass names its own response.
 */
using System;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using MediatR;

namespace Privenex.Application.Requests.Calibration.Commands
{
	public abstract class CreatePartialGridCalibrationService
	{
		protected CreatePartialGridCalibrationService(CameraInfoDto cameraInfo, CalibrationGridInfoDto gridInfo)
		{
			CameraInfo = cameraInfo ?? throw new ArgumentNullException(nameof(cameraInfo));
			GridInfo = gridInfo ?? throw new ArgumentNullException(nameof(gridInfo));
		}

		#region Properties

		public CameraInfoDto CameraInfo { get; }

		public CalibrationGridInfoDto GridInfo { get; }

		#endregion
	}
}
