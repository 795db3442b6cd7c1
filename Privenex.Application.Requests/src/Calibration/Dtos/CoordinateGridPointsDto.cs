/*
 * Image pixel points that define a grid coordinate system: origin, a point on X, an optional point
 * on Y, and an orientation.
 */
using System.Collections.Generic;
using GalriNor.Types;
using GalriNor.Types.Geometry;

namespace Privenex.Application.Requests.Calibration.Dtos
{
	public class CoordinateGridPointsDto
	{
		#region Properties

		public Point2D ImagePt0Px { get; set; }

		public Point2D ImagePtXPx { get; set; }

		public Point2D? ImagePtYPx { get; set; }

		public CoordinateSystemOrientation Orientation { get; set; }

		#endregion

		#region Methods

		/// <summary>
		/// Yields the origin and the X point first, then the Y point only when set, so callers
		/// receive two or three points.
		/// </summary>
		public IEnumerable<Point2D> EnumeratePointsPx()
		{
			yield return ImagePt0Px;
			yield return ImagePtXPx;

			if (ImagePtYPx.HasValue)
			{
				yield return ImagePtYPx.Value;
			}
		}

		#endregion
	}
}
