/*
 * Request for a 2D partial grid calibration; it adds only the IRequest marker, so its handler
 * returns an ICameraModelCalibrationService.
 */
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using MediatR;

namespace Privenex.Application.Requests.Calibration.Commands
{
	public class CreatePartialGridCalibrationService2D : CreatePartialGridCalibrationService, IRequest<ICameraModelCalibrationService>
	{
		public CreatePartialGridCalibrationService2D(CameraInfoDto cameraInfo, CalibrationGridInfoDto gridInfo)
			: base(cameraInfo, gridInfo) { }
	}
}
