/*
 * Query for the 3D grid coordinate systems in a calibration file, given regions of interest for
 * the left and right cameras.
 */
using System.Collections.Generic;
using Privenex.Application.Requests.Calibration.Dtos;
using GalriNor.Types;
using GalriNor.Types.Geometry;
using MediatR;

namespace Privenex.Application.Requests.Calibration.Queries
{
	public class GetGridCoordinateSystems3dForFile : IRequest<List<CoordinateGridPointsDto>>
	{
		/// <summary>
		/// None of the arguments is checked, and nothing here requires the left and right lists to
		/// have the same length.
		/// </summary>
		public GetGridCoordinateSystems3dForFile(string calibrationFileId, IReadOnlyList<Rectangle2I> leftCameraRoIs, IReadOnlyList<Rectangle2I> rightCameraRoIs)
		{
			CalibrationFileId = calibrationFileId;
			LeftCameraRoIs = leftCameraRoIs;
			RightCameraRoIs = rightCameraRoIs;
		}

		#region Properties

		/// <summary>
		/// Name of calibration file that contains all calibrations.
		/// </summary>
		public string CalibrationFileId { get; }

		public IReadOnlyList<Rectangle2I> LeftCameraRoIs { get; }

		public IReadOnlyList<Rectangle2I> RightCameraRoIs { get; }

		#endregion
	}
}
