using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using GalriNor.Types.Geometry;
using JetBrains.Annotations;

namespace GalriNor.Types.Calibration
{
	/// <summary>
	/// A camera point with a arbitrary integer identification that can differ per point.
	/// </summary>
	[Serializable]
	[DataContract(Name = "CameraPointPx", Namespace = "")]
	public readonly struct CameraPointPx
	{
		/// <summary>
		/// The to this point correspondent camera index (used for AoI identification).
		/// </summary>
		/// <remarks>JSON will write this integer with a "Idx" tag.</remarks>
		[DataMember(Name = "Idx", IsRequired = true)] public readonly int CameraIndex;

		/// <summary>
		/// The image point in pixels.
		/// </summary>
		/// <remarks>
		/// 	2025.02.04: This point can be negative.<br/>
		/// 	JSON will write this point as a <see cref="Point2D"/> with a "PtPx" tag.
		/// </remarks>
		[DataMember(Name = "PtPx", IsRequired = true)] public readonly Point2D PointPx;

		/// <summary>Result of mapping an image point to a world point, in case of constructing a <see cref="CameraPointPx"/>
		/// from a point converted to an image, a value <see cref="WorldMappingResult.Found"/> will be stored.</summary>
		/// <remarks>JSON will write this point as a <see cref="WorldMappingResult"/> with a "Kind" tag.</remarks>
		[DataMember(Name = "Kind", IsRequired = false, EmitDefaultValue = false)] public readonly WorldMappingResult WorldMappingResult;

		/// <summary>
		/// The mapping result defaults to Found, the enum's zero value. Found is therefore never
		/// written (EmitDefaultValue = false), and a missing "Kind" reads back as Found.
		/// </summary>
		public CameraPointPx(int cameraIndex, Point2D imagePointPx, WorldMappingResult worldMappingResult = WorldMappingResult.Found)
		{
			CameraIndex = cameraIndex;
			PointPx = imagePointPx;
			WorldMappingResult = worldMappingResult;
		}

		/// <inheritdoc cref="WorldMappingResult"/>
		/// <returns>New instance of same values, but with a new <see cref="WorldMappingResult"/>.</returns>
		[Pure]
		public CameraPointPx WithResult(WorldMappingResult worldMappingResult) => new CameraPointPx(CameraIndex, PointPx, worldMappingResult);

		/// <summary>Convert a this camera point to the associated camera point in the physical world.</summary>
		[Pure]
		public (Point3D wPt, bool is3D)? ToWorld(IDisplayCoordinatesMapper mapper) => mapper.SingleImageToWorld(this);

		/// <summary>
		/// Only the pixel point is scaled. Camera index and mapping result carry over unchanged.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[Pure]
		public static CameraPointPx operator *(CameraPointPx pt, double scale) => new CameraPointPx(pt.CameraIndex, pt.PointPx * scale, pt.WorldMappingResult);

		public override string ToString()
		{
			// Found and Projected get no marker, Estimated gets "*" and NotFound gets "x". Any value outside
			// the enum, for example from a cast, throws instead of printing.
			string marker = WorldMappingResult switch
			{
				WorldMappingResult.Found => "",
				WorldMappingResult.Estimated => "*",
				WorldMappingResult.NotFound => "x",
				WorldMappingResult.Projected => "",
				_ => throw new ArgumentOutOfRangeException(nameof(WorldMappingResult))
			};
			// Example: camera 2 with an estimated result gives "[2]* " followed by the point and
			// "px".
			return $"[{CameraIndex}]{marker} {PointPx}px";
		}
	}
}
