using System;
using Privenex.Application.Requests.Calibration.Services;
using MediatR;

namespace Privenex.Application.Requests.Calibration.Commands
{
	/// <summary>
	/// Creates the detail camera alignment service for a stored 2D calibration.
	/// </summary>
	public class CreateDetailCameraAlignmentService2D : IRequest<IDetailCameraAlignmentService2D>
	{
		public CreateDetailCameraAlignmentService2D(string calibrationId)
		{
			CalibrationId = calibrationId ?? throw new ArgumentNullException(nameof(calibrationId));
		}

		public string CalibrationId { get; }
	}
}
