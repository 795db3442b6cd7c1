/*
 * Query for the camera ids of a named calibration, answered as a read-only list of strings; a null
 * name throws.
 */
using System;
using System.Collections.Generic;
using Privenex.Application.Requests.Calibration.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Calibration.Queries
{
	public class GetCameraIdsForCalibration : IRequest<IReadOnlyList<string>>
	{
		public string CalibrationName { get; }

		public GetCameraIdsForCalibration(string calibrationName)
		{
			CalibrationName = calibrationName ?? throw new ArgumentNullException(nameof(calibrationName));
		}
	}
}
