/*
 * Request for an ICompositeCalibrationJoinerService3D, built from 3D computed calibrations and
 * grid info.
 */
using System.Collections.Generic;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using MediatR;

namespace Privenex.Application.Requests.Calibration.Commands
{
	public class CreateCompositeCalibrationJoinerService3D : IRequest<ICompositeCalibrationJoinerService3D>
	{
		public CreateCompositeCalibrationJoinerService3D(IReadOnlyList<IComputedCalibration3D> computedCalibrations, CalibrationGridInfoDto gridInfo)
		{
			// Neither argument is checked, so either property may hold null and handlers must cope
			// with that.
			ComputedCalibrations = computedCalibrations;
			GridInfo = gridInfo;
		}

		#region Properties

		public IReadOnlyList<IComputedCalibration3D> ComputedCalibrations { get; }

		public CalibrationGridInfoDto GridInfo { get; }

		#endregion
	}
}
