using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System;
using System.Linq;
using GalriNor.Types.Utilities;
using GalriNor.Calibration.Mono2D;
using GalriNor.Types.Calibration;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Calibration.Stereo3D;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using Privenex.Domain.Methods.ValueConverters;
using Privenex.Domain.Computation;
using Privenex.Domain.Methods;
using Privenex.Domain.Probes.ComputedReference;
using GalriNor.Calibration.Mono2D.LegacyInfo;

namespace Privenex.Domain.Calibrations
{
	/// <summary>
	/// Converts world points (straightened & centered coordinates) to image/camera pixels.
	/// </summary>
	public static class WorldToCameraConverter
	{
		/// <summary>
		/// Converts the world line to camera pixels from the world straightened & centered coordinates.
		/// </summary>
		/// <param name="converter"></param>
		/// <param name="line"></param>
		/// <returns></returns>
		public static CameraLinePx? ConvertLine(IValueConverter converter, Line3D line)
		{
			// The 2D calibration wins when both are set; the 3D one is used only if no 2D
			// calibration exists.
			if (converter.Calibration2D != null)
				return ConvertLine2D(converter.Calibration2D, line);
			if (converter.Calibration3D != null)
				return ConvertLine3D(converter.Calibration3D, line);
			// Reached only when neither calibration is set; callers must configure one before
			// converting.
			throw new InvalidOperationException("Either 2D or 3D calibration must be available.");
		}

		/// <summary>
		/// Converts the world point to camera pixels from the world straightened & centered coordinates.
		/// </summary>
		/// <param name="converter"></param>
		/// <param name="point"></param>
		/// <returns></returns>
		public static CameraPointPx? ConvertPoint(IValueConverter converter, Point3D point)
		{
			if (converter.Calibration2D != null)
				return ConvertPoint2D(converter.Calibration2D, point);
			if (converter.Calibration3D != null)
				return ConvertPoint3D(converter.Calibration3D, point);
			// Reached only when neither calibration is set; callers must configure one before
			// converting.
			throw new InvalidOperationException("Either 2D or 3D calibration must be available.");
		}

		/// <summary>
		/// Converts the world line to camera pixels from the world straightened & centered coordinates.
		/// </summary>
		/// <param name="joinedMapper"></param>
		/// <param name="line"></param>
		/// <returns></returns>
		private static CameraLinePx? ConvertLine2D(JoinedMonoMapper joinedMapper, Line3D line)
		{
			var pt0 = ConvertPoint2D(joinedMapper, line.Pt0);
			var pt1 = ConvertPoint2D(joinedMapper, line.Pt1);
			// A line is returned only when both endpoints map; one unmapped endpoint yields null,
			// not a clipped line.
			if (!pt0.HasValue || !pt1.HasValue)
				return null;
			return new CameraLinePx(pt0.Value, pt1.Value);
		}

		/// <summary>
		/// Converts the world point to camera pixels from the world straightened & centered coordinates.
		/// </summary>
		/// <param name="joinedMapper"></param>
		/// <param name="point"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static CameraPointPx? ConvertPoint2D(JoinedMonoMapper joinedMapper, Point3D point)
		{
			// Only the primary camera mapper is used, so points visible only in other cameras come
			// back null.
			return joinedMapper.PrimaryCameraMapper.WorldToSingleImage(point);
		}

		/// <summary>
		/// Converts the world line to camera pixels from the world straightened & centered coordinates.
		/// </summary>
		/// <param name="joinedMapper"></param>
		/// <param name="line"></param>
		/// <returns></returns>
		private static CameraLinePx? ConvertLine3D(JoinedStereoMapper joinedMapper, Line3D line)
		{
			var pt0 = ConvertPoint3D(joinedMapper, line.Pt0);
			var pt1 = ConvertPoint3D(joinedMapper, line.Pt1);
			// A line is returned only when both endpoints map; one unmapped endpoint yields null,
			// not a clipped line.
			if (!pt0.HasValue || !pt1.HasValue)
				return null;
			return new CameraLinePx(pt0.Value, pt1.Value);
		}

		/// <summary>
		/// Converts the world point to camera pixels from the world straightened & centered coordinates.
		/// </summary>
		/// <param name="joinedMapper"></param>
		/// <param name="point"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static CameraPointPx? ConvertPoint3D(JoinedStereoMapper joinedMapper, Point3D point)
		{
			// We need to convert only to the primary camera
			if (joinedMapper.WorldToPrimaryImagePx(point, false) is var imagePairPoint && imagePairPoint.HasValue)
				return new CameraPointPx(imagePairPoint.Value.imageIndex, imagePairPoint.Value.imagePointPair.Pt0Px, WorldMappingResult.Found);
			return null;
		}
	}
}
