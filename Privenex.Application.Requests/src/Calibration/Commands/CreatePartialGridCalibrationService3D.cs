/*
 * The 3D counterpart of the 2D partial grid request, with the same response type; only the request
 * class tells their handlers apart.
 */
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using MediatR;

namespace Privenex.Application.Requests.Calibration.Commands
{
	public class CreatePartialGridCalibrationService3D : CreatePartialGridCalibrationService, IRequest<ICameraModelCalibrationService>
	{
		public CreatePartialGridCalibrationService3D(CameraInfoDto cameraInfo, CalibrationGridInfoDto gridInfo)
			: base(cameraInfo, gridInfo) { }
	}
}
