/*
 * A MediatR request that carries the cameras, the calibration settings and the computed camera
 * models needed to build an offline grid calibration service, and whose handler replies with an
 * IOfflineGridCalibrationServiceLegacy. The constructor rejects null for each of its three inputs,
 * so a handler can read them without null checks.
 */
using System;
using System.Collections.Generic;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using MediatR;

namespace Privenex.Application.Requests.Calibration.Commands
{
	/// <summary>
	/// Creates an offline grid calibration service for the listed cameras and their computed camera models.
	/// </summary>
	public class CreateOfflineGridCalibrationServiceLegacy : IRequest<IOfflineGridCalibrationServiceLegacy>
	{
		public CreateOfflineGridCalibrationServiceLegacy(IReadOnlyList<CameraInfoDto> cameraInfoDtos, CalibrationSettingsDto calibrationSettings, IReadOnlyList<IComputedCameraModel> computedCameraModels)
		{
			// Empty lists are accepted; only a null argument throws ArgumentNullException, which
			// names that parameter.
			CameraInfoDtos = cameraInfoDtos ?? throw new ArgumentNullException(nameof(cameraInfoDtos));
			CalibrationSettings = calibrationSettings ?? throw new ArgumentNullException(nameof(calibrationSettings));
			ComputedCameraModels = computedCameraModels ?? throw new ArgumentNullException(nameof(computedCameraModels));
		}

		public IReadOnlyList<CameraInfoDto> CameraInfoDtos { get; }

		public CalibrationSettingsDto CalibrationSettings { get; }

		public IReadOnlyList<IComputedCameraModel> ComputedCameraModels { get; }
	}
}
