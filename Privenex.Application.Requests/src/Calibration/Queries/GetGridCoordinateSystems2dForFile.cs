/*
 * Query for the 2D grid coordinate systems in a calibration file, given a grid distance and camera
 * regions of interest.
 */
using System.Collections.Generic;
using Privenex.Application.Requests.Calibration.Dtos;
using GalriNor.Types;
using GalriNor.Types.Geometry;
using MediatR;

namespace Privenex.Application.Requests.Calibration.Queries
{
	public class GetGridCoordinateSystems2dForFile : IRequest<List<CoordinateGridPointsDto>>
	{
		public GetGridCoordinateSystems2dForFile(string calibrationFileId, decimal gridDistance, IReadOnlyList<Rectangle2I> cameraRoIs)
		{
			CalibrationFileId = calibrationFileId;
			GridDistance = gridDistance;
			CameraRoIs = cameraRoIs;
		}

		#region Properties

		/// <summary>
		/// Name of calibration file that contains all calibrations.
		/// </summary>
		public string CalibrationFileId { get; }

		/// <summary>
		/// Kept as a decimal and passed through as given; no unit or range is enforced here.
		/// </summary>
		public decimal GridDistance { get; }

		public IReadOnlyList<Rectangle2I> CameraRoIs { get; }

		#endregion
	}
}
