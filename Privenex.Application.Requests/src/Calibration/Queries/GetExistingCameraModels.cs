/*
 * Query over (calibration name, camera id) pairs whose answer is an array of camera model lists;
 * the pair list is stored unchecked.
 */
using System.Collections.Generic;
using Privenex.Application.Requests.Calibration.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Calibration.Queries
{
	public class GetExistingCameraModels : IRequest<IList<CameraModelDto>[]>
	{
		public GetExistingCameraModels(IList<(string calibrationName, string cameraId)> cameras)
		{
			this.Cameras = cameras;
		}

		#region Properties

		public IList<(string calibrationName, string cameraId)> Cameras { get; }

		#endregion
	}
}
