/*
 * Request for an offline grid calibration service, built from per-camera info and the calibration
 * settings.
 */
using System;
using System.Collections.Generic;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Calibration.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Calibration.Commands
{
	public class CreateOfflineGridCalibrationService : IRequest<IOfflineGridCalibrationService>
	{
		public CreateOfflineGridCalibrationService(IReadOnlyList<CameraInfoDto> cameraInfoDtos, CalibrationSettingsDto calibrationSettings)
		{
			// Settings are checked before the camera list, so when both are null the exception
			// names calibrationSettings.
			CalibrationSettings = calibrationSettings ?? throw new ArgumentNullException(nameof(calibrationSettings));
			CameraInfoDtos = cameraInfoDtos ?? throw new ArgumentNullException(nameof(cameraInfoDtos));
		}

		#region Properties

		public IReadOnlyList<CameraInfoDto> CameraInfoDtos { get; }

		public CalibrationSettingsDto CalibrationSettings { get; }

		#endregion
	}
}
