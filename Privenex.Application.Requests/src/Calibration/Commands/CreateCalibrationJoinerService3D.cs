/*
 * MediatR request whose handler answers with an IStandardCalibrationJoinerService3D, built from a
 * list of computed calibrations and the calibration grid info.
 */
using System;
using System.Collections.Generic;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using MediatR;


namespace Privenex.Application.Requests.Calibration.Commands
{
	public class CreateCalibrationJoinerService3D : IRequest<IStandardCalibrationJoinerService3D>
	{
		public CreateCalibrationJoinerService3D(IReadOnlyList<IComputedCalibration> computedCalibrations, CalibrationGridInfoDto calibrationGridInfo)
		{
			// Both arguments are required, but the list is kept by reference, so later changes
			// made by the caller show through ComputedCalibrations.
			ComputedCalibrations = computedCalibrations ?? throw new ArgumentNullException(nameof(computedCalibrations));
			CalibrationGridInfo = calibrationGridInfo ?? throw new ArgumentNullException(nameof(calibrationGridInfo));
		}

		#region Properties

		public IReadOnlyList<IComputedCalibration> ComputedCalibrations { get; }
		public CalibrationGridInfoDto CalibrationGridInfo { get; }

		#endregion
	}
}
