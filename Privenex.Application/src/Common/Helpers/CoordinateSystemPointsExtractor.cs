using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Domain.Calibrations;
using GalriNor.Calibration.CoordinateSystem;
using GalriNor.Calibration.Mono2D;
using GalriNor.Calibration.Plane;
using GalriNor.Calibration.Pose;
using GalriNor.Types.Geometry;
using System.Collections.Generic;

namespace Privenex.Application.Common.Helpers
{
	/// <summary>
	/// Derives the image pixels of a coordinate-system origin and axis points from calibrations,
	/// one entry per camera.
	/// </summary>
	public static class CoordinateSystemPointsExtractor
	{
		/// <summary>
		/// When the primary search to center CS fails and rounding fails - similar values should appear in the 2nd search
		/// </summary>
		private const double MaxRoundingFactor = 0.1;

		/// <summary>
		/// When the primary search to center CS fails
		/// </summary>
		const double AxisLengthFraction = 0.5;

		/// <summary>
		/// Attempts to locate the best CS origin, x- and y- axes and translates it into axes display coordinates.
		/// </summary>
		/// <param name="csProvider">Base CS provider</param>
		/// <param name="fallbackOrigin">Fallback point to attempt to deisplay from if search fials</param>
		/// <returns>Display info or null if not possible. </returns>
		private static CoordinateSystemDisplayInfo? GetCoordinateSystemDisplayInfo(CoordinateSystemProvider csProvider, Point2D? fallbackOrigin)
		{
			// Attempt to build it from origin with world point center, with no roundings 
			var csDisplayInfo =
				csProvider.GetInfoForOrigin(csProvider.WorldOrigin, 0, AxisLengthFraction)
				?? (fallbackOrigin != null 
					? csProvider.GetInfoForOrigin(fallbackOrigin.Value, MaxRoundingFactor, AxisLengthFraction)
					: null);

			// fallback on image points, if points were not detected from the base provder. 
			return csDisplayInfo ?? csProvider.GetInfoForOrigin(csProvider.CenterPoint, MaxRoundingFactor, AxisLengthFraction);
		}

		
		/// <summary>
		/// The result has one entry per camera in mapper order; a camera whose coordinate system
		/// cannot be placed gets null, so indexes still line up with cameras.
		/// </summary>
		public static List<CoordinateSystemPointsDto> ExtractCsFromCalibration2D(ICalibration2D calibration, decimal planeDistance, IReadOnlyList<Rectangle2I> cameraRoIs)
		{
			// The plane distance moves the displayed coordinate system towards the camera by that
			// amount.
			var displayOffset = CoordinateSystemOffset.TowardsCamera((double)planeDistance);
			var mappers = calibration.CreateJoinedMapper(displayOffset, cameraRoIs);
			var result = new List<CoordinateSystemPointsDto>();
			for (var i = 0; i < mappers.CameraCount; i++)
			{
				var mapper = mappers.Mappers[i];
				var csProvider = mapper.GetCsProvider();
				
				// Attempt to build it from origin with world point center, with no roundings 
				var csDisplayInfo = GetCoordinateSystemDisplayInfo(csProvider, calibration.FallbackCsWorldPoints[i]);
				if (csDisplayInfo == null)
				{
					result.Add(null);                    
					continue;
				}

				var csPointsDto = MapWorldPtsToImageCoordinateSystemInfo(mapper.PlaneMapper, csDisplayInfo.Value);
				result.Add(csPointsDto);
			}

			return result;
		}

		/// <summary>
		/// Adds two entries per stereo pair, first camera then second. If either camera fails, both
		/// entries are null, so the list length is always twice the pair count.
		/// </summary>
		public static List<CoordinateSystemPointsDto> ExtractCsFromCalibration3D(ICalibration3D calibration, 
			CoordinateSystemOffset csOffset, 
			IReadOnlyList<Rectangle2I> firstCameraRoIs, 
			IReadOnlyList<Rectangle2I> secondCameraRoIs)
		{
			var mappers = calibration.CreateJoinedMapper(csOffset, firstCameraRoIs, secondCameraRoIs);
			var result = new List<CoordinateSystemPointsDto>();
			for(var i = 0; i < mappers.PairCount; i++)
			{
				var mapper = mappers.Mappers[i];
				var csProvider0 = mapper.GetCsProvider();
				var csProvider1 = mapper.GetCsProvider(false);

				var csDisplayInfo0 = GetCoordinateSystemDisplayInfo(csProvider0, calibration.FallbackCsWorldPoints[i]);
				var csDisplayInfo1 = GetCoordinateSystemDisplayInfo(csProvider1, calibration.FallbackCsWorldPoints[i]);
				if (csDisplayInfo0 == null || csDisplayInfo1 == null)
				{
					result.Add(null);
					result.Add(null);
					continue;
				}

				var csPointsDto0 = MapWorldPtsToImageCoordinateSystemInfo(mapper.PlaneMapper0, csDisplayInfo0.Value);
				var csPointsDto1 = MapWorldPtsToImageCoordinateSystemInfo(mapper.PlaneMapper1, csDisplayInfo1.Value);
				result.Add(csPointsDto0);
				result.Add(csPointsDto1);
			}

			return result;
		}

		private static CoordinateSystemPointsDto MapWorldPtsToImageCoordinateSystemInfo(PlaneMapper planeMapper, CoordinateSystemDisplayInfo csDisplayInfo)
		{
			var origin = planeMapper.WorldToImagePx(csDisplayInfo.Origin);
			var pointX = planeMapper.WorldToImagePx(csDisplayInfo.PointX);
			var pointY = planeMapper.WorldToImagePx(csDisplayInfo.PointY);
			// The Y axis point may not map; it is passed on as nullable, while a missing origin or
			// X point is treated as an error.
			if (origin == null || pointX == null)
			{
				throw new System.InvalidOperationException("Logic error - non-null csDisplayInfo should be able to map into image.");
			}

			var dto = new CoordinateSystemPointsDto
			{
				ImagePt0Px = origin.Value,
				ImagePtXPx = pointX.Value,
				ImagePtYPx = pointY,
				WorldOrigin = csDisplayInfo.Origin
			};
				
			return dto;
		}
	}
}
