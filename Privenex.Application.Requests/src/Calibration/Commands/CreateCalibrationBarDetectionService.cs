using System;
using Privenex.Application.Requests.Calibration.Services;
using MediatR;

namespace Privenex.Application.Requests.Calibration.Commands
{
	/// <summary>
	/// Creates the calibration bar detection service for a stored 3D calibration.
	/// </summary>
	public class CreateCalibrationBarDetectionService : IRequest<ICalibrationBarDetectionService>
	{
		public CreateCalibrationBarDetectionService(string calibrationId)
		{
			CalibrationId = calibrationId ?? throw new ArgumentNullException(nameof(calibrationId));
		}

		public string CalibrationId { get; }
	}
}
