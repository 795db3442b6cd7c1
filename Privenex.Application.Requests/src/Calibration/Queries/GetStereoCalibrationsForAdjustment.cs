/*
 * Query for the 3D computed calibrations of a named calibration, used for adjustment and answered
 * as a read-only list; the name must not be null.
 */
using System;
using System.Collections.Generic;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using MediatR;

namespace Privenex.Application.Requests.Calibration.Queries
{
	public class GetStereoCalibrationsForAdjustment : IRequest<IReadOnlyList<IComputedCalibration3D>>
	{
		public GetStereoCalibrationsForAdjustment(string calibrationName)
		{
			CalibrationName = calibrationName ?? throw new ArgumentNullException(nameof(calibrationName));
		}

		#region Properties

		public string
			CalibrationName { get; }

		#endregion
	}
}
