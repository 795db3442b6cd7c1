/*
 * Query for the computed calibrations of a named 2D calibration, answered as a read-only list; a
 * null calibration name throws at construction.
 */
using System;
using System.Collections.Generic;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using MediatR;

namespace Privenex.Application.Requests.Calibration.Queries
{
	public class GetCameraModelsFrom2dCalib : IRequest<IReadOnlyList<IComputedCalibration>>
	{
		public GetCameraModelsFrom2dCalib(string calibrationName)
		{
			CalibrationName = calibrationName ?? throw new ArgumentNullException(nameof(calibrationName));
		}

		#region Properties

		public string CalibrationName { get; }

		#endregion
	}
}
