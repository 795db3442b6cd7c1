/*
 * Shared payload for the scale compensation factor commands: the calibration id and the factor,
 * both fixed at construction.
 */
using System;
using MediatR;

namespace Privenex.Application.Requests.Calibration.Commands
{
	public abstract class ChangeScaleCompensationFactorBase : IRequest
	{
		protected ChangeScaleCompensationFactorBase(string calibrationId, double scaleCompensationFactor)
		{
			// A null id throws here, so handlers never receive one; the factor is stored without
			// any range check.
			CalibrationId = calibrationId ?? throw new ArgumentNullException(nameof(calibrationId));
			ScaleCompensationFactor = scaleCompensationFactor;
		}

		#region Properties

		public string CalibrationId { get; }

		public double ScaleCompensationFactor { get; }

		#endregion
	}
}
