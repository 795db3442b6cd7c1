/*
 * Request for a real-time camera pose calibration service for a stereo camera, built from the
 * camera info, both camera models and a length unit name.
 */
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using MediatR;

namespace Privenex.Application.Requests.Calibration.Commands
{
	public class CreateRealtimeCameraPoseCalibrationService3D : IRequest<ICameraPoseCalibrationService3D>
	{
		public CreateRealtimeCameraPoseCalibrationService3D(ICameraInfo stereoCameraInfo,
			IComputedCalibration cam0CameraModel, IComputedCalibration cam1CameraModel, string lengthUnitName)
		{
			// No argument is checked here, unlike the offline request, so any property may be
			// null.
			StereoCameraInfo = stereoCameraInfo;
			Cam0CameraModel = cam0CameraModel;
			Cam1CameraModel = cam1CameraModel;
			LengthUnitName = lengthUnitName;
		}

		#region Properties

		public ICameraInfo StereoCameraInfo { get; }
		public IComputedCalibration Cam0CameraModel { get; }
		public IComputedCalibration Cam1CameraModel { get; }
		public string LengthUnitName { get; }

		#endregion
	}
}
