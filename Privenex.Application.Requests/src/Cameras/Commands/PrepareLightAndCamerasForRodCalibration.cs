/*
 * Command with no response that passes an unchecked calibration id, for preparing lights and
 * cameras before rod calibration.
 */
using MediatR;

namespace Privenex.Application.Requests.Cameras.Commands
{
	public class PrepareLightAndCamerasForRodCalibration : IRequest
	{
		public PrepareLightAndCamerasForRodCalibration(string calibrationId)
		{
			CalibrationId = calibrationId;
		}

		#region Properties

		public string CalibrationId { get; }

		#endregion
	}
}
