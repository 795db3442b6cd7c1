/*
 * Request for an offline camera pose calibration service for two cameras. It carries both camera
 * models, the length unit, method and record names, the camera count, a frame index and a list of
 * camera indices. All values are fixed once built except the index list, which stays mutable
 * through IList.
 */
using System;
using System.Collections.Generic;
using Privenex.Application.Requests.Calibration.Services;
using MediatR;

namespace Privenex.Application.Requests.Calibration.Commands
{
	public class CreateOfflineCameraPoseCalibrationService3D : IRequest<ICameraPoseCalibrationService3D>
	{
		public CreateOfflineCameraPoseCalibrationService3D(IComputedCalibration cam0CameraModel,
			IComputedCalibration cam1CameraModel, string lengthUnitName, string methodName, string recordName,
			int cameraCount, int frameIndex, IList<int> cameraIndices)
		{
			// Reference arguments are checked in parameter order, so when several are null the
			// exception names the first one.
			Cam0CameraModel = cam0CameraModel ?? throw new ArgumentNullException(nameof(cam0CameraModel));
			Cam1CameraModel = cam1CameraModel ?? throw new ArgumentNullException(nameof(cam1CameraModel));
			LengthUnitName = lengthUnitName ?? throw new ArgumentNullException(nameof(lengthUnitName));
			MethodName = methodName ?? throw new ArgumentNullException(nameof(methodName));
			RecordName = recordName ?? throw new ArgumentNullException(nameof(recordName));
			// The count and frame index are stored as given; nothing here ties CameraCount to the
			// length or contents of CameraIndices.
			CameraCount = cameraCount;
			FrameIndex = frameIndex;
			CameraIndices = cameraIndices ?? throw new ArgumentNullException(nameof(cameraIndices));
		}

		#region Properties

		public IComputedCalibration Cam0CameraModel { get; }
		public IComputedCalibration Cam1CameraModel { get; }
		public string LengthUnitName { get; }
		public string MethodName { get; }
		public string RecordName { get; }
		public int CameraCount { get; }
		public int FrameIndex { get; }
		public IList<int> CameraIndices { get; }

		#endregion
	}
}
