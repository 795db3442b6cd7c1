using System.Collections.Generic;

namespace Privenex.Application.Requests.Calibration.Dtos
{
	/// <summary>
	/// The first camera whose images all show the grid, with the coordinate systems found in them.
	/// </summary>
	public class SuccessfulCoordinateSystemDetectionCameraDto
	{
		public SuccessfulCoordinateSystemDetectionCameraDto(int cameraIndex, IReadOnlyList<CoordinateSystemPointsDto> coordInfos)
		{
			CameraIndex = cameraIndex;
			CoordInfos = coordInfos;
		}

		public int CameraIndex { get; }

		public IReadOnlyList<CoordinateSystemPointsDto> CoordInfos { get; }
	}

	/// <summary>
	/// The first camera pair whose images all show the grid in both cameras, with the coordinate
	/// systems found in each.
	/// </summary>
	public class SuccessfulCoordinateSystemDetectionCameraPairDto
	{
		public SuccessfulCoordinateSystemDetectionCameraPairDto(int cameraPairIndex, IReadOnlyList<CoordinateSystemPointsDto> firstCoordInfos,
			IReadOnlyList<CoordinateSystemPointsDto> secondCoordInfos)
		{
			CameraPairIndex = cameraPairIndex;
			FirstCoordInfos = firstCoordInfos;
			SecondCoordInfos = secondCoordInfos;
		}

		public int CameraPairIndex { get; }

		public IReadOnlyList<CoordinateSystemPointsDto> FirstCoordInfos { get; }

		public IReadOnlyList<CoordinateSystemPointsDto> SecondCoordInfos { get; }
	}
}
