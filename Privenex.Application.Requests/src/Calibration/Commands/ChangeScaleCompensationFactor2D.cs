/*
 * Two MediatR commands that carry a calibration id and a new scale compensation factor through a
 * shared base, kept as separate classes for 2D and 3D calibrations.
 */
namespace Privenex.Application.Requests.Calibration.Commands
{
	public class ChangeScaleCompensationFactor2D : ChangeScaleCompensationFactorBase
	{
		public ChangeScaleCompensationFactor2D(string calibrationId, double scaleCompensationFactor) : base(calibrationId, scaleCompensationFactor) { }
	}

	public class ChangeScaleCompensationFactor3D : ChangeScaleCompensationFactorBase
	{
		public ChangeScaleCompensationFactor3D(string calibrationId, double scaleCompensationFactor) : base(calibrationId, scaleCompensationFactor) { }
	}
}
